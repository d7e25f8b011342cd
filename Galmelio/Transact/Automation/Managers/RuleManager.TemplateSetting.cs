/*
 * Inserts or updates one template setting row for a lob, branch and installed app combination. It
 * first selects existing rows matching those three keys. If none exist, it saves a new row through
 * the repository with every key and status 1. Otherwise it overwrites templateid and statusid on
 * the first match. The caller's object is returned unchanged in a success response.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using System.Data;
using System.Linq;
using Unibase.Data;
using Newtonsoft.Json;
using Unibase.Platform.Managers;
using System.Collections.Concurrent;

namespace Galmelio.Transact.Automation.Managers
{
    partial class RuleManager
    {
        public async Task<ActionResponse<ExpandoObject>> SaveTemplateSettingAsync(ActionRequest request, ExpandoObject obj)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync("SaveTemplateSettingAsync"))
            {
                // Each indexer lookup below throws if obj lacks that key, so all five keys are
                // required even though the update branch uses only templateid.
                IDictionary<string, object> dictObj = obj;
                dynamic lobid = dictObj["lobid"];
                dynamic installedappid = dictObj["appinstalledappid"];
                dynamic templateid = dictObj["templateid"];
                dynamic templateruleid = dictObj["templateruleid"];
                dynamic branchid = dictObj["branchid"];
                var srequest = new SelectRequest(request.Transaction);
                srequest.Identity = request.Identity;
                // The three equality conditions are ANDed onto the request's base filter, so only
                // rows for this exact lob, branch and app are found.
                var exp = srequest.Filter();

                exp = exp & Exp.Eq("lobid", lobid);
                exp = exp & Exp.Eq("branchid", branchid);
                exp = exp & Exp.Eq("appinstalledappid", installedappid);
                var parameters = new List<Parameter>();
                var select = new Select().AllColumns().From(new string[] { "galmeliotransact_templatesettings" }).Where(exp);
                parameters.Add(new Parameter("lobid", lobid)); parameters.Add(new Parameter("branchid", branchid)); parameters.Add(new Parameter("appinstalledappid", installedappid));
                DataTable dt = await base.GetDataTableAsync(srequest, select, parameters);

                var options = new EntityOptions();
                options.IsIdentity = true;
                options.PkColumn = "templatesettingid";
                options.Id = 0;
                options.TableName = "galmeliotransact_templatesettings";

                var dic = new Dictionary<string, object>();
                dic.Add("__Id", 0);
                var status = 1;
                dic.Add("statusid", status);
                dic.Add("templateid", (long)templateid);
                // An empty result means no setting exists yet, which chooses the insert path.
                if (dt.Rows.Count == 0)
                {
                    options.IsNewEntity = true;

                    dic.Add("__IsNewEntity", true);
                    // templateruleid is written only on insert; later saves for the same
                    // combination leave the stored rule untouched.
                    dic.Add("templateruleid", (long)templateruleid);
                    // lobid and branchid go through Convert.ToInt64, which also accepts numeric
                    // strings, while the other ids are cast directly from their dynamic values.
                    dic.Add("lobid", Convert.ToInt64(lobid));
                    dic.Add("branchid", Convert.ToInt64(branchid));
                    dic.Add("appinstalledappid", (long)installedappid);
                      
                    var result = await _repository.SaveAsync(request, options, dic);
                }
                else 
                {
                    options.IsNewEntity = false;
                    dic.Add("__IsNewEntity", false);

                    Update update = new Update("galmeliotransact_templatesettings");
                    var Parameter = new Dictionary<string, object>();
                    Parameter.Add("templateid", templateid);
                    Parameter.Add("statusid", status);
                    // Only the first matching row's templatesettingid is targeted, so if
                    // duplicates exist the rest keep their old values.
                    update.Values(Parameter).Where(Exp.Eq("templatesettingid", dt.Rows[0]["templatesettingid"]));

                    var response = await _repository.ExecuteAsync(request, update);
                }
                // Commit only when this call opened the transaction; a transaction begun by an
                // outer caller is left for that caller to commit.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync("SaveTemplateSettingAsync");
                return ActionResponse<ExpandoObject>.CreateSuccessResponse("Template Setting Saved Successfully", obj);
            }
        }
    }
}
