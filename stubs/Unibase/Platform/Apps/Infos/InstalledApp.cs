using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Apps.Infos
{
    /// <summary>Stand-in (Unibase platform): an app installed for a tenant (table unibase_installedapps).</summary>
    public class InstalledApp : BaseInfo, IInfo
    {
        public long InstalledAppId { get; set; }
        public string UniqueName { get; set; }
        /// <summary>The app's unique name, as the callers that list the apps name it.</summary>
        public string UniqueId => UniqueName;
        public string AppTitle { get; set; }
        public long AppKeyId { get; set; }
        /// <summary>The id of the app (the same in every tenant) that was installed.</summary>
        public long AppId { get; set; }
        public string TableName { get; set; }
        /// <summary>The key column of the app's table.</summary>
        public string PrimaryKeyColumn { get; set; }
        /// <summary>The table of the app's document type (its own table).</summary>
        public string DocTypeTableName => TableName;
        public long GroupId { get; set; }

        public string __TableName => "unibase_installedapps";

        public SortList GetDefaultSort() => new SortList { new Sort("installedappid") };
    }
}
