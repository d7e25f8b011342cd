namespace Unibase.Platform.Keys
{
    /// <summary>Stand-in (Unibase platform): the kind of module a key belongs to.</summary>
    public enum ModuleType
    {
        ADMIN, App, Application, CRM, Extensions, Integration, Invoice, Objects, Sales, Service
    }
}
