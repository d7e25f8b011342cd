/*
 * After a guest record is posted, this renames the guest's photo file to the guest's id, keeping
 * its folder and extension. It also points the guest row's photourl at the new path. Execute reads
 * the guest parameters from the posted object and builds the new URL. It moves the file only after
 * the database update reports success. ResolveWebRootPath turns both URLs into disk paths under
 * wwwroot, and any exception becomes an error response.
 */
using Galmelio.Communications.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Communication.Objects.Providers.ActionProviders
{
    class EventsPostActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Communication.Objects.Providers.ActionProviders.EventsPostActionProvider";
        public string FormActionName => "Events Post";
        public string Description => "Events PostActionProvider";
        public int ActionType => 2;
        public UniqueKey UniqueId => Actions.Events;
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.Events };
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            try
            {
                IDictionary<string, dynamic> res = obj;
                var reqObj = res["RequestObj"] as IDictionary<string, dynamic>;



                List<DocParameter> DocParameterList = res["DocParameters"];
                // If no guest parameter is present, Find returns null and the next line throws,
                // which ends in the error response.
                var attendee = DocParameterList.Find(x => x.DocType == "galmeliocommunications_guests");
                var attendeeid = Convert.ToInt64(((IDictionary<string, object>)attendee.Parameters)["guestid"]);
                // A zero guest id skips the rename entirely, but the call still returns success.
                if (attendeeid != 0)
                {
                    var url = ((IDictionary<string, object>)attendee.Parameters)["photourl"].ToString();
                    if (!string.IsNullOrEmpty(url))
                    {
                        var urlSegments = url.Split("/");
                        // Example: url "~/uploads/abc.png" with id 42 splits into "~", "uploads",
                        // "abc.png"; the last segment becomes "42.png".
                        var fileName = urlSegments[(urlSegments.Length) - 1].Split(".");
                        urlSegments[(urlSegments.Length) - 1] = attendeeid + "." + fileName[fileName.Length - 1];
                        var newurl = "";
                        foreach (var segment in urlSegments)
                        {
                            newurl += segment + "/";
                        }
                        // Each segment is followed by "/", so this drops the final slash, giving
                        // "~/uploads/42.png".
                        newurl = newurl.Remove(newurl.Length - 1, 1);
                        string filePath = ResolveWebRootPath(url);
                        string filePath1 = ResolveWebRootPath(newurl);
                        var guestQuery = new Update("galmeliocommunications_guests")
                            .Value("photourl", newurl)
                            .Where(Exp.Eq("guestid", attendeeid));
                        var guestresponse = _repository.Execute(request, guestQuery);

                        if (guestresponse.Status == ResponseStatus.Success)
                        {
                            // The overwrite flag replaces any file that already has the id-based
                            // name.
                            System.IO.File.Move(filePath, filePath1, true);
                        }
                    }
                }
                return ActionResponse<ExpandoObject>.CreateSuccessResponse("Image Saved Successfully.", res as ExpandoObject);
            }
            catch (Exception)
            {
                return ActionResponse<ExpandoObject>.CreateErrorResponse("417", "Image Save Failed.");
            }
        }

        private static string ResolveWebRootPath(string url)
        {
            string rootPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "wwwroot"));
            // "~/uploads/a.png" becomes the working directory plus "/wwwroot/uploads/a.png",
            // normalized so that ".." segments are resolved before the check.
            string fullPath = System.IO.Path.GetFullPath(System.IO.Directory.GetCurrentDirectory() + url.Replace("~", "/wwwroot"));
            // Appending the separator makes a sibling folder such as "wwwrootX" fail the prefix
            // test.
            if (!fullPath.StartsWith(rootPath + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal))
                throw new InvalidOperationException("Invalid photo path.");
            return fullPath;
        }
    }
}
