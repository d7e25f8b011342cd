using System.Dynamic;
using Unibase.Platform.Keys;
using Unibase.Platform.Data;
using Unibase.Platform.Objects;
using Resources = Galmelio.TM.Resources;
using Unibase.Data.Sql;
using Unibase.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Security;

using Unibase.Platform.Common.Constants;
using Unibase.Platform.Utilities.Serializers;
using Unibase.Core.Extensions;
using Unibase.Platform.Carriers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Objects.ObjectProperties;
using Unibase.Helpers.SerializeHelper;
using Unibase.Helpers.HashHelper;
using Galmelio.CRM.Leads.Requests;
using Galmelio.CRM.Leads.Providers;
using Galmelio.CRM.Leads.Companies.Contacts.Handlers;
using Unibase.Helpers.JsonHelper;
using Galmelio.TM.Targets.Managers;
using Galmelio.CRM.Leads.Companies.Managers;
using Unibase.Dependency;
using Unibase.Services.Caching.MemoryCache.Interfaces;
using Unibase.Data.Sql.Interfaces;

namespace Galmelio.TM.Targets.ActionProviders
{
    public partial class DeleteContactTargetActionProvider : BaseFormActionProvider, IFormActionProvider
    {
    }
}
