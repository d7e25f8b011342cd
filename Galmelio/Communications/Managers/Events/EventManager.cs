/*
 * Records likes and shares of photos and reads them back. Each action opens a transaction and
 * looks up an existing row for the photo and user. It then loads that entity or marks a new one,
 * copies request values onto it and saves it through the repository. It commits or rolls back only
 * a transaction started here. The getters add an equality test to the request's existing filter
 * and return one record, and the actions use them to find rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Galmelio.Communications.Entities;
using Galmelio.Communications.Infos;
using Galmelio.Communications.Requests;
using Galmelio.CRM.Entities;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Core;
using Unibase.Core.Helpers;
using System.Text.Json;

namespace Galmelio.Communications.Managers.Events
{
    using Galmelio.Communication.Managers;
    using Infos = Galmelio.Communication.Infos;
    using Requests = Galmelio.Communication.Requests;
    public partial class EventManager : BaseManager, IEventManager
    {
        /// <summary>
        /// Fetches one like by key; the like action calls this after saving, to return the stored
        /// row.
        /// </summary>
        public SelectResponse<Infos.LikedPhoto> GetLikedPhotos(SelectRequest request, long LikedPhotoId)
        {

            // The condition is ANDed onto whatever filter the caller set, and the result is stored
            // back on that same request.
            var exp = request.Filter();
            exp &= Exp.Eq(Infos.LikedPhoto.Property.LikedPhotoId.ToString(), LikedPhotoId);
            request.Filter(exp);
            return GetSingle<Infos.LikedPhoto>(request);
        }

        public SelectResponse<Infos.SharedPhoto> GetSharedUsers(SelectRequest request, long SharedImageId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Infos.SharedPhoto.Property.SharedImageId.ToString(), SharedImageId);
            request.Filter(exp);
            return GetSingle<Infos.SharedPhoto>(request);
        }
         /// <summary>
         /// Finds the share of one image to one recipient; UserId is compared with SharedTo, not
         /// SharedBy.
         /// </summary>
         public SelectResponse<Infos.SharedPhoto> GetSharedUsersByUserId(SelectRequest request, long ImageId, long UserId)
        {
            var exp = request.Filter();
            exp &= Exp.And(Exp.Eq(Infos.SharedPhoto.Property.ImageId.ToString(), ImageId),
                            Exp.Eq(Infos.SharedPhoto.Property.SharedTo.ToString(), UserId));
            request.Filter(exp);
            return GetSingle<Infos.SharedPhoto>(request);
        }

        /// <summary>
        /// Finds the current user's like of one photo; a null Result means no row exists yet.
        /// </summary>
        public SelectResponse<Infos.LikedPhoto> GetUserLikedPhotoByPhotoId(SelectRequest request, long PhotoId, long likedBy)
        {
            var exp = request.Filter();
            exp &= Exp.And(Exp.Eq(Infos.LikedPhoto.Property.PhotoId.ToString(), PhotoId),
                            Exp.Eq(Infos.LikedPhoto.Property.LikedBy.ToString(), likedBy));
            request.Filter(exp);
            return GetSingle<Infos.LikedPhoto>(request);
        }


        /// <summary>
        /// Reads the whole guests table ordered by guestid, with no filter or parameters. The
        /// request supplies only the execution context, and Result is returned as JSON text rather
        /// than typed rows.
        /// </summary>
        [SelectMethod(MethodName = "getguestusers", ApiName = "getguestusers", PackageName = "galmelio", AppName = "communications", ModuleName = "events", Description = "getguestusers", UniqueName = "galmelio_communications_events_getguestusers")]
        public SelectResponse GetGuestUsers(SelectRequest request)
        {
            string strSQL = new Select("galmeliocommunications_guests").OrderBy("guestid", false).ToString();
            var parameters = new List<Parameter>();

            var data = GetDataTable(request, strSQL, parameters);
            var json = JsonHelper.ToJson(data).ToArray();
            string jsoncontacts = JsonSerializer.Serialize(json);
            var response = new SelectResponse();
            response.Result = jsoncontacts;
            return response;
        }

        /// <summary>
        /// Creates or updates the caller's like of a photo and returns the saved row.
        /// </summary>
        [ActionMethod(MethodName = "likedphoto", ApiName = "likedphoto", PackageName = "galmelio", AppName = "communications", ModuleName = "events", Description = "likedphoto", UniqueName = "galmelio_communications_events_likedphoto")]
        public ActionResponse<Infos.LikedPhoto> LikedPhoto(ActionRequest request, Requests.LikedPhoto obj)
        {
            try
            {
                var LikedObj = new LikedPhotoEntity();

                using (var transaction = request.BeginTransaction())
                {
                    var sRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

                    // The liker always comes from the request identity, overriding any LikedBy in
                    // the payload.
                    obj.LikedBy = request.Identity.UserId;

                    var response = GetUserLikedPhotoByPhotoId(sRequest, obj.PhotoId, obj.LikedBy);
                    // For example, if user 7 likes photo 42 for the first time, no row is found,
                    // so LinkedPotoId becomes 0 and a new entity is saved.
                    if (response.Result != null)
                    {
                        obj.LinkedPotoId = response.Result.LikedPhotoId;
                    }
                    else
                    {
                        obj.LinkedPotoId = 0;
                    }
                    if (obj.LinkedPotoId == 0)
                    {
                        LikedObj.__IsNewEntity = true;
                    }
                    else
                    {
                        // The stored row is loaded so that request fields left as 0 keep their
                        // saved values, and __Id tells Save which row to update.
                        LikedObj = _repository.Get<LikedPhotoEntity>(sRequest, obj.LinkedPotoId);
                        LikedObj.__IsNewEntity = false;
                        LikedObj.__Id = obj.LinkedPotoId;
                    }

                    // A zero in the request keeps the stored value; Liked has no fallback, because
                    // false is a real value.
                    LikedObj.PhotoId = obj.PhotoId != 0 ? obj.PhotoId : LikedObj.PhotoId;
                    LikedObj.LikedBy = obj.LikedBy != 0 ? obj.LikedBy : LikedObj.LikedBy;
                    LikedObj.Liked = obj.Liked;


                   var data = _repository.Save(request, LikedObj);
                    if (data.Status == ResponseStatus.Success)
                    {

                        var result = GetLikedPhotos(sRequest, LikedObj.__Id);


                        // Only a transaction begun by this call is committed here; an outer
                        // caller's transaction is left to that caller.
                        if (transaction.StartedLocal) request.CommitTransaction();

                        return ActionResponse<Infos.LikedPhoto>.CreateSuccessResponse("Photo Liked Saved", result.Result);
                    }
                    if (transaction.StartedLocal) request.RollbackTransaction();

                    return ActionResponse<Infos.LikedPhoto>.CreateErrorResponse("417", "Photo Liked Saving failed");
                }
            }
            catch(Exception e)
            {
                // Any exception returns the same 417 error response, and the exception is not
                // passed back to the caller.
                return ActionResponse<Infos.LikedPhoto>.CreateErrorResponse("417", "Photo Liked Saving failed");
            }
          
           
        }

        /// <summary>
        /// Shares one image from the caller to every id in UserIds within one transaction. The
        /// first failed save rolls back and returns, so with three recipients a failure on the
        /// second one never reaches the third.
        /// </summary>
        [ActionMethod(MethodName = "sharedphotos", ApiName = "sharedphotos", PackageName = "galmelio", AppName = "communications", ModuleName = "events", Description = "sharedphotos", UniqueName = "galmelio_communications_events_sharedphotos")]
        public ActionResponse<Infos.SharedPhoto> SharedPhotos(ActionRequest request, Requests.SharedPhoto obj)
        {
            try
            {

                var shareObj = new SharedPhotoEntity();

                using (var transaction = request.BeginTransaction())
                {
                    var sRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

                    var shared_by = request.Identity.UserId;

                    // A null list throws and ends in the catch's error; an empty list saves
                    // nothing and still reports success.
                    foreach (var sharedUserId in obj.UserIds)
                    {
                        // Resetting the key and creating a fresh entity keeps the previous
                        // recipient's row from being reused for this one.
                        obj.SharedImageId = 0;
                        shareObj = new SharedPhotoEntity();

                        var response = GetSharedUsersByUserId(sRequest, obj.ImageId, sharedUserId);
                        if (response.Result != null)
                        {
                            obj.SharedImageId = response.Result.SharedImageId;
                        }
                        if (obj.SharedImageId == 0)
                        {
                            shareObj.__IsNewEntity = true;
                        }
                        else
                        {
                            shareObj = _repository.Get<SharedPhotoEntity>(sRequest, obj.SharedImageId);
                            shareObj.__IsNewEntity = false;
                            shareObj.__Id = obj.SharedImageId;
                        }

                        shareObj.ImageId = obj.ImageId != 0 ? obj.ImageId : shareObj.ImageId;
                        shareObj.GalleryId = obj.GalleryId != 0 ? obj.GalleryId : shareObj.GalleryId;
                        shareObj.SharedBy = shared_by != 0 ? shared_by : shareObj.GalleryId;
                        shareObj.SharedTo = sharedUserId != 0 ? sharedUserId : shareObj.SharedTo;


                        var data = _repository.Save(request, shareObj);
                        if (data.Status != ResponseStatus.Success)
                        {

                            if (transaction.StartedLocal) request.RollbackTransaction();

                            return ActionResponse<Infos.SharedPhoto>.CreateErrorResponse("417", "Photo Sharing Saving failed");
                        }
                    }

                    // The commit happens once, after every recipient's save has succeeded.
                    if (transaction.StartedLocal) request.CommitTransaction();

                    return ActionResponse<Infos.SharedPhoto>.CreateSuccessResponse("Photo Shared Sucesfull", null);
                }
            }
            catch (Exception e)
            {
                return ActionResponse<Infos.SharedPhoto>.CreateErrorResponse("417", "Photo Liked Saving failed");
            }

           
        }
        }
    }
