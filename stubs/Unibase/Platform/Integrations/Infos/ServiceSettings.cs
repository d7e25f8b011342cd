namespace Unibase.Platform.Integrations.Infos
{
    /// <summary>Stand-in (Unibase platform): the names of the service settings the integrations read;
    /// RemotePksColumns is the setting type of the remote key columns.</summary>
    public enum ServiceSettings
    {
        DATECOLUMN,
        BRANCH,
        COSTCENTER,
        INCLUDEVOUCHERTYPE,
        EXCLUDEVOUCHERTYPE,
        PAYMENTSTATUS,
        PAYMENTTYPE,
        RemotePksColumns = 26
    }
}
