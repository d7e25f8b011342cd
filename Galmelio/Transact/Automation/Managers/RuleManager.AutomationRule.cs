/*
 * Stores a contact's credit-rule automation settings. Turning automation off deletes the contact
 * detail record. Otherwise the method works out a credit limit, keeps the excluded-contact table
 * in step with the exclusion flag, and then updates the contact detail row. The limit comes from
 * GetCreditRuleAsync and GetCreditLimitAsync and is computed only for contacts that are not
 * excluded. The exclusion save and the final update go through the shared repository, while the
 * exclusion delete uses a freshly resolved database context.
 */
using Galmelio.Transact.Automation.Entities;
using Galmelio.Transact.Automation.Requests;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Galmelio.Transact.Automation.Infos;
using ContactDetail = Galmelio.Transact.Automation.Requests.ContactDetail;

namespace Galmelio.Transact.Automation.Managers
{
    internal partial class RuleManager : BaseManager, IRuleManager
    {
        /// <summary>
        /// Returns the same success message on every path that completes. The disabled path returns
        /// before any limit lookup, exclusion change or row update.
        /// </summary>
        public async Task<ActionResponse> AddOrUpdateAutomationRuleAsync(ActionRequest request, ContactDetail model)
        {
            SelectRequest sr = SelectRequest.FromRequest(request);
            Dictionary<string, object> values = new Dictionary<string, object>();
            IDbContext context = DependencyConfig.Resolve<IDbContext>();

            long ContactDetailId = model.ContactDetailId;
            long ContactId = Convert.ToInt64(model.ContactId);

            // An IsAutomated of 0 means automation is off, so the contact detail row is removed by
            // its id and nothing else is written.
            if (model.IsAutomated == 0)
            {
                await BaseManager._repository.DeleteAsync<ContactDetailEntity>(request, ContactDetailId);
                return ActionResponse.CreateSuccessResponse("Credit Limit Rule Contact Updated Successfully");
            }

            // Limit stays 0 for excluded contacts and when no credit rule is found for
            // CreditRuleId, so those cases store a credit limit of zero.
            decimal? Limit = 0;
            if (!model.IsExcluded)
            {
                SelectResponse<CreditRule> GetCreditRuleResponse = await GetCreditRuleAsync(sr, Convert.ToInt64(model.CreditRuleId));
                if (GetCreditRuleResponse.Result != null)
                {
                    Limit = await GetCreditLimitAsync(sr, GetCreditRuleResponse.Result, ContactId);
                }
            }

            // The statusid column is reset to 0 on every save, and lastupdateddate is recorded in
            // UTC.
            values = new Dictionary<string, object>
            {
                { "lastupdatedby", request.Identity.UserId },
                { "lastupdateddate", DateTime.UtcNow },
                { "isexcluded",  model.IsExcluded},
                { "creditlimit",  Limit},
                { "creditruleid", model.CreditRuleId },
                { "statusid", 0 }
            };

            if (model.IsExcluded)
            {
                // Looks up an existing exclusion row for this contact and rule, so the save below
                // can update that row instead of inserting a second one.
                var select1 = new Unibase.Data.Sql.Select()
                .From("galmeliotransact_creditruleexcludedcontact")
                .Where("contactid", ContactId)
                .Where("creditruleid", model.CreditRuleId)
                .Columns("excludedcontactid");

                Int64 excludedcontactid = await BaseManager._dbContext.ExecuteScalarAsync<Int64>(GetConnectionAsync(sr), select1.ToString(), InstructionType.Sql, select1.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));

                Int64 Id = 0;
                bool IsNewEntity = true;

                // A positive id means a row already exists and is updated in place. Otherwise Id
                // stays 0 and IsNewEntity stays true, so a new row is inserted.
                if (excludedcontactid > 0)
                {
                    IsNewEntity = false;
                    Id = excludedcontactid;
                }

                dynamic obj = new Dictionary<string, object>();
                obj.Add("contactid", ContactId);
                obj.Add("creditruleid", model.CreditRuleId);
                obj.Add("isexcluded", model.IsExcluded);
                obj.Add("statusid", 0);
                // These two entries carry the same id and insert flag that the options below pass
                // to SaveAsync.
                obj.Add("__Id", Id);
                obj.Add("__IsNewEntity", IsNewEntity);

                var options = new EntityOptions()
                {
                    IsIdentity = false,
                    IsNewEntity = IsNewEntity,
                    TableName = "galmeliotransact_creditruleexcludedcontact",
                    PkColumn = "excludedcontactid",
                    IsExcludeFromAudit = false,
                    Id = Id
                };

                await BaseManager._repository.SaveAsync(request, options, obj);
            }
            else
            {
                // Clearing the exclusion happens only when the contact is not excluded. Values are
                // joined straight into the SQL text and matched against the contact and credit rule.
                string query1 = "delete from galmeliotransact_creditruleexcludedcontact where ContactId= "+ model.ContactId+" and IsExcluded=true and creditruleid="+ Convert.ToInt64(model.CreditRuleId);

                await context.ExecuteAsync(GetConnectionAsync(sr), query1, InstructionType.Sql, null);
            }

            // Writes the prepared values to the contact detail row. The filter from sr.Filter() is
            // combined with both ids, so a row that falls outside that filter is not changed.
            var update = new Update("GalmelioTransact_ContactDetails");
            update.Values(values).Where(sr.Filter() & Exp.Eq("ContactId", ContactId) & Exp.Eq("ContactDetailId", ContactDetailId));

            var response = await BaseManager._repository.ExecuteAsync(request, update);

            return ActionResponse.CreateSuccessResponse("Credit Limit Rule Contact Updated Successfully");
        }
    }
}
