/*
 * Request model for the header of a Dc: numbering, series, status and dates, transport and waybill
 * details, billing and shipping address ids, the order, invoice and organization it links to, and
 * flags for draft, split, stock transfer and stock journal. Its lines travel in DcItemList, and
 * DcList lets one request carry further Dc objects of the same shape. All ids are long and default
 * to 0 when unset; both lists stay null until assigned, so readers must check them before
 * iterating.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Inventory.Enums;
using System.ComponentModel.DataAnnotations.Schema;
namespace Galmelio.Transact.Inventory.Requests
{
    public class Dc : BaseRequest
    {
        public long DcId { get; set; }
        public string DcNo { get; set; }
        public string TransDocNo { get; set; }
        /// <summary>
        /// DcDate, LRDate, ShipmentDate, ShipmentDueDate and RefDate are non-nullable, so an unset
        /// date arrives as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DcDate { get; set; }
        public Int32 DcStatusId { get; set; }
        public string LRNo { get; set; }
        public DateTime LRDate { get; set; }
        public bool IsStockJournal { get; set; }
        public long SeriesId { get; set; }
        public long OrderId { get; set; }
        public long TransporterId { get; set; }

        #region Shipment
        public string ShipperRefNo { get; set; }
        public string ShipperNotes { get; set; }
        public long ShipperId { get; set; }
        public string ShipperName { get; set; }
        public string ShipperContactPerson { get; set; }
        public string ShipperContactNo { get; set; }
        public DateTime ShipmentDate { get; set; }
        public DateTime ShipmentDueDate { get; set; }
        public long ShipFromAddressId { get; set; }
        public string VehicleNo { get; set; }
        public long ShipToAddressId { get; set; }

        public string WayBillNo { get; set; }

        public string ApproxDistance { get; set; }

        /// <summary>
        /// The waybill and cancel dates are strings, unlike the DateTime fields above; no parsing
        /// or format is enforced here.
        /// </summary>
        public string WayBillDate { get; set; }

        public string WayBillValidDate { get; set; }

        public string EwayBillCancelDate { get; set; }

        public string QRCodePath { get; set; }

        public long WaybillPortalId { get; set; }

        public int DcTypeId { get; set; }

        /// <summary>
        /// DcTypeId and DcType are separate properties; nothing in this class keeps them in step.
        /// </summary>
        public DcType DcType { get; set; }

        public string RemoteId { get; set; }
        public string VersionGuid { get; set; }
        public long LobId { get; set; }
        public long LRId { get; set; }
        public bool IsSplitDc { get; set; }
        public long OldDcId { get; set; }
        public long InvoiceId { get; set; }
        public long TemplateId { get; set; }
        public long OrganizationId { get; set; }
        public long SpocId { get; set; }

        public long BillFromAddressId { get; set; }
        public long BillToAddressId { get; set; }
        public long SalesPersonId { get; set; }
        public long CompanyId { get; set; }
        public long OrgContactId { get; set; }
        public long ShipBranchId { get; set; }
        public long ShipAddressId { get; set; }
        public List<DcItem> DcItemList { get; set; }
        public List<Dc> DcList { get; set; }

        public string PortabilityRefId { get; set; }
        public string RefNo { get; set; }
        public DateTime RefDate { get; set; }
        public bool IsStockTransfer { get; set; }
        public bool IsSystemLock { get; set; }
        public bool IsDraft { get; set; }
        #endregion



    }
}
