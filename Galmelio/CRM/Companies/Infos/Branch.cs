/*
 * Describes one branch as a flat record and supplies the SQL that fills it. GetQuery starts from
 * galmeliocrm_branches. It joins the branch's own contact-address row, then that address's city,
 * district, state and country chain, the company, and the company's contact row. It then
 * optionally joins the series, the currency and the default-warehouse rows. GetDefaultSort orders
 * by the branchname alias that the query defines, so the two must change together. The branch's
 * name, address, coordinates and audit columns come from the contact-address row whose id equals
 * the branch id, not from the branch table.
 */
using System;
using System.Diagnostics;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;


namespace Galmelio.CRM.Companies.Infos
{
    public class Branch : BaseInfo, IInfo
    {

        /// <summary>
        /// Read from galmeliocrm_contactaddress.aliasname through the branchname alias, not from
        /// the branch table.
        /// </summary>
        public string BranchName { get; set; }

        public long BranchId { get; set; }

        /// <summary>
        /// Branch-level default, distinct from CurrencyId, which the query takes from the company's
        /// contact row.
        /// </summary>
        public long DefaultCurrencyId { get; set; }

        public string ShortCode { get; set; }

        public long DefaultLanguageId { get; set; }

        public long TimezoneOffset { get; set; }      

        public string AddressName { get; set; }

        public string AddressLine1 { get; set; }

        public string AddressLine2 { get; set; }

        /// <summary>
        /// Held as text, like AddrLgtd, and copied from the contact address's addrlatd and addrlgtd
        /// columns; the query also returns separate latid and lngid columns.
        /// </summary>
        public string AddrLatd { get; set; }

        public string AddrLgtd { get; set; }

        public string CityName { get; set; }

        public string StateName { get; set; }

        public long CityId { get; set; }
        public string DistrictName { get; set; }

        public string Landmark { get; set; }

        public string ZipCode { get; set; }

        public string GstNo { get; set; }

        public long CompanyId { get; set; }

        public string CompanyName { get; set; }

        public int BranchTypeId { get; set; }

        /// <summary>
        /// Id of a contact address. The query joins it as defaultwr to get DefaultWarehouseName,
        /// then uses that same address id as a branch id (defaultbr) to get
        /// DefaultWarehouseShortCode.
        /// </summary>
        public long DefaultWarehouseId { get; set; }

        public string LanguageName { get; set; }

        public string TimeZoneName { get; set; }

        public string CurrencyName { get; set; }

        public string DefaultWarehouseName { get; set; }

        public string DefaultWarehouseShortCode { get; set; }

        public bool IsLocationCapture { get; set; }

        public long SeriesId { get; set; }

        public string SeriesName { get; set; }

        public string ImageUrl { get; set; }

        /// <summary>
        /// RoundOff and CurrencyId both come from galmeliocrm_contacts, joined on contactid equal
        /// to the company id.
        /// </summary>
        public int RoundOff { get; set; }

        public long CurrencyId { get; set; }

        /// <summary>
        /// Taken from galmeliocrm_companies.statusid, so it reflects the company, while the plain
        /// statusid column of the query belongs to the branch.
        /// </summary>
        public int CompanyStatusId { get; set; }
        public string CurrencyShortCode { get; set; }
        
        public string CompanyShortCode { get; set; }

        /// <summary>
        /// The company row's versionguid; the plain versionguid column of the query belongs to the
        /// contact address.
        /// </summary>
        public string CompanyVersionGuId { get; set; }

        [DebuggerNonUserCode]
        public string __TableName
        {
            get
            {
                // Named after a view, but GetQuery builds the joins itself from
                // galmeliocrm_branches.
                return "vw_Galmelio_BranchInfo";
            }
        }

        /// <summary>
        /// Member names include TenantId, StatusId, OwnerId and VersionGuid, which exist as query
        /// columns though this class declares no property for them.
        /// </summary>
        [Serializable]
        public enum Property
        {
            BranchId,
            DefaultCurrencyId,
            ShortCode,
            DefaultLanguageId,
            CompanyId,
            TimezoneOffset,
            TenantId,
            BranchName,
            BranchTypeId,
            OwnerId,
            VersionGuid,
            SeriesId,
            SeriesName,
            StateName,
            Landmark,
            GstNo,
            ImageUrl,
            StatusId,
            LastUpdatedDate,
            IsActive
        }

        /// <summary>
        /// Sorts on branchname, the alias GetQuery gives to contactaddress.aliasname; renaming that
        /// alias would leave the sort pointing at no column.
        /// </summary>
        [DebuggerNonUserCode]
        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            sort.Add(new Sort("branchname", SortOrder.Asc));
            return sort;
        }

