/*
 * Maps one employee's statutory payroll settings (provident fund, professional tax, ESI and labour
 * welfare fund flags and numbers) to a row of one table, linked by EmployeeId. GetQuery builds a
 * Select over the table's qualified columns, and GetDefaultSort orders results by primary key. The
 * query also selects statusid, which this class declares no property for. The Property enum
 * numbers the properties 0 to 8 in the order they are declared.
 */
using System;
using System.Dynamic;
using System.Linq;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using System.Data.Common;

namespace Galmelio.HRMS.Infos
{
    /// <summary>
    /// Statutory payroll settings for one employee, stored as one row of
    /// galmeliohrms_statutorycomponents and linked by EmployeeId.
    /// </summary>
    public class StatutoryComponent : BaseInfo, IInfo
    {

        #region Properties

        public long StatutoryComponentId { get; set; }

        public string PFAccountNumber { get; set; }

        /// <summary>
        /// Held as a long, so any leading zeros in the number are not kept.
        /// </summary>
        public long UANNumber { get; set; }

        public string ESINumber { get; set; }

        public bool PFEnabled { get; set; }

        public bool PTEnabled { get; set; }

        public bool ESIEnabled { get; set; }

        public bool LWFEnabled { get; set; }

        public long EmployeeId { get; set; }

        #endregion
        
        #region Constructors
        
        public StatutoryComponent()
        : base()
        {
            
        }
        
        #endregion

        #region IInfo Implementation


        public string __TableName
        {
            get
            {
                return "galmeliohrms_statutorycomponents";
            }
        }

        /// <summary>
        /// Get Query
        /// </summary>
        /// <returns></returns>
        public override Unibase.Data.Sql.Select GetQuery()
        {
            // Each column is prefixed with the table name, which keeps the names unambiguous if
            // the Select is later joined to other tables.
            string[] columns = new string[]{
                "galmeliohrms_statutorycomponents.statutorycomponentid", 
                "galmeliohrms_statutorycomponents.pfaccountnumber", 
                "galmeliohrms_statutorycomponents.uannumber", 
                "galmeliohrms_statutorycomponents.esinumber", 
                "galmeliohrms_statutorycomponents.pfenabled", 
                "galmeliohrms_statutorycomponents.ptenabled", 
                "galmeliohrms_statutorycomponents.esienabled", 
                "galmeliohrms_statutorycomponents.statusid", 
                "galmeliohrms_statutorycomponents.lwfenabled", 
		"galmeliohrms_statutorycomponents.employeeId"};
            // Uses __TableName, so the table name is written in one place and shared with the
            // IInfo contract.
            return new Unibase.Data.Sql.Select(__TableName).Columns(columns);
        }

        /// <summary>
        /// Get Default Sort
        /// </summary>
        /// <returns></returns>
        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sortList = new Unibase.Data.Sorting.SortList();
                // Ascending primary key order means that when a caller gives no sort, rows come
                // back in the order their keys were assigned.
                sortList.Add(new Unibase.Data.Sorting.Sort("statutorycomponentid", Unibase.Data.Enums.SortOrder.Asc));
            return sortList;
        }
        
        /// <summary>
        /// Property Enum
        /// </summary>
        public enum Property:int{
            /// <summary>
            /// Values follow the declaration order of the properties above, so adding a property
            /// means appending a new number here.
            /// </summary>
            StatutoryComponentId = 0,
            PFAccountNumber = 1,
            UANNumber = 2,
            ESINumber = 3,
            PFEnabled = 4,
            PTEnabled = 5,
            ESIEnabled = 6,
            LWFEnabled = 7,
            EmployeeId=8
        }
        
        #endregion

    }
}
