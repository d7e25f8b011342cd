/*
 * Declares the asynchronous contract for offer work: offers and offer groups, their plans, plan
 * items, volumes and payouts, the contacts an offer applies to, tab schemes, wallets and tag
 * assignment. Queries take a SelectRequest and most return a SelectResponse. Each call that takes
 * an ActionRequest returns an ActionResponse. A few queries hand back bare values such as a
 * string, a Dictionary, a List, a DataTable or a bool. Only signatures are declared, so call order
 * and any shared state are left to the implementing class.
 */
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Requests;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Wallets.Infos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using OfferContact = Galmelio.Transact.Offers.Infos.OfferContact;
namespace Galmelio.Transact.Offers.Managers
{
    /// <summary>
    /// Extends IManager, so an implementation also owes whatever that base contract requires.
    /// Because of the OfferContact alias above, each bare OfferContact here is the Infos type; only
    /// SaveOfferContactAsync names Requests.OfferContact, for its input.
    /// </summary>
    public interface IOfferManager : IManager
    {
        /// <summary>
        /// Overloaded with the next line: a SelectRequest alone binds to the list form, and adding
        /// an OfferId binds to the single-offer form.
        /// </summary>
        Task<SelectResponse<List<Offer>>> GetOffersAsync(SelectRequest request);
        Task<SelectResponse<Offer>> GetOffersAsync(SelectRequest request, long OfferId);
        Task<SelectResponse<List<InvoiceItem>>> GetInvoiceItemsForOfferAsync(SelectRequest selectRequest,long OfferId, InvoiceType invoiceType,long ContactId);
        Task<SelectResponse<OfferGroup>> GetOfferGroupAsync(SelectRequest request, long OfferGroupId);
        /// <summary>
        /// Takes the OfferGroup, the Offer and a Wallet as objects, with the invoice ids as plain
        /// longs; InvoiceTypeId is a number here, not the InvoiceType enum that
        /// GetInvoiceItemsForOfferAsync takes.
        /// </summary>
        Task<ActionResponse<Invoice>> CreateInvoiceAsync(ActionRequest request, OfferGroup offerGroup, Offer offer, Wallet wallet, long InvoiceId, long InvoiceTypeId);
        /// <summary>
        /// Returns the ids as one string, the same type that GetIsOffersAvailableAsync and its
        /// subscription variant take for OfferIds.
        /// </summary>
        Task<string> GetActiveOfferIdsForOrganizationAsync(SelectRequest request, long OrganizationId);
        /// <summary>
        /// Returns a bare Dictionary of string keys to bools rather than a SelectResponse;
        /// ApplyDate is required here, unlike the nullable date of
        /// GetIsOffersAvailable_SubscriptionAsync.
        /// </summary>
        Task<Dictionary<string, bool>> GetIsOffersAvailableAsync(SelectRequest srequest, long ItemId, long ContactId, string OfferIds, InvoiceApplyType applyType, DateTime ApplyDate);
        Task<List<OfferItem>> GetOfferItemsAsync(SelectRequest request, long ContactId, InvoiceApplyType applyType, long LobId);
        Task<SelectResponse<List<PlanVolume>>> GetRelatedOffersAsync(SelectRequest sRequest, InvoiceApplyType applyType, DateTime ApplyDate, long contactId, List<OrderItem> OrderItems);
        /// <summary>
        /// The parameter name VersionGiud stands as spelled; callers using named arguments must
        /// spell it the same way.
        /// </summary>
        Task<SelectResponse<Offer>> GetOfferByVersionGuidAsync(SelectRequest selectRequest, string VersionGiud);
        /// <summary>
        /// isstagechange defaults to false; C# bakes a default value into each call site at compile
        /// time, so changing it needs the callers rebuilt.
        /// </summary>
        Task<bool> GetOfferIncludedTagsAsync(SelectRequest request, long OfferId, bool isstagechange = false);
        Task<ActionResponse> GenerateWalletsAsyncAsync(ActionRequest request, long OfferId, long ContactId);
        Task<SelectResponse<Offer>> GetOfferGroupByOfferIdAsync(SelectRequest request, long OfferId);
        Task<SelectResponse<Offer>> GetOffersbyoffernameAsync(SelectRequest request, string offername);
        Task<ActionResponse> RefreshAllTenantContactsAsync(ActionRequest request, long OfferId, string OfferName);
        Task<SelectResponse> GetDMSVolumeAsync(SelectRequest request, long contactid);

