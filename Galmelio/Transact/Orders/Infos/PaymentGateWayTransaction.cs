/*
 * Maps rows of the payment gateway transaction table one-to-one, with no joins or computed
 * columns. GetQuery reads every column, and GetDefaultSort puts the highest transaction id first.
 */
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;


namespace Galmelio.Transact.Orders.Infos
{  
    public class PaymentGateWayTransaction : BaseInfo, IInfo
    {
        #region Auto Generated Code

        /// <summary>
        /// Members are used through nameof as column names for sorting, and they cover only the id
        /// and reference properties.
        /// </summary>
        public enum Property
        {
            PaymentGateWayTransactionId,
            RefId,
            Ref_TransactionId               
        }
        #endregion

        #region Models

        public long PaymentGateWayTransactionId { get; set; }

        public long ContactId { get; set; }

        public long RefId { get; set; }
                
        public string RefNo { get; set; }
               
        public string OrderStatus { get; set; }
                
        public string Ref_TransactionId { get; set; }

        public string PaymentResponse { get; set; }

        public string CurrencyValue { get; set; }
       
        public decimal TotalOrderAmount { get; set; }

        public string PaymentLink { get; set; }

        #endregion

        #region Sql Table Structure

        public string __TableName => "galmeliotransact_paymentgatewaytransaction";


        /// <summary>
        /// Returns every column of the base table with no filter, so any filtering or paging has to
        /// be added to the Select by its caller.
        /// </summary>
        public override Select GetQuery()
        {         
            return new Select("galmeliotransact_paymentgatewaytransaction")
                .AllColumns();
        }

       
        public SortList GetDefaultSort()
        {
            // Sorting descending on the id puts transaction 12 ahead of transaction 9.
            var sortColumns = new SortList { new Sort(nameof(Property.PaymentGateWayTransactionId), SortOrder.Desc) };
            return sortColumns;
        }
        #endregion
    }
}
