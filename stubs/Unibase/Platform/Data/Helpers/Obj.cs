namespace Unibase.Platform.Data.Helpers
{
    /// <summary>Stand-in (Unibase platform): one named value of a form object being built.</summary>
    public class Obj
    {
        public Obj(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }
}