        //Offer Contact
        Task<ActionResponse<OfferContact>> SaveOfferContactAsync(ActionRequest request, Requests.OfferContact obj);
        /// <summary>
        /// Overload of GetOfferContactAsync further down: two longs bind here as ContactId then
        /// OfferId, while a single long binds to the OfferContactId form, so the argument count
        /// alone picks the lookup.
        /// </summary>
        Task<SelectResponse<OfferContact>> GetOfferContactAsync(SelectRequest selectRequest, long ContactId, long OfferId);
        Task<SelectResponse<List<OfferContact>>> GetOfferContactsAsync(SelectRequest selectRequest, long OfferId);
        Task<SelectResponse<List<OfferContact>>> GetOfferContactListAsync(SelectRequest request, long OfferId, long StatusId);
        Task<ActionResponse> RefreshContactsAsync(ActionRequest request, long OfferId, string IncludedTags, string ExcludedTags);
        /// <summary>
        /// Takes a RowStatus value for one plan, whereas updateofferplanstatusAsync takes an offer
        /// id and a plain int planstatus.
        /// </summary>
        Task<ActionResponse<Plan>> ChangeOfferPlanStatusAsync(ActionRequest request, long planid, RowStatus status);
        Task<SelectResponse<List<OfferContact>>> GetOfferContactsByContactIdAsync(SelectRequest selectRequest, long ContactId);
        //Offer tab scheme  
        Task<ActionResponse> TabSchemeDataAsync(ActionRequest request, long offerid);
        Task<ActionResponse> TabSchemeAchievementDetailsAsync(ActionRequest request, long offerid);
        Task<ActionResponse> GenerateTabSchemeAsyncAsync(ActionRequest request,long OfferId);
        /// <summary>
        /// Shares its parameters and return type with RefreshingAllOfferContactsAsync; the two are
        /// separate members, so an implementation must supply both.
        /// </summary>
        Task<ActionResponse<OfferContact>> RefreshAllOfferContactsAsync(ActionRequest request, long OfferId);
        Task<SelectResponse<OfferContact>> GetOfferContactAsync(SelectRequest selectRequest, long OfferContactId);
        Task<ActionResponse> GetRelatedOffersbyItemAsync(ActionRequest arequest, RelatedPlans model);
        /// <summary>
        /// Takes organization, offer and offer group ids in that order, all longs, so swapped
        /// arguments still compile.
        /// </summary>
        Task<ActionResponse<OfferContact>> ExcludeofferMBCMCCMTCAsync(ActionRequest request, long organizationid, long offerid, long offergroupid);
        Task<SelectResponse<Plan>> GetPlanAsync(SelectRequest request, long PlanId);
        Task<SelectResponse<List<Plan>>> GetPlansAsync(SelectRequest request, long OfferId);
        Task<SelectResponse<List<PlanItem>>> GetAllPlanItemsAsync(SelectRequest request, long PlanId);
        Task<SelectResponse<List<Plan>>> GetPlansByItemAsync(SelectRequest request, long ItemId, long ContactId, InvoiceApplyType applyType, DateTime ApplyDate);
        Task<SelectResponse<decimal>> GettabschemedataAsync(SelectRequest request, long planid);
        Task<ActionResponse<Plan>> updateofferplanstatusAsync(ActionRequest request, long offerId, int planstatus);
        Task<ActionResponse<Plan>> UpdatePlanStatusAsync(ActionRequest request, long PlanId);
        Task<SelectResponse<List<PlanItem>>> GetPlanItemsByOfferAsync(SelectRequest request, long OfferId);
        Task<SelectResponse<List<PlanItem>>> GetPlanItemsForOrganizationAsync(SelectRequest request, long OrganizationId, string term);
        Task<SelectResponse<PlanItem>> GetPlanItemAsync(SelectRequest request, long PlanId, long ItemId);
        Task<SelectResponse<PlanItem>> GetPlanByItemIdAsync(SelectRequest request, long ItemId);
        Task<SelectResponse<List<PlanVolume>>> GetPlanVolumeByOfferAsync(SelectRequest request, long OfferId);
        Task<SelectResponse<List<IncentiveType>>> GetIncentiveTypesAsync(SelectRequest request);
        Task<SelectResponse<List<PlanVolume>>> GetPlanVolumeByPlanAsync(SelectRequest request, long PlanId);
        Task<SelectResponse<List<PlanVolume>>> GetAllPlanIncentivesAsync(SelectRequest request, long PlanId);
        Task<SelectResponse<List<ItemVolumePayout>>> GetItemVolumePayoutByOfferAsync(SelectRequest request, long OfferId);
        Task<SelectResponse<List<ItemVolumePayout>>> GetItemVolumePayoutsAsync(SelectRequest request, long PlanVolumeId);
        Task<ActionResponse> RefreshTabSchemeContactsAsync(ActionRequest request, long OfferId);
        Task<SelectResponse<List<TabSchemeContact>>> GetTabSchemeContactsAsync(SelectRequest selectRequest, long OfferId, long ContactId);
        Task<SelectResponse<List<TabSchemeContact>>> edittabschemecontactAsync(SelectRequest request, long offerid, long contactid);
        /// <summary>
        /// Accepts rows as ExpandoObject, so their members are known only at run time and a
        /// misspelled field is not caught by the compiler.
        /// </summary>
        Task<ActionResponse<List<TabSchemeContact>>> SaveTabSchemeContactAsync(ActionRequest request, List<ExpandoObject> obj);
        Task<List<CouponOffer>> GetCouponItemsAsync(SelectRequest request, long itemid, DateTime grndate);
        /// <summary>
        /// Its itemPayouts list has the element type that GetItemVolumePayoutsAsync and
        /// GetItemVolumePayoutByOfferAsync return, so their results can be passed straight in.
        /// </summary>
        Task<ActionResponse<Order>> CreateFOCOrderAsync(ActionRequest request, long contactId, long OfferGroupId, long OfferId, List<ItemVolumePayout> itemPayouts);
        /// <summary>
        /// Unlike GetIsOffersAvailableAsync it takes no ContactId and its ApplyDate is nullable, so
        /// callers may pass null.
        /// </summary>
        Task<Dictionary<string, bool>> GetIsOffersAvailable_SubscriptionAsync(SelectRequest srequest, long ItemId, string OfferIds, InvoiceApplyType applyType, DateTime? ApplyDate);
        /// <summary>
        /// Compared with GetPlansByItemAsync it drops the contact and date and adds an OfferIds
        /// string.
        /// </summary>
        Task<SelectResponse<List<Plan>>> GetPlansByItem_SubscriptionAsync(SelectRequest request, long ItemId, InvoiceApplyType applyType, string OfferIds);
        Task<ActionResponse<WalletPayout>> GetDiscountsAsync(ActionRequest arequest, List<WalletPayout> items);
        Task<ActionResponse> RefreshAllTenantOfferContactsAsync(ActionRequest request, long OfferId, string OfferName);

