/*
 * Records one user's like on a photo: the photo id, the liking user's id and a Liked flag that is
 * false until set.
 */
using Unibase.Platform.Communications.Enums;
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;

namespace Galmelio.Communication.Requests
{
    public class LikedPhoto : BaseRequest
    {
        public long LinkedPotoId { get; set; }
        public long PhotoId { get; set; }
        public long LikedBy { get; set; }
        public bool Liked { get; set; }

    }
}
