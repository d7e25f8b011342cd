/*
 * Runs a role-setting form action that links a user role to a user, moves an organization record
 * onto the contact's id and a stage, gives the contact a generated cin code and moves tag items to
 * the new id. The public ExecuteAsync unpacks the provider object and passes it to the private
 * overload. That overload finds documents in the request's DocParameters list by DocType, resolves
 * app, stage, database and series managers as it goes, and runs its SQL updates one after another.
 * It returns an error early when the app has no stages or series generation fails. Without a
 * user-role document carrying userroleid, nothing is written and the request object comes back as
 * a success.
 */
using Galmelio.CRM.Companies;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;

namespace Galmelio.CRM.Companies.ActionProviders
{
    public class RoleSettingActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.CRM.Providers.ActionProviders.RoleSettingActionProvider"; }
        }

        public string FormActionName => "RoleSetting";

        public string Description => "RoleSetting ActionProvider";

        public UniqueKey UniqueId => Actions.RoleSetting;

        public int ActionType => 2;

        /// <summary>
        /// obj is read as a string-keyed dictionary so DocParameters and the optional stageid entry
        /// can be looked up by name; defaultPKValue is passed straight through to the response.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, ExpandoObject obj, long defaultPKValue)
        {
            IDictionary<string, dynamic> dictObj = obj;

            SelectRequest srequest = SelectRequest.FromRequest(request);
            List<DocParameter> docParameters = dictObj["DocParameters"];
            // Find yields null for an absent DocType; the whole update path below runs only when a
            // user-role document with a userroleid key is present.
            DocParameter permissionsinfo = docParameters.Find(x => x.DocType == "unibasepermissions_userroles");
            DocParameter contactinfo = docParameters.Find(x => x.DocType == "galmeliocrm_contacts");
            if (permissionsinfo != null)
            {
                if (permissionsinfo.Parameters.ContainsKey("userroleid"))
                {
                    var appManager = DependencyConfig.Resolve<IAppManager>();
                    var appinfo = await appManager.GetInstalledAppsAsync(srequest);

                    // The installed app is found by the title Customers, then fetched again by its
                    // InstalledAppId for the stage lookups.
                    var appinstalledresult = appinfo.Result.Find(x => x.AppTitle == "Customers");
                    var appinstalledappInfo = await appManager.GetInstalledAppAsync(srequest, appinstalledresult.InstalledAppId);

                    IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
                    // This first stage list decides whether any stage exists, and its first entry
                    // supplies the stage id written to the organization row.
                    var stageInfo = await stageManager.GetStagesAsync(srequest, appinstalledappInfo.Result.InstalledAppId, true);

                    if (stageInfo.Result.Count > 0)
                    {
                        // A stageid other than "0" is matched against stage names from a second
                        // stage query, and the match's StageId overwrites the first entry; "0" or
                        // an absent key keeps the first stage of the list above.
                        if (dictObj.ContainsKey("stageid"))
                        {
                            if (dictObj["stageid"].ToString() != "0")
                            {
                                var stageInfo2 = await stageManager.GetStagesAsync(srequest, appinstalledappInfo.Result.InstalledAppId);
                                var stageresult = stageInfo2.Result.Find(x => x.StageName == dictObj["stageid"]);
                                stageInfo.Result[0].StageId = stageresult.StageId;
                            }
                        }
                    }

                    // This check comes after the override because that block runs only on a
                    // non-empty list; an empty list ends the action here before any database
                    // write.
                    if (stageInfo.Result.Count == 0)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", "The installed app has no stages.");
                    }

                    //Userroleld
                    long userRoleId = Convert.ToInt64(permissionsinfo.Parameters["userroleid"]);
                    long userId = Convert.ToInt64(contactinfo.Parameters["userid"]);

                    long contactId = Convert.ToInt64(contactinfo.Parameters["contactid"]);

                    var dbcon = DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
                    // The role row's contactid column receives the userid from the contact
                    // document, not its contactid.
                    string query = "update unibasepermissions_userroles set contactid=" + userId + " where userroleid=" + userRoleId;
                    await dbcon.ExecuteAsync(GetConnectionAsync(request), query);

                    DocParameter orginfo = docParameters.Find(x => x.DocType == "galmeliocrm_organizations");

                    long orgdata = Convert.ToInt64(orginfo.Parameters["organizationid"]);
                    // The organisation row is re-keyed from orgdata to the contact id (contactId).
                    // The tag update at the end still matches on the old orgdata value.
                    string sql = "update galmeliocrm_organizations set organizationid=" + contactId + ",stageid=" + stageInfo.Result[0].StageId + " where organizationid=" + orgdata + "";
                    await dbcon.ExecuteAsync(GetConnection(request), sql);

                    // Only the first row of the series-setting table is used; its
                    // organizationseriesid value becomes the SeriesId for the contact code.
                    var countsql = new Unibase.Data.Sql.Select("galmeliocrm_contactseriessetting").AllColumns();
                    var expression = srequest.Filter();
                    var datatable = await dbcon.GetTableAsync(GetConnection(request), countsql.ToString());

                    object spocsettingid = datatable.Rows[0]["organizationseriesid"];
                    object organizationseriesid = datatable.Rows[0]["contactseriesid"];

                    ISeriesManager seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                    // Requests the next code for the cin column of galmeliocrm_contacts, dated
                    // with the current local time.
                    GenerateSeries spocsettingseriesrequest = new GenerateSeries
                    {
                        SeriesId = Convert.ToInt64(spocsettingid),
                        TransactionDate = DateTime.Now,
                        TableName = "galmeliocrm_contacts",
                        SeriesColumnName = "cin"
                    };

                    var seriesInfo = await seriesManager.GenerateSeriesCodeAsync(request, spocsettingseriesrequest);
                    // On failure the series message is returned as the error, while the role and
                    // organization updates above have already been executed.
                    if (seriesInfo.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("error", seriesInfo.Message);
                    }

                    string Code = seriesInfo.Result.SeriesCode;

                    // Single quotes in the code are doubled so it can sit inside the SQL string
                    // literal; a null code gives cin=''.
                    var sql2 = "update galmeliocrm_contacts set cin='" + Code?.Replace("'", "''") + "' where contactid=" + contactId;
                    // Tag items that referenced the organization's former id are pointed at the
                    // contact id, the organization's new key.
                    string query2 = "update unibasecmn_tagitems set refid=" + contactId + " where refid=" + orgdata + "";

                    await dbcon.ExecuteAsync(GetConnection(request), sql2);
                    await dbcon.ExecuteAsync(GetConnection(request), query2);
                }
            }

            // Reached both after the updates and when no user-role data was sent; the same dynamic
            // object is returned with the default primary key.
            FormActionResponse Returnresponse = new FormActionResponse();
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }

        /// <summary>
        /// Unpacks RequestObject and DefaultPKValue from the provider object and hands them to the
        /// private overload.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.RequestObject, providerObject.DefaultPKValue);
        }

#pragma warning disable CS1998
        /// <summary>
        /// Only the RoleSetting key is listed, and each read of the property builds a new list.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>
            {
                Actions.RoleSetting
            };
#pragma warning restore CS1998
    }
}
