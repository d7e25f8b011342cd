/*
 * Read model for a wallet: a numbered, dated value held for a contact, with its consumed value,
 * ledger, journal and status. GetQuery reads wallet rows and inner-joins the wallet type to add
 * its name. ToRequest copies a subset of the fields of a fetched wallet into a Requests.Wallet, so
 * an existing record can be turned back into a request for further processing. Several properties,
 * such as the ledger name, the series name and the LOB name, have no column in GetQuery's list.
 * Those are only filled where the data comes from the view named by __TableName or from another
 * source.
 */
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Wallets.Requests;
using System;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Wallets.Infos
{
    [Serializable]
    public class Wallet : BaseInfo, IInfo
    {
        /// <summary>
        /// Names for wallet fields. Some members, such as ContactName, TaxAmount,
        /// WalletAssesibleAmount and PointValue, have no matching column in GetQuery's list.
        /// </summary>
        public enum Property
        {
            WalletId,
            WalletTypeId,
            WalletGroupId,
            WalletGroupName,
            ContactName,
            ContactId,
            WalletNo,
            WalletDate,
            IsSubmitted,
            RefId,
            AppliedTypeId,
            WalletValue,
            RefNo,
            RefGuid,
            WalletStatusId,
            ConsumedValue,
            VersionGuid,
            IsHidden,
            ItemId,
            TaxAmount,
            WalletAssesibleAmount,
            PointValue,
            JournalId
        }

        #region "-- Properties --"
        public long WalletId { get; set; }
        public long WalletGroupId { get; set; }
        public long WalletGroupName { get; set; }
        public String ContactName { get; set; }
        public long ContactId { get; set; }
        public int WalletTypeId { get; set; }
        public String WalletNo { get; set; }
        public Int32 IntegerPart { get; set; }
        public DateTime WalletDate { get; set; }
        public String Description { get; set; }
        public String SystemNotes { get; set; }
        public long SystemStatusId { get; set; }
        public String RefId { get; set; }
        public long SeriesId { get; set; }
        public String SeriesName { get; set; }
        public decimal WalletValue { get; set; }
        public long WalletStatusId { get; set; }
        public decimal ConsumedValue { get; set; }
        public Int32 AppliedTypeId { get; set; }
        public long JournalId { get; set; }
        public string LobName { get; set; }
        public long LobId { get; set; }
        public string RefNo { get; set; }
        public DateTime RefDate { get; set; }
        public bool IsSystemGenerated { get; set; }
        public bool IsFinalized { get; set; }
        public bool IsSubmitted { get; set; }
        public long LedgerId { get; set; }
        public String LedgerName { get; set; }
        public string RefGuid { get; set; }
        public bool IsHidden { get; set; }
        public long ItemId { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal WalletAssesibleAmount { get; set; }
        public decimal PointValue { get; set; }
        /// <summary>
        /// Typed counterpart of AppliedTypeId. ToRequest copies only the int AppliedTypeId, not
        /// this value.
        /// </summary>
        public InvoiceApplyType AppliedType { get; set; }
        public decimal AdditionalAmount { get; set; }
        public string AdditionalNotes { get; set; }
        /// <summary>
        /// Selected by GetQuery as planvolumeid and copied across by ToRequest.
        /// </summary>
        public long Planvolumeid { get; set; }


        #endregion 
        /// <summary>
        /// Names a view, whereas GetQuery selects from the base table galmeliotransact_wallets.
        /// </summary>
        public string __TableName { get { return "vw_GalmelioTransact_Walletinfo"; } }
        /// <summary>
        /// Default ordering is by WalletNo, which is a string, in ascending order.
        /// </summary>
        public SortList GetDefaultSort() { SortList sl = new SortList(); sl.Add(new Sort("WalletNo", Unibase.Data.Enums.SortOrder.Ascending)); return sl; }


        /// <summary>
        /// Builds the request only from info.Result and reads nothing from the current instance. It
        /// copies identity, values, status, dates, contact, ledger, journal, item and plan volume.
        /// It leaves out, among others, WalletGroupId, SeriesId, SystemStatusId, IsSubmitted,
        /// TaxAmount, PointValue and the AdditionalAmount and AdditionalNotes fields. If info or
        /// its Result is null, the resulting exception reaches the caller through the catch block.
        /// </summary>
        public Requests.Wallet ToRequest(SelectResponse<Wallet> info)
        {
            try
            {
                // WalletStatusId is long on this class; the (int) cast narrows it. In the default
                // unchecked context, a value above Int32.MaxValue wraps instead of failing.
                // IsHidden is copied into the request's Ishidden property.
                Requests.Wallet inforequest = new Requests.Wallet
                {
                    WalletTypeId = info.Result.WalletTypeId,
                    WalletStatusId = (int)info.Result.WalletStatusId,
                    ConsumedValue = info.Result.ConsumedValue,
                    AppliedTypeId = info.Result.AppliedTypeId,
                    LobId = info.Result.LobId,
                    IsSystemGenerated = info.Result.IsSystemGenerated,
                    IsFinalized = info.Result.IsFinalized,
                    Description = info.Result.Description,

                    RefGuid = info.Result.RefGuid,
                    LedgerId = info.Result.LedgerId,
                    Ishidden = info.Result.IsHidden,
                    JournalId = info.Result.JournalId,
                    WalletValue = info.Result.WalletValue,
                    RefNo = info.Result.RefNo,
                    ItemId = info.Result.ItemId,
                    WalletId = info.Result.WalletId,
                    WalletNo = info.Result.WalletNo,
                    RefDate = info.Result.RefDate,
                    WalletDate = info.Result.WalletDate,
                    ContactId = info.Result.ContactId,
                    Planvolumeid = info.Result.Planvolumeid
                };
                return inforequest;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public override Select GetQuery()
        {
            // Column list for the base wallet table plus wallettypename from the joined type
            // table. It includes audit, location, source, owner and tenant columns that have no
            // property on this class.
            var Columns = new string[]
       {
            "galmeliotransact_wallets.walletid",
            "galmeliotransact_wallets.wallettypeid",
            "galmeliotransact_wallets.walletstatusid",
            "galmeliotransact_wallets.consumedvalue",
            "galmeliotransact_wallets.appliedtypeid",
            "galmeliotransact_wallets.lobid",
            "galmeliotransact_wallets.isfinalized",
            "galmeliotransact_wallets.issystemgenerated",
            "galmeliotransact_wallets.systemstatusid",
            "galmeliotransact_wallets.description",
             "galmeliotransact_wallets.refguid",
             "galmeliotransact_wallets.versionguid",
            "galmeliotransact_wallets.ledgerid",
            "galmeliotransact_wallets.walletvalue",
            "galmeliotransact_wallets.ishidden",
            "galmeliotransact_wallets.journalid",
            "galmeliotransact_wallets.walletno",
            "galmeliotransact_wallets.walletdate",
            "galmeliotransact_wallets.additionalamount",
            "galmeliotransact_wallets.additionalnotes",
             "galmeliotransact_wallets.contactid",
            "galmeliotransact_wallets.refno",
            "galmeliotransact_wallets.refdate",
            "galmeliotransact_wallets.itemid",
            "galmeliotransact_wallets.statusid",
            "galmeliotransact_wallets.createddate",
            "galmeliotransact_wallets.createdby",
            "galmeliotransact_wallets.lastupdateddate",
            "galmeliotransact_wallets.lastupdatedby",
            "galmeliotransact_wallets.latid",
            "galmeliotransact_wallets.lngid",
            "galmeliotransact_wallets.sourceid",
            "galmeliotransact_wallets.ownerid",
            "galmeliotransact_wallets.remoteid",
            "galmeliotransact_wallets.tenantid",
            "galmeliotransact_wallettypes.wallettypename",
            "galmeliotransact_wallets.planvolumeid",
            "galmeliotransact_wallets.walletgroupid"
       };


            // Inner join on wallettypeid: a wallet whose type id has no row in
            // galmeliotransact_wallettypes is left out of the results entirely.
            return new Select("galmeliotransact_wallets")
                .Columns(Columns)
                .InnerJoin("galmeliotransact_wallettypes", Exp.EqColumns("galmeliotransact_wallets.wallettypeid", "galmeliotransact_wallettypes.wallettypeid"))
                ;

        }


    }
}
