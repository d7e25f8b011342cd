/*
 * Describes a challan voucher for export. It carries the challan's id, version, number, dates,
 * series name, branch alias, lobname (as costcenter), type and status ids, and its bill-from and
 * bill-to address ids. It also has Address objects and inbound and outbound DcInventoryEntry
 * lists. GetQuery starts from invoices and right-joins a challan subquery, so challans drive the
 * result. A second subquery is then left-joined to reach the order's branch and lobname.
 * GetDefaultSort returns challans in ascending voucher id order.
 */
using System;
using System.Collections.Generic;

using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

using Galmelio.CRM.Places.Infos;

namespace Galmelio.Transact.Integrations.Infos
{
    [Serializable]
    public class Dc:BaseInfo, IInfo
    {

        public Int64 VoucherId { get; set; }
        public string VersionId { get; set; }
        public string VoucherNumber { get; set; }
        public DateTime VoucherDate { get; set; }
        public DateTime RefDate { get; set; }
        public string VoucherTypeName { get; set; }
        public string RefNo { get; set; }
        public string CostCenter { get; set; }
        public string BranchName { get; set; }
        public Address BillingAddress { get; set; }
        public Address ShipAddress { get; set; }
        public List<DcInventoryEntry> InventoryEntriesIn { get; set; }
        public List<DcInventoryEntry> InventoryEntriesOut { get; set; }
        public int DcTypeId { get; set; }
        public int DcStatusId { get; set; }
        public long BillToAddressId { get; set; }
        public long BillFromAddressId { get; set;}
      
        /// <summary>
        /// The names in this enum match columns or properties. LastUpdatedDate has no property in
        /// this class, but GetQuery selects it as subquery.lastupdateddate.
        /// </summary>
        public enum Property
        {
            CostCenter, BranchName,VoucherTypeName,LastUpdatedDate,DcStatusId
        }

        public String __TableName
        {
            get
            {
                return "";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sortOrder = new SortList();
            // VoucherId is the alias of subquery.dcid, so challans come back in ascending challan
            // id order.
            sortOrder.Add(new Sort("VoucherId", Unibase.Data.Enums.SortOrder.Ascending));
            return sortOrder;
        }

        public override Select GetQuery()
        {
            // Invoices are inner-joined to journals on invoiceid = journalid before the right
            // outer join. Because of this, only invoices that have a journal can match a challan.
            // A challan appears once for each matching invoice, or once with null invoice columns
            // when no invoice matches. Inside the subquery, challans are inner-joined to contacts
            // on createdby, so a challan whose creator has no contact row is left out. The later
            // joins to subquery1, series, contact addresses and lobs are all left joins. A missing
            // order, series, branch address or lob leaves only its own columns null. The branch
            // alias comes from matching ca.contactaddressid to the order's branchid.
            Select query = new Select("galmeliotransact_invoices i")
                            .Columns(
                                        "subquery.dcid as voucherid",
                                        "subquery.versionguid as versionid",
                                        "subquery.dcno as vouchernumber",
                                        "subquery.dcdate as voucherdate",
                                        "subquery.refdate",
                                        "s.seriesname as vouchertypename",
                                        "ca.aliasname as branchname",
                                        "subquery.dctypeid",
                                        "subquery.dcstatusid",
                                        "l.lobname as costcenter",
                                        "subquery.lastupdateddate",
                                        "subquery.billfromaddressid",
                                        "subquery.billtoaddressid"
                                    )
                            .InnerJoin(
                                        "galmeliotransact_journals j",
                                        Exp.EqColumns("i.invoiceid","j.journalid")
                                      )
                           .RightOuterJoin(
                                            new Select("galmeliotransact_dcs dc")
                                            .Columns("dc.dcid","dc.versionguid","dc.dcno","dc.dcdate","dc.refdate",
                                                    "dc.dctypeid","dc.lastupdateddate","dc.statusid","dc.dcstatusid","dc.seriesid","dc.orderid","dc.billfromaddressid","dc.billtoaddressid")
                                            .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("dc.createdby","c.contactid")),
                                                "subquery",
                                                Exp.EqColumns("i.dcid", "subquery.dcid")
                                          )
                            .LeftOuterJoin(
                                            new Select("galmeliocrm_branches b")
                                            .Columns("o.lobid","o.orderid","o.branchid")
                                            .InnerJoin("galmeliotransact_orders o", Exp.EqColumns("b.branchid","o.branchid")),
                                                "subquery1",
                                                Exp.EqColumns("subquery.orderid", "subquery1.orderid")
                                          )
                            .LeftOuterJoin(
                                            "unibase_Series s", 
                                            Exp.EqColumns("subquery.seriesid", "s.seriesid")
                                          )
                            .LeftOuterJoin(
                                            "galmeliocrm_contactaddress ca",
                                            Exp.EqColumns("ca.contactaddressid", "subquery1.branchid")
                                          )
                            .LeftOuterJoin(
                                            "galmeliocmn_lobs l", Exp.EqColumns("subquery1.lobid", "l.lobid")
                                        );
            // RefNo, addresses and the inventory lists are not selected here and keep
            // their defaults unless set elsewhere. The subquery selects the challan's dcstatusid.
            return query;
        }

        public Dc()
        {
        }
    }

}
