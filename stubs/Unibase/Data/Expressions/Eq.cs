namespace Unibase.Data.Expressions
{
    /// <summary>Stand-in (Unibase platform): the older form of Exp.Eq, a column equal to a value.</summary>
    public class Eq : Exp
    {
        public Eq(string column, object value) : base(Exp.Eq(column, value)) { }
    }
}
