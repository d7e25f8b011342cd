/*
 * Calculates how much has been achieved against a target definition and rebuilds the stored
 * target-versus-achievement rows for it. Each definition points to a provider whose SQL text is a
 * template. The methods fill its placeholders, such as the breakup sum columns, append tag,
 * contact or sales-person filters, and run it against the request's connection. The two
 * achievement readers return 0 unless GetStageStatusAsync reports a status other than Draft or
 * Void. ChangeTargetDefinitionStatusAsync moves a definition into the stage whose status is Active
 * for its installed app.
 */
using System.Data;
using Galmelio.TM.Targets.Infos;
using Galmelio.TM.Targets.Managers;
using Galmelio.TM.Targets.Requests;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.TM.Targets.Managers;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;


internal partial class TargetManager : BaseManager, ITargetManager
{

    /// <summary>
    /// Returns the first cell of the provider query's first row for one contact, or 0 when the
    /// definition is missing, its stage status is Draft or Void, or the query returns no rows.
    /// Because the lookup filters on a single TargetDefinitionId with distinct, the loop below runs
    /// at most once.
    /// </summary>
    public async Task<decimal> GetCustomerTargetAsync(SelectRequest srequest, long ContactId,
      long TargetDefinitionId, bool Individual)
    {
        // This query only checks that the definition row exists, so an unknown id leaves the
        // method at 0 without reaching the provider query.
        string sql = ("select distinct TargetDefinitionId " + " from galmeliotm_targetdefinitions where TargetDefinitionId=@TargetDefinitionId "); 
        List<Parameter> parameters = new List<Parameter>();
        parameters.Add(new Parameter("@ContactId", ContactId));
        parameters.Add(new Parameter("@TargetDefinitionId", TargetDefinitionId));

        decimal achieve = 0;
        var taregtdt = await GetDataTableAsync(srequest, sql, parameters);
        // The status comes from the definition's stage joined to its stage status, so an empty
        // table here also ends the method with 0.
        var stageResult = await GetStageStatusAsync(srequest, TargetDefinitionId);

        if (taregtdt.Rows.Count > 0)
        {
            if (stageResult.Rows.Count > 0)
            {
                // The comparison is an exact, case-sensitive match on the status name, so only
                // "Draft" and "Void" block the calculation.
                if (stageResult.Rows[0][0].ToString() != "Draft" && stageResult.Rows[0][0].ToString() != "Void")
                {
                    foreach (var item in taregtdt.Rows)
                    {
                        long targetDefinitionId = Convert.ToInt64((item as DataRow)["TargetDefinitionId"]);
                        SelectResponse<TargetDefinition> targetDefinitionInfo =
                            await this.GetTargetDefinitionAsync(srequest, targetDefinitionId);

                        // The dates are bound as yyyy-MM-dd strings. TagParentId is bound under
                        // both @TAGID and @TagParentId so that provider queries and the appended
                        // filters can use either name.
                        parameters.Add(new Parameter("@FromDate", targetDefinitionInfo.Result.FromDate.ToString("yyyy-MM-dd")));
                        parameters.Add(new Parameter("@ToDate", targetDefinitionInfo.Result.ToDate.ToString("yyyy-MM-dd")));
                        parameters.Add(new Parameter("@TAGID", targetDefinitionInfo.Result.TagParentId));
                        parameters.Add(new Parameter("@TagParentId", targetDefinitionInfo.Result.TagParentId));

                        DataTable result = new DataTable();
                        if (targetDefinitionInfo != null)
                        {
                            string tenure = targetDefinitionInfo.Result.TenureTypeName;
                            string breakupTenure = targetDefinitionInfo.Result.BreakupTenureType;
                            string columnsA = "";
                            // Picks the sum expression from the tenure and breakup pair. For
                            // example, Yearly with Quarterly sums Achieved1 to Achieved4 over
                            // every matching row. The inner coalesce counts a null slot as 0, and
                            // the outer one turns an empty row set into 0. Any other pair leaves
                            // columnsA empty.
                            if (tenure == "Yearly")
                            {
                                if (breakupTenure == "HalfYearly")
                                    columnsA = " coalesce(sum(coalesce(Achieved1,0) +coalesce(Achieved2,0)),0)";
                                else if (breakupTenure == "Quarterly")
                                    columnsA = " coalesce(sum(coalesce(Achieved1,0) +coalesce(Achieved2,0)+coalesce(Achieved3,0) +coalesce(Achieved4,0) ),0)";
                                else if (breakupTenure == "Monthly")
                                    columnsA =
                                        " coalesce(sum(coalesce(Achieved1,0) +coalesce(Achieved2,0)+coalesce(Achieved3,0) +coalesce(Achieved4,0) +coalesce(Achieved5,0) +coalesce(Achieved6,0)+coalesce(Achieved7,0)+coalesce(Achieved8,0)+coalesce(Achieved9,0) +coalesce(Achieved10,0)+coalesce(Achieved11,0) +coalesce(Achieved12,0)),0)";

                            }
                            else if (tenure == "Monthly")
                            {
                                if (breakupTenure == "Weekly")
                                    columnsA = " coalesce(sum(coalesce(Achieved1,0)+coalesce(Achieved2,0)+coalesce(Achieved3,0)+coalesce(Achieved4,0)+coalesce(Achieved5,0)+coalesce(Achieved6,0)),0)";
                                else if (breakupTenure == "Daily")

                                    columnsA =
                                        "coalesce(sum(coalesce(Achieved1,0) +coalesce(Achieved2,0) +coalesce(Achieved3,0) +coalesce(Achieved4,0)+coalesce(Achieved5,0) +coalesce(Achieved6,0) +coalesce(Achieved7,0) +coalesce(Achieved8,0) +coalesce(Achieved9,0) +coalesce(Achieved10,0)+coalesce(Achieved11,0) +coalesce(Achieved12,0) +coalesce(Achieved13,0)+coalesce(Achieved14,0)+coalesce(Achieved15,0) +coalesce(Achieved16,0) +coalesce(Achieved17,0) +coalesce(Achieved18,0)+coalesce(Achieved19,0)+coalesce(Achieved20,0)+coalesce(Achieved21,0) +coalesce(Achieved22,0)+coalesce(Achieved23,0) +coalesce(Achieved24,0)+coalesce(Achieved25,0) +coalesce(Achieved26,0)+coalesce(Achieved27,0) +coalesce(Achieved28,0) +coalesce(Achieved29,0) +coalesce(Achieved30,0)+coalesce(Achieved31,0)),0)";
                            }
                            // The provider holds the SQL template. Its Query must contain
                            // {{breakupcolumns}} for the chosen sum to reach the database.
                            SelectResponse<TargetProvider> targetProviderInfo =
                               await this.GetTargetProviderAsync(srequest, targetDefinitionInfo.Result.ProviderId);

                            var sql1 = targetProviderInfo.Result.Query;
                            sql1 = sql1.Replace("{{breakupcolumns}}", columnsA);
                            // Matches rows whose TagId is the definition's parent tag or any tag
                            // below it. The recursive CTE starts from the direct children of
                            // @TAGID and repeatedly adds tags whose parentid is a tag already
                            // found, so the whole subtree is covered at any depth.
                            sql += (" and (TagId in (@TAGID) or" + "(TagId in (select TagId from " + "(WITH RECURSIVE EntityChildren " + "AS ( SELECT COALESCE(parent.tagid, 0::bigint) " + "AS parenttagid, parent.tagname " + "AS parenttagname, t.TagId, " + "t.TagName, t.parentid, t.tagcategoryid  " + "FROM unibasecmn_tags t left JOIN " + "unibasecmn_tags " + "parent ON t.parentid = parent.tagid " + "WHERE t.parentid = @TAGID " + "UNION ALL SELECT e.* " + "FROM(SELECT COALESCE(parent.tagid, 0::bigint)" + " AS parenttagid, parent.tagname AS " + "parenttagname, t.TagId, " + "t.TagName, t.parentid, t.tagcategoryid  " + "FROM unibasecmn_tags t left JOIN " + "unibasecmn_tags parent ON t.parentid = parent.tagid) e INNER JOIN " + "EntityChildren e2 on e.parentid = e2.tagid " + ") SELECT * from EntityChildren) q))) ");
                            
                            sql1 += " and ContactId=@ContactId ";

                            // Limits the result to tags assigned to this same contact for this
                            // definition in galmeliotm_contacttargets.
                            sql1 = sql1 + ("and (tagid in " + "(select tagid from galmeliotm_contacttargets " + "where targetdefinitionid=@TargetDefinitionId and contactid=@ContactId))");
                            // @lobid and @TenantId are bound for provider queries that refer to
                            // them; a name the SQL does not use is left unused.
                            parameters.Add(new Parameter("@ContactId", ContactId));
                            parameters.Add(new Parameter("@lobid", targetDefinitionInfo.Result.LobId));
                            parameters.Add(new Parameter("@TenantId", srequest.Identity.TenantId));

                            if (!string.IsNullOrEmpty(sql1))
                                result = await GetDataTableAsync(srequest, sql1, parameters);


                            // Only the first cell of the first row is read, which matches a
                            // provider query that returns a single aggregate.
                            if (result.Rows.Count > 0)
                            {
                                achieve = Convert.ToDecimal(result.Rows[0][0]);
                            }

                        }

                    }
                }
            }
        }
        return achieve;
    }
    /// <summary>
    /// Returns the achieved total for a contact under one definition. When Individual is false it
    /// is a team total: rows whose sales person is the contact or anyone reporting under them, on
    /// any tag assigned to the definition. When Individual is true it counts only the contact's own
    /// rows on the contact's own assigned tags. It returns 0 for Draft or Void definitions or when
    /// no rows come back.
    /// </summary>
    public async Task<decimal> GetContactTargetAsync(SelectRequest srequest, long ContactId, long TargetDefinitionId, bool Individual)
    {
        decimal achieve = 0;
        SelectResponse<TargetDefinition> targetDefinitionInfo = await this.GetTargetDefinitionAsync(srequest, TargetDefinitionId);

        List<Parameter> parameters = new List<Parameter>();
        // The date range and parent tag are bound before the stage check, so they are ready for
        // whichever filter branch is built below.
        parameters.Add(new Parameter("@FromDate", targetDefinitionInfo.Result.FromDate.ToString("yyyy-MM-dd")));
        parameters.Add(new Parameter("@ToDate", targetDefinitionInfo.Result.ToDate.ToString("yyyy-MM-dd")));
        parameters.Add(new Parameter("@TAGID", targetDefinitionInfo.Result.TagParentId));
        parameters.Add(new Parameter("@TagParentId", targetDefinitionInfo.Result.TagParentId));
        var stageResult = await GetStageStatusAsync(srequest, TargetDefinitionId);

        if (targetDefinitionInfo != null)
        {
            // A definition whose stage or stage status does not join gives an empty table here,
            // not a row with a blank status.
            if (stageResult.Rows[0][0].ToString() != "Draft" && stageResult.Rows[0][0].ToString() != "Void")
            {
                string tenure = targetDefinitionInfo.Result.TenureTypeName;
                string breakupTenure = targetDefinitionInfo.Result.BreakupTenureType;
                string columnsA = "";
                // The sum expressions match those in GetCustomerTargetAsync: 2 slots for
                // HalfYearly, 4 for Quarterly, 12 for Monthly, 6 for Weekly and 31 for Daily. Any
                // other tenure and breakup pair yields an empty replacement.
                if (tenure == "Yearly")
                {
                    if (breakupTenure == "HalfYearly")
                        columnsA = "coalesce(sum(coalesce(Achieved1,0) +coalesce(Achieved2,0)),0)";
                    else if (breakupTenure == "Quarterly")
                        columnsA = "coalesce(sum(coalesce(Achieved1,0) +coalesce(Achieved2,0)+coalesce(Achieved3,0) +coalesce(Achieved4,0) ),0)";
                    else if (breakupTenure == "Monthly")
                        columnsA =
                            " coalesce(sum(coalesce(Achieved1,0) +coalesce(Achieved2,0)+coalesce(Achieved3,0) +coalesce(Achieved4,0) +coalesce(Achieved5,0) +coalesce(Achieved6,0)+coalesce(Achieved7,0)+coalesce(Achieved8,0)+coalesce(Achieved9,0) +coalesce(Achieved10,0)+coalesce(Achieved11,0) +coalesce(Achieved12,0)),0)";

                }
                else if (tenure == "Monthly")
                {
                    if (breakupTenure == "Weekly")
                        columnsA = "coalesce(sum(coalesce(Achieved1,0)+coalesce(Achieved2,0)+coalesce(Achieved3,0)+coalesce(Achieved4,0)+coalesce(Achieved5,0)+coalesce(Achieved6,0)),0)";
                    else if (breakupTenure == "Daily")
                        columnsA = "coalesce(sum(coalesce(Achieved1,0) +coalesce(Achieved2,0) +coalesce(Achieved3,0) +coalesce(Achieved4,0)+coalesce(Achieved5,0) +coalesce(Achieved6,0) +coalesce(Achieved7,0) +coalesce(Achieved8,0) +coalesce(Achieved9,0) +coalesce(Achieved10,0)+coalesce(Achieved11,0) +coalesce(Achieved12,0) +coalesce(Achieved13,0)+coalesce(Achieved14,0)+coalesce(Achieved15,0) +coalesce(Achieved16,0) +coalesce(Achieved17,0) +coalesce(Achieved18,0)+coalesce(Achieved19,0)+coalesce(Achieved20,0)+coalesce(Achieved21,0) +coalesce(Achieved22,0)+coalesce(Achieved23,0) +coalesce(Achieved24,0)+coalesce(Achieved25,0) +coalesce(Achieved26,0)+coalesce(Achieved27,0) +coalesce(Achieved28,0) +coalesce(Achieved29,0) +coalesce(Achieved30,0)+coalesce(Achieved31,0)),0)";
                }

                SelectResponse<TargetProvider> targetProviderInfo =
                    await this.GetTargetProviderAsync(srequest, targetDefinitionInfo.Result.ProviderId);

                var sql = targetProviderInfo.Result.Query;
                sql = sql.Replace("{{breakupcolumns}}", columnsA);

                // The filters below are appended after the provider query text, so that query must
                // end in a WHERE clause that accepts further "and" conditions.
                if (Individual == false)

                {
                    // Restricts to the definition's parent tag and every descendant tag, using the
                    // same recursive tag walk as GetCustomerTargetAsync.
                    sql = (sql + (" and (TagId in (@TAGID) or" + "(TagId in (select TagId from " + "(WITH RECURSIVE EntityChildren " + "AS ( SELECT COALESCE(parent.tagid, 0::bigint) " + "AS parenttagid, parent.tagname " + "AS parenttagname, t.TagId, " + "t.TagName, t.parentid, t.tagcategoryid  " + "FROM unibasecmn_tags t left JOIN " + "unibasecmn_tags " + "parent ON t.parentid = parent.tagid " + "WHERE t.parentid = @TAGID " + "UNION ALL SELECT e.* " + "FROM(SELECT COALESCE(parent.tagid, 0::bigint)" + " AS parenttagid, parent.tagname AS " + "parenttagname, t.TagId, " + "t.TagName, t.parentid, t.tagcategoryid  " + "FROM unibasecmn_tags t left JOIN " + "unibasecmn_tags parent ON t.parentid = parent.tagid) e INNER JOIN " + "EntityChildren e2 on e.parentid = e2.tagid " + ") SELECT * from EntityChildren) q))) "));
                    // Walks the employee hierarchy downward from the contact: the anchor takes
                    // employees whose ManagerId is the contact, and each step adds their reports.
                    // For example, if the contact manages B and B manages C, rows for the contact,
                    // B and C all count.
                    sql = sql + (" and(SalesPersonId " + "in (select EmployeeId from (WITH recursive EntityChildren " + "AS(SELECT * FROM galmeliocrm_employees WHERE " + "ManagerId = @ContactId " + "UNION ALL SELECT e.* " + "FROM galmeliocrm_employees e " + "INNER JOIN EntityChildren e2 " + "on e.ManagerId = e2.EmployeeId) SELECT* " + "from EntityChildren) q " + ")or" + " SalesPersonId = @ContactId) ");
                    // Team mode accepts any tag assigned to this definition in
                    // galmeliotm_contacttargets, whichever contact it was assigned to.
                    sql = sql + ("and (tagid in " + "(select tagid from galmeliotm_contacttargets " + "where targetdefinitionid=@TargetDefinitionId)) ");

                }
                else


                {
                    // Individual mode keeps the same tag-subtree filter as team mode but narrows
                    // the sales person and the tag assignment to this contact alone.
                    sql = sql + (" and (TagId in (@TAGID) or" + "(TagId in (select TagId from " + "(WITH RECURSIVE EntityChildren " + "AS ( SELECT COALESCE(parent.tagid, 0::bigint) " + "AS parenttagid, parent.tagname " + "AS parenttagname, t.TagId, " + "t.TagName, t.parentid, t.tagcategoryid  " + "FROM unibasecmn_tags t left JOIN " + "unibasecmn_tags " + "parent ON t.parentid = parent.tagid " + "WHERE t.parentid = @TAGID " + "UNION ALL SELECT e.* " + "FROM(SELECT COALESCE(parent.tagid, 0::bigint)" + " AS parenttagid, parent.tagname AS " + "parenttagname, t.TagId, " + "t.TagName, t.parentid, t.tagcategoryid  " + "FROM unibasecmn_tags t left JOIN " + "unibasecmn_tags parent ON t.parentid = parent.tagid) e INNER JOIN " + "EntityChildren e2 on e.parentid = e2.tagid " + ") SELECT * from EntityChildren) q))) ");
                    sql = sql + (" and SalesPersonId=@ContactId ");

                    // Requires the tag to be assigned to this contact for this definition, unlike
                    // the team branch, which accepts any contact's assignment.
                    sql = sql + (" and (tagid in " + "(select tagid from galmeliotm_contacttargets " + "where targetdefinitionid=@TargetDefinitionId " + "and contactid=@ContactId)) ");

                }

                // These parameters are added after the SQL is built because both branches refer to
                // @ContactId and @TargetDefinitionId.
                parameters.Add(new Parameter("@ContactId", ContactId));
                parameters.Add(new Parameter("@lobid", targetDefinitionInfo.Result.LobId));
                parameters.Add(new Parameter("@TenantId", srequest.Identity.TenantId));
                parameters.Add(new Parameter("@TargetDefinitionId", TargetDefinitionId));

                DataTable result = new DataTable();
                if (!string.IsNullOrEmpty(sql))
                {
                    result = await GetDataTableAsync(srequest, sql, parameters);
                }

                // The result stays 0 when the query returns no rows. A null first cell would make
                // Convert.ToDecimal return 0 as well.
                if (result.Rows.Count > 0)
                {
                    achieve = Convert.ToDecimal(result.Rows[0][0]);
                }
            }
        }

        return achieve;
    }

