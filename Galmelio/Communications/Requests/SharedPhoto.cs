/*
 * Input to the share action: one image and gallery, shared to each id in UserIds; the manager
 * resets SharedImageId for each recipient.
 */
using System;
using System.Collections.Generic;

namespace Galmelio.Communications.Requests
{
    public class SharedPhoto:Unibase.Platform.Data.BaseRequest
    {
        public List<Int64> UserIds { set; get; }
        public List<String> UserNames { set; get; }

        public Int64 ImageId { set; get; }
        public Int64 GalleryId { set; get; }

        public Int64 SharedImageId { set; get; }
    }

}
