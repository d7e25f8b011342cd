/*
 * Handles the HolidayCalendar form action for a shift form: it reads the shift's parameters and a
 * JSON calendar from the submitted request object, then saves an all-weeks holiday calendar and up
 * to five per-week day sets through the holiday manager. For an existing shift it first looks up
 * the stored calendar id and the stored week item ids for weeks 1 to 5. It deletes a stored week
 * whose submitted list is empty and puts the found ids into the save requests. A shift counts as
 * new when its primary key parameter converts to 0, and then every id stays 0. The shift schedule
 * app's installed app id is attached to each saved record, and the action answers success with the
 * original request object and the default primary key.
 */
using Galmelio.HRMS.Leaves.Requests;
using Galmelio.HRMS.Managers;
using static Galmelio.HRMS.Resources;
using Unibase.Core;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;
using Unibase.Platform.Keys;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    /// <summary>
    /// Has no fields, so ExecuteAsync resolves its managers from the dependency container on every
    /// call and keeps no state between calls.
    /// </summary>
    internal class HolidayCalendarActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            // Uses the runtime type, so a subclass would report its own assembly-qualified name
            // rather than this class's.
            get { return this.GetType().AssemblyQualifiedName; }
        }

        public string FormActionName
        {
            get { return "HolidayCalendar"; }
        }

        public string Description
        {
            get { return "HolidayCalendar ActionProvider"; }
        }

        public UniqueKey UniqueId
        {
            get { return Resources.Actions.HolidayCalendar; }
        }

        public int ActionType
        {
            get { return 2; }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            // The select request built here is used for every read call below, while the save and
            // delete calls take the original request instead.
            var srequest = SelectRequest.FromRequest(request);
            var appmanager = DependencyConfig.Resolve<IAppManager>();
            // The dynamic request object is viewed as a dictionary so keys can be read by name; a
            // missing "DocParameters" or "RequestObj" key makes the indexer throw
            // KeyNotFoundException.
            IDictionary<string, dynamic> dictObj = obj;
            var docParameters = (List<DocParameter>)dictObj["DocParameters"];
            // The doc type is lowered before comparing, so any casing of the shift doc type
            // matches; Find returns null when nothing matches, and the next line then throws
            // NullReferenceException.
            var shiftInfo = docParameters.Find(x => x.DocType.ToLower() == "galmeliohrms_shifts");
            var parameters = shiftInfo.Parameters;
            // The shift id stays text here and is parsed to Int64 at each lookup; it is kept
            // separate from defaultPKValue, which is what the saves write as ShiftId.
            var ShiftId = parameters["shiftid"].ToString();
            // The as cast yields null when RequestObj is not a string-to-object dictionary, and
            // the ContainsKey call below would then throw.
            var requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            var _holidayManager = DependencyConfig.Resolve<IHolidayManager>();
            var ShiftInstalledApp = await appmanager.GetInstalledAppAsync(srequest, "Galmelio_Extension_HRMs_ShiftSchedule_App_ShiftSchedule");
            // This id is stamped onto every holiday calendar row and week item row saved below.
            var installedappid = ShiftInstalledApp.Result.InstalledAppId;
            // All ids start at 0 and are replaced only by values found in storage for an existing
            // shift.
            var holidaycalendarid = 0L;
            var firstweekitemid = 0L;
            var secondweekitemid = 0L;
            var thirdweekitemid = 0L;
            var fourthweekitemid = 0L;
            var fifthweekitemid = 0L;
            // The key's type comes from the type name held in Pk_DatatypeUniqueKey; Type.GetType
            // returns null for an unknown name, and ChangeType then throws ArgumentNullException.
            // Example: "__Id" holding "0" with an Int64 type name converts to 0, so the shift
            // counts as new.
            var pkValue = Convert.ChangeType(parameters["__Id"], Type.GetType(shiftInfo.Pk_DatatypeUniqueKey));
            bool IsNewEntity;
            // A zero key means the shift is not stored yet, so there are no calendar or week rows
            // to look up.
            if (Convert.ToInt64(pkValue) == 0)
            {
                IsNewEntity = true;
                holidaycalendarid = 0;
                firstweekitemid = 0;
                secondweekitemid = 0;
                thirdweekitemid = 0;
                fourthweekitemid = 0;
                fifthweekitemid = 0;
            }
            else
            {
                IsNewEntity = false;
                // Looks up the stored calendar by the parsed shift id; only the first row's
                // holidaycalendarid is used, and with no rows the id stays 0.
                var holidaycalendarinfo = await _holidayManager.GetHolidayCalendarAsync(srequest, Convert.ToInt64(ShiftId));
                if (holidaycalendarinfo.Result.Count > 0)
                    holidaycalendarid = Convert.ToInt64(holidaycalendarinfo.Result[0]["holidaycalendarid"].ToString());
            }
            // Declared outside the block because it is reassigned inside. When the request has no
            // Calendar key, nothing is deleted or saved and the action still reports success.
            string firstweek = "";
            if (requestObj.ContainsKey("Calendar"))
            {
                var ShiftCalender = requestObj["Calendar"].ToString();
                // The calendar arrives as a JSON array of objects. Only its first element is read,
                // and an empty array skips all deleting and saving.
                var deserializeObj = JsonHelper.DeserializeJson<List<ExpandoObject>>(ShiftCalender);
                if (deserializeObj.Count > 0)
                {
                    IDictionary<string, dynamic> items = deserializeObj[0];

                    // All six keys must be present in that first element, or the dictionary
                    // indexer throws.
                    var allweeks = items["AllWeeks"].ToString();
                    firstweek = items["FirstWeek"].ToString();
                    var secondweek = items["SecondWeek"].ToString();
                    var thirdweek = items["ThirdWeek"].ToString();
                    var fourthweek = items["FourthWeek"].ToString();
                    var fifthweek = items["FifthWeek"].ToString();
                    var data = allweeks.ToString();
                    // Merges separate per-day objects into one so each week deserializes to a
                    // single item: for example [{"Sunday":true},{"Monday":true}] becomes
                    // [{"Sunday":true,"Monday":true}], one entry with both flags set. The AllWeeks
                    // text is not merged this way, so each of its objects becomes its own calendar
                    // save.
                    if(firstweek.Contains(",")) 
                        firstweek = firstweek.Replace("},{",",");
                    if (secondweek.Contains(","))
                    {
                        secondweek = secondweek.Replace("},{", ",");
                    }
                    if (thirdweek.Contains(","))
                    {
                        thirdweek = thirdweek.Replace("},{", ",");
                    }
                    if (fourthweek.Contains(","))
                    {
                        fourthweek = fourthweek.Replace("},{", ",");
                    }
                    if (fifthweek.Contains(","))
                    {
                        fifthweek = fifthweek.Replace("},{", ",");
                    }
                    // The counts of these six lists decide everything that follows. A week whose
                    // list is empty is deleted from storage and skipped when saving, and an empty
                    // all-weeks list saves no calendar row.
                    var ShiftCalenderReq = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Galmelio.HRMS.Leaves.Requests.HolidayCalendar>>(allweeks);
                    var firstweekReq = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Galmelio.HRMS.Leaves.Requests.CalendarWeekItems>>(firstweek);
                    var secondweekReq = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Galmelio.HRMS.Leaves.Requests.CalendarWeekItems>>(secondweek);
                    var thirdweekReq = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Galmelio.HRMS.Leaves.Requests.CalendarWeekItems>>(thirdweek);
                    var fourthweekReq = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Galmelio.HRMS.Leaves.Requests.CalendarWeekItems>>(fourthweek);
                    var fifthweekReq = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Galmelio.HRMS.Leaves.Requests.CalendarWeekItems>>(fifthweek);
                    // For an existing shift, each week's stored item id is fetched before any save
                    // so the save requests below carry it instead of 0. A stored week whose
                    // submitted list is empty is deleted, and its id is still recorded even though
                    // no save for that week follows.
                    if (!IsNewEntity)
                    {
                        // The third argument is the week number. It matches the fixed WeekId
                        // written for the same week in the saves below.
                        var firstcalenderweekitem = await _holidayManager.GetCalendarWeekItemAsync(srequest, Convert.ToInt64(ShiftId), 1);
                        if (firstcalenderweekitem.Result.Count > 0)
                        {
                            var id = Convert.ToInt64(firstcalenderweekitem.Result[0]["weekitemid"].ToString());
                            firstweekitemid = id;
                            if (firstweekReq.Count == 0)
                            {
                                await _holidayManager.DeleteWeekItemAsync(request, id);
                            }
                        }
                        var secondcalenderweekitem = await _holidayManager.GetCalendarWeekItemAsync(srequest, Convert.ToInt64(ShiftId), 2);
                        if (secondcalenderweekitem.Result.Count > 0)
                        {
                            var id = Convert.ToInt64(secondcalenderweekitem.Result[0]["weekitemid"].ToString());
                            secondweekitemid = id;
                            if (secondweekReq.Count == 0)
                            {
                                await _holidayManager.DeleteWeekItemAsync(request, id);
                            }
                        }
                        var thirdcalenderweekitem = await _holidayManager.GetCalendarWeekItemAsync(srequest, Convert.ToInt64(ShiftId), 3);
                        if (thirdcalenderweekitem.Result.Count > 0)
                        {
                            var id = Convert.ToInt64(thirdcalenderweekitem.Result[0]["weekitemid"].ToString());
                            thirdweekitemid = id;
                            if (thirdweekReq.Count == 0)
                            {
                                await _holidayManager.DeleteWeekItemAsync(request, id);
                            }
                        }
                        var fourthcalenderweekitem = await _holidayManager.GetCalendarWeekItemAsync(srequest, Convert.ToInt64(ShiftId), 4);
                        if (fourthcalenderweekitem.Result.Count > 0)
                        {
                            var id = Convert.ToInt64(fourthcalenderweekitem.Result[0]["weekitemid"].ToString());
                            fourthweekitemid = id;
                            if (fourthweekReq.Count == 0)
                            {
                                await _holidayManager.DeleteWeekItemAsync(request, id);
                            }
                        }
                        var calenderweekitem = await _holidayManager.GetCalendarWeekItemAsync(srequest, Convert.ToInt64(ShiftId), 5);
                        if (calenderweekitem.Result.Count > 0)
                        {
                            var id = Convert.ToInt64(calenderweekitem.Result[0]["weekitemid"].ToString());
                            fifthweekitemid = id;
                            if (fifthweekReq.Count == 0)
                            {
                                await _holidayManager.DeleteWeekItemAsync(request, id);
                            }
                        }
                    }
                    // Every all-weeks row is saved with the same calendar id and with
                    // defaultPKValue as its shift, each day flag passing through
                    // Convert.ToBoolean.
                    if (Convert.ToInt32(ShiftCalenderReq.Count) > 0)
                    {
                        foreach (var HolidayCalendar in ShiftCalenderReq)
                        {
                            var requestAllWeeks = new Galmelio.HRMS.Leaves.Requests.HolidayCalendar
                            {
                                HolidayCalendarId = holidaycalendarid,
                                ShiftId = defaultPKValue,
                                AllSundays = Convert.ToBoolean(HolidayCalendar.AllSundays),
                                AllMondays = Convert.ToBoolean(HolidayCalendar.AllMondays),
                                AllTuesdays = Convert.ToBoolean(HolidayCalendar.AllTuesdays),
                                AllWednesdays = Convert.ToBoolean(HolidayCalendar.AllWednesdays),
                                AllThursdays = Convert.ToBoolean(HolidayCalendar.AllThursdays),
                                AllFridays = Convert.ToBoolean(HolidayCalendar.AllFridays),
                                AllSaturdays = Convert.ToBoolean(HolidayCalendar.AllSaturdays),
                                InstalledappId = installedappid
                            };

                            await _holidayManager.SaveHolidayCalendarAsync(request, requestAllWeeks);
                        }
                    }
                    // Each week's rows are saved with that week's stored item id and a fixed
                    // WeekId from 1 to 5; the id is 0 for a new shift or for a week with nothing
                    // stored. After the merge above, a week sent as several per-day objects
                    // arrives here as one row.
                    if (firstweekReq.Count > 0)
                    {
                        foreach (var firstweekdata in firstweekReq)
                        {
                            var requestfirstweekitems = new Galmelio.HRMS.Leaves.Requests.CalendarWeekItems
                            {
                                WeekItemId = firstweekitemid,
                                ShiftId = defaultPKValue,
                                WeekId = 1,
                                Sunday = Convert.ToBoolean(firstweekdata.Sunday),
                                Monday = Convert.ToBoolean(firstweekdata.Monday),
                                Tuesday = Convert.ToBoolean(firstweekdata.Tuesday),
                                Wednesday = Convert.ToBoolean(firstweekdata.Wednesday),
                                Thursday = Convert.ToBoolean(firstweekdata.Thursday),
                                Friday = Convert.ToBoolean(firstweekdata.Friday),
                                Saturday = Convert.ToBoolean(firstweekdata.Saturday),
                                InstalledappId = installedappid,

                            };

                            await _holidayManager.SaveCalendarweekItemsAsync(request, requestfirstweekitems);

                        }
                    }

                    // Week 2 follows the same pattern as week 1; Convert.ToInt32 on the int count
                    // leaves its value unchanged.
                    if (Convert.ToInt32(secondweekReq.Count) > 0)
                    {
                        foreach (var secondweekdata in secondweekReq)
                        {
                            var requestsecondweekitems = new Galmelio.HRMS.Leaves.Requests.CalendarWeekItems
                            {
                                WeekItemId = secondweekitemid,
                                ShiftId = defaultPKValue,
                                WeekId = 2,
                                Sunday = Convert.ToBoolean(secondweekdata.Sunday),
                                Monday = Convert.ToBoolean(secondweekdata.Monday),
                                Tuesday = Convert.ToBoolean(secondweekdata.Tuesday),
                                Wednesday = Convert.ToBoolean(secondweekdata.Wednesday),
                                Thursday = Convert.ToBoolean(secondweekdata.Thursday),
                                Friday = Convert.ToBoolean(secondweekdata.Friday),
                                Saturday = Convert.ToBoolean(secondweekdata.Saturday),
                                InstalledappId = installedappid,
                            };

                            await _holidayManager.SaveCalendarweekItemsAsync(request, requestsecondweekitems);

                        }
                    }

                    // Week 3 uses thirdweekitemid, which only the week 3 lookup above fills.
                    if (Convert.ToInt32(thirdweekReq.Count) > 0)
                    {
                        foreach (var thirddweekdata in thirdweekReq)
                        {
                            var requestthirdweekitems = new Galmelio.HRMS.Leaves.Requests.CalendarWeekItems
                            {
                                WeekItemId = thirdweekitemid,
                                ShiftId = defaultPKValue,
                                WeekId = 3,
                                Sunday = Convert.ToBoolean(thirddweekdata.Sunday),
                                Monday = Convert.ToBoolean(thirddweekdata.Monday),
                                Tuesday = Convert.ToBoolean(thirddweekdata.Tuesday),
                                Wednesday = Convert.ToBoolean(thirddweekdata.Wednesday),
                                Thursday = Convert.ToBoolean(thirddweekdata.Thursday),
                                Friday = Convert.ToBoolean(thirddweekdata.Friday),
                                Saturday = Convert.ToBoolean(thirddweekdata.Saturday),
                                InstalledappId = installedappid,

                            };

                            await _holidayManager.SaveCalendarweekItemsAsync(request, requestthirdweekitems);

                        }
                    }

                    // Week 4 mirrors the others; for a new shift a row saved here carries
                    // WeekItemId 0.
                    if (Convert.ToInt32(fourthweekReq.Count) > 0)
                    {
                        foreach (var fourthdweekdata in fourthweekReq)
                        {
                            var requestfourthweekitems = new Galmelio.HRMS.Leaves.Requests.CalendarWeekItems
                            {
                                WeekItemId = fourthweekitemid,
                                ShiftId = defaultPKValue,
                                WeekId = 4,
                                Sunday = Convert.ToBoolean(fourthdweekdata.Sunday),
                                Monday = Convert.ToBoolean(fourthdweekdata.Monday),
                                Tuesday = Convert.ToBoolean(fourthdweekdata.Tuesday),
                                Wednesday = Convert.ToBoolean(fourthdweekdata.Wednesday),
                                Thursday = Convert.ToBoolean(fourthdweekdata.Thursday),
                                Friday = Convert.ToBoolean(fourthdweekdata.Friday),
                                Saturday = Convert.ToBoolean(fourthdweekdata.Saturday),
                                InstalledappId = installedappid

                            };

                            await _holidayManager.SaveCalendarweekItemsAsync(request, requestfourthweekitems);
                        }
                    }

                    // Week 5 is the last one handled; no week beyond the fifth is read from the
                    // calendar JSON or saved.
                    if (Convert.ToInt32(fifthweekReq.Count) > 0)
                    {
                        foreach (var fifthweekdata in fifthweekReq)
                        {
                            var requestfifthweekitems = new Galmelio.HRMS.Leaves.Requests.CalendarWeekItems
                            {
                                WeekItemId = fifthweekitemid,
                                ShiftId = defaultPKValue,
                                WeekId = 5,
                                Sunday = Convert.ToBoolean(fifthweekdata.Sunday),
                                Monday = Convert.ToBoolean(fifthweekdata.Monday),
                                Tuesday = Convert.ToBoolean(fifthweekdata.Tuesday),
                                Wednesday = Convert.ToBoolean(fifthweekdata.Wednesday),
                                Thursday = Convert.ToBoolean(fifthweekdata.Thursday),
                                Friday = Convert.ToBoolean(fifthweekdata.Friday),
                                Saturday = Convert.ToBoolean(fifthweekdata.Saturday),
                                InstalledappId = installedappid,

                            };

                            await _holidayManager.SaveCalendarweekItemsAsync(request, requestfifthweekitems);
                        }
                    }
                }
            }
            // Returns the unchanged request object and defaultPKValue, not the shift id parsed
            // from the parameters. The results of the save and delete calls are not inspected, so
            // success is reported once they all complete without throwing.
            var formAction_res = new FormActionResponse();
            formAction_res.Obj = obj;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }



        /// <summary>
        /// A new empty list is built on each read, so callers never share an instance.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>();
            }
        }
    }
}
