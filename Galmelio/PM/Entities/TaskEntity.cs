using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.PM.Entities
{
    /// <summary>
    /// Maps the class to this table; the same name is returned by __TableName, so a rename must
    /// change both.
    /// </summary>
    [Table("unibasecommunications_tasks")]
    public class TaskEntity: BaseEntity, IEntity<long>
    { 
        /// <summary>
        /// The database assigns this identity value on insert, so it stays 0 until the row is
        /// saved, which IsTransient relies on.
        /// </summary>
        [Key, Column("TaskId"), DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long __Id { set; get; }
         
        /// <summary>
        /// The type allows null, but DataAnnotations validation rejects a task with no due date.
        /// </summary>
        [Required]
        public DateTime? DueDate { get; set; }
        
        public long FromUserId { get; set; }

         
        public int TaskTypeId { get; set; }

         
        [Required]
        public int PriorityId { get; set; }
        
        public string Subject { get; set; }
        
        public string Body { get; set; }
        
        public long AcceptedBy { get; set; }

        public DateTime? AcceptedDate { get; set; }

        public DateTime? ClosedDate { get; set; }

        public int TaskStatusId { get; set; }
        
        public long RuleId { get; set; }
        
        public long ParentTaskId { get; set; }
        
        public string TaskType { get; set; }
        
        public long RuleActionId { get; set; }
        
        public long RefId { get; set; }
        
        public string RefGuid { get; set; }

        public DateTime? StartDate { get; set; }
        
        public int AccessTypeId { get; set; }
        
        public string Remarks { get; set; }

        public decimal Points { get; set; }

        public long InstalledAppId { get; set; }

        public long AssignedTo { get; set; }

        public string Code { get; set; }

        public string AlertTime { get; set; }

        public DateTime? ActualStartDate { get; set; }

        public DateTime? ActualEndDate { get; set; }

        public bool IsReopened { get; set; }

        public decimal Duration { get; set; }

        public string ExecutedActionId { get; set; }

        public long StageId { get; set; }

        public DateTime StageUpdatedDate { get; set; }

        public long SeriesId { get; set; }
        /// <summary>
        /// Returns the column name given in the Column attribute on __Id, and must stay in step
        /// with it.
        /// </summary>
        public string __PkColumn => "TaskId";

        public string __TableName => "unibasecommunications_tasks";

        /// <summary>
        /// A task counts as new when its identity is still 0; after insert it holds the generated
        /// value, for example 42, and this returns false.
        /// </summary>
        public bool IsTransient()
        {
            return __Id == 0;
        }
    }
}
