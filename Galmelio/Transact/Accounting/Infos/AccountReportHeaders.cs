/*
 * Holds four plain strings for a report header: company name, image URL, date period and branch,
 * with no logic or validation.
 */
using System.Data.Common;

namespace Galmelio.Transact.Accounting.Infos
{
    public class AccountReportHeaders 
	{
		public string Companyname { get; set; }
		public string Imageurl { get; set; }
		public string Dateperiod { get; set; }
		public string Branch { get; set; }
	}
}
