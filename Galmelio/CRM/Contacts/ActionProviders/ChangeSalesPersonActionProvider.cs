/*
 * Reassigns the salesperson for an organization's contact address within one line of business. The
 * organization is found by the "cin" value in the submitted form object, and the address is found
 * by name inside that organization. For each manager of that address whose LOB matches the
 * requested "lobid", the code sets the manager's employee to the new "employeeid", points the
 * matching follower record at the new employee, and writes an old-to-new row to the salesperson
 * log table when the employee differs. Each lookup, update and insert is awaited in turn. An error
 * response is returned when the organization or the address cannot be found; otherwise a success
 * response carries the default primary key.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Dependency;

using Unibase.Platform;
using Unibase.Platform.Keys;
using Galmelio.CRM.Places.Managers;
using Galmelio.CRM.Places.Infos;
using Unibase.Core;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms;
using Unibase.Platform.Data;
using System.Data.Common;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Managers;
using Newtonsoft.Json.Linq;
using Galmelio.CRM.Contacts.Managers;

using Unibase.Platform.Forms.Requests;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class ChangeSalesPersonActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region Properties
        public string ControllerClass
        {
            // Type name and assembly name, comma separated, returned as the controller class for
            // this action.
            get => "Galmelio.CRM.Providers.ActionProviders.ChangeSalesPersonActionProvider,Galmelio.CRM.Contacts";
        }

        public string FormActionName
        {
            get => "ChangeSalesPerson";
        }

        public string Description
        {
            get => "Change SalesPerson ActionProvider";
        }

        public UniqueKey UniqueId
        {
            get => Galmelio.CRM.Actions.ChangeSalesPerson;
        }

        public int ActionType { get => 1; }

        #endregion

        #region Methods

        #region ExecuteAsync

        /// <summary>
        /// Private worker behind the public ExecuteAsync. It reads every input from the form's
        /// expando object and stops early with an error response when a lookup fails.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, Object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            // Viewing the expando as a dictionary lets fields be read by string key; a key missing
            // from the form throws KeyNotFoundException, and a null value throws on ToString.
            var objDic = obj as IDictionary<string, dynamic>;
            var dpRequest = SelectRequest.FromRequest(request);

            #region Organization

            var _iContactManager = DependencyConfig.Resolve<IContactManager>();
            // The organization id found here scopes both the address lookup and the follower
            // lookup below.
            var organization = await _iContactManager.GetOrganizationByCINAsync(dpRequest, objDic["cin"].ToString());
            if (organization == null || organization.Result == null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("0", "Organization Data Not Found");
            }
            var organizationId = organization.Result.OrganizationId;

            #endregion

            // Convert.ToInt64 on these strings throws FormatException if the form sends
            // non-numeric text.
            var EmployeeId = Convert.ToInt64(objDic["employeeid"].ToString());
            var LobId = Convert.ToInt64(objDic["lobid"].ToString());
            var contactaddress_name = objDic["contactaddressid_addressname"].ToString();
            var contactaddressid = Convert.ToInt64(objDic["contactaddressid"].ToString());
            SelectResponse<Address> selectResponseAddress = new SelectResponse<Address>();

            var _iAddressManager = DependencyConfig.Resolve<IAddressManager>();
            // The address is matched by its display name within the organization, not by the
            // contactaddressid read above.
            selectResponseAddress = await _iAddressManager.GetAddressByNameAsync(dpRequest, organizationId, contactaddress_name);
            if (selectResponseAddress.Result != null)
            {
                #region Get Managers By ContactAddressId

                // Gets every manager attached to the resolved address; its ContactAddressId is the
                // one used here.
                var managersResponse = await _iContactManager.GetAddressManagersAsync(dpRequest, selectResponseAddress.Result.ContactAddressId);

                #endregion
                #region Update Managers

                if (managersResponse.Result != null)
                {
                    foreach (var manager in managersResponse.Result)
                    {
                        var managerdetails = await _iContactManager.GetManagerDetailsAsync(dpRequest, manager.ManagerId);
                        if (managerdetails != null)
                        {
                            string lob_managerid = "";
                            // Only managers in the requested line of business are changed. For
                            // example, with LobId 3 and managers on LOBs 3 and 5, only the LOB 3
                            // manager is updated and logged.
                            if (LobId == manager.LobId)
                            {
                                lob_managerid = manager.LobId.ToString();

                                #region Update Manager Agent

                                var dicForManagerUpdate = new Dictionary<string, object>();
                                // Builds an UPDATE on galmeliocrm_managers that sets employeeid to
                                // the new employee for this ManagerId only.
                                var managerUpdate = new Update("galmeliocrm_managers");

                                dicForManagerUpdate.Add("employeeid", EmployeeId);
                                managerUpdate.Values(dicForManagerUpdate).Where(Exp.Eq("ManagerId", manager.ManagerId));
                                var managerupdate = await BaseManager._repository.ExecuteAsync(request, managerUpdate);

                                #endregion

                                #region Follower

                                var iFollowerManager = DependencyConfig.Resolve<IFollowerManager>();
                                // manager comes from the list loaded before the UPDATE above, so
                                // EmployeeId still holds the previous salesperson. The follower
                                // lookup and the log row both depend on this.
                                long managerEmployeeId = Convert.ToInt64(manager.EmployeeId.ToString());

                                // Finds the follower record whose follow id is the previous
                                // employee within this organization. If none exists, the follower
                                // step is skipped.
                                var settinggetmanagerFollowerbyId = await iFollowerManager.GetFollowerbyfollowidAsync(dpRequest, Convert.ToInt64(managerEmployeeId), organizationId);

                                if (settinggetmanagerFollowerbyId.Result != null)
                                {
                                    // Keeps the existing follower's ids, guid and system-generated
                                    // flag, and replaces only the user with the new employee.
                                    var follower = new Unibase.Platform.Forms.Requests.Follower
                                    {
                                        FollowerId = settinggetmanagerFollowerbyId.Result.FollowerId,
                                        FollowId = settinggetmanagerFollowerbyId.Result.FollowId,
                                        UserId = EmployeeId,
                                        FollowGuid = settinggetmanagerFollowerbyId.Result.FollowGuid,
                                        IsSystemGenerated = settinggetmanagerFollowerbyId.Result.IsSystemGenerated
                                    };

                                    var update = await iFollowerManager.UpdateFollowerAsync(request, follower);
                                }

                                #endregion

                                #region Managers log Insert

                                var iDocTypeManager = DependencyConfig.Resolve<IDocTypeManager>();
                                List<string> managerssystem = new List<string>();

                                #region getlog doctype details

                                // Resolves the doc type of the log table. If it is missing, id 0
                                // is passed to the property lookup instead.
                                var settinggetLogTableName = await iDocTypeManager.GetDocTypeByTableAsync(dpRequest, "galmeliocrm_salespersonlogdetails");
                                var settinggetLogDocProperties = await iDocTypeManager.GetDocPropertyByDocTypeIdAsync(dpRequest, (settinggetLogTableName.Result == null ? 0 : settinggetLogTableName.Result.DocTypeId));
                                foreach (var docpro in settinggetLogDocProperties.Result)
                                {
                                    // Collects the names of the log doc properties flagged as
                                    // contact fields.
                                    if (docpro.IsContact) managerssystem.Add(docpro.DocPropertyName);
                                }

                                #endregion

                                #region Insert SalesPerson Log details in log table  

                                var iOrganizationManager = DependencyConfig.Resolve<IOrganizationManager>();
                                var managerById = await iOrganizationManager.GetManagerByIdAsync(dpRequest, Convert.ToInt64(manager.ManagerId));
                                long oldEmployeeId = managerEmployeeId;
                                var NewEmployeeId = EmployeeId;


                                // A log row is written only when the salesperson actually changes.
                                // For example, old 12 and new 12 insert nothing, while old 12 and
                                // new 40 insert one row.
                                if (oldEmployeeId != NewEmployeeId)
                                {

                                    // Describes an insert of a new row, id 0, into the log table,
                                    // with salespersonlogid as its identity key, so the database
                                    // assigns the key.
                                    var entityOptions = new EntityOptions();
                                    var data = new Dictionary<string, object>();

                                    entityOptions.Id = 0;
                                    entityOptions.IsNewEntity = true;
                                    data.Add("__IsNewEntity", true);
                                    data.Add("__Id", 0);
                                    entityOptions.IsIdentity = true;
                                    entityOptions.PkColumn = "salespersonlogid";
                                    entityOptions.TableName = "galmeliocrm_salespersonlogdetails";

                                    data.Add("statusid", 1);
                                    data.Add("oldemployeeid", Convert.ToInt64(oldEmployeeId));
                                    data.Add("newemployeeid", Convert.ToInt64(NewEmployeeId));

                                    var logsaved = await BaseManager._repository.SaveAsync(request, entityOptions, data);
                                }
                                #endregion

                                #endregion
                            }
                        }
                    }
                }
                #endregion
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("0", contactaddress_name + " " + "Address Data Not Found");
            }
            #region Respond
            // No object is returned; PkValue echoes the caller's default primary key.
            var returnResponse = new FormActionResponse
            {
                Obj = null,
                PkValue = defaultPKValue
            };
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnResponse);
            #endregion
        }

        /// <summary>
        /// Public entry point; it unpacks the provider object and passes its parts to the private
        /// overload.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        #endregion

        #region AppliedApps

        /// <summary>
        /// Each read returns a new, empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps { get => new List<UniqueKey>() { }; }

        #endregion
        #endregion
    }
}
