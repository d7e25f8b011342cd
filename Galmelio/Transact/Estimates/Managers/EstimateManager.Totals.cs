using System.Collections.Generic;
using System.Linq;
using Galmelio.Transact.Estimates.Infos;

namespace Galmelio.Transact.Estimates.Managers
{
    partial class EstimateManager
    {
        /// <summary>
        /// The discount of the lines: the sum of their row discounts.
        /// </summary>
        public decimal GetTotalDiscount(List<EstimateItem> items)
        {
            return items.Sum(o => o.RowDiscount);
        }
    }
}
