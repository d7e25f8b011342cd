/*
 * Async members of the partial EventManager that cover photo likes and shares, events and guests,
 * invitations, QR codes and images. The photo members only wrap the class's synchronous methods in
 * already-completed tasks, so their work runs on the caller's thread before the task is returned.
 * The event queries add their conditions to the caller's request filter. The tag and guest queries
 * write their SQL straight against the tables. The invitation answers share one status update,
 * which reports 404 when no row changed. The QR and thumbnail members produce image files and
 * return their paths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QRCoder;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;

namespace Galmelio.Communications.Managers.Events
{
    using Galmelio.Communication.Managers;
    using Infos = Galmelio.Communication.Infos;
    using Requests = Galmelio.Communication.Requests;

    /// <summary>
    /// The event members that the providers reach through IEventManager: photo likes and shares,
    /// events and their guests, invitations, QR codes and images.
    /// </summary>
    public partial class EventManager
    {
        /// <summary>
        /// Task.FromResult runs LikedPhoto first and then wraps its finished result, so the
        /// returned task is already complete.
        /// </summary>
        public Task<ActionResponse<Infos.LikedPhoto>> LikedPhotoAsync(ActionRequest request, Requests.LikedPhoto obj) =>
            Task.FromResult(LikedPhoto(request, obj));

        public Task<ActionResponse<Infos.SharedPhoto>> SharedPhotosAsync(ActionRequest request, Requests.SharedPhoto obj) =>
            Task.FromResult(SharedPhotos(request, obj));

        public Task<SelectResponse<Infos.LikedPhoto>> GetLikedPhotosAsync(SelectRequest request, long LikedPhotoId) =>
            Task.FromResult(GetLikedPhotos(request, LikedPhotoId));

        public Task<SelectResponse<Infos.SharedPhoto>> GetSharedUsersAsync(SelectRequest request, long SharedImageId) =>
            Task.FromResult(GetSharedUsers(request, SharedImageId));

        public Task<SelectResponse<Infos.SharedPhoto>> GetSharedUsersByUserIdAsync(SelectRequest request, long ImageId, long UserId) =>
            Task.FromResult(GetSharedUsersByUserId(request, ImageId, UserId));

        public Task<SelectResponse<Infos.LikedPhoto>> GetUserLikedPhotoByPhotoIdAsync(SelectRequest request, long PhotoId, long likedBy) =>
            Task.FromResult(GetUserLikedPhotoByPhotoId(request, PhotoId, likedBy));

        public Task<SelectResponse> GetGuestUsersAsync(SelectRequest request) =>
            Task.FromResult(GetGuestUsers(request));

        public async Task<SelectResponse<Infos.Events>> GetEventByEventidAsync(SelectRequest request, long Eventid)
        {
            // The condition is added to the filter the caller's request already holds, and it is
            // written back into that same request, so a request reused across calls keeps
            // gathering conditions.
            var exp = request.Filter();
            exp &= Exp.Eq(Infos.Events.Property.Eventid.ToString(), Eventid);
            request.Filter(exp);
            return await GetSingleAsync<Infos.Events>(request);
        }

        public async Task<SelectResponse<Infos.Eventguests>> GetEventGuestAsync(SelectRequest request, long Eventid, long Guestid)
        {
            var exp = request.Filter();
            // Both the event id and the guest id must match for the single row to be found.
            exp &= Exp.Eq(Infos.Eventguests.Property.Eventid.ToString(), Eventid) & Exp.Eq(Infos.Eventguests.Property.Guestid.ToString(), Guestid);
            request.Filter(exp);
            return await GetSingleAsync<Infos.Eventguests>(request);
        }

        public async Task<SelectResponse<List<Infos.Eventguests>>> GetEventGuestsAsync(SelectRequest request, long Eventid)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Infos.Eventguests.Property.Eventid.ToString(), Eventid);
            request.Filter(exp);
            return await GetListAsync<Infos.Eventguests>(request);
        }

        /// <summary>
        /// The guests tagged with the tag, as JSON rows.
        /// </summary>
        public async Task<SelectResponse> GetGuestByTagIdAsync(SelectRequest srequest, long tagid)
        {
            // Guests are joined to tag items on refid equal to guestid, and only the guest columns
            // are selected.
            var select = new Select("galmeliocommunications_guests").Columns("galmeliocommunications_guests.*")
                .InnerJoin("unibasecmn_tagitems", Exp.EqColumns("unibasecmn_tagitems.refid", "galmeliocommunications_guests.guestid"))
                .Where(Exp.Eq("unibasecmn_tagitems.tagid", tagid));
            var data = await GetDataTableAsync(srequest, select);
            // The data table is turned into JSON and that value is serialized again, so Result
            // holds JSON text. TotalRecords is the number of rows.
            return new SelectResponse { Result = System.Text.Json.JsonSerializer.Serialize(JsonHelper.ToJson(data)), TotalRecords = data.Rows.Count };
        }

        /// <summary>
        /// Stores a guest and gives back its id.
        /// </summary>
        public async Task<ActionResponse> SaveGuestAsync(ActionRequest arequest, string contactname, long phonenumber, string emailaddress, long tenantid, string password, long userid, int titleid)
        {
            var values = new Dictionary<string, object>
            {
                { "contactname", contactname }, { "phonenumber", phonenumber }, { "emailaddress", emailaddress }, { "tenantid", tenantid },
                { "password", password }, { "userid", userid }, { "titleid", titleid }
            };
            // IsNewEntity makes this an insert, and IsIdentity leaves guestid for the database to
            // assign.
            var options = new EntityOptions { TableName = "galmeliocommunications_guests", PkColumn = "guestid", IsNewEntity = true, IsIdentity = true };
            return await _repository.SaveAsync(arequest, options, values);
        }

        /// <summary>
        /// A QR code of the text, stored as a PNG file; the result is the file's path.
        /// </summary>
        public async Task<string> GenerateQrCodeAsync(ActionRequest request, long GuestId, string QrText, string Type)
        {
            using var generator = new QRCodeGenerator();
            // A null text is encoded as an empty string, using error-correction level Q.
            using var data = generator.CreateQrCode(QrText ?? "", QRCodeGenerator.ECCLevel.Q);
            // Each QR module is drawn 10 pixels wide in the PNG.
            var png = new PngByteQRCode(data).GetGraphic(10);
            var fileHelper = DependencyConfig.Resolve<IFileHelper>();
            // The file name is Type, the guest id and a suffix; for example Type "invite" and
            // guest 42 give invite_42_qrcode.png. The content is passed as base64.
            var file = new Unibase.Core.Helpers.Files.Requests.File(Convert.ToBase64String(png), Type + "_" + GuestId + "_qrcode.png");
            // Without an identity the file is saved under tenant 0.
            return await fileHelper.SaveFileAsync(file, request.Identity?.TenantId ?? 0);
        }

        /// <summary>
        /// A code of the given length made of capital letters and digits.
        /// </summary>
        public string GenerateRandomCodeAsync(SelectRequest srequest, int length)
        {
            // There are 36 symbols: 26 capital letters and 10 digits.
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // Each character is drawn on its own with RandomNumberGenerator.GetInt32(36), so every
            // symbol is equally likely. A length of 0 gives an empty code, and a negative length
            // throws in Enumerable.Range.
            return new string(Enumerable.Range(0, length).Select(_ => chars[System.Security.Cryptography.RandomNumberGenerator.GetInt32(chars.Length)]).ToArray());
        }

        /// <summary>
        /// The guest's invitation is declined (its status becomes inactive).
        /// </summary>
        public Task<ActionResponse> RejectInvitationAsync(ActionRequest request, long eventGuestId) =>
            SetEventGuestStatusAsync(request, eventGuestId, RowStatus.Inactive, "Invitation rejected");

        /// <summary>
        /// The guest's invitation is accepted (its status becomes active).
        /// </summary>
        public Task<ActionResponse> AcceptInvitationAsync(ActionRequest request, long eventGuestId) =>
            SetEventGuestStatusAsync(request, eventGuestId, RowStatus.Active, "Invitation accepted");

        private async Task<ActionResponse> SetEventGuestStatusAsync(ActionRequest request, long eventGuestId, RowStatus status, string message)
        {
            // The event guest's statusid is set to the number of the RowStatus value.
            var update = new Update("galmeliocommunications_eventguests").Value("statusid", (int)status).Where(Exp.Eq("eventguestid", eventGuestId));
            var result = await _repository.ExecuteAsync(request, update);
            // A failed update is passed through as it is.
            if (result.Status == ResponseStatus.Error) return result;
            // Result is read as the number of rows changed, and 0 means no event guest has that
            // id.
            if (Convert.ToInt32(result.Result) == 0) return ActionResponse.CreateErrorResponse("404", "Event guest not found");
            return ActionResponse.CreateSuccessResponse(message, eventGuestId);
        }

        /// <summary>
        /// The uploaded image gets the given status (approved or not).
        /// </summary>
        public async Task<ActionResponse> approvedImageAsync(ActionRequest request, long statusId, long DocumentFileId)
        {
            // Unlike the invitation updates, success is reported here even when no document file
            // matched the id.
            var update = new Update("unibase_documentfiles").Value("statusid", statusId).Where(Exp.Eq("documentfileid", DocumentFileId));
            var result = await _repository.ExecuteAsync(request, update);
            if (result.Status == ResponseStatus.Error) return result;
            return ActionResponse.CreateSuccessResponse("Image status updated", DocumentFileId);
        }

        /// <summary>
        /// A 150 pixel wide copy of the image beside it (thumb_ before the file name); the result is
        /// the copy's path.
        /// </summary>
        public Task<string> CreateThumbnailAsync(ActionRequest request, string filePath)
        {
            // The image is read from disk, and disposing it at the end of the method releases the
            // file.
            using var image = Image.FromFile(filePath);
            var width = 150;
            // Integer division keeps the aspect ratio, and both Math.Max calls keep the height at
            // least 1 and avoid dividing by zero. For example, 600×400 gives 400×150/600 = 100,
            // while a 3000×10 image gives 0, which is raised to 1.
            var height = Math.Max(1, image.Height * width / Math.Max(1, image.Width));
            using var thumbnail = ResizeImageAsync(request, image, filePath, new Size(width, height));
            // The thumbnail goes in the same folder as the source, named with the prefix thumb_.
            var thumbPath = Path.Combine(Path.GetDirectoryName(filePath) ?? "", "thumb_" + Path.GetFileName(filePath));
            thumbnail.Save(thumbPath);
            // All the work above runs synchronously, and the path is returned in an
            // already-completed task.
            return Task.FromResult(thumbPath);
        }

        /// <summary>
        /// The Bitmap constructor stretches the image to exactly the given size.
        /// </summary>
        public Image ResizeImageAsync(ActionRequest request, Image image, string filepath, Size size) =>
            new Bitmap(image, size);
    }
}
