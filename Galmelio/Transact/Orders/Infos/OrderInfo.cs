/*
 * Plain data shapes for an order: OrderInfo holds header values and nests a contact, billing and
 * shipping addresses and a list of line items, each a separate class with only auto-properties. No
 * member computes or validates anything, so every value, totals included, is exactly what a caller
 * assigned. Reference-type members such as Contact, the addresses and OrderItems start as null
 * because no constructor or initializer sets them.
 */
using Galmelio.Transact.Orders.Enums;
using System;
using System.Collections.Generic;
using Unibase.Data;

namespace Galmelio.Transact.Orders.Infos
{
    public class OrderInfo
    {
        public string OrderNumber { get; set; }
        public string SeriesName { get; set; }
        public DateTime OrderDate { get; set; }
        /// <summary>
        /// Typed with the OrderType enum imported from the Enums namespace, not a string or numeric
        /// id.
        /// </summary>
        public OrderType OrderType { get; set; }
        public string PortalName { get; set; }
        public string RemoteId { get; set; }
        /// <summary>
        /// Held as a string rather than a Guid, so no format is enforced when it is assigned.
        /// </summary>
        public string VersionGuid { get; set; }
        public ContactViewModel Contact { get; set; }
        public AddressViewModel BillingAddress { get; set; }
        public AddressViewModel ShippingAddress { get; set; }
        /// <summary>
        /// Not initialized, so it is null until assigned; adding items requires creating the list
        /// first.
        /// </summary>
        public List<OrderItemViewModel> OrderItems { get; set; }
        public string SalesPersonName { get; set; }
        public string EmployeeCode { get; set; }
        public string StageName { get; set; }
        public long OrderStatusId { get; set; }
        public DateTime RefDate { get; set; }
        public string RefNo { get; set; }
        /// <summary>
        /// Names for order fields kept apart from the properties above: some match them (RefNo,
        /// OrderDate, RefDate, StageName, OrderStatusId) while others such as OrderId, OrderNo and
        /// TotalAmount have no property in this class, so a member here does not imply a matching
        /// property exists.
        /// </summary>
        public enum Property
        {
            OrderId,
            OrderNo,
            RefNo,
            OrganizationId,
            OrganizationName,
            OrgContactId,
            LobName,
            OrderTypeName,
            OrderDate,
            OrderTypeId,
            Notes,
            DueDate,
            BillingAddressId,
            TotalAmount,
            LobId,
            CloseDate,
            StageId,
            RefDate,
            Volume,
            RefOrderId,
            Description,
            BranchId,
            TenantId,
            InvoicedBy,
            InvoicedDate,
            OrderStatusId,
            SalesPersonId,
            SystemNotes,
            ShippingAddressId,
            ShippingAddressName,
            OrderModeId,
            RefId,
            PriceCodeId,
            DecidedBy,
            PriorityOrder,
            AdvanceOrder,
            FutureOrder,
            DiscountAmount,
            TaxAmount,
            StageName,
            StageColorCode,
            StageShortCode,
            TemplateId,
            ProposedDeliveryDate,
            ExpectedDeliveryDate,
            PaymentTermId,
            PaymentTermName,
            IsTaxInclusive,
            RefGuid,
            FutureOrderDate,
            AdvanceOrderDate,
            PaymentMethodId,
            ProposedDelivery,
            ProposedDeliveryType,
            ScrapDiscountAmount,
            PriceListId,
            Terms,
            RecurringOpportunity,
            RefEstimateId,
            RefOpportunityId,
            SeriesId,
            IsPointsOrder
        }
    }
    /// <summary>
    /// Keeps both display names and numeric ids, such as CityId beside CityName and ContactId
    /// beside ContactName; nothing here keeps each pair consistent.
    /// </summary>
    public class AddressViewModel
    {
        public string AddressName { get; set; }
        public string CityName { get; set; }
        public long CityId { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string ZipCode { get; set; }
        public string ContactName { get; set; }
        public long ContactAddressId { get; set; }
        public long ContactId { get; set; }
        public string StateName { get; set; }
        public string CountryName { get; set; }
    }
    public class ContactViewModel
    {
        public ContactViewModel() { }
        public ContactViewModel(int id)
        {
        }
        public string CIN { get; set; }
        public string ContactName { get; set; }
        public string OrganizationName { get; set; }
        public string GSTNo { get; set; }
        public string PhoneNumber { get; set; }
    }
    public class OrderItemViewModel
    {
        public string ItemSKU { get; set; }
        public string ItemName { get; set; }
        public string UnitName { get; set; }
        public decimal UnitPrice { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }
        public decimal TaxAmount { get; set; }
        public string TariffNo { get; set; }
        public string TaxGroupName { get; set; }
        public decimal TaxTotal { get; set; }
        /// <summary>
        /// RowTotal, TaxTotal and TaxAmount are stored as given; no code here derives them from
        /// UnitPrice and Quantity.
        /// </summary>
        public decimal RowTotal { get; set; }
        public decimal DcQty { get; set; }
    }
}
