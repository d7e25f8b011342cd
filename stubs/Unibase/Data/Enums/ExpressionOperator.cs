namespace Unibase.Data.Enums
{
    /// <summary>Stand-in (Unibase platform): how a report's input parameter compares its column with the value.</summary>
    public enum ExpressionOperator
    {
        Eq = 1
    }
}
