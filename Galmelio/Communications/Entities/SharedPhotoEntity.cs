/*
 * Holds one share as a row of the shared-images table: which image, in which gallery, shared by
 * which user to which user, keyed by the sharedimageid column.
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
    internal class SharedPhotoEntity : BaseEntity, IEntity<Int64>
    {
		public Int64 __Id { get; set; }
        public string __TableName
        {
            get
            {
                return "galmeliocommunications_sharedimages";
            }

        }
        public string __PkColumn
        {
            get
            {
                return "sharedimageid";
            }
        }
      
         public Int64 ImageId { get; set;}
         public Int64 GalleryId { get; set;}
        public Int64 SharedBy { get; set; }
        /// <summary>
        /// The manager matches an existing row on ImageId and SharedTo and updates it rather than
        /// adding another.
        /// </summary>
        public Int64 SharedTo { get; set; }



    }
}
