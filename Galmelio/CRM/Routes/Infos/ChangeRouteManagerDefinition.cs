using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Routes.Infos;

/// <summary>
/// Info class for ChangeRouteManagerDefinition
/// </summary>
public class ChangeRouteManagerDefinition : BaseInfo, IInfo
{
    /// <summary>
    /// Gets or sets the route Manager Definition id.
    /// </summary>
    /// <value>
    /// The id of the route Manager Definition.
    /// </value>
    public long RouteManagerDefinitionId { get; set; }

    /// <summary>
    /// Gets or sets the route Manager id.
    /// </summary>
    /// <value>
    /// The id of the route Manager.
    /// </value>
    public long RouteManagerId { get; set; }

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
    /// Gets table name.
    /// </summary>
    public string __TableName
    {
        // Must equal the table aliased as crmd in the manager query join; both classes read the
        // same definition rows.
        get
        {
            return "galmeliocrm_changeroutemanagerdefinition";
        }
    }

    /// <summary>
    /// Gets default sort columns.
    /// </summary>
    public SortList GetDefaultSort()
    {
        // Ascending definition id keeps the default listing in insertion key order rather than by
        // route or date.
        var sorts = new SortList();
        sorts.Add(new Sort("routemanagerdefinitionid", SortOrder.Asc));
        return sorts;
    }


    /// <summary>
    /// Gets the select query.
    /// </summary>
    public override Select GetQuery()
    {
        // Unlike the manager info, no joins are applied, so every definition row is returned
        // whatever its stage state.
        return new Select("galmeliocrm_changeroutemanagerdefinition crmd")
            .AllColumns();
    }

    /// <summary>
    /// Specifies the properties of ChangeRouteManagerDefinition that can be selected as columns.
    /// </summary>
    public new enum Property
    {
        /// <summary>
        /// The id of the route Manager Definition.
        /// </summary> 
        RouteManagerDefinitionId,

        /// <summary>
        /// The entries from here on list names the selectable columns may use; several, such as
        /// RouteName or VersionGuid, have no matching property on this class, so selecting them
        /// yields nothing to bind.
        /// </summary>
        RouteManagerId,
        /// <summary>
        /// The id of the route.
        /// </summary>
        RouteId,
        RouteName,
        EmployeeId,
        SchedulerTypeId,
        SchedulerDate,
        StatusId,
        ScheduleDate,
        VersionGuid,
    }
}
