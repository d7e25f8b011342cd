namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the kind of a form action provider as an int ActionType; an event action runs after the save (2).</summary>
    public enum FormActions
    {
        EventAction = 2,
        Custom = 4 // a provider run on its own (as FormActionTypes.Custom)
    }
}
