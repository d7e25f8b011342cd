/*
 * Declares an internal employee entity class with no fields or methods.
 */
using System.Data.Common;
using System.Linq.Expressions;
using Unibase.Platform;

namespace Galmelio.CRM.Entities
{
    class EmployeeEntity
    {
    }
}
