/*
 * Read model for a like row, returned by the manager's selects. It names the same table as the
 * entity and sorts by key ascending by default, and its Property enum supplies the column names
 * used in filters.
 */
using System;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Communications.Infos
{

    public class LikedPhoto : BaseInfo, IInfo
    {

        public override string __PkColumn
        {
            get
            {
                return Property.LikedPhotoId.ToString();
            }
        }

        public string __TableName
        {
            get
            {
                return "galmeliocommunications_likedphotos";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList Sorts = new SortList();
            Sorts.Add(new Sort(Property.LikedPhotoId.ToString(), SortOrder.Ascending));
            return Sorts;
        }

        /// <summary>
        /// Each member's ToString is used as a column name, so renaming a member changes the column
        /// the filters target.
        /// </summary>
        public enum Property
        {
            PhotoId ,
            LikedBy,
            LikedPhotoId,
        }

        public Int64 PhotoId { get; set; }
        public Int64 LikedBy { get; set;  }
        public Int64 LikedPhotoId { get; set;   }
        public bool Liked { get; set; }
    }
}
