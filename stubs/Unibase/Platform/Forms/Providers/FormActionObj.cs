namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): what a settings form's action gets in the node form of the platform:
    /// the record's version guid, its app's, and the settings node and app the form was opened from.</summary>
    public class FormActionObj
    {
        public string VersionGuid { get; set; }
        public string AppVersionGuid { get; set; }
        public string ParamAppVersionGuid { get; set; }
        public string ParamNodeVersionGuid { get; set; }
    }
}
