/*
 * Marks one loyalty audit as gifted, or not, and sets its gifted date, for a form whose request
 * object carries a serial number and an SAP CIN. Both entry points follow the same path: find the
 * stock by serial number, resolve the organization contact from the CIN, fetch the loyalty audit
 * that links that contact to that stock, then run a SQL update keyed by the audit id. Any failed
 * lookup or failed update returns an error response with code "1". An empty serial number skips
 * every lookup and returns the prepared response. The two methods share only the inherited
 * _repository used for the update.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Galmelio.Paybacks.Managers;
using Galmelio.Paybacks.Infos;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Apps;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Requests;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Requests;
using Newtonsoft.Json;
using System.Linq;
using Galmelio.CRM.Providers;
using Galmelio.CRM.Contacts.Managers;


namespace Galmelio.Paybacks.Providers.ActionProviders
{
    public class LoyalityAuditsPortabilityActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Paybacks.Providers.ActionProviders.LoyalityAuditsPortabilityActionProvider";
        public string FormActionName => "Loyality Audits Portability";
        public string Description => "Loyality Audits Portability ActionProvider";
        public UniqueKey UniqueId => Actions.LoyalityAuditsPortableControl;
        public int ActionType => 1;
        /// <summary>
        /// A new list is built on every read, and it holds the same key as UniqueId.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.LoyalityAuditsPortableControl };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long Default_pkey_value = providerObject.DefaultPKValue;

            IDbContext dbContext = DependencyConfig.Resolve<IDbContext>();
            SelectRequest sqregn = SelectRequest.FromRequest(request);
            IDcManager _dcManager = DependencyConfig.Resolve<IDcManager>();
            ISchemeManager _schemeManager = DependencyConfig.Resolve<ISchemeManager>();
            IContactManager _currentContactManager = DependencyConfig.Resolve<IContactManager>();
            IDictionary<string, dynamic> dataobj = obj;
            ActionResponse<FormActionResponse> Properties = new ActionResponse<FormActionResponse>
            {
            
                Result = new FormActionResponse()
            };

            // Each key must be present in the expando, or the dictionary indexer throws, and its
            // value must be non-null before ToString. Note the double "t" in "gifttedstatus",
            // which also names the column written below. Convert.ToBoolean accepts a bool or the
            // strings "true"/"false". Convert.ToDateTime parses with the current culture. A bad
            // value throws here, before any lookup runs.
            string serialno = dataobj["serialno"].ToString();
            var sapcin = dataobj["sapcin"].ToString();
            object giftedstatus = Convert.ToBoolean(dataobj["gifttedstatus"]);
            object gifteddate = Convert.ToDateTime(dataobj["gifteddate"].ToString());
            
            // Only a non-empty serial number triggers the lookups and the update. Otherwise the
            // method falls through to the success response without touching the database.
            if ((!string.IsNullOrEmpty(serialno)))
            {
                SelectResponse<Stock> stockResponse = await _dcManager.GetStockbySerialNoAsync(sqregn, serialno, 0, 0);
                // A null Result means no stock row matched the serial number. The StockId read
                // further down depends on this check.
                if (stockResponse.Result == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", serialno + " Serial Number not found");
                }

                long contactId = await _currentContactManager.GetOrganizationBySAPCinAsync(sqregn, sapcin);
                // A contact id of 0 is treated as "no organization for this CIN".
                if (contactId != 0)
                {
                    // The audit must match both the contact and the stock. A null result therefore
                    // means the serial exists but is not recorded against this CIN's organization.
                    SelectResponse<LoyaltyAudits> LoyaltyAuditStockResponse = await _schemeManager.GetLoyaltyAuditByContactIdAndStockIdAsync(sqregn, contactId, stockResponse.Result.StockId);
                    if (LoyaltyAuditStockResponse.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", serialno + " Serial Number is  not belongs to this " + sapcin + " Contact");

                    }
                    else
                    {
                        Dictionary<string, object> values;
                        // The audit columns lastupdatedby and lastupdateddate are written together
                        // with the gifted fields. That makes exactly four columns in the update,
                        // with the timestamp in UTC.
                        values = new Dictionary<string, object>
                        {
                            { "lastupdatedby", request.Identity.UserId },
                            { "lastupdateddate", DateTime.UtcNow }
                        };
                        values.Add("gifttedstatus", giftedstatus);
                        values.Add("gifteddate", gifteddate);
                        // The Where clause limits the update to the single audit row found above.
                        // Without it, every row in the table would be overwritten.
                        Update LoyalityAuditsUpdateQuery = new Update("galmeliopaybacks_loyaltyaudits")
                    .Values(values)
                    .Where(Exp.Eq("loyaltyauditid", LoyaltyAuditStockResponse.Result.LoyaltyAuditId));
                        ActionResponse LoyalityAuditsUpdateResponse = await _repository.ExecuteAsync(request, LoyalityAuditsUpdateQuery);
                        // Only an Error status counts as a failure. The repository's message is
                        // passed through as the error text.
                        if (LoyalityAuditsUpdateResponse.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", LoyalityAuditsUpdateResponse.Message);
                        }
                    }
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "SAPCIN - " + sapcin + " Not Found");
                }

            }
            
           
            // On success the caller gets back the original request object unchanged, along with
            // the provider's default primary key value.
            Properties.Result.Obj = obj;
            Properties.Result.PkValue = providerObject.DefaultPKValue;
            return Properties;
        }

        /// <summary>
        /// This is the synchronous form of ExecuteAsync, with the same checks in the same order.
        /// Each async manager call is blocked on with GetAwaiter().GetResult(), which rethrows the
        /// original exception rather than an AggregateException. The ref defaultPKValue is never
        /// changed.
        /// </summary>
        ActionResponse<ExpandoObject> IFormActionProvider.Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            IDbContext dbContext = DependencyConfig.Resolve<IDbContext>();
            SelectRequest sqregn = SelectRequest.FromRequest(request);
            IDcManager _dcManager = DependencyConfig.Resolve<IDcManager>();
            ISchemeManager _schemeManager = DependencyConfig.Resolve<ISchemeManager>();
            IContactManager _currentContactManager = DependencyConfig.Resolve<IContactManager>();
            IDictionary<string, dynamic> dataobj = obj;
            ActionResponse<ExpandoObject> Properties = new ActionResponse<ExpandoObject>();
            string serialno = dataobj["serialno"].ToString();
            var sapcin = dataobj["sapcin"].ToString();
            object giftedstatus = Convert.ToBoolean(dataobj["gifttedstatus"]);
            object gifteddate = Convert.ToDateTime(dataobj["gifteddate"].ToString());

            if ((!string.IsNullOrEmpty(serialno)))
            {
                // Blocking here holds the calling thread until the stock lookup completes.
                SelectResponse<Stock> stockResponse = _dcManager.GetStockbySerialNoAsync(sqregn, serialno, 0, 0).GetAwaiter().GetResult();
                if (stockResponse.Result == null)
                {
                    return ActionResponse<ExpandoObject>.CreateErrorResponse("1", serialno + " Serial Number not found");
                }

                long contactId = _currentContactManager.GetOrganizationBySAPCinAsync(sqregn, sapcin).GetAwaiter().GetResult();
                if (contactId != 0)
                {
                    SelectResponse<LoyaltyAudits> LoyaltyAuditStockResponse = _schemeManager.GetLoyaltyAuditByContactIdAndStockIdAsync(sqregn, contactId, stockResponse.Result.StockId).GetAwaiter().GetResult();
                    if (LoyaltyAuditStockResponse.Result == null)
                    {
                        return ActionResponse<ExpandoObject>.CreateErrorResponse("1", serialno + " Serial Number is  not belongs to this " + sapcin + " Contact");

                    }
                    else
                    {
                        Dictionary<string, object> values;
                        values = new Dictionary<string, object>
                        {
                            { "lastupdatedby", request.Identity.UserId },
                            { "lastupdateddate", DateTime.UtcNow }
                        };
                        values.Add("gifttedstatus", giftedstatus);
                        values.Add("gifteddate", gifteddate);
                        Update LoyaltyAuditsUpdateQuery = new Update("galmeliopaybacks_loyaltyaudits")
                    .Values(values)
                    .Where(Exp.Eq("loyaltyauditid", LoyaltyAuditStockResponse.Result.LoyaltyAuditId));

                        // This uses the repository's synchronous Execute, not ExecuteAsync, so the
                        // update also runs on the calling thread.
                        var LoyeltyAuditsUpdateresponse = _repository.Execute(request, LoyaltyAuditsUpdateQuery);
                        if (LoyeltyAuditsUpdateresponse.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<ExpandoObject>.CreateErrorResponse("1", LoyeltyAuditsUpdateresponse.Message);
                        }
                    }
                }
                else
                {
                    return ActionResponse<ExpandoObject>.CreateErrorResponse("1", "SAPCIN - " + sapcin + " Not Found");
                }
            }

            // On success this returns a freshly constructed response whose Result was never
            // assigned. ExecuteAsync, by contrast, echoes the request object back.
            return Properties;
        }
    }
}
