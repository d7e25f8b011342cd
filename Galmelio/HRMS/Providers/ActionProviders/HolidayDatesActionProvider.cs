/*
 * Reconciles the galmeliohrms_holidays rows for one holiday request with the date range the form
 * submits. The action takes the holiday name, from/to dates and request id from the
 * galmeliohrms_holidayrequests parameter set, then asks the holiday manager for the request's
 * existing holidays. If that lookup has a result, days outside the range are deleted and each day
 * inside it is updated. If it has none, one new row is inserted per day. The caller's request
 * object always comes back in a success response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Galmelio.HRMS.Managers;
using Galmelio.HRMS.Infos;

using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Dependency;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Requests;

using dict = System.Collections.Generic.Dictionary<string, object>;
using static Galmelio.HRMS.Resources;
using System.Dynamic;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    class HolidayDatesActionProvider : BaseFormActionProvider, IFormActionProvider
    { 
        public string ControllerClass { get { return GetType().AssemblyQualifiedName; } }

        public string FormActionName { get { return "HolidayDates"; } }

        public string Description { get { return "HolidayDates ActionProvider"; } }

        public UniqueKey UniqueId
        {
            get { return Actions.HolidayDates; }
        }

        public int ActionType { get { return 2; } }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic RequestId = providerObject.IdValue;
            var RequestObj = providerObject.RequestObject;
            var docParamList = providerObject.DocParametersList;
            long defaultPkValue = providerObject.DefaultPKValue;

            var req = SelectRequest.FromRequest(request);
            var appManager = DependencyConfig.Resolve<IAppManager>();

            var holidayManager = DependencyConfig.Resolve<IHolidayManager>();
            IDictionary<string, dynamic> reqObj = RequestObj;
            List<DocParameter> docParams = reqObj["DocParameters"];
            var requestObj = reqObj["RequestObj"] as IDictionary<string, object>;
            // The document type match ignores case, because both sides are compared in lower case.
            var doc = docParams.Find(x => x.DocType.ToLower() == "galmeliohrms_holidayrequests");
            var parameters = (IDictionary<string, object>)doc.Parameters;
            var holidayname = parameters["holidayname"].ToString();
            var fromdate = Convert.ToDateTime(parameters["fromdate"].ToString());
            var todate = Convert.ToDateTime(parameters["todate"].ToString());
            dynamic holidayrequestid = Convert.ToInt64(parameters["holidayrequestid"].ToString());
            // A null Result from this lookup sends control to the insert branch below; any
            // non-null Result, even an empty list, takes the reconcile branch.
            SelectResponse<List<Holiday>> holidaylist = await holidayManager.GetHolidaysAsync(req, holidayrequestid);
            var branches = parameters["branches"].ToString();
            long holidaycategoryId = 0;
            var applicablefor = Convert.ToInt64(parameters["applicablefor"]);
            var shifts = Convert.ToInt64(parameters["shifts"]);
            if (holidaylist.Result != null)
            {
                var selectedDates = new List<DateTime>();

                // The range includes both ends: from the 10th to the 12th gives three dates. If
                // fromdate is after todate the list stays empty, so every existing holiday of the
                // request is deleted and nothing is updated.
                for (var date = fromdate; date <= todate; date = date.AddDays(1))
                {
                    selectedDates.Add(date);
                }
                // Contains compares full DateTime values, so a stored HolidayDate with a time part
                // of day never matches a selected date and is deleted.
                var deletedholidays = holidaylist.Result.Where(x => !selectedDates.Contains(x.HolidayDate)).ToList();
                if (deletedholidays.Count > 0)
                {
                    foreach (var deletedholiday in deletedholidays)
                    {
                        await holidayManager.DeleteHolidayAsync(request, deletedholiday.HolidayId);
                    }
                }
                for (int i = 0; i < selectedDates.Count; i++)
                {
                    // Whether this request already holds the day decides which rows the update
                    // below may touch.
                    SelectResponse<Holiday> existingRequest = await holidayManager.GetHolidayAsync(req, holidayrequestid, selectedDates[i]);
                    // The same name and flags are written to every day in the range, so a day that
                    // was a working day or weekend is reset to neither.
                    var data = new dict()
                    {
                        ["holidaydate"] = selectedDates[i],
                        ["holidayname"] = holidayname,
                    };
                    data.Add("holidayrequestid", holidayrequestid);
                    data.Add("issytemgenerated", false);
                    data.Add("isworkingday", false);
                    data.Add("isweekend", false);
                    // A day this request already holds is updated under its request id, so no
                    // second row is made; a new day names the rows of that date (the shifts'
                    // calendar days) that no other request holds.
                    var upd = new Update("galmeliohrms_holidays").Values(data)
                           .Where(Exp.Eq("holidaydate", selectedDates[i]) & (existingRequest.Result != null
                               ? Exp.Eq("holidayrequestid", (long)holidayrequestid)
                               : Exp.Null("holidayrequestid") | Exp.Eq("holidayrequestid", 0L)));

                    // An UPDATE only changes rows that already exist. A selected date with no
                    // matching row therefore gets no holiday from this branch.
                    var updRes = await _repository.ExecuteAsync(request, upd);
                }
            }
            //add Case
            else
            {
                // With todate before fromdate nothing is inserted and the action still reports
                // success.
                if (fromdate <= todate)
                {
                    for (var holidaydate = fromdate; holidaydate <= todate; holidaydate = holidaydate.AddDays(1))
                    {
                        // Id 0 together with IsNewEntity and IsIdentity makes SaveAsync insert a
                        // row whose holidayid the table assigns. A fresh options object is built
                        // for each day.
                        var opt = new EntityOptions()
                        {
                            Id = 0,
                            IsNewEntity = true,
                            
                            IsIdentity = true,
                            PkColumn = "holidayid",
                            TableName = "galmeliohrms_holidays",
                        };

                        // The __IsNewEntity and __Id entries repeat the insert intent inside the
                        // data itself. Statusid 1 is set only on this path.
                        var data = new dict()
                        {
                            ["__IsNewEntity"] = true,
                            ["__Id"] = 0,
                            ["statusid"] = 1,
                            ["holidayname"] = holidayname,
                            ["holidaydate"] = holidaydate
                        };

                        data.Add("holidayrequestid", holidayrequestid);
                        var holidayActionRes = await _repository.SaveAsync(request, opt, data);
                    }
                }
            }



            // The "as" cast yields null for Obj when the request object is not an ExpandoObject.
            // PkValue is passed through unchanged from the provider object.
            var respObj__ = new FormActionResponse()
            {
                Obj = reqObj as ExpandoObject,
                PkValue = defaultPkValue
            };

            var res = ActionResponse<FormActionResponse>.CreateSuccessResponse("success", respObj__);

            // Task.FromResult is awaited at once, so this simply returns res.
            return await Task.FromResult(res);
        }
        /// <summary>
        /// A new empty list is built on each read, so no app is listed here.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get { return new List<UniqueKey>(); }
        }
    }
}
