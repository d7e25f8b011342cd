/*
 * Entity for a photo shared from one user (SharedBy) to another (SharedTo), naming the image and
 * its gallery, with a long __Id.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Communication.Entities
{
    internal class SharedPhotoEntity : BaseEntity, IEntity<long>
    {
        public long __Id { get; set; }
        public long SharedTo { get; set; }
        public long SharedBy { get; set; }
        public long GalleryId { get; set; }
        public long ImageId { get; set; }

        public string __TableName { get { return "galmeliocommunications_sharedimages"; } }
        /// <summary>
        /// The key name is lower case here, while the SharedPhoto info class spells it
        /// SharedImageId for the same table.
        /// </summary>
        public string __PkColumn { get { return "sharedimageid"; } }
        public bool IsTransient()
        {
            throw new NotImplementedException();
        }
    }
}
