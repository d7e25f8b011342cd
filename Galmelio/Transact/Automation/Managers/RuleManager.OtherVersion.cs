/*
 * Computes credit limits for a comma-separated set of contacts under one credit rule, all inside
 * one transaction. For each contact id, the rule is loaded. If it is found, the limit comes from
 * the contact's recent invoice totals; otherwise the limit given in the model is used. Automated,
 * non-excluded requests remove the contact's exclusion row and point its contact details at the
 * rule. Excluded requests add an exclusion row and configure the price list manager for that
 * contact. A failure rolls back a transaction this method started and rethrows.
 */
using System;
using System.Collections.Generic;

using Unibase;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Models;
using Unibase.Data.Models.Extensions;
using Unibase.Platform.Data;
using Unibase.Platform.Extensions;
using Unibase.Extensions;
using Unibase.Data.Entities;
using Unibase.Platform.Utilities;
using Unibase.Security.Cryptography;

using Unibase.Data.Enums;
using Unibase.Data.DbConnector;
using Unibase.Dependency;
using Unibase.Global.Transience;
using Unibase.Platform;
using Unibase.Platform.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unibase.Platform.Managers;
using System.Data.Common;
using Unibase.Security.Principal;
using System.Threading.Tasks;
using Unibase.Helpers.JsonHelper;
using System.Linq;
using Galmelio.Transact.Automation.Requests;
using Galmelio.Transact.PriceLists.Managers;

namespace Galmelio.Transact.Automation.Managers
{
    internal partial class RuleManager : BaseManager, IRuleManager
    {
       

