/*
 * Validates the contact chosen for an SPRL loyalty points scan. It reads the applied contact id,
 * looks up that contact's organization through the resolved IContactManager, and returns error
 * code 417 when the id is zero or the organization has no SAP CIN. Otherwise it returns a success
 * response with no data. A synchronous explicit interface method and an async method apply the
 * same checks in the same order.
 */
using SPRL.Infos;
using SPRL.Managers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
   public class SPRLLoyaltyPointsScanActionProvider : BaseFormActionProvider ,IScanActionProvider
    {
        public string Assembly { get { return GetType().AssemblyQualifiedName; } }

        public string ScanActionName { get { return "SPRL Loyalty Points Validate Action Provider"; } }

        public string Description { get { return "SPRL Loyalty Points Validate Action Provider"; } }

        public UniqueKey UniqueId { get { return Actions.SPRLLoyaltyPoints; } }

        public int ActionType => 1;
        /// <summary>
        /// Needs the "appliedcontactid" key in the parameters, and Convert.ToInt64 parses its
        /// string, so a non-numeric value throws FormatException.
        /// </summary>
        SelectResponse<object> IScanActionProvider.Execute(SelectRequest srequest, Dictionary<string, string> paramerter)
        {

            var couponno = paramerter["couponno"];
            long contactid = Convert.ToInt64(paramerter["appliedcontactid"]);
            var sprlOrgmanager = DependencyConfig.Resolve<IContactManager>();
            var organizationinfoResult = sprlOrgmanager.GetSprlOrgById(srequest, contactid);
            var organizationinfo = organizationinfoResult.Result;
            // The zero check runs before the SAP CIN check, so an id of "0" yields "Please select
            // contact".
            if (contactid is 0)
            {
                return SelectResponse<object>.CreateErrorResponse("417", "Please select contact");
            }
            else if (string.IsNullOrEmpty(organizationinfo.SapCIN))
            {
                return SelectResponse<object>.CreateErrorResponse("417", "Contact doesn't exist SAP CIN");
            }
            return SelectResponse<object>.CreateSuccessResponse("success", null);
        }
        async public Task<SelectResponse<ScanActionResult>> ExecuteAsync(SelectRequest srequest, ScanActionObject obj)
        {
            // Reads the same keys as the synchronous path, but from the scan object viewed as a
            // dictionary.
            IDictionary<string, object> dicObj = obj as IDictionary<string, object>;
            var couponno = dicObj["couponno"];
            // Convert.ToInt64 on a null object returns 0, which then gets the "Please select
            // contact" error.
            long contactid = Convert.ToInt64(dicObj["appliedcontactid"]);
            var sprlOrgmanager = DependencyConfig.Resolve<IContactManager>();
            var organizationinfoResult = await sprlOrgmanager.GetSprlOrgByIdAsync(srequest, contactid);
            Organization organizationinfo = organizationinfoResult.Result;
            if (contactid is 0)
            {
                return SelectResponse<ScanActionResult>.CreateErrorResponse("417", "Please select contact");
            }
            else if (string.IsNullOrEmpty(organizationinfo.SapCIN))
            {
                return SelectResponse<ScanActionResult>.CreateErrorResponse("417", "Contact doesn't exist SAP CIN");
            }
            return SelectResponse<ScanActionResult>.CreateSuccessResponse("success", null);
        }

        /// <summary>
        /// Lists the coupon pre-action as the one key this provider applies to.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.CouponPreAction };
    }
}
