/*
 * Validates a banner form before it is saved, accepting either an uploaded image or an mp4 video
 * but not both. ExecuteAsync reads the form values from the request object as a string-keyed
 * dictionary. It parses the UploadImage value as one file record and the VideoUpload value as a
 * list of file records, then returns success or an error message. The descriptive properties
 * identify the provider by the Actions.BannerPre key, which is also its only applied app.
 */
using Galmelio.Communications.Resources;
using System;
using SysDic = System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Files.Requests;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Core.Helpers;
using System.Collections.Generic;
using System.Text.Json;


namespace Galmelio.Communications.Providers.ActionProviders.Banners
{
    public class BannerPreActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return this.GetType().AssemblyQualifiedName; }
        }
        public string FormActionName
        {
            get { return "Banner Pre"; }
        }

        public string Description
        {
            get { return "Banner PreActionProvider"; }
        }

        public int ActionType
        {
            get { return 1; }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.BannerPre;
            }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() {
                  Actions.BannerPre
                };
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            // Viewing the request object as a dictionary lets fields be read by their form names.
            // A key that is absent makes the indexer throw.
            SysDic.IDictionary<string,object> dictObj = obj;

            DocParameter BannerInfo = docParametersList.Find(x => x.DocType == "galmeliomkt_banner");
            string BannerName = dictObj["BannerName"].ToString();
            string ImageUpload = dictObj["UploadImage"].ToString();
            // The video field is serialized back to JSON so it can be parsed into a list of file
            // records. UploadImage is instead read through ToString and parsed directly.
            string videoUpload = JsonSerializer.Serialize(dictObj["VideoUpload"]);
            string[] imagePathSplit = ImageUpload.Split("/");

            string[] extension = imagePathSplit[imagePathSplit.Length - 1].Split(".");
            string imageExtension = extension[extension.Length - 1];

            var _dbContext = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();
            var srequest = SelectRequest.FromRequest(request);

            // .Result waits for the parse to finish, so this call completes synchronously.
            var infodata = JsonHelper.Deserialize<Unibase.Platform.Files.Requests.File>(ImageUpload).Result;

            SysDic.List<Unibase.Platform.Files.Requests.File> videoinfodata =JsonHelper.DeserializeJson<SysDic.List<Unibase.Platform.Files.Requests.File>>(videoUpload);

            // A video counts as uploaded only when the list holds more than one entry, and the mp4
            // check reads the second entry at index 1. Example: image FileData set plus two video
            // entries hits this error.
            if (!string.IsNullOrEmpty(infodata.FileData) && videoinfodata.Count > 1)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("", "ImageFile And VideoFile Both Shouldn't Upload At A Time.");
            }
            else if (((videoinfodata.Count > 1) && (videoinfodata[1].FileType == "mp4")) )
            {
                // Reached when the image has no data, there are two or more video entries, and the
                // second entry's FileType is exactly mp4. The comparison is case-sensitive.
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("", dictObj as FormActionResponse);
            }
            else if ((!string.IsNullOrEmpty(infodata.FileData)))
            {
                // An image-only upload, or an image with zero or one video entries; in this branch
                // the video list is not checked.
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("", dictObj as FormActionResponse);
            }

            // Reached when there is no image data and either fewer than two video entries exist or
            // the second entry's type is not mp4.
            return ActionResponse< FormActionResponse>.CreateErrorResponse("", "Please Upload Correct File Formate");
        }
    }
}
