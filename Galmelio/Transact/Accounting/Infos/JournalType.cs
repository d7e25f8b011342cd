namespace Galmelio.Transact.Accounting.Infos
{
    using Unibase.Platform.Data;
    using Unibase.Data.Enums;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;
    using Unibase.Data;

    /// <summary>
    /// JournalType Info
    /// </summary>
    public class JournalType : BaseInfo, IInfo
    {
        #region Enums

        /// <summary>
        /// Property Names JournalType 
        /// </summary>
        public enum Property
        {
            /// <summary>
            /// JournalTypeId : int 
            /// </summary>
            JournalTypeId,

            /// <summary>
            /// JournalTypeName : string 
            /// </summary>
            JournalTypeName,

            /// <summary>
            /// SystemName : string 
            /// </summary>
            SystemName,

            /// <summary>
            /// UrlFormat : string 
            /// </summary>
            UrlFormat,

            /// <summary>
            /// TenantId : int 
            /// </summary>
            TenantId,

            /// <summary>
            /// ApplyTypeId: int
            /// </summary>
            ApplyTypeId
        }

        #endregion Enums

        #region Public Properties

        /// <summary>
        /// JournalTypeId : int 
        /// </summary>
        public int JournalTypeId { get; set; }

        /// <summary>
        /// JournalTypeName : string 
        /// </summary>
        public string JournalTypeName { get; set; }

        /// <summary>
        /// SystemName : string 
        /// </summary>
        public string SystemName { get; set; }

        /// <summary>
        /// UrlFormat : string 
        /// </summary>
        public string UrlFormat { get; set; }

        /// <summary>
        /// ApplyTypeId: int
        /// </summary>
        public int? ApplyTypeId { get; set; }

        /// <summary>
        /// Paired with AccountName for display.
        /// </summary>
        public long AccountId { get; set; }

        /// <summary>
        /// App
        /// </summary>
        public long InstalledAppId { get; set; }

        /// <summary>
        /// Series
        /// </summary>
        public long SeriesId { get; set; }

        /// <summary>
        /// Series
        /// </summary>
        public string SeriesName { get; set; }

        /// <summary>
        /// Account
        /// </summary>
        public string AccountName { get; set; }

        #endregion Public Properties

        #region IInfo Methods

        /// <summary>
        /// Get the Table Name
        /// </summary>
        public string __TableName { get { return "GalmelioTransact_JournalTypes"; } }

        /// <summary>
        /// Get the Default Sort Orders
        /// </summary>
        /// <returns>Collection of SortList</returns>
        public SortList GetDefaultSort()
        {
            // Descending by id, so the most recently added journal types come first.
            var sorts = new SortList();
            sorts.Add(new Sort(JournalType.Property.JournalTypeId.ToString(), SortOrder.Desc));
            return sorts;
        }

        /// <summary>
        /// Get the Select Query
        /// </summary>
        /// <returns></returns>
        public override Select GetQuery()
        {
            // A bare select of the table, so AccountId, SeriesId, SeriesName, AccountName and
            // InstalledAppId are filled only if the table itself has matching columns.
            var selectQuery = new Select("GalmelioTransact_JournalTypes");
            return selectQuery;
        }

        #endregion IInfo Methods
    }
}
