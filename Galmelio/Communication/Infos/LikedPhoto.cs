/*
 * Info model for a like record on a photo, mapped to the same table and key column as
 * LikedPhotoEntity, with a default sort that puts the highest LikedPhotoId first.
 */
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using System.Collections.Generic;

namespace  Galmelio.Communication.Infos
{
	/// <summary>
    /// Galmelio.Communication likedphoto class	
    /// </summary>
    public class LikedPhoto : BaseInfo, IInfo
	{
		#region Properties

      
		public long PhotoId { get; set; }
		
		public long LikedBy { get; set; }

		public long LikedPhotoId { get; set; }

		/// <summary>
		/// Liked has no entry in the Property enum, unlike the three id properties.
		/// </summary>
		public bool Liked {  get; set; }


		#endregion

		public enum Property
		{
			PhotoId ,
			LikedBy ,
			LikedPhotoId 
		}

    		public override string __PkColumn { get { return "LikedPhotoId"; } }
		public string __TableName { get { return "galmeliocommunications_likedphotos"; } }
        #region Default Sort
		/// <summary>
        /// Get Default Sort
        /// </summary>
        /// <returns>Sort List</returns> 
			
        public SortList GetDefaultSort()
        {
            SortList sortList=new SortList();
            // The sort is descending on the key column, so ids 3, 7 and 5 come back as 7, 5, 3.
            sortList.Add(new Sort("LikedPhotoId", Unibase.Data.Enums.SortOrder.Descending));
			return sortList;

		}
		#endregion
	}
}