        public async Task<ActionResponse> SaveCreditLimitRuleDetailtContactAsync(ActionRequest arequest, ContactDetail model)
        {
            
            AppIdentity _IRequest = arequest.Identity;
            var response = new ActionResponse<Infos.ContactDetail>();

            // Commit and rollback below run only when StartedLocal is set, so an outer transaction
            // already on the request is left for its caller to finish.
            using (var _Transaction = await arequest.BeginTransactionAsync())
            {
                try
                {
                    var contactDetail = new ContactDetail() { };

                    // Each piece must be a numeric id; an empty piece, such as one left by a
                    // trailing comma, makes Convert.ToInt64 throw, which rolls back and rethrows.
                    string[] contactids = model.ContactIds.Split(',');
                    foreach (var item in contactids)
                    {

                        var selectRequest = new SelectRequest(arequest.Transaction) { Identity = arequest.Identity };
                        // The rule is fetched again for every contact, always with the same
                        // CreditRuleId, through the request's transaction.
                        var resp = await GetCreditRuleAsync(selectRequest, Convert.ToInt64(model.CreditRuleId));
                        var rule = resp.Result;

                        if (rule != null)
                        {
                            var avgDuration = rule.AvgDuration;
                            var id = Convert.ToInt64(item);

                            // The invoice window runs in UTC from AvgDuration months before now up
                            // to now, and both ends are inclusive in the query.
                            var previousMonthTillDate = DateTime.UtcNow.AddMonths(-avgDuration);
                            var date = DateTime.UtcNow;

                            // Sums invoices of type 1 with status 3, 4 or 5, matching the contact
                            // id against organizationid.
                            var sql = " from vw_GalmelioTransact_InvoiceInfo where invoicetypeid=" + 1 + " and invoicestatusid in (" + 3 + "," + 4 + "," + 5 +
                                ") and organizationid=" + id + " and invoicedate>='" + previousMonthTillDate.ToString("yyyy/MM/dd") + "' and invoicedate<='" + date.ToString("yyyy/MM/dd") + "'";

                            var query = "select sum(totalamount) as total " + sql;
                            var duration = avgDuration;
                            // A zero duration is treated as one month, so the division below
                            // cannot divide by zero.
                            if (duration == 0)
                                duration = 1;
                            var total = await _dbContext.ExecuteScalarAsync<decimal>(this.GetConnectionAsync(selectRequest), query, InstructionType.Sql, null);
                            var average = total / duration;
                            
                            // Average is stored as a whole number, and Convert.ToInt64 rounds the
                            // decimal to the nearest integer, with ties going to even.
                            contactDetail = new ContactDetail
                            {
                                ContactDetailId = model.ContactDetailId,
                                CreditRuleId = rule.CreditRuleId,
                                CreditLimit = average * rule.Multiple,
                                ContactId = id,
                                Average = Convert.ToInt64( average),
                                IsAutomated=model.IsAutomated ,
                                IsExcluded=model.IsExcluded
                            };

                          
                            // The limit is never left below RiskAmount. For example, a total of
                            // 9000 over an AvgDuration of 3 gives an average of 3000; with a
                            // Multiple of 2 the limit is 6000, and a RiskAmount of 7000 then
                            // raises it to 7000.
                            if (contactDetail.CreditLimit < rule.RiskAmount)
                            {
                                contactDetail.CreditLimit = rule.RiskAmount;
                            }
                        }
                        else
                        {
                            // With no rule found, the credit limit supplied in the model is kept
                            // as given and no invoice query runs.
                            contactDetail = new ContactDetail
                            {

                                ContactDetailId = model.ContactDetailId,
                                CreditRuleId = model.CreditRuleId,
                                ContactId = Convert.ToInt64(item),
                                CreditLimit = model.CreditLimit ,
                                IsAutomated = model.IsAutomated,
                                IsExcluded = model.IsExcluded
                            };
                        }

                       



                        var db = DependencyConfig.Resolve<IDbContext>();
                        // An automated, non-excluded contact has any exclusion row for this
                        // ContactDetailId removed. It is then pointed at the rule in
                        // GalmelioTransact_ContactDetails.
                        if (model.IsAutomated == 1 && !model.IsExcluded)
                        {
                             string sql1 = "delete from galmeliotransact_creditruleexcludedcontact where ContactId= " + contactDetail.ContactId + " and IsExcluded=true and excludedcontactid="+contactDetail.ContactDetailId;
                            await db.ExecuteAsync(this.GetConnectionAsync(selectRequest), sql1, InstructionType.Delete);

                           var dbentity1 = new EntityOptions()
                            {
                                IsIdentity = false,
                                IsNewEntity = false,
                                TableName = "GalmelioTransact_ContactDetails",
                            };

                            // Only the creditruleid column is set, on each ContactDetails row
                            // whose contactid matches this contact.
                            Update Update1 = new Update(dbentity1.TableName).Value("creditruleid", contactDetail.CreditRuleId).Where(Exp.And(Exp.Eq("contactid", contactDetail.ContactId), Exp.Eq("contactid", contactDetail.ContactId)));
                            await _repository.ExecuteAsync(arequest, Update1);
                        }

                        // This check is separate from the automated branch, so a request that is
                        // both automated and excluded skips that branch and takes only this one.
                        if (model.IsExcluded == true)
                        {


                            // The RiskAmount floor applies only when a rule was found; otherwise
                            // the model's limit stands.
                            if (rule != null && contactDetail.CreditLimit < rule.RiskAmount)
                            {

                                contactDetail.CreditLimit = rule.RiskAmount;
                            }


                            var priceList = DependencyConfig.Resolve<IPriceListManager>();


                            var dbentity2 = new EntityOptions()
                            {
                                IsIdentity = false,
                                IsNewEntity = true,
                                TableName = "galmeliotransact_creditruleexcludedcontact",
                            };

                            // The exclusion row stores the model's CreditRuleId, so it is written
                            // even when no rule was loaded. Its key column is excludedcontactid,
                            // and the key is not marked as an identity.
                            dynamic entity1 = new Dictionary<string, object>();
                            entity1.Add("contactid", Convert.ToInt64(item));
                            entity1.Add("creditruleid", model.CreditRuleId);
                            entity1.Add("isexcluded", true);
                            dbentity2.PkColumn = "excludedcontactid";
                            dbentity2.IsExcludeFromAudit = false;

                            var result = await _repository.SaveAsync(arequest, dbentity2, entity1);

                            var source = "Galmelio_Extension_Transact_Automation_RuleProvider_CreditLimiteRule";
                            // The price list manager is configured for this contact under the
                            // label CreditLimit Rule, passing zero for both numeric arguments.
                            await priceList.ConfigureAsync(selectRequest, item.ToString(), "CreditLimit Rule", 0, 0);

                        }
                    }
                    if (_Transaction.StartedLocal)
                        await arequest.CommitTransactionAsync();
                }
                catch (Exception e)
                {
                    if (_Transaction.StartedLocal)
                        await arequest.RollbackTransactionAsync();
                    // The original exception is rethrown with its stack trace intact once any
                    // local rollback is done.
                    throw;
                }
            }

            // On success a plain ActionResponse with no result payload is returned, so callers do
            // not receive the computed ContactDetail values.
            return new ActionResponse();
        }

        
    }
}
