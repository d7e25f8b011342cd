namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the form a form action runs for, as the save names it.</summary>
    public class FormActionForm
    {
        /// <summary>The industry (the entity) the form's records are kept under.</summary>
        public string Industry { get; set; }
        /// <summary>The key (id) of the form being saved.</summary>
        public long FormKey { get; set; }
    }
}
