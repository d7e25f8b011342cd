/*
 * Holds one like as a row of the liked-photos table: the photo, the liking user and a liked flag.
 * The key column's name comes from the info type's LikedPhotoId member.
 */
using System;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Sorts = Unibase.Data.Sorting;
namespace Galmelio.Communications.Entities
{
    using Infos = Galmelio.Communication.Infos;
    internal class LikedPhotoEntity : BaseEntity, IEntity<Int64>
    {
		public Int64 __Id { get; set; }
        public string __TableName
        {
            get
            {
                return "galmeliocommunications_likedphotos";
            }

        }
        public string __PkColumn
        {
            get
            {
                return Infos.LikedPhoto.Property.LikedPhotoId.ToString();
            }
        }
        
        public Int64 PhotoId { get; set;}
        public Int64 LikedBy { get; set;}
        /// <summary>
        /// Copied from the request on every save, so false is stored on the same row as a true like
        /// would be.
        /// </summary>
        public bool Liked { get; set; }
      
    }
}
