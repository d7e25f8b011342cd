/*
 * Carries one row of an accounting report together with its layout. It has four parallel numbered
 * slots of net debit, net credit, balance, visibility, column text and closing balance text, plus
 * child and parent ids. The constructor creates empty Columns, groupColumns and Headers, so a new
 * report never starts with them null; AccountReportGroupColumns does the same for its own columns
 * list.
 */
using System.Collections.Generic;
using System;

namespace Galmelio.Transact.Accounting.Infos
{
    public class AccountReport
    {
        public AccountReport()
        {
            Columns = new List<AccountReportColumns>();
            groupColumns = new List<AccountReportGroupColumns>();
            Headers = new AccountReportHeaders();
        }
        /// <summary>
        /// ChildId is non-nullable while ParentId and parent are nullable longs, so only the parent
        /// side can be absent; the two parent properties are separate, and this class does not keep
        /// them in step.
        /// </summary>
        public long ChildId { get; set; }
        public long? ParentId { get; set; }
        public long? parent { get; set; }
        public bool IsChild { get; set; }
        public string Particulers { get; set; }
        public decimal NetDebit1 { get; set; }
        public decimal NetCredit1 { get; set; }
        public decimal NetDebit2 { get; set; }
        public decimal NetCredit2 { get; set; }
        public decimal NetDebit3 { get; set; }
        public decimal NetCredit3 { get; set; }
        public decimal NetDebit4 { get; set; }
        public decimal NetCredit4 { get; set; }
        public decimal Balance { get; set; }
        public decimal Balance1 { get; set; }
        public decimal Balance2 { get; set; }
        public decimal Balance3 { get; set; }
        public decimal Balance4 { get; set; }

        public bool Visible1 { get; set; }
        public bool Visible2 { get; set; }
        public bool Visible3 { get; set; }
        public bool Visible4 { get; set; }

        public List<AccountReportColumns> Columns { get; set; }

        public List<AccountReportGroupColumns> groupColumns { get; set; }

        public string Column1 { get; set; }

        public string Column2 { get; set; }

        public string Column3 { get; set; }

        public string Column4 { get; set; }

        /// <summary>
        /// The closing balance values are strings, unlike the decimal Balance properties, so they
        /// hold text as supplied rather than numbers to compute with.
        /// </summary>
        public string ClosingBal { get; set; }

        public string ClosingBal1 { get; set; }

        public string ClosingBal2 { get; set; }

        public string ClosingBal3 { get; set; }

        public string ClosingBal4 { get; set; }

        public string CompanyName { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }

        public decimal Debit { get; set; }

        public decimal Credit { get; set; }
        public AccountReportHeaders Headers { get; set; }
    }

    public class AccountReportGroupColumns
    {
        public AccountReportGroupColumns()
        {
            columns = new List<AccountReportColumns>();
        }
        public bool visible { get; set; }
        public string field { get; set; }
        public string title { get; set; }
        public List<AccountReportColumns> columns { get; set; }

    }
}
