/*
 * Holds a form type, status code and action string together with one ErrorReport object.
 */
namespace Galmelio.Integrations.GST.Requests
{
    public class GSTR1ErrorRequest
    {
        public string form_typ { get; set; }
        public string status_cd { get; set; }
        public string action { get; set; }
        public ErrorReport error_report { get; set; }
    }
}
