/*
 * Copies guest photos into a per-event folder, clears an event's QR code file and drops guests
 * removed from the event, driven by fields of the submitted form record. The pipe-separated
 * "guests" value is used twice: first to copy each listed guest's photo, then as the set of guests
 * to keep. Event work runs only for a nonzero "eventid". The managers and file helper are resolved
 * from the dependency container on each call, and the record and key are returned as they came in.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Galmelio.Communication.Infos;
using Galmelio.Communication.Managers;
using Unibase.Dependency;
using Unibase.Platform.Keys;

namespace Galmelio.Communication.Objects.Providers.ActionProviders
{
    public partial class EventPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        // The provider's name, key and action type, as EventPreActionProvider.OtherVersion.cs gives them (that file stays out:
        // it is another product's version).
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "EventPreActionProvider";
        public string Description => "EventPreActionProvider";
        public int ActionType => 1;
        public UniqueKey UniqueId => Galmelio.Communications.Resources.Actions.EventPre;
        public List<UniqueKey> AppliedApps => new() { Galmelio.Communications.Resources.Actions.EventPre };

        #region Public Methods
        /// <summary>
        /// The result only echoes the request object and key; all the work is done through database
        /// lookups, file operations and manager calls before it.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> RunAction(FormProviderObject providerObject, SelectRequest request)
        {
            IDictionary<string, object> obj = providerObject.RequestObject;
            var pkValue = providerObject.DefaultPKValue;
            var selectRequest = SelectRequest.FromRequest(request);
            IMeetingManager _meetingManager = DependencyConfig.Resolve<IMeetingManager>();
            IFileHelper _fileHelper = DependencyConfig.Resolve<IFileHelper>();
            IEventManager _eventManager = DependencyConfig.Resolve<IEventManager>();

            // Write your custom action logic here..
            var _Eventid = Convert.ToInt64(Convert.ToString(obj["eventid"]));
            var _Scansetting = Convert.ToInt64(Convert.ToString(obj["scansetting"]));
            string _Guests = Convert.ToString(obj["guests"]);
            // For example "12|0|15" yields "12", "0" and "15"; this array is reused below as the
            // keep list.
            string[] _Guestlist = _Guests.Split('|');
            string _Urlvalue = string.Empty;
            if (_Guests != null)
            {
                foreach (var item in _Guestlist)
                {

                    // A "0" entry gets no photo copy, though it stays in the keep list used after
                    // the copy loop.
                    if (item != "0")
                    {
                        long eventguestid = Convert.ToInt64(Convert.ToInt64(item));
                        var selectguestimagepaths = new Select("galmeliocommunications_guests").AllColumns()
                            .Where(Exp.Eq("guestid", eventguestid));
                        List<Parameter> dbParametersPhoto = new List<Parameter>();
                        dbParametersPhoto.Add(new Parameter("guestid", eventguestid));
                        var _Eventguestids = await GetDataTableAsync(selectRequest, selectguestimagepaths, dbParametersPhoto);
                        // Only the first returned row's "photourl" is used.
                        string _Urlguestid = _Eventguestids.Rows[0]["photourl"].ToString();
                        if ((_Urlguestid != null) && (_Urlguestid != ""))
                        {
                            // The "~" root prefix becomes "/wwwroot" so the path matches the
                            // folders the file helper is given below.
                            _Urlguestid = _Urlguestid.Replace("~", "/wwwroot");
                            string[] pathParts = _Urlguestid.Split("/");
                            // The extension is the text after the last dot of the final path
                            // segment, so "ann.photo.jpg" gives "jpg".
                            string[] fileParts = pathParts[pathParts.Length - 1].Split(".");
                            string extension = fileParts[fileParts.Length - 1];

                            // Guest images are kept apart per tenant, with one subfolder per
                            // event.
                            string guestImagePath = "/wwwroot/_files/" + request.Identity.TenantId.ToString() + "/guestimage/";
                            string eventFolderPath = guestImagePath + "/" + _Eventid + '/';
                            bool isDirExist = await _fileHelper.IsDirectoryExistAsync(eventFolderPath);
                            if (isDirExist == false)
                            {
                                await _fileHelper.CreateDirectoryAsync(eventFolderPath);
                            }
                            // The copy is named by guest id plus the source extension, so guest 15
                            // with a jpg photo becomes "15.jpg" in the event folder.
                            string targetPath = eventFolderPath + eventguestid.ToString() + "." + extension;
                            // An existing copy is left in place, so a later photo change for the
                            // same guest and event is not copied again.
                            bool isFileExist = await _fileHelper.IsFileExistsAsync(targetPath);
                            if (isFileExist == false)
                            {
                                await _fileHelper.CopyFileAsync(_Urlguestid, targetPath);
                            }
                        }
                    }
                }
            }

            if (_Eventid != 0)
            {
                // The stored QR code file is deleted only when "scansetting" is 2; other values
                // leave it in place.
                if (_Scansetting == 2)
                {
                    var select = new Select("galmeliocommunications_events")
                    .Columns("qrcodepath").
                    Where(Exp.Eq("eventid", _Eventid)).OrderBy("eventid", false).Top(1).ToString();
                    List<Parameter> dbParameters = new List<Parameter>();
                    dbParameters.Add(new Parameter("eventid", _Eventid));
                    var _Qrcodepath = await GetDataTableAsync(selectRequest, select, dbParameters);
                    if (_Qrcodepath.Rows.Count > 0)
                    {
                        _Urlvalue = Convert.ToString(_Qrcodepath.Rows[0][0]);
                        if (!string.IsNullOrEmpty(_Urlvalue))
                        {
                            _Urlvalue = _Urlvalue.Replace("~", "/wwwroot");
                            string qrCodePath = _Urlvalue;
                            await _fileHelper.DeleteFileAsync(qrCodePath);
                        }
                    }
                }

                // Fetches the guests currently linked to the event so they can be checked against
                // the submitted list.
                var _Guestids = await _eventManager.GetEventGuestsAsync(selectRequest, _Eventid) as SelectResponse<List<Eventguests>>;
                HashSet<string> deleteids = new HashSet<string>(_Guestlist);
                // Ids are compared as strings. If the event has guests 12, 15 and 20 and the list
                // is "12|15", only guest 20 is selected for removal.
                var _Deleteguests = _Guestids.Result.Where(a => !deleteids.Contains(Convert.ToString(a.Guestid))).ToList();
                if (_Deleteguests.Count > 0)
                {
                    foreach (var guest in _Deleteguests)
                    {
                        // Each removal passes both the event-guest record id and the event id.
                        await _meetingManager.DeleteEventguestIdsAsync(ActionRequest.FromRequest(request), guest.Eventguestid, guest.Eventid);
                    }
                }
            }

            FormActionResponse result = new FormActionResponse();
            // The cast gives null when the request object is not an ExpandoObject.
            result.Obj = obj as ExpandoObject;
            result.PkValue = pkValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", result);
        }
        #endregion
    }
}
