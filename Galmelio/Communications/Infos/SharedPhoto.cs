/*
 * Read model for a share row, returned by the manager's share lookups. It names the shared-images
 * table and sorts by SharedImageId ascending by default, and its Property enum gives the column
 * names that filters use.
 */
using System;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Communications.Infos
{

    public class SharedPhoto : BaseInfo, IInfo
    {

        public override string __PkColumn
        {
            get
            {
                return Property.SharedImageId.ToString();
            }
        }

        public string __TableName
        {
            get
            {
                return "galmeliocommunications_sharedimages";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList Sorts = new SortList();
            Sorts.Add(new Sort(Property.SharedImageId.ToString(), SortOrder.Ascending));
            return Sorts;
        }

        /// <summary>
        /// Each member's ToString serves as a column name, so these names have to match the table's
        /// columns; the manager filters on ImageId, SharedTo and SharedImageId.
        /// </summary>
        public enum Property
        {
            SharedTo,
            SharedBy,
            GalleryId,
            ImageId,
            SharedImageId,
        }

        public Int64 SharedImageId { get; set; }
        public Int64 ImageId { get; set; }
        public Int64 GalleryId { get; set; }
        public Int64 SharedBy { get; set; }   
        public Int64 SharedTo { get; set; }         

    }
}
