/*
 * Assembles invoice headers. GetQuery starts from invoices and takes number, date, series and
 * version from the journal whose journalid equals the invoice id. The party comes from the contact
 * named by organizationid and from that contact's ledger, the branch from the contact address
 * matching the journal's branchid, and the cost center from the lobs row. GetDefaultSort orders by
 * VoucherId ascending. BillingAddress, ShipAddress, InventoryEntries and LedgerEntries are not
 * among the query's columns.
 */
using System;
using System.Collections.Generic;
using Galmelio.CRM.Places.Infos;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
    [Serializable]
    public class Invoice : BaseInfo, IInfo
    {
        //Foreign Keys
        public long VoucherId { get; set; }
        public string VersionId { get; set; }
        //Other fields
        public string VoucherNumber { get; set; }
        public DateTime VoucherDate { get; set; }
        public DateTime RefDate { get; set; }
        public string PartyName { get; set; }
        public string PartyLedgerName { get; set; }
        public string VoucherTypeName { get; set; }
        public string RefNo { get; set; }
        public string CostCenter { get; set; }
        public string BranchName { get; set; }
        public string Narration { get; set; }
        /// <summary>
        /// These three ids are read as plain columns; the matching Address objects are separate
        /// properties that the query does not fill.
        /// </summary>
        public long BillFromAddressId { get; set; }
        public long BillToAddressId { get; set; }
        public long ShipToAddressId { get; set; }
        public int InvoiceTypeId { get; set; }
        public string InvoiceTypeName { get; set; }
        public Address BillingAddress { get; set; }
        public Address ShipAddress { get; set; }
        public List<InventoryEntry> InventoryEntries { get; set; }
        public List<LedgerEntry> LedgerEntries { get; set; }

        //Helpers
        public string __TableName { get { return String.Empty; } }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
            sl.Add(new Unibase.Data.Sorting.Sort("VoucherId", Unibase.Data.Enums.SortOrder.Asc));
            return sl;
        }

        public override Unibase.Data.Sql.Select GetQuery()
        {
            // Unqualified names such as refdate, refno and the address ids are resolved against
            // whichever joined table holds them. j.lastupdateddate is selected even though this
            // class has no matching property.
            string[] keys = new string[]{
                "invoiceid as voucherid",
                "j.versionguid as versionid",
                "j.journalno as vouchernumber",
                "j.journaldate as voucherdate",
                "refdate",
                "c.contactname as partyname",
                "l.ledgername as partyledgername",
                "s.seriesname as vouchertypename",
                "refno",
                "lb.lobname as costcenter",
                "ca.aliasname as branchname",
                "i.systemnotes as narration",
                "billfromaddressid",
                "billtoaddressid",
                "shiptoaddressid",
                "i.invoicetypeid",
                "j.lastupdateddate",
                "invoicetypename",
                
            };

            // The inner joins drop any invoice that lacks a journal, contact, contact ledger,
            // invoice type or branch address. Series and lobs are left outer, so VoucherTypeName
            // or CostCenter is null when that row is missing. A contact with more than one ledger
            // yields one row per ledger.
            return new Unibase.Data.Sql.Select("galmeliotransact_invoices i")
                .Columns(keys)
                .InnerJoin("galmeliotransact_journals j", Unibase.Data.Expressions.Exp.EqColumns("i.invoiceid", "j.journalid"))
                .InnerJoin("galmeliocrm_contacts c", Unibase.Data.Expressions.Exp.EqColumns("i.organizationid", "c.contactid"))
                .InnerJoin(" galmeliotransact_ledgers l", Unibase.Data.Expressions.Exp.EqColumns("c.contactid", "l.contactid"))
                .LeftOuterJoin("unibase_series s", Unibase.Data.Expressions.Exp.EqColumns("j.seriesid", "s.seriesid"))
                .InnerJoin("galmeliotransact_invoicetypes it", Unibase.Data.Expressions.Exp.EqColumns("i.invoicetypeid", "it.invoicetypeid"))
                .InnerJoin("galmeliocrm_contactaddress ca", Unibase.Data.Expressions.Exp.EqColumns("ca.contactaddressid", "j.branchid"))
                .LeftOuterJoin("galmeliocmn_lobs lb", Unibase.Data.Expressions.Exp.EqColumns("i.lobid", "lb.lobid"));
        }

        /// <summary>
        /// LastUpdatedDate has no C# property here, but its name matches the selected
        /// j.lastupdateddate column.
        /// </summary>
        public new enum Property
        {
            InvoiceTypeName,
            CostCenter,
            BranchName,
            VoucherTypeName,
            LastUpdatedDate
        }
    }
}
