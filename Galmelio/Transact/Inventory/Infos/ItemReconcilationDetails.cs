/*
 * Maps one reconciliation line for an item under a reconciliation header: expected and physical
 * quantities, good and damaged, and the missing quantities. GetQuery joins the header and item,
 * and optionally a DC item, its DC and the creating contact. Null quantities become 0.
 */
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Inventory.Infos
{
    public class ItemReconcilationDetails : BaseInfo, IInfo
    {
        public long ItemRecId { get; set; }
        public long ItemRecDetailId { get; set; }
        public long ItemId { get; set; }

        public decimal AvalQty { get; set; }
        public decimal AvaldmgQty { get; set; }
        public decimal PhylQty { get; set; }
        public decimal PhyDmgQty { get; set; }
        public long DcItemId { get; set; }
        public long DcId { get; set; }
        public decimal MissingQty { get; set; }
        public decimal MissingdmgQty { get; set; }
        public string CreatedByName { get; set; }
        public decimal UPrice { get; set; }
        public decimal DeliveredQty { get; set; }
        public long DcTypeId { get; set; }
        public bool IsReconcil { get; set; }
        public string __TableName => "GalmelioTransact_ItemsrecsDetails";


        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort(Property.ItemRecDetailId.ToString(), SortOrder.ASC));
            return sortList;
        }

        public override Select GetQuery()
        {

            // deliveredqty is chosen by dctypeid: 1 or 3 take dci.in_deliveredqty, 2 or 4 take
            // out_deliveredqty, and any other value gives 0. A line with no DC item leaves dcs
            // null, so dcid and dctypeid become 0 and deliveredqty 0. CreatedByName falls back to
            // an empty string and uprice to 0.
            string[] columns = { "itemrecdetailid,recd.itemrecid,it.itemid ,COALESCE(avalqty,0) as avalqty,COALESCE(avaldmgqty,0) as avaldmgqty,COALESCE(phylqty,0) as phylqty,COALESCE(phydmgqty,0) as phydmgqty,COALESCE(missingqty,0) as missingqty,COALESCE(missingdmgqty,0) as missingdmgqty,recd.dcitemid,COALESCE(dcs.dcid,0) dcid ,dcs.dcno,coalesce(ct.contactname,'') as CreatedByName,coalesce(recd.price,0) as uprice,COALESCE(dcs.dctypeid,0) dctypeid,case when COALESCE(dcs.dctypeid,0) in (1,3) then  dci.in_deliveredqty when COALESCE(dcs.dctypeid,0) in (2,4) then out_deliveredqty else 0 end as deliveredqty,recd.isreconcil" };

            // The header and item joins are inner, so a line whose header or item row is missing
            // drops out. The three left joins keep lines that have no DC item, DC or creator.
            Select select = new Select("galmeliotransact_itemsrecsdetails recd")
                .Columns(columns)
                .InnerJoin(" galmeliotransact_itemsrecs rec", Exp.EqColumns(" rec.itemrecid", "recd.itemrecid"))
                .InnerJoin("Galmeliotransact_items it", Exp.EqColumns("it.itemid", "recd.itemid "))
                .LeftOuterJoin("galmeliotransact_dcitems dci", Exp.EqColumns("dci.dcitemid", "recd.dcitemid"))
                .LeftOuterJoin("galmeliotransact_dcs dcs", Exp.EqColumns("dcs.dcid", "dci.dcid"))
                .LeftOuterJoin("galmeliocrm_contacts ct", Exp.EqColumns("ct.contactid", "recd.createdby"));

            return select;
        }


        public enum Property
        {
            ItemRecId,
            VersionGuid,
            ItemRecDetailId,
            ItemId,
            DcItemId,
            IsReconcil
        }
    }

}
