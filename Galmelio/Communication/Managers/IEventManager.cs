/*
 * Declares the event operations that are resolved through the dependency container: recording
 * photo likes and shares, and looking up events, guests, likes and shares by their ids. It also
 * covers saving guests, accepting or rejecting invitations and approving images. It produces QR
 * codes, random codes, thumbnails and resized images. Lookups take a SelectRequest and return a
 * SelectResponse, and writes take an ActionRequest and return an ActionResponse. Some of these
 * responses are typed with the Infos classes and some are untyped.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Infos=Galmelio.Communication.Infos;
using Galmelio.Communication.Requests;
using System;

namespace Galmelio.Communication.Managers
{
    public interface IEventManager : IManager, IResolvable
    {
        Task<ActionResponse<Infos.LikedPhoto>> LikedPhotoAsync(ActionRequest request, Requests.LikedPhoto obj);
        Task<ActionResponse<Infos.SharedPhoto>> SharedPhotosAsync(ActionRequest request, Requests.SharedPhoto obj);
        Task<SelectResponse<Infos.LikedPhoto>> GetLikedPhotosAsync(SelectRequest request, long LikedPhotoId);
        Task<SelectResponse<Infos.Events>> GetEventByEventidAsync(SelectRequest request, long Eventid);
        Task<SelectResponse<Infos.Eventguests>> GetEventGuestAsync(SelectRequest request, long Eventid, long Guestid);
        Task<SelectResponse<Infos.SharedPhoto>> GetSharedUsersAsync(SelectRequest request, long SharedImageId);
        Task<SelectResponse<Infos.SharedPhoto>> GetSharedUsersByUserIdAsync(SelectRequest request, long ImageId, long UserId);

        Task<SelectResponse<Infos.LikedPhoto>> GetUserLikedPhotoByPhotoIdAsync(SelectRequest request, long PhotoId, long likedBy);
        Task<SelectResponse> GetGuestUsersAsync(SelectRequest request);
        Task<SelectResponse> GetGuestByTagIdAsync(SelectRequest srequest, long tagid);
        /// <summary>
        /// Guest details come in as separate values, not as a request object. The phone number is a
        /// long, so it holds digits only and cannot keep a leading zero or plus sign.
        /// </summary>
        Task<ActionResponse> SaveGuestAsync(ActionRequest arequest, string contactname, long phonenumber, string emailaddress, long tenantid, string password, long userid, int titleid);
        Task<string> GenerateQrCodeAsync(ActionRequest request, long GuestId, string QrText,string Type);
        /// <summary>
        /// Returns the string directly instead of a Task, so callers use it without await.
        /// </summary>
        string GenerateRandomCodeAsync(SelectRequest srequest, int length);
        Task<ActionResponse> RejectInvitationAsync(ActionRequest request, long eventGuestId);
        Task<ActionResponse> AcceptInvitationAsync(ActionRequest request, long eventGuestId);
        Task<ActionResponse> approvedImageAsync(ActionRequest request, long statusId, long DocumentFileId);
        Task<string> CreateThumbnailAsync(ActionRequest request, string  filePath);
        /// <summary>
        /// Also synchronous: it returns the resized System.Drawing.Image for the given Size.
        /// </summary>
        System.Drawing.Image ResizeImageAsync(ActionRequest request, System.Drawing.Image image, string filepath, System.Drawing.Size size);
        /// <summary>
        /// Returns every guest of one event in a single response, whereas GetEventGuestAsync
        /// targets one guest by event id and guest id.
        /// </summary>
        Task<SelectResponse<List<Infos.Eventguests>>> GetEventGuestsAsync(SelectRequest request, long Eventid);

    }
}
