/*
 * Declares asynchronous refreshes and lookups for price code, credit limit, payment term and order
 * approval rules, plus contact defaults, contact details, series, template and tax account
 * settings. Refresh members come in overload sets per rule kind: a request-only form, a form
 * taking a rule info object plus ContactId, and forms keyed by a rule id or by contact. Several
 * pairs share an identical parameter list, so only the name picks between them.
 */
using System.Collections.Generic; 
using System.Dynamic;
using System.Threading.Tasks; 
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.PriceLists.Infos;
using Unibase.Platform.Data; 
using Unibase.Platform.Managers; 

namespace Galmelio.Transact.Automation.Managers
{
    public interface IRuleManager : IManager
    {
        Task<SelectResponse<ContactDefault>> GetContactDefaultByOrderApprovalRuleIdAsync(SelectRequest srequest, long ContactId, long OrderApprovalRuleId);
        /// <summary>
        /// Same parameters as the request-only RefreshPriceCodeRulesAsync overload; the payment
        /// term and order approval families repeat this pairing.
        /// </summary>
        Task<ActionResponse> RefreshAllPriceCodeRulesAsync(ActionRequest request);

        /// <summary>
        /// A call with a PriceCodeRule and a ContactId binds here; a call with only the request
        /// binds to the same-named overload further down.
        /// </summary>
        Task<ActionResponse> RefreshPriceCodeRulesAsync(ActionRequest request, PriceCodeRule PrInfo, long ContactId);

        Task<ActionResponse> RefreshPriceCodeRuleByContactAndLobAsync(ActionRequest request, long ContactId, long LobId);

        Task<ActionResponse> RefreshPriceCodeRuleAsync(ActionRequest request, long PriceCodeRuleId);
        Task<ActionResponse> RefreshPriceCodeRulesAsync(ActionRequest request);
        Task<SelectResponse<List<PriceCodeRule>>> GetPriceCodeRulesAsync(SelectRequest srequest);
        /// <summary>
        /// Returns a bare decimal, not a response; unlike the IContactDetailManager method of the
        /// same name it also takes a CreditRule info object.
        /// </summary>
        Task<decimal> GetCreditLimitAsync(SelectRequest srequest, CreditRule CrInfo, long ContactId);

        Task<ActionResponse> RefreshCreditLimitRulesAsync(ActionRequest request);

        Task<ActionResponse> RefreshCreditLimitRulesAsync(ActionRequest request, CreditRule CrInfo, long ContactId);

        Task<ActionResponse> RefreshCreditLimitRuleAsync(ActionRequest request, long CreditLimitRuleId);

        /// <summary>
        /// The credit limit family's by-contact form takes no Lob id, unlike the price code,
        /// payment term and order approval families.
        /// </summary>
        Task<ActionResponse> RefreshCreditLimitRuleByContactIdAsync(ActionRequest request, long ContactId);
        Task<ActionResponse> RefreshAllPaymentTermRulesAsync(ActionRequest request);

        Task<ActionResponse> RefreshPaymentTermRulesAsync(ActionRequest request, PaymentTermRule PtrInfo, long ContactId);

        Task<ActionResponse> RefreshPaymentTermRuleByContactAndLobAsync(ActionRequest request, long ContactId, long LobId);

        Task<ActionResponse> RefreshPaymentTermRuleAsync(ActionRequest request, long PaymentTermRuleId);
        Task<ActionResponse> RefreshPaymentTermRulesAsync(ActionRequest request);
        Task<SelectResponse<List<PaymentTermRule>>> GetPaymentTermRulesAsync(SelectRequest srequest);

        Task<ActionResponse> RefreshAllOrderApprovalRulesAsync(ActionRequest request);

        Task<ActionResponse> RefreshOrderApprovalRulesAsync(ActionRequest request, OrderApprovalRule OarInfo, long ContactId);

        Task<ActionResponse> RefreshOrderApprovalRuleByContactAndLobAsync(ActionRequest request, long ContactId, long LobId);

