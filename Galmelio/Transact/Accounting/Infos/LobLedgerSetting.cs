/*
 * Maps one ledger setting, keyed by LobId and BranchId, and builds its select from the settings
 * table. The query takes LobLedgerId from the lobledgers row sharing its updateguid and looks up
 * the branch address for a display name. It also looks up the ledger whose id settingvalue1 holds
 * as text.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Accounting.Infos
{
    public class LobLedgerSetting : BaseInfo, IInfo
    {
        public enum Property
        {
            LobLedgerId,
            LobId,
            BranchId,
            UpdateGuid,
            SettingValue1,
            SettingValue2,
            SettingName,
            LedgerName
        }

        public long LobLedgerId { get; set; }
        public long LobId { get; set; }
        public long BranchId { get; set; }
        public string UpdateGuid { get; set; }
        public string SettingValue1 { get; set; }
        public string SettingValue2 { get; set; }
        public string SettingName { get; set; }
        public string LedgerName { get; set; }
        public string BranchName { get; set; }
        public string __TableName
        {
            get
            {
                return "Vw_GalmelioTransact_LobLedgerSettingsInfo";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("LobLedgerId", SortOrder.Asc));
            return sortList;
        }

        public override Select GetQuery()
        {
            string[] columns = new string[]{

                "CASE WHEN lls.branchid = 0 THEN 'All'::character varying ELSE ca.aliasname END AS branchname",
                "lls.updateguid",
                "lls.settingvalue2",
                "lls.settingvalue1",
                "lls.lobid",
                "lls.branchid",
                "lls.settingname",
                "ll.lobledgerid",
                "coalesce(l.ledgername, '') as ledgername"

            };
            // The inner join on updateguid drops settings with no lobledgers row. Because
            // settingvalue1 is cast to bigint, every setting row needs a whole number there, since
            // PostgreSQL raises an error on text it cannot cast.
            return new Select("galmeliotransact_lobledgersettings lls")
                .Columns(columns)
                .LeftOuterJoin( "galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "lls.branchid"))
                .InnerJoin("galmeliotransact_lobledgers ll", Exp.EqColumns("lls.updateguid", "ll.updateguid"))
                .LeftOuterJoin("galmeliotransact_ledgers l", Exp.EqColumns("l.ledgerid", "lls.settingvalue1::bigint"));
        }
    }
}
