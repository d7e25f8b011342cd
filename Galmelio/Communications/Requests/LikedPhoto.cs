/*
 * Input to the like action; the manager overwrites LikedBy and LinkedPotoId.
 */
using System;

namespace Galmelio.Communications.Requests
{
    public class LikedPhoto:Unibase.Platform.Data.BaseRequest
    {
        public Int64 LinkedPotoId { set; get; }
        public Int64 PhotoId { set; get; }
        public Int64 LikedBy { set; get; }       
        public bool Liked { set; get; }
    }
}