        [DebuggerNonUserCode]
        public override Select GetQuery()
        {
            // Several contact-address columns (versionguid, createddate, ownerid and the like)
            // appear in the result as if they were the branch's own, and branchid appears a second
            // time as pk_id. The CASE turns branchtypeid 1 into 'Warehouse' and 2 into 'Branch';
            // any other value, say 3, gives 'Warehouse/Branch'.
            string[] columns = {"galmeliocrm_branches.branchid",
            "galmeliocrm_companies.companyname",
            "galmeliocrm_companies.versionguid as companyversionguid",
            "galmeliocrm_companies.statusid as companystatusid",
            "galmeliocrm_branches.companyid",
             "galmeliocrm_branches.shortcode",
             "galmeliocrm_branches.timezoneoffset",
             "galmeliocrm_branches.defaultlanguageid",
             "galmeliocrm_branches.defaultcurrencyid",                     
             "galmeliocrm_cities.cityname",
			 "galmeliocrm_branches.defaultwarehouseid",
             "galmeliocrm_districts.districtname",             
             "galmeliocrm_contactaddress.cityid",
              "galmeliocrm_contactaddress.versionguid",
              "galmeliocrm_contactaddress.createddate",
              "galmeliocrm_contactaddress.createdby",
              "galmeliocrm_contactaddress.lastupdateddate",
              "galmeliocrm_contactaddress.lastupdatedby",
              "galmeliocrm_contactaddress.latid",
              "galmeliocrm_contactaddress.lngid",
              "galmeliocrm_contactaddress.sourceid",
              "galmeliocrm_contactaddress.ownerid",
              "galmeliocrm_contactaddress.remoteid",
              "galmeliocrm_contactaddress.addressname",
              "galmeliocrm_contactaddress.addressline1",
              "galmeliocrm_contactaddress.addressline2",
              "galmeliocrm_contactaddress.addrlatd",
              "galmeliocrm_contactaddress.addrlgtd",
              "galmeliocrm_contactaddress.zipcode",
              "galmeliocrm_contactaddress.contactid",
              "galmeliocrm_contactaddress.aliasname AS branchname",
              " galmeliocrm_branches.branchtypeid",
              "galmeliocrm_branches.tenantid",
              "galmeliocrm_states.stateid",
              "galmeliocrm_states.statename",
              "galmeliocrm_countries.countryid",
              "galmeliocrm_countries.countryname",
              "galmeliocrm_branches.statusid",
              "galmeliocrm_companies.shortcode AS companyshortcode",                                   
              "galmeliocrm_contactaddress.gstno",
              "CASE WHEN galmeliocrm_branches.branchtypeid = 1 THEN 'Warehouse'::text WHEN galmeliocrm_branches.branchtypeid = 2 THEN 'Branch'::text ELSE 'Warehouse/Branch'::text END AS branchtypename",
              "defaultwr.aliasname as defaultwarehousename",
              "defaultbr.shortcode as defaultwarehouseshortcode",
              "galmeliocrm_branches.islocationcapture",
              "galmeliocrm_branches.seriesid",
              " unibase_series.seriesname",
              " galmeliocrm_contactaddress.landmark",
              "galmeliocrm_districts.districtid",
              "galmeliocrm_branches.branchid AS pk_id",
              "galmeliocrm_companies.imageurl",
              "galmeliocrm_contacts.roundoff",
              "galmeliocrm_contacts.currencyid",
              "unibase_currency.currencyname",
              "unibase_currency.shortcode As currencyshortcode"
            };
            // The inner joins require each branch to have a contact address with city, district,
            // state and country, plus a company and a contact row whose id equals that company id;
            // a branch lacking any of these drops out. The left joins keep the branch when series,
            // default warehouse or currency is absent, leaving those columns null. defaultbr is
            // matched on defaultwr.contactaddressid, so it finds a row only when the
            // default-warehouse address exists.
            return new Select("galmeliocrm_branches")
                .Columns(columns)
                .InnerJoin("galmeliocrm_contactaddress", Exp.EqColumns("galmeliocrm_contactaddress.contactaddressid", "galmeliocrm_branches.branchid"))
                .InnerJoin("galmeliocrm_cities", Exp.EqColumns("galmeliocrm_contactaddress.cityid", "galmeliocrm_cities.cityid"))
                .InnerJoin("galmeliocrm_districts", Exp.EqColumns("galmeliocrm_districts.districtid", "galmeliocrm_cities.districtid"))
                .InnerJoin("galmeliocrm_states", Exp.EqColumns("galmeliocrm_districts.stateid"  , "galmeliocrm_states.stateid"))
                .InnerJoin("galmeliocrm_countries", Exp.EqColumns("galmeliocrm_states.countryid", "galmeliocrm_countries.countryid"))
                 .InnerJoin("galmeliocrm_companies", Exp.EqColumns("galmeliocrm_branches.companyid", "galmeliocrm_companies.companyid"))
                 .InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "galmeliocrm_companies.companyid"))
            .LeftOuterJoin("unibase_series", Exp.EqColumns("galmeliocrm_branches.seriesid", "unibase_series.seriesid"))
              .LeftOuterJoin("galmeliocrm_contactaddress defaultwr", Exp.EqColumns("defaultwr.contactaddressid", "galmeliocrm_branches.defaultwarehouseid"))
            .LeftOuterJoin("galmeliocrm_branches defaultbr", Exp.EqColumns("defaultwr.contactaddressid", "defaultbr.branchid"))
            .LeftOuterJoin("unibase_currency", Exp.EqColumns("unibase_currency.currencyid", "galmeliocrm_contacts.currencyid"));
        }
    }
}
