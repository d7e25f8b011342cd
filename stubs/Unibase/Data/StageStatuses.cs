namespace Unibase.Data
{
    /// <summary>Stand-in (Unibase platform): the kinds of workflow stage (a stage's RefStatusId).</summary>
    public enum StageStatuses
    {
        NotStarted = 1,
        Planning = 2,
        Started = 3,
        InProgress = 4,
        Confirmed = 5,
        OnHold = 6, // a stage put on hold (contracts' void)
        Void = 7, // a voided stage (estimates' void; 025 gives it 7)
        Expired = 8, // an expired stage (estimates past their expiry date)
        Draft = 9, // a document saved as draft (014's stage changes)
        Converted = 10, // a document converted onward (014's stage changes)
        Final = 11, // a document's final stage (014's stage changes)
        Scheduled = 12, // a document scheduled (014's stage changes)
        Won = 13, // a document won (014's stage changes)
        Active = 14, // a document active again (014's landing-cost stage change)
        Assigned = 15, // a service call given to an agent (004's service calls)
        Arrived = 16, // the agent is at the call's place (004's service calls)
        Completed = 17, // a finished service call or ticket (004)
        Cancelled = 18, // a cancelled service call (004)
        Default = 19, // a stage no workflow status was given (009's work order stage change, as RefStatuses)
        Scrapped = 20, // a scrapped serial number (021's SerialNoStageChangeActionProvider)
        Current = InProgress // the stage a document stands in (021's DcManager, as StageStatusType)
    }
}