        Task<ActionResponse> RefreshOrderApprovalRuleAsync(ActionRequest request, long OrderApprovalRuleId);
        Task<ActionResponse> RefreshOrderApprovalRulesAsync(ActionRequest request);

        Task<SelectResponse<List<OrderApprovalRule>>> GetOrderApprovalRulesAsync(SelectRequest srequest);

        /// <summary>
        /// Included tags, excluded tags and Lob ids each arrive as one string, so their format is
        /// not fixed by this signature.
        /// </summary>
        Task<ActionResponse> UpdateRuleTagAsync(
            ActionRequest arequest,
            string IncludedTags,
            string ExcludedTags,
            string LobIds,
            long PKId,
            long InstalledAppId);

        /// <summary>
        /// The three-argument overload returns a list; the five-argument one returns a single
        /// ContactDefault and puts contactid first, with lobid last.
        /// </summary>
        Task<SelectResponse<List<ContactDefault>>> GetpaymenttermexcludedcontactAsync(SelectRequest srequest, long PaymentTermRuleId, bool IsPaymentTermExcluded);

        /// <summary>
        /// GetContactDefaultAsync overloads: the request alone returns a list, one long binds to
        /// the Id form, and three longs bind to the ContactId, LobId, PaymentTermRuleId form in
        /// that order.
        /// </summary>
        Task<SelectResponse<List<ContactDefault>>> GetContactDefaultAsync(SelectRequest srequest);

        /// <summary>
        /// A two-argument call binds to the Id-only overload; the nullable CreditRuleId form needs
        /// a third argument, which may be null.
        /// </summary>
        Task<SelectResponse<ContactDetail>> GetContactDetailAsync(SelectRequest request, long Id, long? CreditRuleId);

        Task<SelectResponse<ContactDetail>> GetContactDetailByIdAsync(SelectRequest request, long ContactDetailId);

        Task<ActionResponse<ContactDetail>> SaveContactDetailsAsync(ActionRequest request, Requests.ContactDetail obj);
        Task<SelectResponse<List<CreditRule>>> GetCreditRulesAsync(SelectRequest request, long StatusId, long CreditRuleId);
        Task<SelectResponse<ContactDetail>> GetContactDetailAsync(SelectRequest request, long Id);
        /// <summary>
        /// Returns one ContactDetail, while GetContactDetailByCreditAsync takes a rule id and
        /// returns a list.
        /// </summary>
        Task<SelectResponse<ContactDetail>> GetContactDetailByCreditRuleIdAsync(SelectRequest request, long CreditRueId);

        Task<ActionResponse> UpdateContactDetailAsync(ActionRequest request, long Id, decimal? Amount);

        Task<SelectResponse<List<ContactDetail>>> GetContactDetailByCreditAsync(SelectRequest request, long CreditRuleId);

        Task<ActionResponse> UpdateCreditLimitRauleAsync(ActionRequest areq, long CreditRuleId);

        Task<SelectResponse<ContactDefault>> GetContactDefaultAsync(SelectRequest srequest, long ContactId,  long LobId, long PaymentTermRuleId);

        Task<SelectResponse<ContactDefault>> GetContactDefaultByPriceCodeIdAsync(SelectRequest srequest, long OrganizationId,  long LobId, long PriceCodeRuleId);

        Task<SelectResponse<ContactDefault>> GetContactDefaultsAsync(SelectRequest srequest, long ContactId, long LobId, long OrderApprovalRuleId);

        /// <summary>
        /// Parameter order here is rule id, LobId, the bool, then ContactId, unlike the
        /// contact-first order of the payment term and price code variants.
        /// </summary>
        Task<SelectResponse<ContactDefault>> GetContactexcludedcontactAsync(SelectRequest srequest, long OrderApprovalRuleId, long LobId, bool IsOrderApprovalExcluded, long ContactId);

        Task<SelectResponse<ContactDefault>> GetpaymenttermexcludedcontactAsync(SelectRequest srequest, long contactid, long PaymentTermRuleId, bool IsPaymentTermExcluded, long lobid);

