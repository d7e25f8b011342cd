namespace Galmelio.PM.Managers
{
    using System.Dynamic;
    using CRM.Data;
    using Unibase.Platform.Data;
    using Unibase.Platform.Managers;
    using Galmelio.PM.Data;

    public partial interface ITaskManager : IManager
    {


    }
}
