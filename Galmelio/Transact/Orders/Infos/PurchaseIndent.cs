/*
 * Reads purchase indents together with the issuing company, the ship-from address of the indent's
 * branch and the workflow stage. GetQuery and PrintQuery share one join chain from the indent
 * through company, branch, contact address, city, district and state, plus stage and stage status.
 * PrintQuery also adds branch contact details and a logo found through the creating user's theme.
 * Since nearly every join is inner, an indent appears only when each of those linked rows exists.
 * GetDefaultSort orders by indent id.
 */
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System;
using System.ComponentModel.DataAnnotations;

// ReSharper disable once CheckNamespace
namespace Galmelio.Transact.Orders.Infos
{
    public class PurchaseIndent : BaseInfo, IInfo
    {
        public long PurchaseIndentId { get; set; }

        public long CompanyId { get; set; }

        public string RefNo { get; set; }

        public System.DateTime PurchaseIndentDate { get; set; }

        public System.DateTime DeliveryDate { get; set; }

        public string Priority { get; set; }

        public string CompanyName { get; set; }

        public string ShipFromAddressName { get; set; }

        public string ShipFromAddressLine1 { get; set; }

        public string ShipFromAddressLine2 { get; set; }

        public string ShipFromCityName { get; set; }

        public string ShipFromStateName { get; set; }

        public string ShipFromGSTNo { get; set; }

        public string ShipFromZipCode { get; set; }

        public string IndentNo { get; set; }

        public long InstalledAppId { get; set; }

        public long BranchId { get; set; }

        public long TemplateId { get; set; }

        public string VersionGuid { get; set; }

        public string __TableName => "galmeliotransact_purchaseindent";

