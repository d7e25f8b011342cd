/*
 * Describes one report column as a visibility flag plus a field string and a title string.
 */
using System.Data.Common;

namespace Galmelio.Transact.Accounting.Infos
{
    public class AccountReportColumns 
	{
		public bool visible { get; set; }
		public string field { get; set; }
		public string title { get; set; }
	}
}
