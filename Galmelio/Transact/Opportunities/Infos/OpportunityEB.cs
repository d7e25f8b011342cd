/*
 * Read model for EB rows attached to orders, invoices and opportunities. Each row holds a contact,
 * item, volume and fill type. GetQuery selects from galmeliotransact_eb, with left joins to
 * contacts for the EB name and to items for item name and SKU, and GetDefaultSort orders by EB id.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Opportunities.Infos
{
    public class OpportunityEB : BaseInfo, IInfo
    {
        public enum Property
        {
            EBId,
            OrderId,
            EBContactId,
            EBName,
            Volume,
            ItemId,
            InvoiceId,
            FillType,
            Notes,
            ItemName,
            SKU,
            ContactName,
            StatusId,
            OpportunityId
        }

        public long EBId { get; set; }
        public long OrderId { get; set; }
        public long EBContactId { get; set; }
        public string EBName { get; set; }
        public decimal Volume { get; set; }
        public long ItemId { get; set; }
        public long InvoiceId { get; set; }
        public int FillType { get; set; }
        public string ItemName { get; set; }
        public string SKU { get; set; }
        public string Notes { get; set; }
        public long OrganizationId { get; set; }
        public string ContactName { get; set; }
        public long InstalledAppId { get; set; }
        public int StatusId { get; set; }
        public long OpportunityId { get; set; }
        public string __TableName
        {
            // Returns the base table name, unlike the view names used by the neighbouring info
            // classes.
            get { return "GalmelioTransact_EB"; }
        }
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // The sort column is written as the literal "EbId" rather than taken from the Property
            // enum.
            sortList.Add(new Sort("EbId"));
            return sortList;
        }

        public override Select GetQuery()
        {
            // The whole column list is one string handed over as a single entry. An EbContactid of
            // -1 gives EBName 'NA'. Any other id takes the joined contact's name, which is null
            // when no contact matches.
            string[] columns = new string[] { @"Eb.EBId,Eb.EBContactId,case when EbContactid=-1 then 'NA' else contacts.ContactName end as EBName,Eb.ItemId,ItemName,SKU,eb.volume,eb.FillType,eb.invoiceid,eb.orderid,eb.Notes,eb.opportunityid" };
            Select select = new Select("galmeliotransact_eb Eb")
                .Columns(columns)
                .LeftOuterJoin("galmeliocrm_contacts contacts", Exp.EqColumns("eb.ebcontactid", "contacts.contactid"))
                .LeftOuterJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_items.itemid", "eb.itemid"));
            return select;

        }
    }
}
