/*
 * Maps one row of the UnibaseCommunications_Tasks table onto a data-annotated class used for
 * writing task records. The identity key __Id is stored in the TaskId column, and __PkColumn and
 * __TableName return those same names as plain strings. Nullable DateTime fields can hold no
 * value, while the plain numeric and bool fields read as zero or false until set. IsTransient
 * cannot be called.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform;

namespace Galmelio.Communications.Entities
{
	/// <summary>
	/// Write-side mapping of the task table; the key is exposed as __Id but maps to the TaskId
	/// column.
	/// </summary>
	[Table("UnibaseCommunications_Tasks")]
	public class TaskEntity: Unibase.Platform.Data.BaseEntity, Unibase.Platform.Data.IEntity<long> 
	{  
		/// <summary>
		/// The Identity option has the database assign this key on insert, so new rows get their
		/// key from the database rather than from this property.
		/// </summary>
		[Key()]
		[Column("TaskId")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]	
		public long __Id { get; set;}	
		
		public long SeriesId{ get; set;}		
		public string Subject{ get; set;}		
		public string Body{ get; set;}		
		public string Code{ get; set;}		
		public long InstalledAppId{ get; set;}		
		public long FromUserId{ get; set;}		
		/// <summary>
		/// This is a plain long, so an unaccepted task holds 0 here, while AcceptedDate can stay
		/// null.
		/// </summary>
		public long AcceptedBy{ get; set;}		
		public Nullable<DateTime> AcceptedDate{ get; set;}		
		public Nullable<DateTime> ClosedDate{ get; set;}		
		public string TaskUrl{ get; set;}		
		public int WorkflowId{ get; set;}		
		public int TaskStatusId{ get; set;}		
		public long RuleId{ get; set;}		
		public long ParentTaskId{ get; set;}		
		public Nullable<DateTime> MaxResTime{ get; set;}		
		public string AssignedRoles{ get; set;}		
		public string AssignedUsers{ get; set;}		
		public long RejectStageId{ get; set;}		
		public long ApproveStageId{ get; set;}		
		public int DelayTime{ get; set;}		
		public long RuleActionId{ get; set;}		
		public string RefId{ get; set;}		
		public string RefGuid{ get; set;}		
		public int AccessTypeId{ get; set;}		
		/// <summary>
		/// The entity carries StageId, which Task exposes only through its Property names and the
		/// joined stage columns.
		/// </summary>
		public long StageId{ get; set;}		
		/// <summary>
		/// Non-nullable, so saving an entity without setting it writes DateTime.MinValue.
		/// </summary>
		public DateTime StageUpdatedDate{ get; set;}		
		public long ReasonId{ get; set;}		
		public string Remarks{ get; set;}		
		public long AssignedTo{ get; set;}		
		public string ExecutedActionId{ get; set;}		
		public Nullable<DateTime> StartDate{ get; set;}		
		public decimal Points{ get; set;}		
		public string Followers{ get; set;}		
		public string AlertTime{ get; set;}		
		public int PriorityId{ get; set;}		
		public decimal Duration{ get; set;}		
		public decimal ActualDuration{ get; set;}		
		public int TaskTypeId{ get; set;}		
		public string TaskType{ get; set;}		
		public Nullable<DateTime> DueDate{ get; set;}		
		/// <summary>
		/// This is a plain bool, so it reads false until it is set.
		/// </summary>
		public bool IsReopened{ get; set;}		
		public long ApprovalFormId{ get; set;}		
		public long ApprovalFormPkId{ get; set;}		
		public long RejectFormId{ get; set;}		
		public long RejectFormPkId{ get; set;}		
		public string ConfirmKeyText{ get; set;}		
		public string RejectKeyText{ get; set;}		
		public string ParentRefGuid{ get; set;}		
		public Nullable<DateTime> ActualStartDate{ get; set;}		
		public Nullable<DateTime> ActualEndDate{ get; set;}
		
	
		/// <summary>
		/// This must stay equal to the Column name on __Id. The string is not tied to the
		/// attribute, so renaming one leaves the other stale.
		/// </summary>
		public string __PkColumn { get { return "TaskId";}}		

		/// <summary>
		/// This repeats the Table attribute's name by hand, so both must be changed together.
		/// </summary>
		public string __TableName { get { return "UnibaseCommunications_Tasks";}}		
           
		
		/// <summary>
		/// Calling this always throws NotImplementedException.
		/// </summary>
		public bool IsTransient()
		{
            throw new NotImplementedException();
        }
	}
}
