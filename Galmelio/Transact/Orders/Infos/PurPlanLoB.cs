/*
 * Reads purchase-planning settings that tie a line of business and a vendor to lead time,
 * lead-time deviation and service level, giving one result row for each branch id listed in a
 * setting. GetQuery builds the select from the settings table, splits the stored branch id list
 * through a subquery, and attaches vendor, line-of-business and branch names. GetDefaultSort
 * orders rows by setting id. The class holds no state beyond its settable properties.
 */
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;

// ReSharper disable once CheckNamespace
namespace Galmelio.Transact.Orders.Infos
{
    public class PurPlanLoB : BaseInfo, IInfo
    {
        public long LobId { get; set; }

        /// <summary>
        /// Pipe-separated branch ids as stored on the setting, such as '3|7'; BranchId carries one
        /// of them per result row.
        /// </summary>
        public string BranchIds { get; set; }

        public long BranchId { get; set; }

        public long PurPlanLobSettingId { get; set; }

        public long VendorId { get; set; }

        public string VendorName { get; set; }

        public string BranchName { get; set; }

        public decimal LeadTime { get; set; }

        public decimal SDLeadTime { get; set; }

        public decimal ServiceLevel { get; set; }

        public string __TableName => "Vw_GalmelioTransact_PurPlanLobSettingsInfo";

        public SortList GetDefaultSort()
        {
            var sort = new SortList();

            sort.Add(new Sort("PurPlanLobSettingId"));

            return sort;
        }

        public override Select GetQuery()
        {
            // The CASE shows 'All' for branch id 0 only when a branches row and a contact address
            // row with id 0 both exist, because the later inner join on the address needs
            // b.branchid to match.
            var columns = new[]
            {
                "CASE WHEN b.branchid = 0 THEN 'All'::character varying ELSE ca.aliasname END AS branchname",
                "c.contactname AS vendorname",
                "l.lobname",
                "pp.branchid AS branchid",
                "p.createdby",
                "p.servicelevel",
                "p.sdleadtime",
                "p.leadtime",
                "p.branchids",
                "p.lobid",
                "p.vendorid",
                "p.purplanlobsettingid",
                "p.tenantid",
                "p.versionguid",
                "p.statusid",
                "p.createddate",
                "p.lastupdateddate",
                "p.lastupdatedby",
                "p.latid",
                "p.lngid",
                "p.ownerid",
                "p.remoteid",
                "p.sourceid",
                "p.ipaddress",
                "p.deviceid",
                "p.installedappid"
            };

            // The pp subquery splits branchids, so each branch can be joined to its name. The
            // left join on branches is followed by an inner join on contact address, so a branch
            // id that has no address row drops out.
            var qry = new Select(@"galmeliotransact_purplanlobsettings p")
            .Columns(columns)
            .InnerJoin("(select unnest(string_to_array(branchids, '|'::text))::bigint as branchid, purplanlobsettingid from galmeliotransact_purplanlobsettings) pp", Exp.EqColumns("p.purplanlobsettingid", "pp.purplanlobsettingid"))
            .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("p.lobid", "l.lobid"))
            .LeftOuterJoin("galmeliocrm_contacts c", Exp.EqColumns("c.contactid", "p.vendorid"))
            .LeftOuterJoin("galmeliocrm_branches b", Exp.EqColumns("pp.branchid", "b.branchid"))
            .InnerJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "b.branchid"));

            // Each segment of branchids must be a whole number. With '3|7' one setting yields two
            // rows, one for branch 3 and one for branch 7. An empty segment, as in '3||7', makes
            // the bigint cast fail for the whole query.
            return qry;
        }

        /// <summary>
        /// Property names of this class kept as enum members, so they can be referred to without
        /// string literals.
        /// </summary>
        public enum Property
        {
            LobId,
            PurPlanLobSettingId,
            BranchIds,
            VendorId,
            BranchId,
            ContactId // OrderManager
        }
    }
}
