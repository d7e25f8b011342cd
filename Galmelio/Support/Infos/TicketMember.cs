/*
 * Lists, for each ticket, the level members who may handle it, by joining members through their
 * level, level group and issue group to the ticket groups that name that issue group and then to
 * those groups' tickets. The result has no table of its own and is only read, one row per ticket
 * and member pair.
 */
using Unibase.Core;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System;
using System.Linq.Expressions;

namespace Galmelio.Support.Infos
{
    /// <summary>
    /// Read-only view giving, for each ticket, the level members who may handle it. The path runs
    /// from the member to the level, level group, issue group, ticket group and then the ticket.
    /// </summary>
    public class TicketMember : BaseInfo, IInfo
    {
        #region Property Enum

        /// <summary>
        /// Names six of the columns; LevelMemberId, LevelId and IssueGroupId have no entry here.
        /// </summary>
        public enum Property
        {
            TicketId,
            UserId,
            LevelGroupId,
            TicketGroupId,
            RoleId,
            LevelMemberTypeId
        }
        #endregion

        #region Public Variables

        public long TicketId
        {
            get;
            set;
        }

        public long UserId
        {
            get;
            set;
        }

        public long LevelMemberId
        {
            get;
            set;
        }

        public long LevelId
        {
            get;
            set;
        }

        public long IssueGroupId
        {
            get;
            set;
        }

        public long LevelGroupId
        {
            get;
            set;
        }

        public long TicketGroupId
        {
            get;
            set;
        }

        public long RoleId
        {
            get;
            set;
        }

        public long LevelMemberTypeId
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Empty table name because rows come only from the join in GetQuery.
        /// </summary>
        public string __TableName => "";
        /// <summary>
        /// Ascending ticketid keeps all member rows of one ticket next to each other.
        /// </summary>
        public SortList GetDefaultSort()
        {
            var sort = new SortList();
            sort.Add(new Sort("ticketid", SortOrder.Ascending));
            return sort;
        }

        public override Select GetQuery()
        {
            // These plain column names line up with the property names, and ticketgroupid is read
            // from the derived table that the query aliases as galmeliosupport_ticketgroups.
            string[] cols = { "galmeliosupport_tickets.ticketid", "galmeliosupport_levelmembers.userid", "galmeliosupport_levelmembers.levelmemberid",
            "galmeliosupport_levels.levelid", "galmeliosupport_issuegroups.issuegroupid", "galmeliosupport_levelgroups.levelgroupid", "galmeliosupport_ticketgroups.ticketgroupid",
            "galmeliosupport_levelmembers.roleid", "galmeliosupport_levelmembers.levelmembertypeid"
            };
            // The derived table trims the bars from each ticket group's issuegroupid and splits it
            // into one bigint row per id; for example "|3|7|" becomes "3|7" and then rows 3 and 7,
            // each paired with that ticketgroupid. The last inner join then keeps only rows whose
            // ticket group has tickets.
            var q = new Select("galmeliosupport_levelmembers")
                .Columns(cols)
                .InnerJoin("galmeliosupport_levels", Exp.EqColumns("galmeliosupport_levelmembers.levelid", "galmeliosupport_levels.levelid"))
                .InnerJoin("galmeliosupport_levelgroups", Exp.EqColumns("galmeliosupport_levels.levelgroupid", "galmeliosupport_levelgroups.levelgroupid"))
                .InnerJoin("galmeliosupport_issuegroups", Exp.EqColumns("galmeliosupport_levelgroups.issuegroupid", "galmeliosupport_issuegroups.issuegroupid"))
                .LeftOuterJoin("(select cast(unnest(string_to_array(issuegroupid, '|'::text))as bigint) as issuegroupid,ticketgroupid from (select Trim(Both '|' from issuegroupid) as issuegroupid, ticketgroupid from galmeliosupport_ticketgroups)q)as galmeliosupport_ticketgroups",
                Exp.EqColumns("galmeliosupport_issuegroups.issuegroupid", "galmeliosupport_ticketgroups.issuegroupid"))
                .InnerJoin("galmeliosupport_tickets", Exp.EqColumns("galmeliosupport_ticketgroups.ticketgroupid", "galmeliosupport_tickets.ticketgroupid"));
            return q;
        }
    }
}
