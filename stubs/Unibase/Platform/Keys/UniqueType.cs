namespace Unibase.Platform.Keys
{
    /// <summary>Stand-in (Unibase platform): the kind of thing a key names.</summary>
    public enum UniqueType
    {
        ACTION, Action, App, AppKey, COG, Chart, Configuration, CustomAction, DataList, EntityDefinition, Form, Group, Icon,
        Invoices, Metaset, Module, Object, Permission, Print, Privilege, Provider, Report, Resource, RoleSetting, Sample,
        Service, Task, Template, View, Widget, WidgetDefinition, WidgetLayout, WorkflowProvider, jsonConfig
    }
}
