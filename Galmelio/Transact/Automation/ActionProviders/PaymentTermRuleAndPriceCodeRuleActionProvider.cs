/*
 * Applies payment term and price code rules to a contact for one line of business, using values
 * read from the submitted form dictionary. For each setting not marked manual, it first clears any
 * earlier manual override for that contact and line of business in the contact default table, then
 * asks the price list manager to configure the matching rule. Afterwards, each setting marked
 * manual with a non-zero id is saved as a contact default through the rule manager. The automatic
 * settings are handled before the manual ones within one execution.
 */
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.PriceLists.Requests;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;



namespace Galmelio.Transact.Automation.ActionProviders
{

    /// <summary>PaymentTermRuleAndPriceCodeRuleActionProvider</summary>
    /// <createdby>Code Generator</createdby>
    /// <createdon>09-Oct-2020</createdon>
    internal class PaymentTermRuleAndPriceCodeRuleActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get { return "Galmelio.Transact.Objects.Providers.ActionProviders.PaymentTermRuleAndPriceCodeRuleActionProvider"; } }
        public string FormActionName { get { return "PaymentTermAndPriceCodeRule ActionProvider"; } }
        public string Description { get { return "PaymentTermRuleAndPriceCodeRuleActionProvider"; } }
        /// <summary>
        /// The same key is the only entry returned by AppliedApps, so this provider registers for,
        /// and identifies as, a single action.
        /// </summary>
        public UniqueKey UniqueId { get { return Actions.PaymentTermRuleAndPriceCodeRule; } }
        /// <summary>Provides the Execution Type of a Form Action Provider</summary>
        /// <createdby>Code Generator</createdby>
        /// <createdon>30-Jul-2021</createdon>
        public int ActionType { get { return (int)ActionProviderExecutionType.System; } }
        /// <summary>
        /// The request dictionary must hold lobid, manualpaymentterm, paymenttermid, contactid,
        /// manualpricecode and pricecodeid, and each value must convert. A missing key, a null
        /// value or an unparsable value throws before any database statement runs.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            object id = providerObject.IdValue;
            var requestObject = providerObject.RequestObject;
            var docParameters = providerObject.DocParametersList;
            var objectPK = providerObject.DefaultPKValue;
            IDictionary<string, object> results = requestObject;
            var selectrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            IDictionary<string, dynamic> dictValues = results;
            var lob = Convert.ToInt64(dictValues["lobid"].ToString());
            var dbContext = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();
            var manualpaymentTerm = Convert.ToBoolean(dictValues["manualpaymentterm"].ToString());
            var paymenttermid = Convert.ToInt64(dictValues["paymenttermid"].ToString());
            var contactid = Convert.ToInt64(dictValues["contactid"].ToString());
            var manualpricecode = Convert.ToBoolean(dictValues["manualpricecode"].ToString());
            var pricecodeid = Convert.ToInt64(dictValues["pricecodeid"].ToString());
            var priceListService = Unibase.Dependency.DependencyConfig.Resolve<IPriceListManager>();
            int numberOfTimesPriceCodeSettingLockOrQueryExected = 0;
            var delQueries = new string[numberOfTimesPriceCodeSettingLockOrQueryExected];
            var ruleTypes = new List<string>();
            // The rule list decides which settings are recalculated. With both flags false, it
            // holds "PriceCode Rule" then "PaymentTerm Rule", so the price code is cleared and
            // configured first. With only manualpricecode true, it holds just "PaymentTerm Rule".
            // With both flags true, it stays empty and the loop below does nothing.
            if (manualpaymentTerm == false && manualpricecode == false)
            {
                numberOfTimesPriceCodeSettingLockOrQueryExected = 2;
                ruleTypes.Add("PriceCode Rule");
                ruleTypes.Add("PaymentTerm Rule");
            }
            else
            {
                if (manualpaymentTerm == false || manualpricecode == false)
                {
                    numberOfTimesPriceCodeSettingLockOrQueryExected = 1;
                    if (manualpaymentTerm == false)
                    {
                        ruleTypes.Add("PaymentTerm Rule");

                    } else
                    {
                        ruleTypes.Add("PriceCode Rule");
                    }
                }
            }
            for (int i = 0; i < ruleTypes.Count; i++)
            {
                // Only the two rule names above are ever added, so any name other than the payment
                // term rule is the price code rule.
                if (ruleTypes[i] == "PaymentTerm Rule")
                {
                    // Only rows whose manual flag is still true are reset. A contact already on
                    // automatic rules is left unchanged here.
                    var delEmptyPreviousDefPriceSettingQuery = "update galmeliotransact_contactdefault set manualpaymentterm=false," +
                            "paymenttermruleid=0,paymenttermid=0 where contactid=" + contactid + " and manualpaymentterm=true and lobid=" + lob + "";
                    await dbContext.ExecuteAsync(GetConnectionAsync(request), delEmptyPreviousDefPriceSettingQuery, InstructionType.Text, null);
                }
                else
                {
                    var delEmptyPreviousDefPriceSettingQuery = "update galmeliotransact_contactdefault set manualpricecode=false," +
                            "pricecoderuleid=0,pricecodeid=0 where contactid=" + contactid + " and manualpricecode=true and lobid=" + lob + "";
                    await dbContext.ExecuteAsync(GetConnectionAsync(request), delEmptyPreviousDefPriceSettingQuery, InstructionType.Text, null);
                }
                // Configuration runs after the reset, so the rule is applied to a row that no
                // longer carries the manual override.
                await priceListService.ConfigureAsync(selectrequest, contactid.ToString(), ruleTypes[i], objectPK, lob);
            }
            // This object carries only the payment term side; the price code and rule ids are
            // zero.
            ContactDefault contactDefault = new ContactDefault()
            {
                ContactId = contactid,
                LobId = lob,
                PaymentTermId = paymenttermid,
                ManualPaymentTerm = manualpaymentTerm,
                PriceCodeId = 0,
                OrderApprovalRuleId = 0,
                PaymentTermRuleId = 0
            };
            var ruleService = Unibase.Dependency.DependencyConfig.Resolve<IRuleManager>();

            // A manual payment term with an id of 0 saves nothing, and an automatic one was
            // already handled in the loop.
            if (paymenttermid != 0 && manualpaymentTerm == true)
            {
                var actionResponse = await ruleService.SavePaymentTermRuleDefaultContactAsync(request, contactDefault);
            }
            // This object mirrors the one above for the price code side, with the payment term id
            // zeroed.
            ContactDefault contactDef = new ContactDefault()
            {
                ContactId = contactid,
                LobId = lob,
                PaymentTermId = 0,
                ManualPriceCode = manualpricecode,
                PriceCodeId = pricecodeid,
                OrderApprovalRuleId=0,
                PaymentTermRuleId=0,
                PriceCodeRuleId=0,
            };
            // Same rule as the payment term save: the flag must be true and the id non-zero.
            if (pricecodeid != 0 && manualpricecode == true)
            {
                var actionResponse = await ruleService.SavePriceCodeRuleDefaultContactAsync(request, contactDef);
            }
            // No object is returned to the form, only the default primary key it supplied.
            var formActionResponse = new FormActionResponse
            {
                Obj = null,
                PkValue = objectPK
            };
            // The same success message is returned whichever branches ran, including when nothing
            // was cleared, configured or saved.
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Payment Term Rule And Price Code Rule Added Successfully", formActionResponse);
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new list is built on each read.
                return new List<UniqueKey>
                {
                    Actions.PaymentTermRuleAndPriceCodeRule
                };
            }
        }
    }
}
