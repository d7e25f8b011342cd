/*
 * Describes one payment-series setting row read through the Unibase data layer. GetQuery builds a
 * select over the payment series table, joined to series, journal types and ledgers.
 * GetDefaultSort orders rows by PaymentSeriesId, and __TableName names a view.
 */
using System;

using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;

using Unibase.Platform.Data;
using Galmelio.Transact.Payments.Enums;

namespace Galmelio.Transact.Payments.Infos
{
    [Serializable]
    public class PaymentSeriesSetting : BaseInfo, IInfo
    {
        /// <summary>
        /// GetQuery selects no value or settingname column, so these two are not filled from that
        /// query's columns.
        /// </summary>
        public String Value { get; set; }
        public String SettingName { get; set; }
  
        public Int64 PaymentSeriesId { get; set; }
        public Int64 SeriesId { get; set; }
        public Int64 BranchId { get; set; }
        public String SeriesName { get; set; }
       
        public Int32 JournalTypeId { get; set; }
        public Int32 PaymentModeId { get; set; }

        public Int64 LedgerId { get; set; }
        public String LedgerName { get; set; }
        public Int32 AccountTypeId { get; set; }

        public String JournalTypeName { get; set; }


        
        /// <summary>
        /// This returns a view name, while GetQuery starts from the base
        /// galmeliotransact_paymentseries table and spells out its own joins.
        /// </summary>
        public String __TableName
        {
            get { return "Vw_GalmelioTransact_PaymentSeriesSettingsInfo"; }
        }

        public SortList GetDefaultSort()
        {
            var sortlist = new SortList();
            // nameof yields the string PaymentSeriesId, which keeps the sort key tied to the enum
            // member's name.
            sortlist.Add(new Sort(nameof(Property.PaymentSeriesId), SortOrder.Ascending));
            
            return sortlist;
        }
    

        #region Queries

        public override Select GetQuery()
        {
            // The inner joins drop any payment series whose seriesid or journaltypeid has no
            // match. The ledger join is outer, so a series with no ledger still appears, with a
            // null ledgername and, through coalesce, accounttypeid 0 instead of null.
            return new Select("galmeliotransact_paymentseries")
                  .Columns(

                  "unibase_series.seriesname",
                  "galmeliotransact_journaltypes.journaltypename",
 
                 "galmeliotransact_paymentseries.paymentseriesid", 
                "galmeliotransact_paymentseries.seriesid", 
                "galmeliotransact_paymentseries.ledgerid", 
                "galmeliotransact_paymentseries.journaltypeid", 
                 "galmeliotransact_paymentseries.paymentmodeid",
                 "galmeliotransact_paymentseries.branchid",
                 "galmeliotransact_ledgers.ledgername",
          "coalesce(galmeliotransact_ledgers.accounttypeid,0) as accounttypeid"
                   
                  )

                  .InnerJoin("unibase_series", Exp.EqColumns("unibase_series.seriesid", "galmeliotransact_paymentseries.seriesid"))

                  .InnerJoin("galmeliotransact_journaltypes", Exp.EqColumns("galmeliotransact_paymentseries.journaltypeid", "galmeliotransact_journaltypes.journaltypeid"))

                  .LeftOuterJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_paymentseries.ledgerid", "galmeliotransact_ledgers.ledgerid"));


        }
        #endregion

        /// <summary>
        /// Members run from 0 to 11 and include TenantId, which has no property in this class.
        /// </summary>
        public enum Property
        {
            PaymentSeriesId = 0,
            SeriesId = 1,
            SeriesName = 2,
            JournalTypeId = 3,
            BranchId = 4,
            TenantId = 5,
            PaymentModeId = 6,
            SettingName = 7,
            LedgerName = 8,
            Value = 9,
            AccountTypeId = 10,
            JournalTypeName = 11,

        }
    }
}
