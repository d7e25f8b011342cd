using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Routes.Infos;

/// <summary>
/// Info class for ChangeRouteManager
/// </summary>
public class ChangeRouteManager : BaseInfo, IInfo
{
    /// <summary>
    /// Gets or sets the route Manager id.
    /// </summary>
    /// <value>
    /// The id of the route Manager.
    /// </value>
    public long RouteManagerId { get; set; }

    /// <summary>
    /// Gets or sets the route Manager Definition id.
    /// </summary>
    /// <value>
    /// The id of the route Manager Definition.
    /// </value>
    public long RouteManagerDefinitionId { get; set; }

    /// <summary>
    /// Gets or sets the route id.
    /// </summary>
    /// <value>
    /// The id of the route.
    /// </value>
    public long RouteId { get; set; }

    /// <summary>
    /// Gets or sets the old dsr id.
    /// </summary>
    /// <value>
    /// The id of the old dsr.
    /// </value>
    public long OldDSRId { get; set; }

    /// <summary>
    /// Gets or sets the new dsr id.
    /// </summary>
    /// <value>
    /// The id of the new dsr.
    /// </value>
    public long NewDSRId { get; set; }

    /// <summary>
    /// Gets or sets the from date.
    /// </summary>
    /// <value>
    /// From date.
    /// </value>
    public DateTime FromDate { get; set; }

    /// <summary>
    /// Gets or sets the to date.
    /// </summary>
    /// <value>
    /// To date.
    /// </value>
    public DateTime ToDate { get; set; }

    /// <summary>
    /// Gets or sets the refstatus id.
    /// </summary>
    /// <value>
    /// The id of the refstatus.
    /// </value>
    public int RefStatusId { get; set; }

    /// <summary>
    /// Gets table name.
    /// </summary>
    public string __TableName
    {
        // The string is used verbatim as the table name, so it must match the alias source in the
        // select query below; renaming one without the other splits writes and reads across two
        // tables.
        get
        {
            return "galmeliocrm_changeroutemanager";
        }
    }

    /// <summary>
    /// Gets default sort columns.
    /// </summary>
    public SortList GetDefaultSort()
    {
        // A single ascending key on routemanagerid gives a stable default order; results come from
        // a three-way join, so rows sharing an id would otherwise have no fixed order.
        var sorts = new SortList();
        sorts.Add(new Sort("routemanagerid", SortOrder.Asc));
        return sorts;
    }


    /// <summary>
    /// Gets the select query.
    /// </summary>
    public override Select GetQuery()
    {
        // Dates and both representative ids come from the definition row, not the manager row, so
        // a handover whose definition, stage or stage status row is missing is dropped entirely by
        // the inner joins. The stage status supplies RefStatusId.
        var columns = new[] { "crm.*", "crmd.olddsrid", "crmd.newdsrid", "crmd.fromdate", "crmd.todate", "crmd.stageid", "ss.refstatusid" };
        return new Select("galmeliocrm_changeroutemanager crm")
            .InnerJoin("galmeliocrm_changeroutemanagerdefinition crmd", Exp.EqColumns("crm.routemanagerdefinitionid", "crmd.routemanagerdefinitionid"))
            .InnerJoin("unibase_stages s", Exp.EqColumns("crmd.stageid", "s.stageid"))
            .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("s.stagestatusid", "ss.stagestatusid"))
            .Columns(columns);
    }

    /// <summary>
    /// Specifies the properties of ChangeRouteManager that can be selected as columns.
    /// </summary>
    public new enum Property
    {
        /// <summary>
        /// The id of the route Manager.
        /// </summary> 
        RouteManagerId,

        /// <summary>
        /// The id of the route.
        /// </summary> 
        RouteId,

        /// <summary>
        /// Listed so callers can filter or sort on the stage status; the column exists only through
        /// the joined ss alias, so it depends on the query above staying joined.
        /// </summary>
        RefStatusId,

        /// <summary>
        /// The kind of manager change; type 2 refers to routes.
        /// </summary>
        RouteManagerDefinitionTypeId,

        /// <summary>
        /// The id of the record the change refers to, such as a route.
        /// </summary>
        RefId,
}
}
