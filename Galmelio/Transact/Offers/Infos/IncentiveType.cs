/*
 * Maps the GalmelioTransact_IncentiveTypes table to an id and a name, and orders lists of it by
 * name.
 */
using System;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Offers.Infos
{
    /// <summary>
    /// The information object for IncentiveType.
    /// </summary>
    [Serializable]
    public class IncentiveType : BaseInfo, IInfo
    {
        #region Members

        #region Property enumeration

        public enum Property
        {
            IncentiveTypeId = 0,
            IncentiveTypeName
        }
        #endregion

        public long IncentiveTypeId { get; set; }
        public string IncentiveTypeName { get; set; }

        #endregion

        #region __Info Implementation

        public string __TableName
        {
            get { return "GalmelioTransact_IncentiveTypes"; }
        }

        /// <summary>
        /// The sort column is the enum member's name turned into text, "IncentiveTypeName", so
        /// renaming that member changes the column the sort asks for.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort(Property.IncentiveTypeName.ToString(), SortOrder.Asc));
            return sortList;
        }

        #endregion
    }
}
