using System.Collections.Generic;
using Unibase.Platform.Core;
using Unibase.Platform.Forms.Providers;
using Galmelio.CRM.Extensions;
using Unibase.Platform.Components.Grids;
using Unibase.Platform.Components.Actions;
using Unibase.Platform.Components.PageComponents;
using Unibase.Platform.Components.Base;
using Unibase.Platform.Components.Commands;
using Unibase.Platform.Components.DetailViews;
using Unibase.Platform.Core.CustomException;
using Unibase.Platform.Core.Extensions;
using Unibase.Platform.Core.Result;
using Unibase.Platform.Entities.Config;
using Unibase.Platform.Entities.Configs;
using Unibase.Platform.Entities.Extensions;
using Unibase.Platform.Enums;
using Unibase.Platform.Forms.Base;
using Unibase.Platform.Forms.ConfigTypeProvider;
using Unibase.Platform.Helpers;
using Unibase.Platform.Keys;
using Unibase.Platform.Live;
using Unibase.Platform.Metadata;
using Unibase.Platform.Objects.Complex;
using Unibase.Platform.Objects.Contracts;
using Unibase.Platform.Objects.Validation;
using Unibase.Platform.Sort;
using Unibase.Platform.Utilities;
using Unibase.Platform.Web.Helpers;
using Unibase.Platform.FilterQueryProcessor;
using Unibase.Helpers.JsonHelper;
using Galmelio.CRM.Providers;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    partial class EmployeeWeekendsActionProvider : BaseFormActionProvider ,IFormActionProvider
    {
        /// <summary>
        /// Each read builds a new, empty list, so this provider applies to no applications and
        /// callers never share one list instance. Items a caller adds to the result are lost on the
        /// next read. Returning a fixed empty list would share one instance across all reads.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
