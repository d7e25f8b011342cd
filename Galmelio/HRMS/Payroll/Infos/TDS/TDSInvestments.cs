/*
 * Reads TDS sub-investment rows from galmeliopayroll_tdssubinvestments. GetQuery selects every
 * column with no join or filter, and GetDefaultSort orders rows by TdsSubInvestmentId ascending.
 * The properties come in three groups, each with a parent flag and a parent id: the plain
 * investment, the D investment and the other investment. The plain and other groups each also
 * carry a maximum limit.
 */
using System;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform;

namespace Galmelio.Hrms.Payroll.Infos.TDS
{
    public class TDSInvestments : BaseInfo, IInfo
    {
        #region Enum Properties

        /// <summary>
        /// The first entry is TdsInvestmentId, while the matching property is TdsSubInvestmentId,
        /// and the enum has no entry spelled TdsSubInvestmentId.
        /// </summary>
        public enum Property
        {
            TdsInvestmentId,
            TdsInvestmentName,
            IsParent,
            TdsInvestmentParent,
            MaxLimit,
            DInvestmentIsParent,
            DInvestmentParent,
            OtherInvestmentIsParent,
            OtherInvestmentParent,
            OtherMaxLimit
        }

        #endregion      
        #region Public Properties     
        /// <summary>
        /// Holds the row key, and it is the column used by the default sort.
        /// </summary>
        public long TdsSubInvestmentId { get; set; }
        public string TdsInvestmentName { get; set; }
        public bool IsParent { get; set; }
        public long TdsInvestmentParent { get; set; }
        public decimal MaxLimit { get; set; }
        public bool DInvestmentIsParent { get; set; }
        public long DInvestmentParent { get; set; }
        public bool OtherInvestmentIsParent { get; set; }
        public long OtherInvestmentParent { get; set; }
        public decimal OtherMaxLimit { get; set; }
        #endregion

        #region IInfo Members 

        public string __TableName
        {
            get { return "galmeliopayroll_tdssubinvestments"; }
        }
        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            sort.Add(new Sort("TdsSubInvestmentId", SortOrder.Asc));

            return sort;
        }


        #endregion 

        #region BaseInfo Members 

        public override Select GetQuery()
        {
            // No columns are listed, so the selected columns follow whatever the table holds.
            // Unlike StatutoryComponents, the table name has no public. schema prefix.
            return new Select("galmeliopayroll_tdssubinvestments")                   
                    .AllColumns();
        }
        #endregion
    }
}
