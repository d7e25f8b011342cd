/*
 * Builds one target row per contact for a target definition. It loads the definition, then looks
 * up an alias record for the calling user to choose the parent id. It then fetches the contacts
 * under the definition's contact tag parent for that parent id. For each contact,
 * GetCustomerTargetAsync supplies the target value, and rows keep the order the contact lookup
 * returns.
 */
using Unibase.Platform.Data;
using Galmelio.TM.Targets.Managers;
using Unibase.Platform.Managers;
using Galmelio.TM.Targets.Infos;
using Galmelio.TM.Objects.Targets.Infos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unibase.Data.Expressions;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Dependency;
using AliasManager = Galmelio.TM.Objects.Targets.Infos.AliasManager;
using Unibase.Platform.DataSources.Attributes;

namespace Galmelio.TM.Targets.Managers
{
    internal partial class TargetManager : BaseManager, ITargetManager
    {
        [SelectMethod(ApiName = "createcustomerwisetarget", ParamName1 = "authToken", ParamName2 = "TargetDefinitionId", AppName = "tm", Description = "create customer wise target", UniqueName = "galmelio_tm_targets_createcustomerwisetarget", MethodName = "createcustomerwisetarget", ModuleName = "targets", PackageName = "galmelio")]
        public async Task<SelectResponse<List<EmployeesTarget>>> CreateCustomerwiseTargetAsync(SelectRequest srequest, string authToken, long TargetDefinitionId)
        {
            long parentId = 0;
            List<EmployeesTarget> models = new List<EmployeesTarget>();
            decimal totalTarget = 0;
            var targetDefinitionInfo = await GetTargetDefinitionAsync(srequest, TargetDefinitionId);
            parentId = srequest.Identity.UserId;
            // The alias condition is ANDed onto any filter the request already carries, so an
            // existing caller filter also narrows the alias lookup.
            var exp = srequest.Filter();
            // The alias row is the calling user's (its ContactId); without one parentId stays the
            // calling user.
            exp &= Exp.Eq(AliasManager.Property.ContactId.ToString(), srequest.Identity.UserId);
            srequest.Filter(exp);
            var aliasManagerInfo = await GetAliasManagerAsync(srequest);
            // srequest is passed on to the contact and target lookups below, so the filter is
            // cleared here to keep the alias condition off those calls.
            srequest.Filter(null);
            if (aliasManagerInfo.Result != null)
                parentId = aliasManagerInfo.Result.ManagerId;
            var contactsbyTagParentInfo = await GetContactsbyTagParentIdAsync(srequest, targetDefinitionInfo.Result.ContactTagParentId, parentId, TargetDefinitionId);
            // A null or empty contact list leaves models empty, and the response carries an empty
            // list rather than null.
            if (contactsbyTagParentInfo.Result != null && contactsbyTagParentInfo.Result.Count > 0)
            {
                foreach (var contact in contactsbyTagParentInfo.Result)
                {
                    var contactId = contact.ContactId;
                    var contactName = contact.ContactName;
                    // When TargetDefinitionId is 0, totalTarget is never assigned and stays at its
                    // initial 0, so every row gets a target of 0.
                    if (TargetDefinitionId != 0)
                    {
                        totalTarget = await GetCustomerTargetAsync(srequest, targetDefinitionInfo.Result, contactId);
                    }

                    // EmployeeId holds the contact id as text; for example, contact 42 becomes
                    // "42".
                    models.Add(new EmployeesTarget()
                    {
                        EmployeeId = contactId.ToString(),
                        EmployeeName = contactName,
                        TargetValue = totalTarget
                    });
                }
            }
            var response = JsonConvert.SerializeObject(models);
            return new SelectResponse<List<EmployeesTarget>>()
            {
                Result = models
            };
        }
    }
}
