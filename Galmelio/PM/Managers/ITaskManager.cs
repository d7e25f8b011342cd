namespace Galmelio.PM.Managers
{
    using System.Dynamic;
    using Unibase.Platform.Data;
    using Unibase.Platform.Managers;

    public partial interface ITaskManager : IManager
    {


    }
}
