/*
 * Info model for an event row carrying its name, a pincode and two text fields about guests.
 * GetQuery selects the five columns from galmeliocommunications_events with no joins or filters,
 * and GetDefaultSort puts the highest Eventid first.
 */
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using System.Collections.Generic;

namespace  Galmelio.Communication.Infos
{
	/// <summary>
    /// Galmelio.Communication events class	
    /// </summary>
    public class Events : BaseInfo, IInfo
	{
		#region Properties

      
		public long Eventid { get; set; }

		public string EventName { get; set; }
		
		/// <summary>
		/// EventGuests and Guests are plain strings stored in the events table itself, separate
		/// from the rows of the Eventguests link table.
		/// </summary>
		public string EventGuests { get; set; }
		
		public string Pincode { get; set; }
		
		public string Guests { get; set; }
		

		#endregion

		/// <summary>
		/// EventGuests is listed first, so its numeric value is zero and Eventid's is one.
		/// </summary>
		public enum Property
		{

		 	EventGuests ,

			Eventid ,

			EventName ,

			Pincode ,

			Guests 

		}

    		public override string __PkColumn { get { return "Eventid"; } }
		public string __TableName { get { return "galmeliocommunications_events"; } }
	

		#region Get Query
	
        /// <summary>
        /// Get Query
        /// </summary>
        /// <returns>Select Query</returns> 
        public override Select GetQuery()
		{
			string[] columns = 
		   {"galmeliocommunications_events.Eventid"	, "galmeliocommunications_events.EventName"	, "galmeliocommunications_events.EventGuests"	, "galmeliocommunications_events.Pincode"	, "galmeliocommunications_events.Guests"	};
			Select query = new Select("galmeliocommunications_events").Columns(columns);
			return query;
		}
		#endregion
        #region Default Sort
		/// <summary>
        /// Get Default Sort
        /// </summary>
        /// <returns>Sort List</returns> 
			
        public SortList GetDefaultSort()
        {
            SortList sortList=new SortList();
            sortList.Add(new Sort("Eventid", Unibase.Data.Enums.SortOrder.Descending));
			return sortList;

		}
		#endregion
	}
}