        Task<ActionResponse<OfferContact>> RefreshingAllOfferContactsAsync(ActionRequest request, long OfferId);
        /// <summary>
        /// Takes ItemId as a string, unlike the long item ids elsewhere, and returns a raw
        /// DataTable whose columns this contract does not fix.
        /// </summary>
        Task<DataTable> GetOfferItems_OrderAsync(SelectRequest request, string ItemId, long ContactId, DateTime ApplyDate);
        /// <summary>
        /// This and the refresh calls below take only the ActionRequest, so any scope they act on
        /// has to come from that request or the implementation.
        /// </summary>
        Task<ActionResponse> RefreshAllOffersWalletsAsync(ActionRequest request);
        Task<ActionResponse> RefreshOffersWalletsAsync(ActionRequest request);
        Task<ActionResponse> RefreshAllTenantsWalletsToOffersAsync(ActionRequest request);
        Task<ActionResponse> AllocateAllTenantWalletsToOfferAsyncAsync(ActionRequest request, string OfferName, long OfferId);
        Task<ActionResponse> RefreshRTSOfferContactsAsync(ActionRequest request);
        Task<ActionResponse> RefreshAllRTSOfferContactsAsync(ActionRequest request);

        // tag info
        Task<SelectResponse> GetTagInfoAsync(SelectRequest request, long organizationid);
        /// <summary>
        /// SystemTextJson is typed object, so any value compiles here; autoassaignetag and
        /// contactid are both longs and can be swapped without an error.
        /// </summary>
        Task<ActionResponse> SaveAutoassaigntagtocustomerAsync(ActionRequest request, long autoassaignetag, long contactid, object SystemTextJson);
    }
}
