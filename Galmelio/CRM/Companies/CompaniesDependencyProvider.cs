/*
 * Registers CompanyManager for ICompanyManager and LobManager for ILobManager in the Unibase
 * container, so requests for either interface resolve to that class.
 */
using Galmelio.CRM.Companies.Managers;
using Unibase.Dependency;

namespace Galmelio.CRM.Companies
{
    internal class CompaniesDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<ICompanyManager, CompanyManager>();
            container.RegisterType<ILobManager, LobManager>();
        }
    }
}
