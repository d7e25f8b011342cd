/*
 * Renames an uploaded guest photo after the guest's id, stores the new path in the guests table,
 * then moves the file on disk and places a copy in a shared People folder. ExecuteAsync reads the
 * guest id and photo path from the guests doc parameter and rewrites the path's last segment to
 * "<guestid>.<ext>". It saves that path to the database before touching any file. IsUnderWebRoot
 * gates all of this, so only paths that resolve inside /wwwroot are renamed or copied.
 */
using Galmelio.Communication.Managers;
using Galmelio.Communications.Resources;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galmelio.Communication.Objects.Providers.ActionProviders
{
    internal class UploadImagePostActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Communication.Objects.Providers.ActionProviders.UploadImagePostActionProvider";
        public string FormActionName => "Upload Guest Image Post";
        public string Description => "Upload Guest Image PostActionProvider";
        public int ActionType => 2;
        public UniqueKey UniqueId => Galmelio.Communications.Resources.Actions.UploadImage;
        public List<UniqueKey> AppliedApps { get => new List<UniqueKey>() { Galmelio.Communications.Resources.Actions.Guests }; }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic IdValue = providerObject.IdValue;
            dynamic obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;


            SelectRequest srequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> dictObj = (IDictionary<string, dynamic>)obj;

            IDictionary<string, dynamic> requestObj = dictObj["RequestObj"] as IDictionary<string, dynamic>;

            // A parameter with this doc type must be present, because Find returns null when none
            // matches.
            DocParameter eventInfo = docParametersList.Find(x => x.DocType == "galmeliocommunications_guests");

            // A guest id of zero skips all database and file work, but the method still reports
            // success.
            long guestid = System.Convert.ToInt64(eventInfo.Parameters["guestid"]);

            var _fileHelper = DependencyConfig.Resolve<IFileHelper>();
            var _eventmanager = DependencyConfig.Resolve<IEventManager>();
            if (guestid != 0)
            {
                string imagepath = eventInfo.Parameters["photourl"].ToString();
                if (!string.IsNullOrEmpty(imagepath))
                {
                    // Paths containing backslashes, or resolving outside the web root, are left
                    // unchanged.
                    if (!imagepath.Contains("\\") && IsUnderWebRoot(imagepath))
                    {
                        // Example with guestid 42: "~/_files/Guests/photo.jpg" splits into four
                        // segments, and "photo.jpg" gives the extension "jpg". The last segment
                        // then becomes "42.jpg". A file name without a dot uses the whole name as
                        // its extension.
                        var imagePathSplit = imagepath.Split("/");
                        var extension = imagePathSplit[imagePathSplit.Length - 1].Split(".");
                        imagePathSplit[imagePathSplit.Length - 1] = guestid.ToString() + "." + extension[extension.Length - 1];
                        string path = "";
                        foreach (string word in imagePathSplit)
                        {
                            path = path + word + "/";
                        }
                        // Drops the trailing slash the loop adds, giving "~/_files/Guests/42.jpg".
                        path = path.Remove(path.Length - 1, 1);
                        Update updateimagepath = new Update("galmeliocommunications_guests").Value("photourl", path).Where(Exp.Eq("guestid", guestid));
                        // The row is updated first, so a failed update leaves the file on disk
                        // untouched.
                        ActionResponse response = await _repository.ExecuteAsync(request, updateimagepath);
                        if (response.Status == ResponseStatus.Success)
                        {
                            // Uses the same "~" to "/wwwroot" mapping as IsUnderWebRoot, so
                            // "~/_files/Guests/42.jpg" becomes "/wwwroot/_files/Guests/42.jpg".
                            imagepath = imagepath.Replace("~", "/wwwroot");

                            path = path.Replace("~", "/wwwroot");

                            var image = imagepath;
                            var updatedImagePath = path;
                            // If no file exists at the target, the photo is moved there. If one
                            // exists and differs from the source, it is deleted first. If the
                            // source is already the target, nothing moves.
                            bool fileExits = await _fileHelper.IsFileExistsAsync(updatedImagePath);
                            if (!fileExits)
                            {
                                System.IO.File.Move(image, updatedImagePath);
                            }
                            else if (image != updatedImagePath)
                            {
                                await _fileHelper.DeleteFileAsync(updatedImagePath);
                                System.IO.File.Move(image, updatedImagePath);
                            }

                            // A second copy named "<guestid>.<ext>" goes into this folder, which
                            // is created if missing. Any earlier copy is deleted before copying.
                            var aipath = "/wwwroot/_files/People/";
                            var ai_Path = aipath;
                            if (!await _fileHelper.IsDirectoryExistAsync(ai_Path))
                            {
                                await _fileHelper.CreateDirectoryAsync(ai_Path);
                            }
                            bool fileExits_Ai = await _fileHelper.IsFileExistsAsync(ai_Path + guestid.ToString() + "." + extension[extension.Length - 1]);
                            if (!fileExits_Ai)
                            {
                                await _fileHelper.CopyFileAsync(updatedImagePath, ai_Path + guestid.ToString() + "." + extension[extension.Length - 1]);
                            }
                            else
                            {
                                await _fileHelper.DeleteFileAsync(ai_Path + guestid.ToString() + "." + extension[extension.Length - 1]);
                                await _fileHelper.CopyFileAsync(updatedImagePath, ai_Path + guestid.ToString() + "." + extension[extension.Length - 1]);
                            }
                        }
                    }
                }
            }


            // Success is returned whichever branch ran. The data is the request dictionary passed
            // through an as-cast, so it is null unless that object is a FormActionResponse.
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Image Saved Successfully.", (object)dictObj as FormActionResponse);
        }

        /// <summary>
        /// Maps "~" to "/wwwroot" and resolves the full path, which collapses ".." segments. The
        /// result must start with the root plus a separator, so "~/../x" fails, and so does
        /// "/wwwroot" itself. Ordinal comparison makes the check case-sensitive.
        /// </summary>
        private static bool IsUnderWebRoot(string virtualPath)
        {
            char separator = System.IO.Path.DirectorySeparatorChar;
            string root = System.IO.Path.GetFullPath("/wwwroot").TrimEnd(separator) + separator;
            string full = System.IO.Path.GetFullPath(virtualPath.Replace("~", "/wwwroot"));
            return full.StartsWith(root, System.StringComparison.Ordinal);
        }
    }
}
