/*
 * Carries one GPS tracking point for a user: position, accuracy, battery level, provider, status
 * and distance, plus display text such as address and user name. Unlike StatutoryComponent it
 * defines no table name, query or sort, so it only carries data.
 */
using System;
using System.Dynamic;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using System.Data.Common;

namespace Galmelio.HRMS.Infos
{
    public class UserLocations : BaseInfo
    {

        #region Properties

        public Int64 GpsLocationId { get; set; }

        public string UserId { get; set; }

        public double BatteryLevel { get; set; }

        public DateTime TrackTime { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Kept as a string alongside the DateTime TrackTime.
        /// </summary>
        public string TrackingTime { get; set; }

        public string Status { get; set; }

        public double Distance { get; set; }

        public string Address { get; set; }

        public double Accuracy { get; set; }

        public string LocationProvider { get; set; }

        public string UserName { get; set; }

        #endregion

        #region Constructors

        public UserLocations()
        : base()
        {

        }
        #endregion

        /// <summary>
        /// Has a single member, GpsLocationId.
        /// </summary>
        public enum property { GpsLocationId }
    }
}
