namespace Unibase.Data
{
    /// <summary>Stand-in (Unibase platform): a named SQL parameter (the name may carry @ or :).</summary>
    public class Parameter
    {
        public Parameter() { }

        public Parameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }

        /// <summary>The name without its @ or : prefix.</summary>
        public string PlainName => Name == null ? null : Name.TrimStart('@', ':');
    }
}
