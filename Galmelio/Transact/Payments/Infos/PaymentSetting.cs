/*
 * Describes one payment setting row read through the Unibase data layer. GetQuery selects the
 * payment settings table's columns plus the setting ledger's name. GetDefaultSort orders rows by
 * PaymentSettingId, and __TableName names the same table the query starts from.
 */
# region Templates

using System;

using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;

using Unibase.Platform.Data;

using Galmelio.Transact.Payments.Enums;


#endregion

namespace Galmelio.Transact.Payments.Infos
{
    [Serializable]
    public class PaymentSetting : BaseInfo, IInfo
    {
        public Int64 PaymentSettingId { get; set; }
        public String SettingName { get; set; }
        /// <summary>
        /// SettingTypeId and PaymentTypeId are typed as the PaymentSettingType and PaymentType
        /// enums, even though their names end in Id.
        /// </summary>
        public PaymentSettingType SettingTypeId { get; set; }
        public Int64 SettingLedgerId { get; set; }
        public String SettingLedgerName { get; set; }
        public PaymentType PaymentTypeId { get; set; }
        public Boolean SettingMode { get; set; }
        public Int64 BranchId { get; set; }

        public String __TableName
        {
            get { return "GalmelioTransact_PaymentSettings"; }
        }

        public SortList GetDefaultSort()
        {
            var sortlist = new SortList();
            // nameof yields the string PaymentSettingId, so rows come back in ascending id order
            // unless a caller supplies another sort.
            sortlist.Add(new Sort(nameof(Property.PaymentSettingId), SortOrder.Ascending));

            return sortlist;
        }


        #region Queries

        public override Select GetQuery()
        {
            // The ledger join is outer, so a setting with no matching ledger still appears, with
            // SettingLedgerName null. The AS alias renames the ledger's LedgerName column to match
            // the property name.
            return new Select("GalmelioTransact_PaymentSettings")
                  .Columns(
                    "GalmelioTransact_PaymentSettings.PaymentSettingId",
                    "GalmelioTransact_PaymentSettings.SettingName",
                    "GalmelioTransact_PaymentSettings.SettingTypeId",
                    "GalmelioTransact_PaymentSettings.SettingLedgerId",
                    "GalmelioTransact_Ledgers.LedgerName AS SettingLedgerName",
                    "GalmelioTransact_PaymentSettings.PaymentTypeId",
                    "GalmelioTransact_PaymentSettings.SettingMode",
                    "GalmelioTransact_PaymentSettings.StatusId",
                    "GalmelioTransact_PaymentSettings.CreatedDate",
                    "GalmelioTransact_PaymentSettings.CreatedBy",
                    "GalmelioTransact_PaymentSettings.LastUpdatedDate",
                    "GalmelioTransact_PaymentSettings.LastUpdatedBy",
                     "GalmelioTransact_PaymentSettings.BranchId")

                  .LeftOuterJoin("GalmelioTransact_Ledgers", Exp.EqColumns("GalmelioTransact_PaymentSettings.SettingLedgerId", "GalmelioTransact_Ledgers.LedgerId"));
        }

        #endregion

        /// <summary>
        /// The enum has seven members numbered 0 to 6, and SettingLedgerName has no member here.
        /// </summary>
        public enum Property
        {
            PaymentSettingId = 0,
            SettingName = 1,
            SettingTypeId = 2,
            SettingLedgerId = 3,
            PaymentTypeId = 4,
            SettingMode = 5,
            BranchId = 6
        }
    }
}
