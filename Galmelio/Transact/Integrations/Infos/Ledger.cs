/*
 * Maps ledgers for the integration layer. GetQuery reads galmeliotransact_ledgers joined to
 * galmeliotransact_ledgergroups, so each ledger row carries its group's name. It renames the
 * stored obamount to openingbalance to fill OpeningBalance, and obaction fills ObAction.
 * GetDefaultSort orders results by LedgerId ascending.
 */
using System;

using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;


namespace Galmelio.Transact.Integrations.Infos
{
    public class Ledger : BaseInfo, IInfo    
    {
        public long LedgerId { get; set; }
        public string GroupName { get; set; }
        public string LedgerName { get; set; }
        public Decimal OpeningBalance { get; set; }
        public String ObAction { get; set; }
        
        public enum Property
        {
            LastUpdatedDate
        }                

        public override Select GetQuery()
        {
            // The inner join drops any ledger whose ledgergroupid matches no group row, so a
            // ledger appears only with a known GroupName.
            var query = new Select("galmeliotransact_ledgers l").Columns
            (
                  "l.ledgerid",
                "l.ledgergroupid",
                "l.ledgername",
                "lg.groupname",
                "l.lastupdateddate",
                "l.versionguid",
                "l.obamount as openingbalance",
                "l.obaction"
            )
            .InnerJoin("galmeliotransact_ledgergroups lg", Exp.EqColumns("l.ledgergroupid", "lg.ledgergroupid"));
            return query;
            
        }

        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("LedgerId", Unibase.Data.Enums.SortOrder.Ascending));
            return sortList;
        }

        public string __TableName
        {
            get { return ""; }
        }

    }
}
