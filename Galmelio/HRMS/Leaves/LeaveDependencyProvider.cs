/*
 * Registers five manager interfaces with their implementing classes, so that resolving
 * ILoanManager from the container, for example, yields a LoanManager.
 */
using Galmelio.HRMS.Managers;
using Unibase.Dependency;

namespace Galmelio.HRMS.Leaves
{
    class LeaveDependencyProvider : IDependencyProvider
    {


        #region IDependencyProvider Members
        public void BuildContainer(IUnibaseContainer container)
        {

            container.RegisterType<ILeaveManager, LeaveManager>();
            container.RegisterType<IHolidayManager, HolidayManger>();
            container.RegisterType<ILoanManager, LoanManager>();
            container.RegisterType<IAttendenceManager, AttendenceManager>();
            container.RegisterType<IEmployeeManager, EmployeeManager>();

        }

        #endregion
    }
}
