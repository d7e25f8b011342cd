/*
 * Reads each invoice as one flat voucher row, joined to its journal, party, invoice type, branch
 * address, stage status, linked challan, bill-to GSTIN, payment term and e-invoice record. The
 * column aliases line up with the property names. GetQuery builds the select and GetDefaultSort
 * orders the rows by voucher id. __TableName is empty, so instances are only read through the
 * query and never written to a table. The nested addresses, inventory entries and ledger entries
 * are not part of the select and stay at their defaults unless they are filled elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

using Galmelio.CRM.Places.Infos;
namespace Galmelio.Transact.Integrations.Infos
{
    /// <summary>
    /// Read-only view of a sales or purchase invoice as a voucher, with party, branch, cost centre,
    /// e-invoice and payment-term data.
    /// </summary>
    [Serializable]
    public class Invoice:BaseInfo, IInfo
    {
        /// <summary>
        /// VoucherId and InvoiceId are both read from i.invoiceid, so they always hold the same
        /// value on a row.
        /// </summary>
        public long VoucherId { get; set; }
        public string VersionId { get; set; }

        // Voucher Summary
        public string VoucherNumber { get; set; }
        /// <summary>
        /// VoucherDate and RefDate come from the journal row, that is journaldate and refdate, and
        /// not from the invoice.
        /// </summary>
        public DateTime VoucherDate { get; set; }
        public DateTime RefDate { get; set; }
        public string PartyName { get; set; }
        public string PartyLedgerName { get; set; }
        public string VoucherTypeName { get; set; }
        public string RefNo { get; set; }
        public long LobId { get; set; }
        /// <summary>
        /// CostCenter comes through a left join on the invoice's lob, so it is null when no lob row
        /// matches.
        /// </summary>
        public string CostCenter { get; set; }
        /// <summary>
        /// BranchId is read from the invoice, while BranchName is the alias of the address matched
        /// on the journal's branch id. The two follow different columns and can disagree.
        /// </summary>
        public long BranchId { get; set; }
        public string BranchName { get; set; }
        public string Narration { get; set; }
        public long BillFromAddressId { get; set; }
        public long BillToAddressId { get; set; }
        public long ShipToAddressId { get; set; }
        public int InvoiceTypeId { get; set; }
        public string InvoiceTypeName { get; set; }
        public string StageStatusName { get; set; }
        /// <summary>
        /// A case on the invoice type fills this. Type 1 takes the ship-from alias of the linked
        /// challan and type 2 takes its ship-to alias. Any other type, or an invoice with no
        /// challan, gives null.
        /// </summary>
        public string Dcbranchname { get; set; }
        /// <summary>
        /// RefStatusId and StageStatusName come from the status of the invoice's stage. Both joins
        /// are inner joins, so an invoice with no stage or no status row returns no rows at all.
        /// </summary>
        public int RefStatusId { get; set; }
        /// <summary>
        /// IRN, IRNACKNO, IRNACKDATE and QrCode each prefer the e-invoice record's value and fall
        /// back to the invoice's own column through coalesce. The choice is made column by column,
        /// so a row can mix values from both sources.
        /// </summary>
        public string IRN { get; set; }
        public string IRNACKNO { get; set; }
        public string QrCode { get; set; }
        /// <summary>
        /// Only BillToGSTNo is selected. It is the GSTIN of the bill-to address, and it is null
        /// when that address has no GSTIN detail row.
        /// </summary>
        public string ShipToGSTNo { get; set; }
        public string ShipFromGSTNo { get; set; }
        public string BillToGSTNo { get; set; }
        public DateTime IRNACKDATE { get; set; }
        /// <summary>
        /// BillingAddress, ShipAddress, InventoryEntries and LedgerEntries are not selected and
        /// stay null unless they are set elsewhere.
        /// </summary>
        public Address BillingAddress { get; set; }
        public Address ShipAddress { get; set; }

        // Child Items
        public List<InventoryEntry> InventoryEntries { get; set; }

        public List<LedgerEntry> LedgerEntries { get; set; }

        public string PaymentTermName { get; set; }
        /// <summary>
        /// The payment term comes through a left join, so an invoice without one reads a null
        /// duedays. That is why DueDays is nullable. PaymentTermName is then null as well.
        /// </summary>
        public int? DueDays { get; set; }
        public decimal AssessableAmount { get; set; }
        public DateTime DueDate { get; set; }
        public long InvoiceId { get; set; }

        /// <summary>
        /// These names are the properties callers can filter or sort on.
        /// </summary>
        public enum Property
        {
            InvoiceTypeName,CostCenter,BranchName,VoucherTypeName,LastUpdatedDate,RefStatusId,VoucherNumber
        }
        /// <summary>
        /// The name is empty because this view has no table behind it; rows come only from
        /// GetQuery.
        /// </summary>
        public String __TableName
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// Sorting on VoucherId puts the several per-entry rows of one invoice next to each other.
        /// Their order within one invoice is not fixed by this sort.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortOrder = new SortList();
            sortOrder.Add(new Sort("VoucherId", Unibase.Data.Enums.SortOrder.Ascending));
            return sortOrder;
        }
        /// <summary>
        /// The journal is joined to all of its entries, so one invoice can return several rows, one
        /// per entry. PartyLedgerName differs between those rows.
        /// </summary>
        public override Select GetQuery()
        {
            // The inner joins on journal, party contact, invoice type, branch address, stage and
            // stage status drop any invoice that is missing one of them. The other joins are left
            // joins and only null out their own columns.
            Select query =
                         new Select("galmeliotransact_invoices i")
                         .Columns(
                                                "i.invoiceid as voucherid",
                                                "i.versionguid as versionid",
                                                "j.journalno as vouchernumber",
                                                "j.journaldate as voucherdate",
                                                "j.refdate",
                                                "c.contactname as partyname",
                                                "l.ledgername as partyledgername",
                                                "s.seriesname as vouchertypename",
                                                "j.refno",
                                                "lb.lobname as costcenter",
                                                "lb.lobid",
                                                "ca.aliasname as branchname",
                                                "i.branchid",
                                                "i.systemnotes as narration",
                                                "i.billfromaddressid",
                                                "i.billtoaddressid",
                                                "i.shiptoaddressid",
                                                "i.invoicetypeid",
                                                "j.lastupdateddate",
                                                "invoicetypename",
                                                "st.stagestatusname",
                                                "st.refstatusid",
                                                "i.dcid",
                                                "dcs.shipfromaddressid",
                                                "case when i.invoicetypeid=1  then shipfrom.aliasname when i.invoicetypeid=2 then shipto.aliasname end as Dcbranchname",
                                                "coalesce(einvoice.irn,i.irn) as irn",
                                                "coalesce(einvoice.ackno,i.ackno) as irnackno",
                                                "coalesce(einvoice.ackdt, i.ackdt) as irnackdate",
                                                "coalesce(einvoice.signedqrcode, i.signedqrcode) as qrcode",
                                                "billtogst.gstinno as billtogstno",
                                                "paymenttermname",
                                                "duedays",
                                                "i.duedate",
                                                "i.assessableamount",
                                                "i.invoiceid"

                                    )
                       .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("i.invoiceid", "j.journalid"))
                       .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("i.organizationid", "c.contactid"))
                       .LeftOuterJoin(" galmeliotransact_journalentries je", Exp.EqColumns("je.journalid", "j.journalid"))
                       .LeftOuterJoin(" galmeliotransact_ledgers l", Exp.EqColumns("je.ledgerid", "l.ledgerid"))

                       .LeftOuterJoin("unibase_series s", Exp.EqColumns("j.seriesid", "s.seriesid"))
                       .InnerJoin("galmeliotransact_invoicetypes it", Exp.EqColumns("i.invoicetypeid", "it.invoicetypeid"))
                       .InnerJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "j.branchid"))
                       .LeftOuterJoin("galmeliocmn_lobs lb", Exp.EqColumns("i.lobid", "lb.lobid"))

                       .InnerJoin("unibase_stages stgs", Exp.EqColumns("stgs.stageid", "i.stageid"))
                       .InnerJoin("unibase_stagestatus st", Exp.EqColumns("stgs.stagestatusid", "st.stagestatusid"))

                       .LeftOuterJoin("galmeliotransact_Dcs dcs", Exp.EqColumns("dcs.dcid", "i.dcid"))
                       .LeftOuterJoin("galmeliocrm_contactaddress shipfrom", Exp.EqColumns("shipfrom.contactaddressid", "dcs.shipfromaddressid"))
                       .LeftOuterJoin("galmeliocrm_contactaddress shipto", Exp.EqColumns("shipto.contactaddressid", "dcs.shiptoaddressid"))
                       .LeftOuterJoin("galmeliocrm_contactaddress billto", Exp.EqColumns("billto.contactaddressid", "i.billtoaddressid"))
                       .LeftOuterJoin("galmeliocrm_gstindetails billtogst", Exp.EqColumns("billtogst.gstindetailid", "billto.gstindetailid"))
                       .LeftOuterJoin("galmeliotransact_paymentterms paymentterms", Exp.EqColumns("paymentterms.paymenttermid", "i.paymenttermid"))
                       .LeftOuterJoin("galmeliotransact_einvoice einvoice", Exp.EqColumns("einvoice.invoiceid", "i.invoiceid"))
                        .Where(!Exp.EqColumns("coalesce(je.contactid,1)","0"));



            // The where clause above removes every entry row whose contact id is 0. A null contact
            // id, as on an invoice with no journal entries, is coalesced to 1 and kept. For
            // example, entries with contact ids 0, 7 and null keep only the 7 and null rows.
            return query;
        }
        public Invoice()
        {
        }
    }

}