        public override Select GetQuery()
        {
            // Columns without a table prefix, such as stagename, companyname and zipcode, depend
            // on that name existing in exactly one joined table; the same column in a second
            // joined table would make PostgreSQL reject the query as ambiguous.
            var columns = new[]
            {
                "pi.purchaseindentid",
                "pi.companyid",
                "pi.branchid",
                "pi.stageid",
                "stagename",
                "pi.refno",
                "pi.templateid",
                "pi.purchaseindentdate",
                "pi.createdby",
                "pi.tenantid",
                "pi.versionguid",
                "pi.statusid",
                "pi.createddate",
                "pi.lastupdateddate",
                "pi.lastupdatedby",
                "pi.deliverydate",
                "pi.priority",
                "pi.indentno",
                "pi.installedappid",
                "companyname",
                "ca.addressname as shipfromaddressname",
                "ca.addressline1 as shipfromaddressline1",
                "ca.addressline2 as shipfromaddressline2",
                "ct.cityname as shipfromcityname",
                "st.statename as shipfromstatename",
                "case when (sfa_gst.gstinno = '' or sfa_gst.gstinno is null) then 'UnRegistered' else sfa_gst.gstinno end as shipfromgstno",
                "zipcode as shipfromzipcode"
            };

            // The branch join checks both company id and branch id, so an indent whose branch id
            // belongs to another company is left out. The branch's address row is the one whose
            // contact address id equals the branch id. The GST join is the only outer one here, so
            // a missing GST row still returns the indent, and the CASE then reports
            // 'UnRegistered', just as it does for an empty gstinno. The stage status join adds no
            // named column but still requires a status row for the stage.
            var qry = new Select("galmeliotransact_purchaseindent pi")
            .Columns(columns)
            .InnerJoin("galmeliocrm_companies cmp", Exp.EqColumns("cmp.companyid", "pi.companyid"))
            .InnerJoin("galmeliocrm_branches br", Exp.EqColumns("br.companyid", "cmp.companyid") & Exp.EqColumns("br.branchid", "pi.branchid"))
            .InnerJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "br.branchid"))
            .InnerJoin("galmeliocrm_cities ct", Exp.EqColumns("ct.cityid", "ca.cityid"))
            .InnerJoin("galmeliocrm_districts dst", Exp.EqColumns("dst.districtid", "ct.districtid"))
            .InnerJoin("galmeliocrm_states st", Exp.EqColumns("st.stateid", "dst.stateid"))
            .LeftOuterJoin("galmeliocrm_gstindetails sfa_gst", Exp.EqColumns("ca.gstindetailid", "sfa_gst.gstindetailid"))
            .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "pi.stageid"))
            .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"));

            return qry;
        }

        /// <summary>
        /// Builds the same rows as GetQuery for printing, without branchid, templateid and
        /// indentno, and with branding and branch contact columns added.
        /// </summary>
        public Select PrintQuery()
        {
            // Branch email and phone fall back to an empty string, and the logo falls back to a
            // fixed default image address. companyimageurl has no fallback and can be null.
            var columns = new[]
            {
                "pi.purchaseindentid",
                "pi.companyid",
                "pi.stageid",
                "stagename",
                "pi.refno",
                "pi.purchaseindentdate",
                "pi.createdby",
                "pi.tenantid",
                "pi.versionguid",
                "pi.statusid",
                "pi.createddate",
                "pi.lastupdateddate",
                "pi.lastupdatedby",
                "pi.deliverydate",
                "pi.priority",
                "pi.installedappid",
                "companyname",
                "ca.addressname as shipfromaddressname",
                "ca.addressline1 as shipfromaddressline1",
                "ca.addressline2 as shipfromaddressline2",
                "ct.cityname as  shipfromcityname",
                "st.statename as shipfromstatename",
                "case when (sfa_gst.gstinno = '' or sfa_gst.gstinno is null) then 'UnRegistered' else sfa_gst.gstinno end as shipfromgstno",
                "zipcode as shipfromzipcode",
                "COALESCE(ls.logoimageurl,'https://logo-host.example/images/logo.svg') as logoimageurl",
                "cmp.imageurl as companyimageurl",
                "coalesce(br.email, '') as branch_emailaddress",
                "coalesce(br.phone, '') as branch_phonenumber"
            };

            // The last three joins run from the creating user to the user's theme and then to its
            // layout settings. Because they are outer joins, a missing user, theme or layout only
            // leaves the logo null, which COALESCE then fills; they never remove an indent from
            // the print result.
            var qry = new Select("galmeliotransact_purchaseindent pi")
            .Columns(columns)
            .InnerJoin("galmeliocrm_companies cmp", Exp.EqColumns("cmp.companyid", "pi.companyid"))
            .InnerJoin("galmeliocrm_branches br", Exp.EqColumns("br.companyid", "cmp.companyid") & Exp.EqColumns("br.branchid", "pi.branchid"))
            .InnerJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "br.branchid"))
            .InnerJoin("galmeliocrm_cities ct", Exp.EqColumns("ct.cityid", "ca.cityid"))
            .InnerJoin("galmeliocrm_districts dst", Exp.EqColumns("dst.districtid", "ct.districtid"))
            .InnerJoin("galmeliocrm_states st", Exp.EqColumns("st.stateid", "dst.stateid"))
            .LeftOuterJoin("galmeliocrm_gstindetails sfa_gst", Exp.EqColumns("ca.gstindetailid", "sfa_gst.gstindetailid"))
            .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "pi.stageid"))
            .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
            .LeftOuterJoin("unibasecmn_users u", Exp.EqColumns("pi.createdby", "u.userid"))
            .LeftOuterJoin("unibasethemes_themes t", Exp.EqColumns("u.themeid", "t.themeid"))
            .LeftOuterJoin("unibasethemes_layoutsettings ls", Exp.EqColumns("ls.layoutid", "t.layoutid"));

            return qry;
        }

        public SortList GetDefaultSort()
        {
            var sort = new SortList();

            sort.Add(new Sort("PurchaseindentId"));

            return sort;
		}

        /// <summary>
        /// Property-name constants for this class. StageId and TenantId are returned by the query,
        /// although the class declares no property for them.
        /// </summary>
        public enum Property
        {
            PurchaseIndentId,
            CompanyId,
            StageId,
            TenantId,
            VersionGuid
        }
    }
}
