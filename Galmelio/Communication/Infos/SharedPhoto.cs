/*
 * Info model for an image shared from one user to another, identified by gallery and image ids. It
 * maps to the same table as SharedPhotoEntity and sorts by SharedImageId descending.
 */
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using System.Collections.Generic;

namespace  Galmelio.Communication.Infos
{
	/// <summary>
    /// Galmelio.Communication sharedphoto class	
    /// </summary>
    public class SharedPhoto : BaseInfo, IInfo
	{
		#region Properties

      
		public long SharedTo { get; set; }
		public long SharedBy { get; set; }
		public long GalleryId { get; set; }
		public long ImageId { get; set; }
		public long SharedImageId { get; set; }

		#endregion

		/// <summary>
		/// The enum covers all five properties, in declaration order.
		/// </summary>
		public enum Property
		{
			SharedTo ,
			SharedBy ,
			GalleryId ,
			ImageId ,
			SharedImageId 

		}
		/// <summary>
		/// SharedPhotoEntity names this key column sharedimageid; the spelling differs only in
		/// letter case.
		/// </summary>
		public override string __PkColumn { get { return "SharedImageId"; } }
		public string __TableName { get { return "galmeliocommunications_sharedimages"; } }

        #region Default Sort
		/// <summary>
        /// Get Default Sort
        /// </summary>
        /// <returns>Sort List</returns> 
			
        public SortList GetDefaultSort()
        {
            SortList sortList=new SortList();
            sortList.Add(new Sort("SharedImageId", Unibase.Data.Enums.SortOrder.Descending));
			return sortList;

		}
		#endregion
	}
}