        Task<SelectResponse<ContactDefault>> GetpriccodeexcludedcontactAsync(SelectRequest srequest, long contactid, long PriceCodeRuleId, bool PriceCodeExcluded, long lobid);

        Task<SelectResponse<ContactDefault>> GetContactDefaultIdAsync(SelectRequest srequest, long ContactId, long LobId, long PriceCodeRuleId);

        Task<SelectResponse<ContactDefault>> GetContactDefaultAsync(SelectRequest srequest, long Id);        

        Task<SelectResponse<CreditRule>> GetCreditRuleAsync(SelectRequest request, long Id);

        Task<ActionResponse> SaveCreditLimitRuleDetailtContactAsync(ActionRequest arequest, Requests.ContactDetail model);

        /// <summary>
        /// AddRuleAsync and AddPriceCodeRuleAsync share one shape: a contact id, a nullable rule
        /// id, an IsDelete flag and a contactdefaultid.
        /// </summary>
        Task<ActionResponse<ContactDefault>> AddRuleAsync(ActionRequest request, long contactid, long? paymenttermruleid, bool IsDelete, long contactdefaultid);

        /// <summary>
        /// The order approval, payment term and price code Save...DefaultContactAsync members take
        /// the fully qualified PriceLists request type and return a non-generic ActionResponse,
        /// unlike SaveContactDefaultAsync, which is typed and also takes a UniqueId string.
        /// </summary>
        Task<ActionResponse> SaveOrderApprovalRuleDefaultContactAsync(ActionRequest sre, Galmelio.Transact.PriceLists.Requests.ContactDefault model);

        Task<ActionResponse<ContactDefault>> SaveContactDefaultAsync(ActionRequest request, Galmelio.Transact.PriceLists.Requests.ContactDefault obj, string UniqueId);

        Task<ActionResponse> SavePaymentTermRuleDefaultContactAsync(ActionRequest req, Galmelio.Transact.PriceLists.Requests.ContactDefault model);

        Task<SelectResponse<PriceCodeRule>> GetPriceCodeRuleAsync(SelectRequest request, long Id);

        Task<ActionResponse<ContactDefault>> AddPriceCodeRuleAsync(ActionRequest request, long contactid, long? pricecoderuleid, bool IsDelete, long contactdefaultid);

        Task<ActionResponse> SavePriceCodeRuleDefaultContactAsync(ActionRequest request, Galmelio.Transact.PriceLists.Requests.ContactDefault model);

        /// <summary>
        /// ExpandoObject members are resolved at run time, so no property read or set on it is
        /// checked by the compiler.
        /// </summary>
        Task<ActionResponse<ExpandoObject>> SaveTemplateSettingAsync(ActionRequest request, ExpandoObject obj);

        Task<ActionResponse> ChangeStatusByLedgerPostingRuleIdAsync(ActionRequest request,long LedgerPostingRuleId);
        /// <summary>
        /// JournalTypeId is int here and in GetSeriesSettingAsync, while the other ids are long.
        /// </summary>
        Task<SelectResponse<Galmelio.Transact.Taxes.Infos.TaxAccountSetting>> GetTaxAccountAsync(SelectRequest srequest, long LobId, long taxGroupId, int JournalTypeId);

        Task<SelectResponse<SeriesSetting>> GetSeriesSettingAsync(SelectRequest Req,long LobId,int JournalTypeId, long BranchId,long InstallesAppId);
        /// <summary>
        /// The list form drops JournalTypeId, taking only LobId, BranchId and InstalledAppId.
        /// </summary>
        Task<SelectResponse<List<SeriesSetting>>> GetSeriesSettingsAsync(SelectRequest request, long LobId, long BranchId, long InstalledAppId);

        Task<SelectResponse<TemplateSetting>> GetTemplateSettingAsync(SelectRequest request, long InstalledAppId, long BranchId,long LobId);

        Task<ActionResponse> RefreshSKURecommendationRuleByContactAsync(ActionRequest request, long ContactId);
    }
}
