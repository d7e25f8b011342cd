/*
 * Entity for a like record: which user (LikedBy) liked which photo (PhotoId), with a Liked flag
 * and a long __Id.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Communication.Entities
{
    internal class LikedPhotoEntity : BaseEntity, IEntity<long>
    {
        public long __Id { get; set; }
        public long PhotoId { get; set; }
        public long LikedBy { get; set; }
        public bool Liked { get; set; }

        /// <summary>
        /// This is the same table and key column name that the LikedPhoto info class uses.
        /// </summary>
        public string __TableName { get { return "galmeliocommunications_likedphotos"; } }
        public string __PkColumn { get { return "LikedPhotoId"; } }
        public bool IsTransient()
        {
            throw new NotImplementedException();
        }
    }
}
