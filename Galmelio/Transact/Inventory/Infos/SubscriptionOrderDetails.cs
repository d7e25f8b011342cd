/*
 * Reads subscription order rows straight from galmeliotransact_subscriptionorders with no joins.
 * Each row yields one object carrying the order ids, token, invoice, reference date, branch,
 * organization and business order id. GetQuery selects these eight columns under the alias
 * suborder, and GetDefaultSort orders results by SubscriptionOrderId ascending.
 */
using System;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Galmelio.Transact.Inventory.Entities;
using Galmelio.Transact.Inventory.Requests;

namespace Galmelio.Transact.Inventory.Infos
{
    public class SubscriptionOrderDetails : BaseInfo, IInfo
    {
        public long SubscriptionOrderId { get; set; }
        public string OrderId { get; set; }
        public string OrderToken { get; set; }
        public long InvoiceId { get; set; }
        public string RefDate { get; set; }
        public long BranchId { get; set; }
        public long OrganizationId { get; set; }
        public long BizOrderId { get; set; }
        /// <summary>
        /// Same table name as the entity class of this name uses; keep the two in step.
        /// </summary>
        public string __TableName
        {
            get { return "galmeliotransact_subscriptionorders"; }
        }

        public SortList GetDefaultSort()
        {
            var list = new SortList();
            list.Add(new Sort("SubscriptionOrderId", SortOrder.Ascending));
            return list;
        }

        public override Select GetQuery()
        {
            // Each column is a property name of this class in lower case, matching the names the
            // entity maps to the same table.
            var columns = new[]
            {
                "suborder.subscriptionorderid",
                "suborder.orderid",
                "suborder.ordertoken",
                "suborder.invoiceid",
                "suborder.refdate",
                "suborder.branchid",
                "suborder.organizationid",
                "suborder.bizorderid"
            };

            // No filter or join is added here, so the query as built returns every order row.
            var query = new Select("galmeliotransact_subscriptionorders suborder")
                        .Columns(columns)                       ;
            return query;
        }

        #region Property Enum



        public enum Property
        {
            SubscriptionOrderId,
            OrderId,
            OrderToken,
            InvoiceId,
            RefDate,
            BranchId,
            BizOrderId
        }
        #endregion
    }
}
