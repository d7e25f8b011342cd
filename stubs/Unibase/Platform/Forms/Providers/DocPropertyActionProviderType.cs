namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): where a field change provider is offered (its int
    /// ActionType): an activity, a JSON form, the rule engine or a field.</summary>
    public enum DocPropertyActionProviderType
    {
        Activity = 1,
        JsonForm = 2,
        RuleEngine = 3,
        Field = 4
    }
}
