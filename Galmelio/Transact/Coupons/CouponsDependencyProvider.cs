/*
 * Registers CouponManager as the type for ICouponManager in the container passed to
 * BuildContainer.
 */
using Galmelio.Transact.Coupons.Managers;
using Unibase.Dependency;

namespace Galmelio.Transact.Coupons
{
    class CouponsDependencyProvider : IDependencyProvider
    {
        public void BuildContainer(IUnibaseContainer container)
        {
            container.RegisterType<ICouponManager, CouponManager>();
        }
    }
}
