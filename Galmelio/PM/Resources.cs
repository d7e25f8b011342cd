/*
 * Builds the platform UniqueKey identifiers this module uses and groups them into nested classes
 * by kind: actions, action providers, result actions, apps, app keys, reports and role settings.
 * Each key is made from the shared KeyParameters values or a per-entry app name, a UniqueType and
 * a name. The keys are static fields, so each nested class creates its keys once, on first use,
 * and every caller shares the same instances. TaskDependencyProvider separately tells the
 * dependency container to supply TaskManager wherever ITaskManager is requested.
 */
namespace Galmelio.PM
{
    using Unibase.Platform.Keys;
    using Unibase.Dependency;
    using global::Galmelio.PM.Managers;

    /// <summary>
    /// Serves only as a holder for the nested key classes; its public constructor creates an object
    /// with no state.
    /// </summary>
    public class Resources
    {
        public Resources()
        { }

        /// <summary>
        /// Private, so only the nested classes below read these values. Actions, ActionProviders
        /// and ResultActions use all four, while the later groups replace App with a per-entry app
        /// name. Reading these fields from another class's field initializers runs this class's
        /// initialization first, so the values are set before any key is built.
        /// </summary>
        private static class KeyParameters
        {
            public static string Company = "Galmelio";
            public static ModuleType ModuleType = ModuleType.App; //Module Type
            public static string Module = "Actions"; //Module
            public static string App = "Actions"; //App Name
        }

        /// <summary>
        /// Each action key uses UniqueType.Action with the shared App value, and only its last
        /// argument tells it apart; the field name is not passed in, so renaming a field leaves its
        /// key unchanged.
        /// </summary>
        public static class Actions
        {
            public static UniqueKey Tasks = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Tasks");
            public static UniqueKey Project = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Project");
            public static UniqueKey ProjectGrup = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "ProjectGrup");
            public static UniqueKey ProjectTeam = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "ProjectTeam");
            public static UniqueKey TaskFollowers = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "TaskFollowers");
            public static UniqueKey TaskStageChange = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "TaskStageChange");
            public static UniqueKey Milestone = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "Milestone");
            public static UniqueKey DeploymentStageChange = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "DeploymentStageChange");
			public static UniqueKey UserStorypost = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "UserStorypost");
			public static UniqueKey userstory = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "userstory");
			public static UniqueKey UserStoryTemplate = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "UserStoryTemplate");
            public static UniqueKey TaskBidding = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "TaskBidding");           
            public static UniqueKey TicketTask = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "TicketTask");

        }
        /// <summary>
        /// Uses UniqueType.Action just like Actions, so only its group and the name SendTask set it
        /// apart.
        /// </summary>
        public static class ActionProviders
        {
            public static UniqueKey SendTask = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, "SendTask");
        }

        /// <summary>
        /// Unlike the other groups, this class is not static and has a public constructor, but all
        /// of its keys are static, so an instance adds nothing. These keys use UniqueType.Resource
        /// rather than Action.
        /// </summary>
        public class ResultActions
        {
            public ResultActions() { }

            public static UniqueKey TaskApproved = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Resource, "TaskApproved");
            public static UniqueKey TaskRejected = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Resource, "TaskRejected");
            public static UniqueKey TaskOnHold = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Resource, "TaskOnHold");
        }

        /// <summary>
        /// Each app key passes the app's own name as both the fourth argument and the final name,
        /// in place of the shared App value, with UniqueType.App.
        /// </summary>
        public static class Apps
        {
            public static UniqueKey Task = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Task", UniqueType.App, "Task"); //App Name
            
			public static UniqueKey ProjectGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ProjectGroups", UniqueType.App, "ProjectGroups"); 
            public static UniqueKey Projects = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Projects", UniqueType.App, "Projects");
            public static UniqueKey Milestones = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Milestones", UniqueType.App, "Milestones");  
        }

        /// <summary>
        /// Uses the same four app names and arguments as Apps, differing only in UniqueType.AppKey.
        /// </summary>
        public static class AppKeys
        {
            public static UniqueKey Task = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Task", UniqueType.AppKey, "Task"); //App Name

            public static UniqueKey ProjectGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ProjectGroups", UniqueType.AppKey, "ProjectGroups");
            public static UniqueKey Projects = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Projects", UniqueType.AppKey, "Projects");
            public static UniqueKey Milestones = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Milestones", UniqueType.AppKey, "Milestones");
        }

        /// <summary>
        /// Report keys also use the report name as the app argument. For Milestones the string
        /// passed is milestonesReport, so the key follows that string, not the field name.
        /// </summary>
        public static class Reports
        {
            public static UniqueKey TaslListNew = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "TaslListNew", UniqueType.Report, "TaslListNew");
            public static UniqueKey ProjectGroupReport = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ProjectGroupReport", UniqueType.Report, "ProjectGroupReport");
            public static UniqueKey PM_Projects = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "PM_Projects", UniqueType.Report, "PM_Projects");
            public static UniqueKey Milestones = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "milestonesReport", UniqueType.Report, "milestonesReport");
        }

        /// <summary>
        /// Role-setting keys reuse the app names from Apps as the fourth argument, pairing each
        /// View setting with its app, for example ViewProjects under Projects.
        /// </summary>
        public static class RoleSettings
        {
            public static UniqueKey ViewTask = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Task", UniqueType.RoleSetting, "ViewTask");
            public static UniqueKey ViewProjectGroups = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "ProjectGroups", UniqueType.RoleSetting, "ViewProjectGroups");
            public static UniqueKey ViewProjects = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Projects", UniqueType.RoleSetting, "ViewProjects");
            public static UniqueKey ViewMilestones = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, "Milestones", UniqueType.RoleSetting, "ViewMilestones   ");
        }
        
    }

    /// <summary>
    /// Supplies this module's container registrations through IDependencyProvider.BuildContainer.
    /// </summary>
    public class TaskDependencyProvider : IDependencyProvider
    {
        /// <summary>
        /// Adds only the ITaskManager to TaskManager mapping; no other service is registered here.
        /// </summary>
        public void BuildContainer(IUnibaseContainer container)
        {
            //here we are registering classs with interface so that it will injected by IOC (unity/autofaq)
            container.RegisterType<ITaskManager, TaskManager>();
        }
    }
}
