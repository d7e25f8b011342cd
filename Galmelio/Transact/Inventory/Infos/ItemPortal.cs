/*
 * Describes an item's stock settings per branch. GetQuery joins item branches to items and then
 * right-joins branches, so a branch with no item branch row still yields a row. COALESCE fills
 * that row's missing numbers, flags and locations with defaults. GetDefaultSort orders by
 * ItemBranchId.
 */
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Infos
{
    public class ItemPortal : BaseInfo, IInfo
    {
        public long ItemBranchId { get; set; }
        public long ItemId { get; set; }
        public long ItemAliasId { get; set; }
        public long ContactId { get; set; }
        public bool IsManualEntry { get; set; }
        public string ItemName { get; set; }
        public long BranchId { get; set; }
        public string BranchName { get; set; }
        public decimal Avg { get; set; }

        public int MinQty { get; set; }

        public int RoQ { get; set; }
        public string LocationIds { get; set; }
        public long CompanyId { get; set; }
        public string CompanyName { get; set; }

        public string __TableName
        {
            get { return "vw_GalmelioTransact_ItemBranchInfo"; }
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            // No order is passed, so the direction is whatever the Sort default is.
            sortList.Add(new Sort(Property.ItemBranchId.ToString()));
            return sortList;
        }

        /// <summary>
        /// Example: a branch with no item branch row comes back with itembranchid 0, itemid 0,
        /// minqty, avg and roq 0, ismanualentry false and locationids empty. Its itemname stays
        /// null because items is reached only through item branches.
        /// </summary>
        public override Select GetQuery()
        {
            string[] columns = {
                "COALESCE(ib.itembranchid, 0) as itembranchid", "COALESCE(ib.itemid, 0::bigint) AS itemid", "i.itemname", "COALESCE(ib.minqty, 0) as minqty", "COALESCE(ib.avg, 0) as avg", "COALESCE(ib.roq, 0) as roq", "COALESCE(ib.ismanualentry, false) AS ismanualentry", "COALESCE(ib.locationids, ''::bpchar::text) AS locationids", "b.shortcode", "ca.aliasname as branchname", "b.tenantid", "b.branchid", "COALESCE(ib.itemaliasid, 0) as itemaliasid",




            };

            // The last inner join keeps only branches whose branchid matches a contactaddressid,
            // and that address's aliasname is returned as branchname.
            Select select = new Select("galmeliotransact_itembranches ib")
                .Columns(columns)
                .InnerJoin("galmeliotransact_items i", Exp.EqColumns("ib.itemid", "i.itemid"))
                .RightOuterJoin("galmeliocrm_branches b", Exp.EqColumns("ib.branchid", "b.branchid"))
                                .InnerJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "b.branchid"));

            return select;
        }

        public enum Property
        {
            ItemBranchId,
            ItemId,
            ItemName,
            BranchId,
            BranchName,
            Avg,
            MinQty,
            RoQ,
            LocationIds,
            ContactId,
            ItemAliasId,
            ITEMID, BRANCHID // ItemManager names the columns in capitals
        }
    }
}
