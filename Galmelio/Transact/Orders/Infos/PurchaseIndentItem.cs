/*
 * Reads the item lines of purchase indents and the RFQ rows recorded against them.
 * PurchaseIndentItem starts from the indent, so its rows carry the indent's branch and require a
 * stage row. It then adds item, product, line-of-business, unit and HSN details, and its
 * PrintQuery is a narrower version for output. PurchaseIndentRFQ starts from the RFQ table and
 * attaches item and line-of-business data. Each class supplies a default sort on its own id.
 */
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;

// ReSharper disable once CheckNamespace
namespace Galmelio.Transact.Orders.Infos
{
    public class PurchaseIndentItem : BaseInfo, IInfo
    {
        public string SKU { get; set; }

        public long ItemId { get; set; }

        public string ItemName { get; set; }

        public decimal Quantity { get; set; }

        public string ProductName { get; set; }

        public string UnitName { get; set; }

        public string HsnCode { get; set; }

        public long PurchaseIndentItemId { get; set; }

        public long PurchaseIndentId { get; set; }

        public long RefOrderItemId { get; set; }

        public decimal PackSize { get; set; }

        public decimal PackCount { get; set; }

        public long LobId { get; set; }

        public long BranchId { get; set; }

        public string LobName { get; set; }

        public string __TableName => "vw_GalmelioTransact_RfqInfo";

        public override Select GetQuery()
        {
            // One row per indent item line. The line's qty is renamed to quantity so it fills
            // Quantity, and the item description comes out under the name itemdescription.
            var columns = new[]
            {
                "it.itemid",
                "it.sku",
                "it.itemname",
                "it.packsize",
                "it.packcount",
                "pr.lobid",
                "pi.branchid",
                "it.description as itemdescription",
                "it.packsize",
                "it.packcount",
                "l.lobname",
                "pii.qty as quantity",
                "productname",
                "unitname",
                "hsncode",
                "pi.purchaseindentid",
                "pii.purchaseindentitemid",
                "pii.reforderitemid",
                
            };

            // All joins are inner, so an item line is dropped when its item, product, line of
            // business, unit or HSN row is missing, or when the indent's stage row is missing. The
            // stage table supplies no columns and serves only as that filter.
            var qry = new Select("galmeliotransact_purchaseindent pi")
               .Columns(columns)
               .InnerJoin("unibase_stages sg",Exp.EqColumns("sg.stageid", "pi.stageid"))
               .InnerJoin("galmeliotransact_purchaseindentitems pii", Exp.EqColumns("pii.purchaseindentid", "pi.purchaseindentid"))
               .InnerJoin("galmeliotransact_items it", Exp.EqColumns("it.itemid", "pii.itemid"))
               .InnerJoin("galmeliotransact_products pr", Exp.EqColumns("pr.productid", "it.productid"))
               .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("pr.lobid", "l.lobid"))
               .InnerJoin("galmeliotransact_unitofmeasurement uom", Exp.EqColumns("uom.unitid", "pr.unitid"))
               .InnerJoin("galmeliotransact_hsns hsn", Exp.EqColumns("pr.hsnid", "hsn.hsnid"))
               ;

            return qry;
        }

        /// <summary>
        /// The print rows leave out the line-of-business join, so an item whose product has no
        /// matching lobs row still prints here even though GetQuery drops it.
        /// </summary>
        public Select PrintQuery()
        {
            // pii.qty keeps its own column name qty here, while GetQuery renames it to quantity.
            var columns = new[]
            {
                "sku",
                "itemname",
                "pii.qty",
                "productname",
                "unitname",
                "hsncode",
                "pi.purchaseindentid",
                "pii.purchaseindentitemid"
            };

            var qry = new Select("galmeliotransact_purchaseindent pi")
               .Columns(columns)
               .InnerJoin("unibase_stages sg", Exp.EqColumns("sg.stageid", "pi.stageid"))
               .InnerJoin("galmeliotransact_purchaseindentitems pii", Exp.EqColumns("pii.purchaseindentid", "pi.purchaseindentid"))
               .InnerJoin("galmeliotransact_items it", Exp.EqColumns("it.itemid", "pii.itemid"))
               .InnerJoin("galmeliotransact_products pr", Exp.EqColumns("pr.productid", "it.productid"))
               .InnerJoin("galmeliotransact_unitofmeasurement uom", Exp.EqColumns("uom.unitid", "pr.unitid"))
               .InnerJoin("galmeliotransact_hsns hsn", Exp.EqColumns("pr.hsnid", "hsn.hsnid"))
               ;

            return qry;
        }
        
        public SortList GetDefaultSort()
        {
            var sort = new SortList();

            sort.Add(new Sort("PurchaseIndentItemId"));

            return sort;
		}

        public enum Property
        {
            PurchaseIndentItemId,
            PurchaseIndentId,
            ItemName,
            SKU
        }
    }


    /// <summary>
    /// Each RFQ row ties a quantity and a contact to an indent item line.
    /// </summary>
    public class PurchaseIndentRFQ : BaseInfo, IInfo
    {
        public string SKU { get; set; }

        public long ItemId { get; set; }
        public string ItemName { get; set; }

        public decimal Qty { get; set; }

        public long ContactId { get; set; }

        public long PurchaseIndentItemId { get; set; }

        public long PurchaseIndentId { get; set; }

        public string ContactName { get; set; }

        public string __TableName => "galmeliotransact_purchaseindentrfq";

        public override Select GetQuery()
        {
            var columns = new[]
            {
                "it.itemid",
                "it.itemname",
                "it.sku",
                "pirfq.qty",
                "pirfq.contactid",
                "pii.purchaseindentid",
                "pirfq.purchaseindentitemid",
            };

            // Item lines are matched by indent id, so each RFQ row is paired with every item line
            // of the same indent, and the item columns come from those lines. The product and
            // line-of-business joins then drop lines whose product or lobs row is missing.
            var qry = new Select("galmeliotransact_purchaseindentrfq pirfq")
               .Columns(columns)
               .InnerJoin("galmeliotransact_purchaseindentitems pii", Exp.EqColumns("pii.purchaseindentid", "pirfq.purchaseindentid"))
               .InnerJoin("galmeliotransact_items it", Exp.EqColumns("it.itemid", "pii.itemid"))
               .InnerJoin("galmeliotransact_products pr", Exp.EqColumns("pr.productid", "it.productid"))
               .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("pr.lobid", "l.lobid"))
               ;

            return qry;
        }

        public SortList GetDefaultSort()
        {
            var sort = new SortList();

            sort.Add(new Sort("PurchaseIndentRFQId"));

            return sort;
        }

        public enum Property
        {
            PurchaseIndentItemId,
            PurchaseIndentId,
            ContactName
        }
    }
}
