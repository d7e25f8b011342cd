/*
 * Part of a form action provider class; it reports no applied app keys by returning an empty list.
 */
using System.Collections.Generic;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Helpers;
using Unibase.Platform.Keys;
using Galmelio.CRM.Providers;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    partial class EmployeeWeekendsActionProvider : BaseFormActionProvider ,IFormActionProvider
    {
        /// <summary>
        /// Each read builds a new empty list, so anything a caller adds is lost on the next read.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
