/*
 * Maps a reconciliation header in GalmelioTransact_ItemsRecs with its reference, branch, lob,
 * order and date, and its current stage through StageId. GetQuery joins in the branch alias, the
 * lob name and the stage code and name. Ascending ItemRecId is the default order.
 */
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using System;
using System.ComponentModel.DataAnnotations;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Inventory.Infos
{
    public class ItemReconcilation : BaseInfo, IInfo
    {

        public long ItemRecId { get; set; }
        public long StageId { get; set; } // the stage ItemManager moves a reconciliation from
        public string RefNo { get; set; }
        public long BranchId { get; set; }
        public long LobId { get; set; }
        public string OrderId { get; set; }
        public DateTime RecDate { get; set; }
        public string __TableName => "GalmelioTransact_ItemsRecs";


        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort(Property.ItemRecId.ToString(), SortOrder.ASC));
            return sortList;
        }

        public override Select GetQuery()
        {
            // All columns sit in one comma-separated string, so a column is added or renamed
            // inside that string. branchname and lobname come from the joined tables, not from the
            // header row.
            string[] columns = { "itemrecid,refno,ct.aliasname as branchname,lob.lobname as lobname ,stg.shortcode ,stg.stagename,rec.stageid,rec.versionguid,rec.lobid,rec.BranchId" };

            // This last join returns no column, but because it is inner it drops any
            // reconciliation whose stage has no matching stage status row.
            Select select = new Select("galmeliotransact_itemsrecs rec")
                .Columns(columns)
                .InnerJoin("galmeliocmn_lobs lob", Exp.EqColumns("rec.lobid", "lob.lobid"))
                .InnerJoin("galmeliocrm_contactaddress ct", Exp.EqColumns("ct.contactaddressid", "rec.branchid"))
                .InnerJoin("unibase_stages stg", Exp.EqColumns("stg.stageid", "rec.stageid"))
                .InnerJoin("unibase_stagestatus stgs", Exp.EqColumns("stgs.stagestatusid", "stg.stagestatusid"));

            return select;
        }



        public enum Property
        {
            ItemRecId,
            VersionGuid,
            RefNo
        }
    }

}
