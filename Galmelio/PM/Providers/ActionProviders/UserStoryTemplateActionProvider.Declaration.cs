using Galmelio.PM.Managers;
using Microsoft.AspNetCore.Http;
using System.Dynamic;
using Unibase.Data;
using Unibase.Helpers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;

namespace Galmelio.PM.Providers.ActionProviders
{
    using Unibase.Data.Sql;
    internal partial class UserStoryTemplateActionProvider : BaseFormActionProvider, IFormActionProvider
    {
       

    }
}
