/*
 * Reads ledgers with their group name through an inner join on ledgergroupid, so a ledger with no
 * matching group row is left out. GetDefaultSort orders by LedgerId ascending.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
	public class Ledger: BaseInfo, IInfo
	{
		public long LedgerId { get; set; }

		//Other fields
		public string GroupName { get; set; }
		public string LedgerName { get; set; }

		//Helpers
		public string __TableName { get { return String.Empty; } }

		public override Unibase.Data.Sql.Select GetQuery()
		{
			string[] keys = new string[]{
			  "l.ledgerid",
				"l.ledgergroupid",
				"l.ledgername",
				"lg.groupname",
				"l.lastupdateddate",
				"l.versionguid"
			};

			return new Unibase.Data.Sql.Select("galmeliotransact_ledgers l")
				.Columns(keys)
				.InnerJoin("galmeliotransact_ledgergroups lg", Unibase.Data.Expressions.Exp.EqColumns("l.ledgergroupid", "lg.ledgergroupid"));
            }
        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
            sl.Add(new Unibase.Data.Sorting.Sort("LedgerId", Unibase.Data.Enums.SortOrder.Asc));
            return sl;
        }

        /// <summary>
        /// LastUpdatedDate matches the selected l.lastupdateddate column; ledgergroupid and
        /// versionguid are also selected without matching properties.
        /// </summary>
        public new enum Property
        {
            LastUpdatedDate
        }
    }
}
