namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of a GSTIN of a contact: the table's name and the columns the address manager names.
    /// </summary>
    public static class GstInDetailEntity
    {
        public const string ObjectName = "galmeliocrm_gstindetails";

        public enum Property { GstInDetailId, ContactId, GstInNo, GstValidFromDate, GstValidToDate, StatusId }
    }
}
