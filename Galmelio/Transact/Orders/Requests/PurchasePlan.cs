/*
 * Carries purchase-plan request values with no logic: an estimate id, branch and company ids and
 * names held as plain strings, and a flag for generating for all branches.
 */
#region USING NAMESPACE

using System;
using Unibase.Platform.Data;

#endregion

namespace Galmelio.Transact.Orders.Requests
{
    public class PurchasePlan : BaseRequest
    {
        public long EstimateId { get; set; }
        public string BranchIds { get; set; }
        public string CompanyIds { get; set; }
        public string BranchNames { get; set; }
        public string CompanyNames { get; set; }
        public Boolean IsGenerateForAllBranches { get; set; }
    }
}
