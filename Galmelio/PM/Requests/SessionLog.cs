/*
 * Request object for a timed session on a task, with start and end times, timer text, state flags
 * and duration.
 */
namespace Galmelio.PM.Requests
{
    using System;
    using Unibase.Platform.Data;

    [Serializable]
    public class SessionLog : BaseRequest
    {
        public long SessionId { get; set; }
        public long TaskId { get; set; }
        public System.DateTime StartDate { get; set; }
        /// <summary>
        /// Nullable, unlike StartDate, which reads DateTime.MinValue if it is never assigned.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public string Timer { get; set; }
        public bool IsSessionPause { get; set; }
        public bool IsSessionStop { get; set; }
        public bool IsManual { get; set; }
        public decimal Duration { get; set; }
        public long InstalledAppId { get; set; }
        public int StageStatusId { get; set; }
    }
}
