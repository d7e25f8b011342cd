/*
 * Info model for the link table between events and guests, where each row pairs one Eventid with
 * one Guestid under its own Eventguestid key. GetQuery selects exactly those three columns,
 * table-qualified, and GetDefaultSort puts the highest Eventguestid first.
 */
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using System.Collections.Generic;

namespace  Galmelio.Communication.Infos
{
	/// <summary>
    /// Galmelio.Communication eventguests class	
    /// </summary>
    public class Eventguests : BaseInfo, IInfo
	{
		#region Properties

      
		public long Eventguestid { get; set; }

		public long Guestid { get; set; }
		
		public long Eventid { get; set; }
		

		#endregion

		/// <summary>
		/// Eventid comes before Guestid here, the reverse of the property order, so the enum's
		/// numeric values do not follow property positions.
		/// </summary>
		public enum Property
		{

		 	Eventguestid ,

			Eventid ,

			Guestid 

		}

    		public override string __PkColumn { get { return "Eventguestid"; } }
		public string __TableName { get { return "galmeliocommunications_eventguests"; } }
	

		#region Get Query
	
        /// <summary>
        /// Get Query
        /// </summary>
        /// <returns>Select Query</returns> 
        public override Select GetQuery()
		{
			// Qualifying each column with the table name keeps the names unambiguous if joins are
			// later added to the returned Select.
			string[] columns = 
		   {"galmeliocommunications_eventguests.Eventguestid"	, "galmeliocommunications_eventguests.Guestid"	, "galmeliocommunications_eventguests.Eventid"	};
			Select query = new Select("galmeliocommunications_eventguests").Columns(columns);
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
            sortList.Add(new Sort("Eventguestid", Unibase.Data.Enums.SortOrder.Descending));
			return sortList;

		}
		#endregion
	}
}
