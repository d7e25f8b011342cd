namespace Unibase.Platform.DataSources
{
    /// <summary>Stand-in (Unibase platform): the kinds of data API run a DataApiLog records (its ApiTypeId).</summary>
    public enum DataAPITypes
    {
        BulkUploadUpdate = 1
    }
}
