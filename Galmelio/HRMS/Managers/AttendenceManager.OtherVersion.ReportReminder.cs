/*
 * Builds a filtered report-reminder row list for the analytics integration, and only when the
 * analytics app config has usePowerBI set. It rewrites two incoming filter entries into the keys
 * this manager's view expects, then runs that view for the filter's domain. The returned rows are
 * checked against employee records fetched through the employees manager. Rows for employees with
 * TurnOffNotification set are dropped before the response goes back.
 */
using Galmelio.CRM.Contacts;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.HRMS.Infos;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Core;
using Unibase.Data;
using Galmelio.CRM.Contacts.Managers;

namespace Galmelio.HRMS.Managers
{
    internal partial class AttendenceManager : BaseManager, IAttendenceManager
    {

        #region Methods 

        public async Task<ActionResponse> GetAttendenceReportReminder(ActionRequest request, ExpandoObject obj)
        {
            SelectRequest searchRequest = Utility.ToObject<SelectRequest>(obj);
            IEmployeeManager empManager = Application.Managers.GetManager("employees") as IEmployeeManager;
            var appManager= Application.Managers.GetManager("apps") as Unibase.Platform.Apps.Managers.IAppManager;
            IDictionary<string, object> filter = searchRequest.Filter as IDictionary<string, object>;
            // Domain stays null when the filter lacks it, and is then passed as-is to the view
            // query and as a filter value.
            string domain = filter != null && filter.ContainsKey("domain") ? filter["domain"]?.ToString() : null;
            bool retVal = false;
           var  hranalyticsConfig = appManager.GetConfig("analytics") as dynamic;
            // A disabled config returns null, not the empty SELECT/TOTAL response built at the
            // end.
            if (!hranalyticsConfig.usePowerBI)
                return null;

            // The view is queried only when this key is present; otherwise control falls through
            // to the empty response.
            if (filter != null && filter.ContainsKey("8cc05bca-b1ae-4d85-aa24-78f70ec7d3d9")) {
                // Only the first pipe-separated segment is used: "a|b" gives "a", and a value
                // without '|' is used whole.
                string[] parm =  filter["8cc05bca-b1ae-4d85-aa24-78f70ec7d3d9"].ToString().Split('|');
                // The flag defaults to "0" when its key is missing.
                string chk ="0";
                if(filter.ContainsKey("b7de2526-6e52-4fdf-9c53-e460d257352a"))
                    chk = filter["b7de2526-6e52-4fdf-9c53-e460d257352a"].ToString();
                // Both incoming keys are removed before the rewritten keys are added, so the view
                // sees only the new entries.
                filter.Remove("8cc05bca-b1ae-4d85-aa24-78f70ec7d3d9");
                filter.Remove("b7de2526-6e52-4fdf-9c53-e460d257352a");
                filter.Add("43922879-1ACF-4066-B4B4-5E6020F1AA4D",parm[0]);//date
                filter.Add("79A2AA58-F7E3-4447-8C57-4BEBFF010BC5", domain);//domain
                filter.Add("2044C039-6B03-411F-8BBD-F9D583B47840", chk);
                searchRequest.Filter = filter;
                var searchResponse = await this.Views.Get(domain, this.View, searchRequest, request.Identity, true) as IDictionary<string, object>;
                // Proceeds only when the view result holds a list-typed SelectResponse under the
                // select key.
                if (searchResponse != null && searchResponse.ContainsKey(Unibase.Data.DataProvider.SELECTKEY) && searchResponse[Unibase.Data.DataProvider.SELECTKEY] is SelectResponse<List<ExpandoObject>>)
                {
                    SelectResponse<List<ExpandoObject>> rows = searchResponse[Unibase.Data.DataProvider.SELECTKEY] as SelectResponse<List<ExpandoObject>>;
                    ExpandoObject userRecord = rows.List.FirstOrDefault();
                    if (userRecord != null)
                    {
                        string[] toemailArgument = new string[] { this.Model.Columns["IDENTIFIER"] as string, this.Model.Columns["INTEGRATION"] as string };
                        // Collects each row's user key so all matching employees are fetched in a
                        // single select.
                        var userId= (rows.List.Select(x => x.Get<string>("fff9fd7d-0280-4933-b9a5-e2022b8e5677", null))).ToArray();


                        var Userrequest = new SelectRequest()
                        {
                            Parameters = toemailArgument,
                            Filter = Utility.ToExpando(new
                            {
                                IDENTIFIER = userId
                            }),
                            PageSize = 0
                        };

                        var employeelist = await empManager.Select(empManager.Domain, "all", Userrequest, request.Identity, true);
                        List<Employee> allemployeelist = employeelist.List.ToList();

                        var offNotificationList= allemployeelist.Where(x => x.TurnOffNotification == true).Select(x => x.Identifier).ToArray();

                        Array.ForEach(offNotificationList, x => {
                            // Lowercasing both sides lets differently cased identifiers still
                            // match. ToList snapshots the matches so rows.List is not changed
                            // while it is being enumerated.
                            var userrecord = rows.List.Where(e => e.Get<string>("fff9fd7d-0280-4933-b9a5-e2022b8e5677", null).ToLower() == x.ToLower());
                            userrecord.ToList().ForEach(obj => rows.List.Remove(obj));
                        });
                        // The total is recomputed after removal: for example, 5 rows with 2
                        // belonging to an opted-out employee leaves a total of 3.
                        rows.SetTotal(rows.List.Count);
                        retVal = true;
                        // The original view result is returned, with its row list changed in
                        // place.
                        return new ActionResponse((object)searchResponse);
                    }
                }

            }

            // When no filtered rows were returned above, the caller receives an empty SELECT with
            // TOTAL 0.
            IDictionary<string, object> searchResponse1 = (IDictionary<string, object>)(new ExpandoObject());
            searchResponse1.Add("SELECT", (object)new SelectResponse<List<dynamic>>());
            searchResponse1.Add("TOTAL", (object)0);
            return new ActionResponse((object)searchResponse1);
        }

        
        #endregion

    }
}
