/*
 * Shares one gallery image with several users. UserIds and UserNames are separate lists that stay
 * null until assigned, and nothing here ties their lengths or order together.
 */
using Unibase.Platform.Communications.Enums;
using Unibase.Platform.Data;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Galmelio.Communication.Requests
{
    public class SharedPhoto : BaseRequest
    {
        public List<long> UserIds { get; set; }
        public List<string> UserNames { get; set; }
        public long ImageId { get; set; }
        public long GalleryId { get; set; }
        public long SharedImageId { get; set; }

    }
}
