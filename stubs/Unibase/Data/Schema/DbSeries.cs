namespace Unibase.Data.Schema
{
    /// <summary>Stand-in (Unibase platform): the schema's table names and their columns, each column
    /// named as table.column for queries that join tables.</summary>
    public static class DbSeries
    {
        public static class ContactAddress
        {
            public const string __TableName = "galmeliocrm_contactaddress";
            public const string AliasName = __TableName + ".aliasname";
            public const string ContactAddressId = __TableName + ".contactaddressid";
        }

        public static class JournalType
        {
            public const string __TableName = "galmeliotransact_journaltypes";
            public const string JournalTypeId = __TableName + ".journaltypeid";
            public const string JournalTypeName = __TableName + ".journaltypename";
        }

        public static class Ledger
        {
            public const string __TableName = "galmeliotransact_ledgers";
            public const string LedgerId = __TableName + ".ledgerid";
            public const string LedgerName = __TableName + ".ledgername";
        }

        public static class LedgerPostingRule
        {
            public const string __TableName = "galmeliotransact_ledgerpostingrules";
            public const string LedgerPostingRuleId = __TableName + ".ledgerpostingruleid";
            public const string StatusId = __TableName + ".statusid";
        }

        public static class Lob
        {
            public const string __TableName = "galmeliocmn_lobs";
            public const string LobId = __TableName + ".lobid";
        }

        public static class Series
        {
            public const string __TableName = "unibase_series";
            public const string SeriesId = __TableName + ".seriesid";
            public const string SeriesName = __TableName + ".seriesname";
        }

        public static class Status
        {
            public const string __TableName = "unibase_status";
            public const string StatusId = __TableName + ".statusid";
            public const string StatusName = __TableName + ".statusname";
        }

        public static class TaxAccountSetting
        {
            public const string __TableName = "galmeliotransact_taxaccountsettings";
            public const string BranchId = __TableName + ".branchid";
            public const string CreatedBy = __TableName + ".createdby";
            public const string CreatedDate = __TableName + ".createddate";
            public const string JournalTypeId = __TableName + ".journaltypeid";
            public const string LastupdatedBy = __TableName + ".lastupdatedby";
            public const string LastupdatedDate = __TableName + ".lastupdateddate";
            public const string LatId = __TableName + ".latid";
            public const string LedgerId = __TableName + ".ledgerid";
            public const string LedgerPostingRuleId = __TableName + ".ledgerpostingruleid";
            public const string LngId = __TableName + ".lngid";
            public const string LobId = __TableName + ".lobid";
            public const string OwnerId = __TableName + ".ownerid";
            public const string RemoteId = __TableName + ".remoteid";
            public const string SourceId = __TableName + ".sourceid";
            public const string StatusId = __TableName + ".statusid";
            public const string TaxAccountSettingId = __TableName + ".taxaccountsettingid";
            public const string TaxGroupId = __TableName + ".taxgroupid";
            public const string TenantId = __TableName + ".tenantid";
            public const string VersionGuid = __TableName + ".versionguid";
        }

        public static class TaxAgency
        {
            public const string __TableName = "galmeliotransact_taxagencies";
            public const string TaxAgencyId = __TableName + ".taxagencyid";
            public const string TaxAgencyName = __TableName + ".taxagencyname";
        }

        public static class TaxClass
        {
            public const string __TableName = "galmeliotransact_taxclassifications";
            public const string TaxClassId = __TableName + ".taxclassid";
            public const string TaxClassName = __TableName + ".taxclassname";
        }

        public static class TaxCode
        {
            public const string __TableName = "galmeliotransact_taxcodes";
            public const string AgencyId = __TableName + ".agencyid";
            public const string TaxClassId = __TableName + ".taxclassid";
            public const string TaxCodeId = __TableName + ".taxcodeid";
            public const string TaxCodeName = __TableName + ".taxcodename";
        }

        public static class TaxGroup
        {
            public const string __TableName = "galmeliotransact_taxgroups";
            public const string AppliedOn = __TableName + ".appliedon";
            public const string CreatedBy = __TableName + ".createdby";
            public const string CreatedDate = __TableName + ".createddate";
            public const string DisplayPercent = __TableName + ".displaypercent";
            public const string DisplayText = __TableName + ".displaytext";
            public const string LastupdatedBy = __TableName + ".lastupdatedby";
            public const string LastupdatedDate = __TableName + ".lastupdateddate";
            public const string LatId = __TableName + ".latid";
            public const string LngId = __TableName + ".lngid";
            public const string Notes = __TableName + ".notes";
            public const string OwnerId = __TableName + ".ownerid";
            public const string Rate = __TableName + ".rate";
            public const string RemoteId = __TableName + ".remoteid";
            public const string ReverseTaxGroupId = __TableName + ".reversetaxgroupid";
            public const string SeriesId = __TableName + ".seriesid";
            public const string SourceId = __TableName + ".sourceid";
            public const string StatusId = __TableName + ".statusid";
            public const string TCSApplicable = __TableName + ".tcsapplicable";
            public const string TDSApplicable = __TableName + ".tdsapplicable";
            public const string TaxGroupCode = __TableName + ".taxgroupcode";
            public const string TaxGroupId = __TableName + ".taxgroupid";
            public const string TaxGroupName = __TableName + ".taxgroupname";
            public const string TaxTypeId = __TableName + ".taxtypeid";
            public const string TenantId = __TableName + ".tenantid";
            public const string VersionGuid = __TableName + ".versionguid";
        }

        public static class Taxes
        {
            public const string __TableName = "galmeliotransact_taxes";
            public const string AmountPercent = __TableName + ".amountpercent";
            public const string CreatedBy = __TableName + ".createdby";
            public const string CreatedDate = __TableName + ".createddate";
            public const string DisplayIndex = __TableName + ".displayindex";
            public const string DisplayPercent = __TableName + ".displaypercent";
            public const string DisplayText = __TableName + ".displaytext";
            public const string FromDate = __TableName + ".fromdate";
            public const string IsBranchWiseLedger = __TableName + ".isbranchwiseledger";
            public const string LastupdatedBy = __TableName + ".lastupdatedby";
            public const string LastupdatedDate = __TableName + ".lastupdateddate";
            public const string LatId = __TableName + ".latid";
            public const string LedgerId = __TableName + ".ledgerid";
            public const string LngId = __TableName + ".lngid";
            public const string OwnerId = __TableName + ".ownerid";
            public const string ParentId = __TableName + ".parentid";
            public const string Rate = __TableName + ".rate";
            public const string RemoteId = __TableName + ".remoteid";
            public const string SourceId = __TableName + ".sourceid";
            public const string StatusId = __TableName + ".statusid";
            public const string TCSPANNoAvail = __TableName + ".tcspannoavail";
            public const string TaxApplyOn = __TableName + ".taxapplyon";
            public const string TaxCodeId = __TableName + ".taxcodeid";
            public const string TaxGroupId = __TableName + ".taxgroupid";
            public const string TaxId = __TableName + ".taxid";
            public const string TaxRateTypeId = __TableName + ".taxratetypeid";
            public const string TaxStatusId = __TableName + ".taxstatusid";
            public const string TenantId = __TableName + ".tenantid";
            public const string ToDate = __TableName + ".todate";
            public const string ValidFrom = __TableName + ".validfrom";
            public const string ValidTo = __TableName + ".validto";
            public const string VersionGuid = __TableName + ".versionguid";
        }
    }
}
