/*
 * Carries the values PostDataToBusyAsync turns into request headers: each non-empty property
 * becomes a header of the same name, and MasterXML takes precedence over VchXML as the payload.
 */
namespace Galmelio.Integrations.Busy.Providers
{
    public class BusyHeaderCollection
    {
        public string SC { get; set; }
        public string MasterType { get; set; }
        public string MasterXML { get; set; }
        public string ModifyKey { get; set; }
        public string MasterName { get; set; }
        public string UserName { get; set; }
        public string Pwd { get; set; }
        public string VchXML { get; set; }
        public string Vchtype { get; set; }
        public string MasterCode {  get; set; }

    }
}
