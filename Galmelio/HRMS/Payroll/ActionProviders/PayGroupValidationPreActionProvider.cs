/*
 * Checks a pay group form before it is saved, so that no designation belongs to two pay groups.
 * The pipe-separated designation IDs and the pay group ID are read from the request object and
 * passed into one SQL query. The query finds the other pay groups whose designation lists share an
 * ID. If it finds any, an error names each clash; otherwise the request object is handed back
 * unchanged with the default primary key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using System.Dynamic;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;
using Unibase.Data;

using Newtonsoft.Json;

using Unibase.Platform.Keys;
using Galmelio.Hrms;
namespace Galmelio.HRMS.Payroll.ActionProviders
{
    public class PayGroupValidationPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get { return "Galmelio.Hrms.ActionProviders.PayGroupValidation"; } }
        public string FormActionName { get { return "PayGroupValidation"; } }
        public string Description { get { return "PayGroupValidation"; } }

        public UniqueKey UniqueId { get { return Actions.PayGroupValidation; } }
        public int ActionType { get { return 1; } }
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>() { Actions.PayGroupValidation }; } }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            IDictionary<string, object> dictObj = obj;

            SelectRequest srequest = Unibase.Platform.Data.SelectRequest.FromRequest(request);
            
            // Outer pipes are stripped first, then whitespace, so "|5|7|" becomes "5|7", which the
            // query splits into the rows '5' and '7'.
            string designationIdsRaw = dictObj["designations"]?.ToString()?.Trim('|').Trim() ?? string.Empty;

            // A null pay group ID becomes 0, so the filter pg.paygroupid != 0 compares against
            // every pay group, as for a new record.
            long paygroupid = Convert.ToInt64(dictObj["paygroupid"]?.ToString() ?? "0");

            // Both sides are split on '|' and trimmed before comparing as text, so "7" matches " 7
            // " stored as "3| 7". The designation ID is cast to text for the name join.
            string sqlQuery = @"
                WITH input_designations AS (
                    SELECT trim(value) AS designationid 
                    FROM regexp_split_to_table(@designationids, '\|') AS value
                ),
                conflicts AS (
                    SELECT id.designationid, pg.paygroupid, pg.paygroupname
                    FROM input_designations id
                    JOIN galmeliopayroll_paygroup pg ON pg.paygroupid != @paygroupid
                    WHERE EXISTS (
                        SELECT 1 
                        FROM regexp_split_to_table(pg.designations, '\|') AS pg_desig 
                        WHERE trim(pg_desig) = id.designationid
                    )
                )
                SELECT d.designationname, c.paygroupname
                FROM conflicts c
                JOIN galmeliocrm_designations d ON CAST(d.designationid AS TEXT) = c.designationid
            ";

            var parameters = new List<Parameter> {
                new Parameter("designationids", designationIdsRaw),
                new Parameter("paygroupid", paygroupid)
            };

            DataTable dt = await GetDataTableAsync(srequest, sqlQuery, parameters);

            if (dt.Rows.Count > 0)
            {
                // There is one row per clashing designation and pay group pair, for example
                // "Manager already exists in Staff".
                var conflicts = dt.AsEnumerable()
                    .Select(row => $"{row["designationname"]} already exists in {row["paygroupname"]}")
                    .ToList();

                string conflictList = string.Join(", ", conflicts);

                // Code 417 marks this as a failed validation, and the pay group is not saved.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", conflictList);
            }

            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formAction_res);
        }
    }
}
