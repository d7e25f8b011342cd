/*
 * Reads RFQ rows for purchase indent items, one result row per RFQ, with item, product,
 * line-of-business, unit and HSN details. GetQuery and PrintQuery both walk from the indent
 * through its company and branch and down the branch address chain to state, then on to the stage,
 * the indent's item lines and the RFQ rows of each line. The address tables contribute no columns;
 * they only keep indents whose branch has a full address chain. GetDefaultSort orders by RFQ id.
 */
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;

// ReSharper disable once CheckNamespace
namespace Galmelio.Transact.Orders.Infos
{
    public class Rfq : BaseInfo, IInfo
    {
        public string SKU { get; set; }

        public long ItemId { get; set; }

        public string ItemName { get; set; }

        /// <summary>
        /// Filled from the RFQ row's qty, not from the indent line's qty.
        /// </summary>
        public decimal Quantity { get; set; }

        public string ProductName { get; set; }

        public string UnitName { get; set; }

        public string HsnCode { get; set; }

        public long PurchaseIndentItemId { get; set; }

        public long PurchaseIndentId { get; set; }

        public long PurchaseIndentRfqId { get; set; }

        public long RefOrderItemId { get; set; }

        public decimal PackSize { get; set; }

        public decimal PackCount { get; set; }

        public long LobId { get; set; }

        public string LobName { get; set; }

        public string __TableName => "vw_GalmelioTransact_RfqInfo";

        public override Select GetQuery()
        {
            // The quantity is taken from the RFQ row. The id columns let each row be traced back
            // to its indent, its item line and the referenced order item.
            var columns = new[]
            {
                "it.itemid",
                "it.sku",
                "it.itemname",
                "it.packsize",
                "it.packcount",
                "it.itemname",
                "pr.lobid",
                "it.description as itemdescription",
                "it.packsize",
                "it.packcount",
                "l.lobname",
                "rfq.qty as quantity",
                "productname",
                "unitname",
                "hsncode",
                "pi.purchaseindentid",
                "pii.purchaseindentitemid",
                "rfq.purchaseindentrfqid",
                "pii.reforderitemid"
            };

            // RFQ rows are matched by item line id, so an item line with three RFQ rows yields
            // three result rows and a line with none yields no row. Here the item is looked up
            // from the indent item line's itemid.
            var qry = new Select("galmeliotransact_purchaseindent pi")
               .Columns(columns)
               .InnerJoin("galmeliocrm_companies cmp", Exp.EqColumns("cmp.companyid", "pi.companyid"))
               .InnerJoin("galmeliocrm_branches br", Exp.EqColumns("br.companyid", "cmp.companyid") & Exp.EqColumns("br.branchid", "pi.branchid"))
               .InnerJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "br.branchid"))
               .InnerJoin("galmeliocrm_cities ct", Exp.EqColumns("ct.cityid", "ca.cityid"))
               .InnerJoin("galmeliocrm_districts dst", Exp.EqColumns("dst.districtid", "ct.districtid"))
               .InnerJoin("galmeliocrm_states st", Exp.EqColumns("st.stateid", "dst.stateid"))
               .InnerJoin("unibase_stages sg", Exp.EqColumns("sg.stageid", "pi.stageid"))
                .InnerJoin("galmeliotransact_purchaseindentitems pii", Exp.EqColumns("pii.purchaseindentid", "pi.purchaseindentid"))
                .InnerJoin("galmeliotransact_purchaseindentrfq rfq", Exp.EqColumns("rfq.purchaseindentitemid", "pii.purchaseindentitemid"))
               .InnerJoin("galmeliotransact_items it", Exp.EqColumns("it.itemid", "pii.itemid"))
               .InnerJoin("galmeliotransact_products pr", Exp.EqColumns("pr.productid", "it.productid"))
               .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("pr.lobid", "l.lobid"))
               .InnerJoin("galmeliotransact_unitofmeasurement uom", Exp.EqColumns("uom.unitid", "pr.unitid"))
               .InnerJoin("galmeliotransact_hsns hsn", Exp.EqColumns("pr.hsnid", "hsn.hsnid"))
               ;

            return qry;
        }

        /// <summary>
        /// Print version of GetQuery, with fewer columns and no line-of-business join.
        /// </summary>
        public Select PrintQuery()
        {
            var columns = new[]
            {
                "sku",
                "itemname",
                "rfq.qty",
                "productname",
                "unitname",
                "hsncode",
                "pi.purchaseindentid",
                "pii.purchaseindentitemid",
                "rfq.purchaseindentrfqid"
            };

            // Here the item is looked up by the RFQ row's own itemid, whereas GetQuery uses the
            // indent line's itemid.
            var qry = new Select("galmeliotransact_purchaseindent pi")
               .Columns(columns)
               .InnerJoin("galmeliocrm_companies cmp", Exp.EqColumns("cmp.companyid", "pi.companyid"))
               .InnerJoin("galmeliocrm_branches br", Exp.EqColumns("br.companyid", "cmp.companyid") & Exp.EqColumns("br.branchid", "pi.branchid"))
               .InnerJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "br.branchid"))
               .InnerJoin("galmeliocrm_cities ct", Exp.EqColumns("ct.cityid", "ca.cityid"))
               .InnerJoin("galmeliocrm_districts dst", Exp.EqColumns("dst.districtid", "ct.districtid"))
               .InnerJoin("galmeliocrm_states st", Exp.EqColumns("st.stateid", "dst.stateid"))
               .InnerJoin("unibase_stages sg", Exp.EqColumns("sg.stageid", "pi.stageid"))
               .InnerJoin("galmeliotransact_purchaseindentitems pii", Exp.EqColumns("pii.purchaseindentid", "pi.purchaseindentid"))
               .InnerJoin("galmeliotransact_purchaseindentrfq rfq", Exp.EqColumns("rfq.purchaseindentitemid", "pii.purchaseindentitemid"))
               .InnerJoin("galmeliotransact_items it", Exp.EqColumns("it.itemid", "rfq.itemid"))
               .InnerJoin("galmeliotransact_products pr", Exp.EqColumns("pr.productid", "it.productid"))
               .InnerJoin("galmeliotransact_unitofmeasurement uom", Exp.EqColumns("uom.unitid", "pr.unitid"))
               .InnerJoin("galmeliotransact_hsns hsn", Exp.EqColumns("pr.hsnid", "hsn.hsnid"))
               ;

            return qry;
        }

        public SortList GetDefaultSort()
        {
            var sort = new SortList();

            sort.Add(new Sort("PurchaseIndentRfqId"));

            return sort;
        }

        public enum Property
        {
            PurchaseIndentItemId,
            PurchaseIndentId,
            PurchaseIndentRfqId,
            RefOrderItemId
        }
    }
}
