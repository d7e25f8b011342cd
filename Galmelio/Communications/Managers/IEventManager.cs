/*
 * Contract for the events manager: actions that record a like or a set of shares for the calling
 * user, and lookups of a like or share by key or by photo and user, plus a guest listing.
 */
using Galmelio.Communications.Infos;
using Galmelio.Communications.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Communications.Managers
{
    public interface IEventManager : IManager, Unibase.Dependency.IResolvable
    {
        #region Actions
        ActionResponse<Infos.LikedPhoto> LikedPhoto(ActionRequest request, Requests.LikedPhoto obj);
        ActionResponse<Infos.SharedPhoto> SharedPhotos(ActionRequest request, Requests.SharedPhoto obj);
        #endregion Actions
        #region Selects
        SelectResponse<Infos.LikedPhoto> GetLikedPhotos(SelectRequest request, long LikedPhotoId);
        SelectResponse<Infos.SharedPhoto> GetSharedUsers(SelectRequest request, long SharedImageId);
        SelectResponse<Infos.SharedPhoto> GetSharedUsersByUserId(SelectRequest request, long ImageId, long UserId);
        SelectResponse<Infos.LikedPhoto> GetUserLikedPhotoByPhotoId(SelectRequest request, long PhotoId ,long likedBy);
        /// <summary>
        /// Returns an untyped response whose Result is a JSON string.
        /// </summary>
        SelectResponse GetGuestUsers(SelectRequest request);

        #endregion Selects
    }
}
