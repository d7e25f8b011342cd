/*
 * Represents one offer together with data from its offer group and the names behind its many
 * reference ids. GetQuery starts from the offers table, inner-joins the offer group, the group's
 * line of business, the stage and the stage status, and left-joins the rest, then aliases columns
 * to the property names. Several properties, such as LobId, SchemeTypeId, IncentiveTypeId,
 * ProviderId, InvoiceApplyTypeId and AplliedContactGroupIds, come from the group row rather than
 * the offer row. Lists default to ascending OfferName.
 */
using System;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Offers.Infos
{
    public class Offer : BaseInfo, IInfo
    {
        public bool IsOptOut { get; set; }
        public long OwnerId { get; set; }
        public long GroupStatusId { get; set; }
        public long PrevCampaignGroupId { get; set; }
        public decimal EligibleQuantity { get; set; }
        public DateTime InvoiceDate { get; set; }
        /// <summary>
        /// ProviderId is read from the offer group row; ProviderUniqueId is the provider table's
        /// UniqueId aliased in GetQuery, and it is null when no provider matches the group's
        /// ProviderId.
        /// </summary>
        public long ProviderId { get; set; }
        public string ProviderUniqueId { get; set; }
        /// <summary>
        /// Names used for sorting and filtering, counted from 0 in declaration order;
        /// GetDefaultSort turns OfferName into the text "OfferName", so renaming a member renames
        /// the column it refers to.
        /// </summary>
        public enum Property
        {
            PlanId = 0,
            OfferId,
            OfferName,
            OfferGroupId,
            CampaignStatusId,
            IsEndDateUndefined,
            VersionGuid,
            PointValue,
            OwnerId,
            IsDefault,
            FromDate,
            ToDate,
            LockDate,
            OfferShortCode,
            StatusId,
            SchemeTypeId,
            StageId,
            IncludedTags,
            IsSystemGenerated,
            InstalledAppId,
            GroupStatusId,
            DiscountItemId,
            DiscountItemName,
            Iscumulative,
            IsExcludeOffer,
            RefreshContacts,
            LobId,
            /// <summary>
            /// LobId and LOBId are separate members with different numbers, even though their names
            /// differ only in case.
            /// </summary>
            InvoiceApplyTypeId, RefStatusId, LOBId, IsAuto
        }
        public long OfferId { get; set; }
        public string OfferName { get; set; }
        public bool IsSystemGenerated { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// OfferGroupName is looked up from the group row joined on this id; because that join is
        /// inner, every returned offer has a group.
        /// </summary>
        public long OfferGroupId { get; set; }
        public string OfferGroupName { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public long? LedgerGroupId { get; set; }
        public bool RefreshContacts { get; set; }
        public long InvoiceItemId { get; set; }
        public bool InternalScheme { get; set; }
        /// <summary>
        /// Read from the offer group's LobId; the inner join to GalmelioCmn_Lobs then requires a
        /// matching line-of-business row for the offer to appear at all.
        /// </summary>
        public long LobId { get; set; }
        public string LobName { get; set; }
        public string RemoteId { get; set; }
        public DateTime WalletDate { get; set; }
        public long? GroupTypeId { get; set; }
        public string DescTemplate { get; set; }
        public string ExcludedTags { get; set; }
        public string IncludedTags { get; set; }
        public bool IsValueBased { get; set; }
        public long? FinilizedBy { get; set; }
        public DateTime? FinilizedDate { get; set; }
        public string Portals { get; set; }
        public long WalletSeriesId { get; set; }
        /// <summary>
        /// SeriesName is taken from the series table joined under the alias Series on this id,
        /// while the wallet, invoice, order and credit-note series names come from other aliases of
        /// that same table.
        /// </summary>
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
        public DateTime FromTime { get; set; }
        public DateTime ToTime { get; set; }
        public string SelectedDays { get; set; }
        public bool IsTimeBasedOffer { get; set; }
        public bool IsDayBasedOffer { get; set; }
        public decimal TargetPercent { get; set; }
        /// <summary>
        /// LedgerName is found by a left join on this id, so it is null when the ledger id matches
        /// no ledger row.
        /// </summary>
        public long LedgerId { get; set; }
        public string LedgerName { get; set; }
        /// <summary>
        /// Read as text from the offer group row.
        /// </summary>
        public string AplliedContactGroupIds { get; set; }

        /// <summary>
        /// Taken from the offer group, with SchemeName looked up by it; a group with no matching
        /// scheme gives a null SchemeName.
        /// </summary>
        public long SchemeTypeId { get; set; }
        public string SchemeName { get; set; }

        public bool IsEndDateUndefined { get; set; }
        public bool ItemWisePoints { get; set; }
        public long CreditNoteSeriesId { get; set; }
        public string CreditNoteSeriesName { get; set; }
        public long OrderSeriesId { get; set; }
        public string OrderSeriesName { get; set; }
        public long InvoiceSeriesId { get; set; }
        public string InvoiceSeriesName { get; set; }
        /// <summary>
        /// IncentiveTypeId comes from the offer group and IncentiveTypeName from the incentive type
        /// joined on it; the name is null if no type matches.
        /// </summary>
        public string IncentiveTypeName { get; set; }
        public long IncentiveTypeId { get; set; }
        public bool IsTaxInclusive { get; set; }
        public bool IsFinalizedTaxInclusive { get; set; }
        public bool EnableOptOut { get; set; }
        public decimal OptOutValue { get; set; }
        public decimal OptOutPercent { get; set; }
        /// <summary>
        /// FinalizedItemName is the ItemName of the items row joined under the alias Item on this
        /// id, null when none matches.
        /// </summary>
        public long FinalizedItemId { get; set; }
        public long PrevOfferId { get; set; }
        public long InstalledAppId { get; set; }
        public string PrevOfferName { get; set; }
        /// <summary>
        /// DefaultTaxGroupName is the TaxGroupName of the tax group joined under the alias
        /// DefaultTaxGroup on this id.
        /// </summary>
        public long DefaultTaxGroupId { get; set; }
        public long TargetDefinitionId { get; set; }
        public string FinalizedItemName { get; set; }
        public string DefaultTaxGroupName { get; set; }
        public decimal PointValue { get; set; }
        public long InvoiceSettingValue { get; set; }
        public bool IsDefault { get; set; }
        public DateTime LockDate { get; set; }
        public int OfferGroupStatusId { get; set; }
        public string PhotoUrl { get; set; }
        public string OfferShortCode { get; set; }
        public long paymenttermid { get; set; }
        /// <summary>
        /// Zero rather than null when the offer has no discount item, because GetQuery wraps the
        /// joined id in COALESCE; DiscountItemName is null in that case. The discount item is
        /// joined on the offer's DefaultItemId column.
        /// </summary>
        public long DiscountItemId { get; set; }
        public string DiscountItemName { get; set; }
        public bool Iscumulative { get; set; }
        public string IsExcludeOffer { get; set; }

        /// <summary>
        /// Read from the offer group row, not from the offer row.
        /// </summary>
        public long InvoiceApplyTypeId { get; set; }

        /// <summary>
        /// Names only the base offers table; GetQuery adds the columns from the joined tables.
        /// </summary>
        public string __TableName => "GalmelioTransact_Offers";
        public override Select GetQuery()
        {
            // Aliases rename columns whose stored name differs from the property: ShortCode to
            // OfferShortCode, FinalizedBy to FinilizedBy, FinalizedDate to FinilizedDate,
            // IsInvoiceTaxInclusive to IsTaxInclusive and UniqueId to ProviderUniqueId. They also
            // tell apart same-named columns from joined tables: the five SeriesName columns come
            // back as SeriesName, WalletSeriesName, InvoiceSeriesName, OrderSeriesName and
            // CreditNoteSeriesName, and the line-of-business ShortCode comes back as LoBShortCode.
            string[] selCols = new string[] {
                "GalmelioTransact_Offers.OfferId",
                    "GalmelioTransact_Offers.OfferName",
                    "GalmelioTransact_Offers.Description",
                    "GalmelioTransact_Offers.OfferGroupId",
                    "GalmelioTransact_OfferGroups.OfferGroupName",
                    "GalmelioTransact_OfferGroups.InvoiceApplyTypeId",
                    "GalmelioTransact_Offers.FromDate",
                    "GalmelioTransact_Offers.ToDate",
                    "GalmelioTransact_Offers.LockDate",
                    "GalmelioTransact_Offers.RefreshContacts",
                    "GalmelioTransact_Offers.InternalScheme",
                    "GalmelioTransact_Offers.WalletDate",
                    "GalmelioTransact_Offers.GroupStatusId",
                    "GalmelioTransact_Offers.GroupTypeId",
                    "GalmelioTransact_Offers.DescTemplate",
                    "GalmelioTransact_Offers.ExcludedTags",
                    "GalmelioTransact_Offers.IncludedTags",
                    "GalmelioTransact_Offers.ShortCode as OfferShortCode",
                    "GalmelioTransact_Offers.FinalizedBy AS FinilizedBy",
                    "GalmelioTransact_Offers.FinalizedDate AS FinilizedDate",
                    "GalmelioTransact_Offers.Portals",
                    "GalmelioTransact_Offers.SeriesId",
                    "Series.SeriesName",
                    "GalmelioTransact_Offers.WalletSeriesId",
                    "Unibase_Series.SeriesName AS WalletSeriesName",
                    "GalmelioTransact_Offers.TargetPercent",
                    "GalmelioTransact_Offers.VersionGuid",
                    "GalmelioTransact_OfferGroups.LobId",
                    "GalmelioCmn_Lobs.LobName",
                    "GalmelioCmn_Lobs.ShortCode AS LoBShortCode",
                    "GalmelioTransact_OfferGroups.AplliedContactGroupIds",
                     "GalmelioCmn_Lobs.TenantId",
                     "GalmelioTransact_Offers.LedgerId",
                    "GalmelioTransact_Ledgers.LedgerName",
                    "GalmelioTransact_OfferGroups.SchemeTypeId",
                    "GalmelioTransact_SchemeType.SchemeName",
                    "GalmelioTransact_Offers.IsEndDateUndefined",
                    "GalmelioTransact_Offers.CreditNoteSeriesId",
                         "GalmelioTransact_Offers.OrderSeriesId",
                         "GalmelioTransact_Offers.InvoiceSeriesId",
                     "GalmelioTransact_Offers.IsInvoiceTaxInclusive AS IsTaxInclusive",
                    "GalmelioTransact_Offers.IsFinalizedTaxInclusive",
                    "GalmelioTransact_Offers.EnableOptOut",
                    "GalmelioTransact_Offers.OptOutValue",
                    "GalmelioTransact_Offers.OptOutPercent",
                    "tblCreaditNoteSeries.SeriesName AS CreditNoteSeriesName",
                    "tblOrderSeries.SeriesName AS OrderSeriesName",
                    "tblInvoiceSeries.SeriesName AS InvoiceSeriesName",
                    "GalmelioTransact_Offers.FinalizedItemId",
                    "GalmelioTransact_Offers.Iscumulative",
                    "GalmelioTransact_Offers.DefaultTaxGroupId",
                    "COALESCE(DiscountItems.ItemId, 0) as DiscountItemId",
                    "DiscountItems.ItemName as DiscountItemName",
                    "Item.ItemName AS FinalizedItemName",
                    "DefaultTaxGroup.TaxGroupName AS DefaultTaxGroupName",
                    "GalmelioTransact_Offers.StatusId",
                    "GalmelioTransact_Offers.CreatedDate",
                    "GalmelioTransact_Offers.CreatedBy",
                    "GalmelioTransact_Offers.LastUpdatedBy",
                    "GalmelioTransact_Offers.LastUpdatedDate",
                     "GalmelioTransact_Offers.StageId",
                    "GalmelioTransact_Offers.StageUpdatedDate",
                    "Unibase_Stages.StageName",
                    "Unibase_StageStatus.StageStatusName",
                    "Unibase_Stages.ColorCode",
                    "Unibase_Stages.ShortCode",
                    "Unibase_Status.StatusName",
                    "GalmelioTransact_Offers.IsTimeBasedOffer",
                    "GalmelioTransact_Offers.FromTime",
                    "GalmelioTransact_Offers.ToTime",
                    "GalmelioTransact_Offers.IsDayBasedOffer",
                    "GalmelioTransact_Offers.SelectedDays",
                    "GalmelioTransact_Offers.EligibleQuantity",
                    "GalmelioTransact_Offers.InvoiceItemId",
                    "GalmelioTransact_IncentiveTypes.IncentiveTypeName",
                    "GalmelioTransact_OfferGroups.ProviderId",
                    "GalmelioTransact_OfferProviders.OfferProviderName",
                    "GalmelioTransact_OfferProviders.UniqueId AS ProviderUniqueId",
                    "GalmelioTransact_Offers.PrevOfferId",
                    "GalmelioTransact_OfferGroups.IncentiveTypeId",
                    "GalmelioTransact_Offers.Code",
                     "GalmelioTransact_Offers.CouponGroupId",
                    "GalmelioTransact_Offers.ProviderAccountId",
                    "GalmelioTransact_Offers.GenerateInvoiceOn",
                    "GalmelioTransact_Offers.InvoiceDate",
                    "GalmelioTransact_Offers.PointValue",
                    "GalmelioTransact_Offers.TenantId as OfferTenentId",
                    "GalmelioTransact_Offers.ItemWisePoints",
                    "GalmelioTransact_Offers.PhotoUrl",
                    "GalmelioTransact_Offers.InstalledAppId",
                    "GalmelioTransact_Offers.IsExcludeOffer",
                    "GalmelioTransact_Offers.IsSystemGenerated",
                    "Unibase_StageStatus.RefStatusId",
                    "GalmelioTransact_Offers.IsAuto",
                    "galmeliotransact_offers.paymenttermid"
            };
            // The four inner joins make an offer visible only when its group, the group's line of
            // business, its stage and that stage's status all exist. Every other join is left
            // outer, so a missing status, tax group, item, series, scheme, ledger, incentive type,
            // discount item or provider leaves the matching name columns null rather than dropping
            // the offer. Unibase_Series is joined five times, once for each series id on the
            // offer, and each join has its own alias.
            Select select = new Select("GalmelioTransact_Offers")
                .Columns(selCols)
                .InnerJoin("GalmelioTransact_OfferGroups", Exp.EqColumns("GalmelioTransact_Offers.OfferGroupId", "GalmelioTransact_OfferGroups.OfferGroupId"))
                .InnerJoin("GalmelioCmn_Lobs", Exp.EqColumns("GalmelioCmn_Lobs.LobId", "GalmelioTransact_OfferGroups.LobId"))
                .LeftOuterJoin("unibase_Status", Exp.EqColumns("GalmelioTransact_Offers.StatusId", "Unibase_Status.StatusId"))
                .InnerJoin("Unibase_Stages", Exp.EqColumns("GalmelioTransact_Offers.StageId", "Unibase_Stages.StageId"))
                .InnerJoin("Unibase_StageStatus", Exp.EqColumns("Unibase_Stages.StageStatusId", "Unibase_StageStatus.StageStatusId"))
                .LeftOuterJoin("GalmelioTransact_TaxGroups DefaultTaxGroup", Exp.EqColumns("GalmelioTransact_Offers.DefaultTaxGroupId", "DefaultTaxGroup.TaxGroupId"))
                .LeftOuterJoin("GalmelioTransact_Items Item", Exp.EqColumns("GalmelioTransact_Offers.FinalizedItemId", "Item.ItemId"))
                .LeftOuterJoin("Unibase_Series", Exp.EqColumns("GalmelioTransact_Offers.WalletSeriesId", "Unibase_Series.SeriesId"))
                .LeftOuterJoin("Unibase_Series Series", Exp.EqColumns("GalmelioTransact_Offers.SeriesId", "Series.SeriesId"))
                .LeftOuterJoin("Unibase_Series tblInvoiceSeries", Exp.EqColumns("GalmelioTransact_Offers.InvoiceSeriesId", "tblInvoiceSeries.SeriesId"))
                .LeftOuterJoin("Unibase_Series tblOrderSeries", Exp.EqColumns("GalmelioTransact_Offers.OrderSeriesId", "tblOrderSeries.SeriesId"))
                .LeftOuterJoin("Unibase_Series tblCreaditNoteSeries", Exp.EqColumns("GalmelioTransact_Offers.CreditNoteSeriesId", "tblCreaditNoteSeries.SeriesId"))
                .LeftOuterJoin("GalmelioTransact_SchemeType", Exp.EqColumns("GalmelioTransact_OfferGroups.SchemeTypeId", "GalmelioTransact_SchemeType.SchemeTypeId"))
                .LeftOuterJoin("GalmelioTransact_Ledgers", Exp.EqColumns("GalmelioTransact_Offers.LedgerId", "GalmelioTransact_Ledgers.LedgerId"))
                .LeftOuterJoin("GalmelioTransact_IncentiveTypes", Exp.EqColumns("GalmelioTransact_OfferGroups.IncentiveTypeId", "GalmelioTransact_IncentiveTypes.IncentiveTypeId"))
                .LeftOuterJoin("GalmelioTransact_Items  DiscountItems", Exp.EqColumns("DiscountItems.ItemId", "GalmelioTransact_Offers.DefaultItemId"))
                .LeftOuterJoin("GalmelioTransact_OfferProviders", Exp.EqColumns("GalmelioTransact_OfferGroups.ProviderId", "GalmelioTransact_OfferProviders.OfferProviderId"));
            return select;
        }
        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sortList = new Unibase.Data.Sorting.SortList();
            // Ascending on the text "OfferName", which is the enum member's name.
            sortList.Add(new Unibase.Data.Sorting.Sort(Property.OfferName.ToString(), SortOrder.Asc));
            return sortList;
        }

    }

}
