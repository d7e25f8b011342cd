namespace Unibase.Platform.Analytics.Requests
{
    /// <summary>Stand-in (Unibase platform): an input of a report run: a column (Key), its value and
    /// the operator (ExpOp, Unibase.Data.Enums.ExpressionOperator).</summary>
    public class HiddenParameters
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public int ExpOp { get; set; }
    }
}
