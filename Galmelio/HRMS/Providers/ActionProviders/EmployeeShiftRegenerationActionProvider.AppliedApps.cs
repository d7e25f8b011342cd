/*
 * Gives this form action provider an AppliedApps property that is always an empty list.
 */
using System.Collections.Generic;

using Unibase.Platform.Keys;

using Unibase.Platform.Forms.Providers;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    partial class EmployeeShiftRegenerationActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public List<UniqueKey> AppliedApps
        {
            get
            {
                // Each read builds a new list, so changes a caller makes never carry over to later
                // reads.
                return new List<UniqueKey>();
            }
        }
    }
}
