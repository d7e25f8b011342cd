/*
 * Maps IRouteManager to RouteManager in the container passed to BuildContainer, so the container
 * can supply RouteManager for IRouteManager.
 */
using Galmelio.CRM.Routes.Managers;
using Unibase.Dependency;

namespace Galmelio.CRM.Routes
{
    class RoutesDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<IRouteManager, RouteManager>();
        }
    }
}
