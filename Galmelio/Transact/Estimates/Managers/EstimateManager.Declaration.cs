using Galmelio.CRM;
using Galmelio.Transact.Estimates.Entities;
using Newtonsoft.Json;
using System.Linq.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Estimates.Managers
{
    internal partial class EstimateManager : BaseManager_Ext, IEstimateManager
    {
    }
}
