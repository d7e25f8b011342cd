/*
 * Info model for a meeting record, combining schedule text, coordinates, assigned contacts and
 * colleagues, expense figures, and tag and alert fields. It declares no query of its own;
 * GetDefaultSort orders by MeetingId descending, highest id first.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using System.Collections.Generic;
using Galmelio.Communication.Requests;

namespace  Galmelio.Communication.Infos
{
	/// <summary>
    /// Galmelio.Communication meeting class	
    /// </summary>
    public class Meeting : BaseInfo, IInfo
	{
		#region Properties

        
		public long MeetingId { get; set; }
		
		public string CityName { get; set; }
		
		public string Notes { get; set; }
		
		public string MeetingSubject { get; set; }
		
		public int MessageTypeId { get; set; }
		
		public long TaskId { get; set; }
		
		public string MeetingURL { get; set; }
		
		public string ImageUrl { get; set; }
		
		public string Remarks { get; set; }
		
		/// <summary>
		/// MeetingLatId and MeetingLngId are strings, so any numeric use of them needs parsing
		/// first.
		/// </summary>
		public string MeetingLatId { get; set; }
		
		public string MeetingLngId { get; set; }
		
		public string AssignedContacts { get; set; }
		
		public string AssignedColleagues { get; set; }
		
		/// <summary>
		/// decimal holds these amounts exactly in base ten; an unset value is zero.
		/// </summary>
		public decimal PlannedExpense { get; set; }
		
		public decimal ActualExpense { get; set; }
		
		public int RefStatusId { get; set; }
		
		public long TagId { get; set; }

		public string TagName { get; set; }

		public long Leads { get; set; }
		public long BusinessLeads { get; set; }
		public long Count { get; set; }
		public int MaxResTime { get; set; }
		public long InstalledAppId { get; set; }

		public string RefGuid {  get; set; }
		public bool IsAlert {  get; set; }
		public string AlertTime { get; set; }
		public string Subjects {  get; set; }
		/// <summary>
		/// DueDate is a DateTime while StartDate and EndDate below are strings, so the two kinds
		/// need different handling when compared or formatted.
		/// </summary>
		public DateTime DueDate { get; set; }
		public string Subject {  get; set; }   
		public string StartDate{  get; set; }
		public string EndDate {  get; set; }
		public decimal Volume { get; set; }

		/// <summary>
		/// Each list field is paired with a _Text field (Cohosts with Cohosts_Text, and likewise
		/// MeetingFollowers and AssignedColleagues); nothing in this class keeps a pair in step.
		/// </summary>
		public string Cohosts { get; set; }
		public string Cohosts_Text { get; set; }
		public string MeetingFollowers { get; set; }
		public string MeetingFollowers_Text { get; set; }
		public string AssignedColleagues_Text { get; set; }
		#endregion

		/// <summary>
		/// The enum includes TenantId, VersionGuid and CreatedBy, which this class does not
		/// declare, and leaves out later properties such as TagId and the alert fields.
		/// </summary>
		public enum Property
		{
			MeetingId ,
			StartDate,
			EndDate,
			CityName ,
			Notes ,
			MeetingSubject ,
			MessageTypeId ,
			TaskId ,
			MeetingURL ,
			TenantId,
			VersionGuid ,
			ImageUrl ,
			Remarks ,
			AssignedContacts ,
			AssignedColleagues ,
			CreatedBy 
		}

    		public override string __PkColumn { get { return "MeetingId"; } }
		public string __TableName { get { return "galmeliocommunications_meetings"; } }
		public long FromUserId { get; set; }
	
		#region Default Sort
		/// <summary>
        /// Get Default Sort
        /// </summary>
        /// <returns>Sort List</returns> 
			
        public SortList GetDefaultSort()
        {
            SortList sortList=new SortList();
            sortList.Add(new Sort("MeetingId", Unibase.Data.Enums.SortOrder.Descending));
			return sortList;

		}
		#endregion
	}
}