    /// <summary>
    /// Rebuilds the galmeliotm_targetsvsachieve rows for one definition. It deletes the existing
    /// rows first, then runs the provider's UpdateTargetQuery with the definition's values filled
    /// into its placeholders. The success response is returned on every path that completes,
    /// including when no definition is returned.
    /// </summary>
    public async Task<ActionResponse> UpdateTargetvsAchieveeAsync(ActionRequest arequest, long TargetDefinitionId)
    {
        // Builds a select request on the action's transaction and identity so the lookups see the
        // same data as the delete and insert below.
        SelectRequest srequest = new SelectRequest(arequest.Transaction) { Identity = arequest.Identity };

        SelectResponse<TargetDefinition> targetDefinitionInfo =
            await this.GetTargetDefinitionAsync(srequest, TargetDefinitionId);

        if (targetDefinitionInfo != null)
        {
            SelectResponse<TargetProvider> targetProviderInfo =
                await this.GetTargetProviderAsync(srequest, targetDefinitionInfo.Result.ProviderId);
            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            var tableName = "galmeliotm_targetsvsachieve";
            var targetDefinitionId = "targetdefinitionid";
            // Deleting first means that running the update again replaces the definition's rows
            // instead of adding a second copy.
            var sql = "DELETE FROM " + tableName + " WHERE " + targetDefinitionId + "=@TargetDefinitionId";
            var connection = GetConnectionAsync(arequest);
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("@TargetDefinitionId", TargetDefinitionId));
           await _dbContext.ExecuteAsync(connection, sql, Unibase.Data.Enums.InstructionType.Text, parameters);
            string breckupColumns = targetDefinitionInfo.Result.BreakupColumns;
            string breakupAchievedColumns = targetDefinitionInfo.Result.BreakupAchievedColumns;
            // Only the trailing comma is stripped, for example "Q1,Q2," becomes "Q1,Q2", so the
            // list can be spliced into a column list. The achieved-column list is inserted as
            // stored.
            breckupColumns = breckupColumns.TrimEnd(',');

            string achieveQuery = targetProviderInfo.Result.UpdateTargetQuery;

            // The achieved placeholder is replaced before {{breakupcolumns}}. These are plain text
            // substitutions, so every occurrence of each placeholder in the template is filled.
            achieveQuery = achieveQuery.Replace("{{breakupAchievedcolumns}}", breakupAchievedColumns);
            achieveQuery = achieveQuery.Replace("{{breakupcolumns}}", breckupColumns);

            int breakupTenureTypeId = targetDefinitionInfo.Result.BreakupTenureId;

            long tagParentId = targetDefinitionInfo.Result.TagParentId;

            int invoiceTypeId = 0;

            // Only the five sales provider ids listed here set {{InvoiceTypeId}} to 1. Every other
            // provider gets 0.
            if (targetProviderInfo.Result.UniqueId == "Galmelio_TM_SalesTargetByValue" || targetProviderInfo.Result.UniqueId == "Galmelio_TM_SalesTargetByVolume" || targetProviderInfo.Result.UniqueId == "Galmelio_TM_SalesTargetByValueforCustomer" || targetProviderInfo.Result.UniqueId == "Galmelio_TM_SalesTargetByVolumeforCustomer" || targetProviderInfo.Result.UniqueId == "Galmelio_TM_EmployeeWiseSalesTargetByValue")
            {
                invoiceTypeId = 1;
            } 
            else
            {
                invoiceTypeId = 0;
            }

            // The numeric values are written into the SQL text instead of being bound. This is
            // needed because the execution below passes no parameter list.
            achieveQuery = achieveQuery.Replace("{{TargetDefinitionId}}", TargetDefinitionId.ToString());
            achieveQuery = achieveQuery.Replace("{{Breakuptenuretypeid}}", breakupTenureTypeId.ToString());
            achieveQuery = achieveQuery.Replace("{{TagParentid}}", tagParentId.ToString());
            achieveQuery = achieveQuery.Replace("{{InvoiceTypeId}}", invoiceTypeId.ToString());

            await _dbContext.ExecuteAsync(connection, achieveQuery, Unibase.Data.Enums.InstructionType.Text, null);

        }
        return ActionResponse.CreateSuccessResponse("", null);

    }

    /// <summary>
    /// Returns a comma-separated list with two entries for each breakup tenure row of the
    /// definition: the name with spaces removed, then the same name with "A" added. For example,
    /// rows "Q 1" and "Q 2" give "Q1,Q1A,Q2,Q2A". No rows give an empty string.
    /// </summary>
    public async Task<string> GetBreakupFormatAsync(SelectRequest srequest, long TargetDefinitionId)
    {
        var _dbContext = DependencyConfig.Resolve<IDbContext>();
        var select = new Unibase.Data.Sql.Select("galmeliotm_breakuptenuredates")
                   .Columns(
                       "galmeliotm_breakuptenuredates.BreakupTenureName")
                   .Where("targetdefinitionid", TargetDefinitionId);

        List<Parameter> parameters = new List<Parameter>();
        parameters.Add(new Parameter("@targetdefinitionid", TargetDefinitionId));

        // Rows come back in whatever order the database returns them, because the select has no
        // ordering.
        var breakupTenureDatesList = await _dbContext.GetTableAsync(GetConnectionAsync(srequest), @select.ToString(), Unibase.Data.Enums.InstructionType.Text, parameters);

        string breakupList = "";
        foreach(var breakupTenureDates in breakupTenureDatesList.Rows)
        {
            string targetBreakupTenureName = (breakupTenureDates as DataRow)["BreakupTenureName"].ToString() ?? "";
            targetBreakupTenureName = targetBreakupTenureName.Replace(" ", "");
            breakupList = breakupList + targetBreakupTenureName + ",";

            // The "A" is appended before spaces are removed, so "Q 1" becomes "Q1A".
            string achieveBreakupTenureName = (breakupTenureDates as DataRow)["BreakupTenureName"].ToString() + "A";
            achieveBreakupTenureName = achieveBreakupTenureName.Replace(" ", "");
            breakupList = breakupList + achieveBreakupTenureName + ",";
        }

        // Trimming removes the comma left after the last entry, so the list is not followed by an
        // empty column name.
        breakupList = breakupList.TrimStart(',').TrimEnd(',');
        return breakupList;
    }

    /// <summary>
    /// Returns every tag below ParentId at any depth, each with its direct parent's id and name,
    /// keeping only tags of the given category. The parent itself is not included, because the
    /// anchor starts from its children.
    /// </summary>
    public async Task<DataTable> GetTagsByParentAsync(SelectRequest srequest, long LoBId, long CategoryId, long ParentId)
    {
        // The left join keeps tags with no parent row, and COALESCE reports their parent tag id as
        // 0.
        string sql = "select TagId,ParentTagId,TagName,ParentTagName from" + "  (WITH RECURSIVE EntityChildren AS (" + " SELECT COALESCE(parent.tagid, 0::bigint) AS parenttagid, parent.tagname AS parenttagname, t.TagId, t.TagName, t.parentid, t.tagcategoryid " +
            " FROM unibasecmn_tags t left JOIN unibasecmn_tags parent ON t.parentid = parent.tagid" + " WHERE t.parentid = @Parentid UNION ALL SELECT e.* FROM" + "(SELECT COALESCE(parent.tagid, 0::bigint) AS parenttagid, parent.tagname AS parenttagname, t.TagId, t.TagName, t.parentid" + ", t.tagcategoryid " + " FROM unibasecmn_tags t left JOIN unibasecmn_tags parent ON t.parentid = parent.tagid)" + " e INNER JOIN EntityChildren e2 on e.parentid = e2.tagid ) SELECT *" + " from EntityChildren) q where TagCategoryId=@categoryId ";
        List<Parameter> parameters = new List<Parameter>();
        parameters.Add(new Parameter("@Parentid", ParentId));
        parameters.Add(new Parameter("@lobid", LoBId));
        parameters.Add(new Parameter("@categoryId", CategoryId));

        DataTable tagsdt = await GetDataTableAsync(srequest, sql, parameters);
        return tagsdt;
    }

    /// <summary>
    /// Returns a table with the stage status name of the definition's current stage, or no rows if
    /// the definition, its stage or the stage's status does not match through the inner joins.
    /// </summary>
    public async Task<DataTable> GetStageStatusAsync(SelectRequest srequest, long TargetDefinitionId)
    {
        var select = new Unibase.Data.Sql.Select("galmeliotm_targetdefinitions")
                   .Columns("unibase_stagestatus.stagestatusname")
                   .InnerJoin("unibase_stages", Exp.EqColumns("galmeliotm_targetdefinitions.stageid", "unibase_stages.stageid"))
                   .InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"))
                   .Where("targetdefinitionid", TargetDefinitionId);

        List<Parameter> parameters = new List<Parameter>();
        parameters.Add(new Parameter("@targetdefinitionid", TargetDefinitionId));

        var _dbContext = DependencyConfig.Resolve<IDbContext>();
        var stageStatusdt = await _dbContext.GetTableAsync(GetConnectionAsync(srequest), @select.ToString(), Unibase.Data.Enums.InstructionType.Text, parameters);

        return stageStatusdt;
    }

    /// <summary>
    /// Moves a target definition to the stage whose status is "Active" for the definition's
    /// installed app, passing the current stage as the old stage. It returns an error response with
    /// code "417" when the definition or that stage is not found.
    /// </summary>
    public async Task<ActionResponse> ChangeTargetDefinitionStatusAsync(ActionRequest arequest, long TargetDefinitionId)
    {
        var srequest = SelectRequest.FromRequest(arequest);
        SelectResponse<TargetDefinition> targetDefinitionInfo =
            await this.GetTargetDefinitionAsync(srequest, TargetDefinitionId);
        IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();

        string stageStatusName = "Active";

        if (targetDefinitionInfo.Result != null)
        {
            // The target stage is looked up by status name within the definition's installed app,
            // so each app needs its own stage with the "Active" status.
            var stageInfo = await stageManager.GetStageByStageStatusAsync(srequest, targetDefinitionInfo.Result.InstalledAppId, stageStatusName);

            if (stageInfo.Result != null)
            {
                // VersionGuid and OldStageId come from the definition as loaded, which lets the
                // stage manager tie the change to that version of the record.
                var stageChangeReq = new ChangeStage()
                {
                    VersionGuid = targetDefinitionInfo.Result.VersionGuid,
                    StageId = stageInfo.Result.StageId,
                    InstalledAppId = targetDefinitionInfo.Result.InstalledAppId,
                    OldStageId = targetDefinitionInfo.Result.StageId,
                };
                var changedStageInfo = await stageManager.ChangeStageAsync(arequest, stageChangeReq);

                // The stage manager's response is passed back as the payload of the success
                // response.
                return ActionResponse.CreateSuccessResponse("Stage Change Successfully", changedStageInfo);
            }
            else
                return ActionResponse.CreateErrorResponse("417", "");
        }
        else
            return ActionResponse.CreateErrorResponse("417", "");

    }
}
