/*
 * Maps a GPS-tracking user row, tying a GpsUserId to a UserId and a GpsStatusId, to the
 * galmeliogpstrack_gpsusers table, and orders listings by GpsUserId; it builds no query of its
 * own.
 */
using System;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Places.Infos;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Contacts.Infos
{
    [Serializable]
    public class GpsUser : BaseInfo, IInfo
    {

        #region Properties


        public long GpsUserId { get; set; }

        public long UserId { get; set; }

        public int GpsStatusId { get; set; }

        #endregion

        #region Static

        public string __TableName
        {
            get { return "galmeliogpstrack_gpsusers"; }
        }

        /// <summary>
        /// Each call builds a new SortList holding the single key GpsUserId.
        /// </summary>
        public SortList GetDefaultSort()
        {
            var fm1 = new SortList();
            fm1.Add(new Sort("GpsUserId"));
            return fm1;
        }
        #endregion


        #region Enums

        public enum Property
        {
            TenantId,
            GpsUserId,
            UserId,
            GpsStatusId


        }

        #endregion


    }
}
