/*
 * Reads shipment rows from GalmelioTransact_logistics and widens each with display data from
 * neighbouring tables. GetQuery joins the lead both as a contact and as a lead, and treats the
 * from address as a branch to get its phone and company. It also joins the to address, stage, city
 * and item, every join left outer. Stored shipment sizes sit beside the item's catalogue sizes,
 * and rows sort by ascending logisticid.
 */
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;


namespace Galmelio.Transact.Inventory.Infos
{
    /// <summary>
    /// Shipment record between two addresses for a lead, with item size and weight and address
    /// details for display.
    /// </summary>
    public class Logistics : BaseInfo, IInfo
    {
        public string Code { get; set; }
        public long ItemId { get; set; }
        public long LogisticId { get; set; }
        /// <summary>
        /// GetQuery matches this against both contactid and leadid, so the same number is used as a
        /// contact id and as a lead id.
        /// </summary>
        public long LeadId { get; set; }
        /// <summary>
        /// The address whose contactaddressid equals this id is also joined as a branch by the same
        /// number, which supplies FromPhoneNumber and CompanyName; when no branch has that id, both
        /// come back null.
        /// </summary>
        public long FromAddressId { get; set; }
        public long ToAddressId { get; set; }
        public decimal Distance { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>
        /// GetQuery selects no column for ItemId, LeadId, ToAddressId, Price, Height, Length,
        /// Weight, ReferenceId, Amount, Width, ModeType or sellerAddressId.
        /// </summary>
        public decimal Price { get; set; }
        public decimal Height { get; set; }
        public decimal Length { get; set; }
        public decimal Weight { get; set; }
        public long ReferenceId { get; set; }
        public decimal Amount { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Width { get; set; }
        public int OrderType { get; set; }
        public string ContactName { get; set; }
        public string ItemName { get; set; }
        public string FromAddressName { get; set; }
        public string ToAddressName { get; set; }
        public string ToAddressLine1 { get; set; }
        public string ToAddressLine2 { get; set; }
        public string ToLandMark { get; set; }
        public string FromAddressLine1 { get; set; }
        public string FromAddressLine2 { get; set; }
        public string FromLandMark { get; set; }
        /// <summary>
        /// Uses the to address's city first and the city from the lead's cityid1 otherwise.
        /// </summary>
        public string CityName { get; set; }
        public string ToPincode { get; set; }
        public string FromPincode { get; set; }
        /// <summary>
        /// Read from the shipment's own contactnumber column, with no fallback.
        /// </summary>
        public string ToContactNumber { get; set; }
        public string FromPhoneNumber { get; set; }
        public string SKU { get; set; }
        public string ModeType { get; set; }
        public int sellerAddressId { get; set; }
        /// <summary>
        /// ItemLength, ItemWidth, ItemHeight and ItemWeight come from the item joined on lg.itemid
        /// and are null when the shipment has no item; they are separate from the shipment's own
        /// Length, Width, Height and Weight.
        /// </summary>
        public decimal ItemLength { get; set; }
        public decimal ItemWidth { get; set; }
        public decimal ItemHeight { get; set; }
        public decimal ItemWeight { get; set; }

        public string CompanyName { get; set; }
        /// <summary>
        /// Comes from a contact of the organization whose id equals the lead's contact id; since an
        /// organization can have several orgcontacts rows, the left joins repeat the shipment once
        /// per such contact.
        /// </summary>
        public string ContactPersonName { get; set; }
        public string __TableName
        {
            get { return "GalmelioTransact_logistics"; }
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // Sorted on the raw column name rather than a Property member.
            sortList.Add(new Sort("logisticid", Unibase.Data.Enums.SortOrder.ASC));
            return sortList;
        }
        public override Select GetQuery()
        {

            // Each coalesce prefers the linked contact, address or city and falls back to the
            // lead's own fields, so a shipment whose toaddressid has no matching address still
            // shows the lead's name, lines, landmark, pincode and city. frompincode falls back to
            // an empty string. lg.code appears twice in this list.
            string[] columns = { "lg.fromaddressid,coalesce (ct.contactname,led.organizationname)as contactname,coalesce(c_orgc.contactname,contactpersonname) as contactpersonname,fa.aliasname as fromaddressname,coalesce(ta.addressname,addressname1) as toaddressname,coalesce(ta.addressline1,addressline11) as toaddressline1,coalesce(ta.addressline2,addressline12) as toaddressline2,coalesce(ta.landmark,landmark1) as tolandmark , fa.addressline1 as fromaddressline1,fa.addressline2 as fromaddressline2,fa.landmark as fromlandmark ,bra.phone as fromphonenumber, distance,stagename,logisticid,lg.code,lg.statusid,lg.stageid,lg.versionguid,stg.colorcode as stagecolorcode,stg.shortcode,coalesce(ta.zipcode,led.pincode1) as topincode,coalesce(fa.zipcode,'') as frompincode,lg.contactnumber as tocontactnumber,coalesce( cit.cityname,city.cityname)as cityname,lg.OrderType,it.sku,it.itemname,it.itemweight,it.itemheight,it.itemwidth,it.itemlength,lg.unitprice,lg.Quantity,lg.code,comp.companyname" };


            // All joins are left outer so a shipment appears even when lead, contact, address,
            // stage, series or item is absent; those fields then come back null unless coalesced.
            Select select = new Select("GalmelioTransact_logistics lg")
                .Columns(columns)
                .LeftOuterJoin("galmeliocrm_contacts ct", Exp.EqColumns("ct.contactid", "lg.leadid"))
                .LeftOuterJoin("galmeliocrm_organizations org", Exp.EqColumns("org.organizationid", "ct.contactid"))
                .LeftOuterJoin("galmeliocrm_orgcontacts orgc", Exp.EqColumns("org.organizationid", "orgc.orgid"))
                .LeftOuterJoin("galmeliocrm_contacts c_orgc", Exp.EqColumns("c_orgc.contactid", "orgc.orgcontactid"))
                .LeftOuterJoin("galmeliocrm_contactaddress fa", Exp.EqColumns("fa.contactaddressid", "lg.fromaddressid"))
                .LeftOuterJoin("galmeliocrm_branches bra", Exp.EqColumns("bra.branchid", "fa.contactaddressid"))
                .LeftOuterJoin("galmeliocrm_companies comp", Exp.EqColumns("bra.companyid", "comp.companyid"))
                .LeftOuterJoin("galmeliocrm_contactaddress ta", Exp.EqColumns("ta.contactaddressid", "lg.toaddressid"))
                .LeftOuterJoin("unibase_stages stg", Exp.EqColumns("stg.stageid", "lg.stageid"))
                .LeftOuterJoin("unibase_Series se", Exp.EqColumns("se.seriesid", "lg.seriesid"))
                .LeftOuterJoin("unibase_stagestatus st", Exp.EqColumns("st.stagestatusid", "stg.stagestatusid"))
                .LeftOuterJoin("galmeliocrm_cities cit", Exp.EqColumns("cit.cityid", "ta.cityid"))
                .LeftOuterJoin("galmeliocrm_leads led", Exp.EqColumns("led.leadid", "lg.leadid"))
                .LeftOuterJoin("galmeliocrm_cities city", Exp.EqColumns("city.cityid", "led.cityid1"))
                .LeftOuterJoin("galmeliotransact_items it", Exp.EqColumns("it.itemid", "lg.itemid"));

            return select;
        }


        /// <summary>
        /// Lists only two columns, LogisticId and ItemId.
        /// </summary>
        public enum Property
        {
            LogisticId,
            ItemId,

        }
    }
}
