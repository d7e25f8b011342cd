using Unibase.Helpers.JsonHelper;
using Unibase.Platform.Data;
using Unibase.Platform.Entities;
using Unibase.Platform.Forms.Providers;

namespace Galmelio.CRM.Visitors.ActionProviders
{
    public partial class VisitorStageChangeAndUpDateContacts : BaseFormActionProvider, IFormActionProvider
    {

    }
}
