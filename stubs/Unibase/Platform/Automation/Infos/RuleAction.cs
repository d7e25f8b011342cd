namespace Unibase.Platform.Automation.Infos
{
    /// <summary>Stand-in (Unibase platform): one action of an automation rule, with the generic setting
    /// columns (String*, BString*) each action provider reads in its own way.</summary>
    public class RuleAction
    {
        public long RuleActionId { get; set; }
        public long RuleId { get; set; }
        public string ExecuteActionId { get; set; }
        public long ExternalReportId { get; set; }
        public bool IsParent { get; set; }
        public int MaxResTime { get; set; }
        public int DelayTime { get; set; }
        public long ApproveStageId { get; set; }
        public long RejectStageId { get; set; }
        public string String1 { get; set; }
        public string String2 { get; set; }
        public string String3 { get; set; }
        public string String4 { get; set; }
        public string String5 { get; set; }
        public bool String7 { get; set; }
        public string BString1 { get; set; }
        public string BString2 { get; set; }
        public string BString3 { get; set; }
        public string BString4 { get; set; }
        public string BString8 { get; set; }
        public string BString9 { get; set; }
        public string BString10 { get; set; }
        public string BString11 { get; set; }
        public string BString12 { get; set; }
        public string BString13 { get; set; }
    }
}
