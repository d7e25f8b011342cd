/*
 * Holds the module's action keys as static UniqueKey fields, each built by one of two private
 * helpers. ActionKey and CustomActionKey both combine the KeyParameters company, module type,
 * module and app values with a key type and a name string, and they differ only in that type. The
 * fields are static initializers, so they run in declaration order on first use of Actions and are
 * then shared by every caller. A handler and its caller meet only when both use the same field,
 * because a key's name comes from the string argument and not from the field name.
 */
using Unibase.Platform.Keys;
namespace Galmelio.Transact
{
    /// <summary>
    /// Every key is built once, when this class is first used, from the KeyParameters values
    /// current at that moment. If those values change later, the keys stored here keep the old
    /// ones. Handlers should register and look up through these fields rather than building their
    /// own keys with different parameters.
    /// </summary>
    public static class Actions
    {
        /// <summary>
        /// Builds a key of UniqueType.Action for this module. Only the name varies between keys;
        /// company, module type, module and app come from KeyParameters.
        /// </summary>
        private static UniqueKey ActionKey(string name)
        {
            // The arguments go in this order: company, module type, module, app, type, name. Apps
            // calls the same constructor but puts a literal name where KeyParameters.App goes
            // here. So a key here and a key in Apps with the same name string differ in type, and
            // may also differ in that fourth part.
            return new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Action, name);
        }

        /// <summary>
        /// Same as ActionKey except that the type is UniqueType.CustomAction. A name given here and
        /// the same name given to ActionKey yield keys that differ in their type part.
        /// </summary>
        private static UniqueKey CustomActionKey(string name)
        {
            // The first four arguments match ActionKey exactly, so the helpers differ only in
            // type. Moving a name from one helper to the other gives a different key, and the
            // registering side must move with it.
            return new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.CustomAction, name);
        }

        /// <summary>
        /// The key's name is the string passed in, not the field name. When the two differ,
        /// register and resolve with the string. AddContact at the end of this declaration is a
        /// CustomAction key, while the others here are Action keys.
        /// </summary>
        public static UniqueKey ReconciliationDetails = ActionKey("ReconciliationDetails"), OfferContactsPostActionProvider = ActionKey("OfferContactsPostActionProvider"), RFQStageChange = ActionKey("RFQStageChange"), Product = ActionKey("Product"), ForeCast = ActionKey("ForeCast"), DcItem = ActionKey("DcItem"), Asset = ActionKey("Asset"), CurrencyPostActionProvider = ActionKey("CurrencyPostActionProvider"), VlogPaymentsPreAction = ActionKey("VlogPaymentsPreAction"), VlogEntryPostActionProviders = ActionKey("VlogEntryPostActionProviders"), VlogLedgerPreActionProvider = ActionKey("VlogLedgerPreActionProvider"),
        CustomPrice = ActionKey("CustomPrice"), PriceValue = ActionKey("PriceValue"), ItemReconciliation = ActionKey("ItemReconciliation"), ItemReconciliationPreAction = ActionKey("ItemReconciliationPreActiom"), ItemReconciliationPortabilityform = ActionKey("ItemReconciliationPortabilityform"), AssetStageChange = ActionKey("AssetStageChange"), AddContact = CustomActionKey("AddContact"); 

        /// <summary>
        /// ItemStageChange, PaymentPrint and CouponItemPreAction are CustomAction keys, while the
        /// rest here are Action keys. Changing which helper builds a key changes the key itself.
        /// </summary>
        public static UniqueKey ItemStageChange = CustomActionKey("ItemStageChange"), PaymentPrint = CustomActionKey("PaymentPrint"), CouponItemPreAction = CustomActionKey("CouponItemPreAction"), PaymentSettings = ActionKey("PaymentSettings"), RuleReConfigure = ActionKey("RuleReConfigure"), ZoneRules = ActionKey("ZoneRules"), AddPaymentTermRuleContact = ActionKey("AddPaymentTermRuleContact");

        /// <summary>
        /// Each rule key has an Add...RuleContact partner under a different name, for example
        /// CreditLimitRule and AddCreditLimitRuleContact, so the two are separate keys.
        /// </summary>
        public static UniqueKey AddCreditLimitRuleContact = ActionKey("AddCreditLimitRuleContact"), AddPriceCodeRuleContact = ActionKey("AddPriceCodeRuleContact"), AddOrderApprovalRuleContact = ActionKey("AddOrderApprovalRuleContact"), OrderApprovalRule = ActionKey("OrderApprovalRule"), PriceCodeRule = ActionKey("PriceCodeRule"), SkuRecommendationRule = ActionKey("SkuRecommendationRule"), PaymentTermRule = ActionKey("PaymentTermRule"), CreditLimitRule = ActionKey("CreditLimitRule"), AllRulesReConfigure = ActionKey("AllRulesReConfigure");

        /// <summary>
        /// PaymentTermRuleAndPriceCodeRule is a name of its own, not a combination of the
        /// PaymentTermRule and PriceCodeRule keys, and it yields a key separate from both.
        /// </summary>
        public static UniqueKey UpdateCreditLimit = ActionKey("UpdateCreditLimit"), LedgerPostingRule = ActionKey("LedgerPostingRule"), Ruletag = ActionKey("Ruletag"), PriceCodes = ActionKey("PriceCodes"), TemplateSettings = ActionKey("TemplateSettings"), TaxControl = ActionKey("TaxControl"), PaymentTermRuleAndPriceCodeRule = ActionKey("PaymentTermRuleAndPriceCodeRule");

        /// <summary>
        /// DcItemControl and DcItemPortableControl have names separate from DcItem in the first
        /// declaration, so each yields its own key.
        /// </summary>
        public static UniqueKey DcItemControl = ActionKey("DcItemControl"), StockIncharge = ActionKey("StockIncharge"), Logistic = ActionKey("Logistic"), GRNTransfer = ActionKey("GRNTransfer"), DcItemPortableControl = ActionKey("DcItemPortableControl");

        /// <summary>
        /// Apps also has an InternalTransfer field with the same name string, but that one is typed
        /// UniqueType.Module, so the two keys are not equal.
        /// </summary>
        public static UniqueKey InternalTransfer = ActionKey("InternalTransfer");

        public static UniqueKey FiveStepValidation = ActionKey("FiveStepValidation");

        /// <summary>
        /// The SAP_ and Calbetra_ prefixes, underscore included, are part of each name string.
        /// SAP_InternalTransfer is therefore a different key from InternalTransfer.
        /// </summary>
        public static UniqueKey SAP_InternalTransfer = ActionKey("SAP_InternalTransfer"), SAP_Dc = ActionKey("SAP_Dc"), SAPAutoInvoice = ActionKey("SAPAutoInvoice"), Calbetra_Organization = ActionKey("Calbetra_Organization");

        /// <summary>
        /// GenerateSerialNo and WelviviaGenerateSerialNo are both built by ActionKey from the name
        /// "GenerateSerialNo", so their parts are identical. Of the four fields on this line, only
        /// those two share arguments.
        /// </summary>
        public static UniqueKey GenerateSerialNo = ActionKey("GenerateSerialNo"), WelviviaGenerateSerialNo = ActionKey("GenerateSerialNo"), GenerateMasterCode = ActionKey("GenerateMasterCode"), StockTransferSerialNo = ActionKey("StockTransferSerialNo");

        public static UniqueKey GenerateCouponforSNo = ActionKey("GenerateCouponforSNo");

        public static UniqueKey UpdateSnoBranchControl = ActionKey("UpdateSnoBranchControl");
        /// <summary>
        /// OrderItemsPre has a name separate from OrderItems, so its key is distinct. The same
        /// holds for OrderSettings and OrderSettingsPre on the next line.
        /// </summary>
        public static UniqueKey OrderSettings = ActionKey("OrderSettings"), OrderItems = ActionKey("OrderItems"), OrderDescription = ActionKey("OrderDescription"), EstimateItems = ActionKey("EstimateItems"), OrderItemsPre = ActionKey("OrderItemsPre"), EditROQPreAction = ActionKey("EditROQPreAction");
        /// <summary>
        /// The string here reads ChangeOrganizationPre, which is not the field name. Registration
        /// and lookup by string must use the string as written.
        /// </summary>
        public static UniqueKey ChangeOrganizatonPre = ActionKey("ChangeOrganizationPre"), OrderSettingsPre = ActionKey("OrderSettingsPre");

        public static UniqueKey RFQPre = ActionKey("RFQPre"), OrderPre = ActionKey("OrderPre"), OrderPaymentPost = ActionKey("OrderPaymentPost");

        public static UniqueKey Coupons = ActionKey("Coupons");

        /// <summary>
        /// Inside Actions, the simple name Journal means this field. The Journal request class sits
        /// in the Requests namespace and has to be named with that namespace from inside this
        /// class.
        /// </summary>
        public static UniqueKey Journal = ActionKey("Journal"), JournalIntegration = ActionKey("JournalIntegration"), JournalEntry = ActionKey("JournalEntry"), JournalStageChange = ActionKey("JournalStageChange"), PaymentStageChange = ActionKey("PaymentStageChange");

        public static UniqueKey Ledgers = ActionKey("Ledgers"), LedgerPreAction = ActionKey("LedgerPreAction"), FiscalYearPostAction = ActionKey("FiscalYearPostAction"), Targets = ActionKey("Targets");

        public static UniqueKey ContactDefault = ActionKey("ContactDefault"), RefreshOfferContacts = ActionKey("RefreshOfferContacts"), PlanItems = ActionKey("PlanItems");

        /// <summary>
        /// PaymentsPreAction is built from the shorter name PaymentsPre, so the key carries that
        /// string, not the field name.
        /// </summary>
        public static UniqueKey Payments = ActionKey("Payments"), VlogPayment = ActionKey("VlogPayment"), Update_Invoice = ActionKey("Update_Invoice"), ConfirmPayment = ActionKey("ConfirmPayment"), RejectPayment = ActionKey("RejectPayment"), PaymentsPreAction = ActionKey("PaymentsPre");

        /// <summary>
        /// Invoice, Biz_Invoice and InvoiceItem each give a separate key. The underscore in
        /// Biz_Invoice and SAP_Payment is part of the name.
        /// </summary>
        public static UniqueKey Invoice = ActionKey("Invoice"), Biz_Invoice = ActionKey("Biz_Invoice"), CompanyLedger = ActionKey("CompanyLedger"), SAP_Payment = ActionKey("SAP_Payment"), InvoiceItem = ActionKey("InvoiceItem");

        /// <summary>
        /// COG carries the name "CostOfGoodsPostActionProvider", so a handler registered under that
        /// name is found through this field.
        /// </summary>
        public static UniqueKey COG = ActionKey("CostOfGoodsPostActionProvider"), InvoiceStageChange = ActionKey("InvoiceStageChange"), CostOfGoodsStageChange = ActionKey("CostOfGoodsStageChange"), VoidProductLandingCostStageChange = ActionKey("VoidProductLandingCostStageChange"), InvoiceLock = ActionKey("InvoiceLock");

        /// <summary>
        /// OpportunityStageChange and SalesOpportunityStageChange are distinct names and so
        /// distinct keys, like every stage change key here.
        /// </summary>
        public static UniqueKey DCStageChange = ActionKey("DCStageChange"), TransferStageChange = ActionKey("TransferStageChange"), OpportunityStageChange = ActionKey("OpportunityStageChange"), SalesOpportunityStageChange = ActionKey("SalesOpportunityStageChange"), ReConcilStageChange = ActionKey("ReConcilStageChange");

        public static UniqueKey SerialNoStage = ActionKey("SerialNoStage");

        public static UniqueKey FiveStepScanControl = ActionKey("FiveStepScanControl");

        public static UniqueKey GenerateMasterCodeScanControl = ActionKey("GenerateMasterCodeScanControl");

        /// <summary>
        /// SerialNoCompletedStage and SerialNoScrapped differ from SerialNoStage above, so each one
        /// is looked up on its own.
        /// </summary>
        public static UniqueKey SerialNoCompletedStage = ActionKey("SerialNoCompletedStage"), SerialNoScrapped = ActionKey("SerialNoScrapped");

        public static UniqueKey CouponStageChange = ActionKey("CouponStageChange"), ConfirmOrder = ActionKey("ConfirmOrder");

        public static UniqueKey OfferCreditNote = ActionKey("OfferCreditNote"), WalletsCreditNote = ActionKey("WalletsCreditNote"), UpdateInvoiceTarget = ActionKey("UpdateInvoiceTarget");

        public static UniqueKey WalletCreation = ActionKey("WalletCreation");

        public static UniqueKey CouponCreditNote = ActionKey("CouponCreditNote");

        public static UniqueKey WalletPayoutSettings = ActionKey("WalletPayoutSettings");

        /// <summary>
        /// OfferContactsPreActionProvider pairs with OfferContactsPostActionProvider in the first
        /// declaration. Their names differ, so the pre and post keys stay apart.
        /// </summary>
        public static UniqueKey CreatePlan = ActionKey("CreatePlan"), PayoutRequestPostAction = ActionKey("PayoutRequestPostAction"), OfferContactsPreActionProvider = ActionKey("OfferContactsPreActionProvider");

        /// <summary>
        /// The _Sprl suffix makes OfferStageChangeActionProvider_Sprl and AddingPlanItems_Sprl
        /// separate keys from the unsuffixed OfferStageChangeActionProvider and AddingPlanItems.
        /// </summary>
        public static UniqueKey WalletPayoutStageChange = ActionKey("WalletPayoutStageChange"), OfferStageChangeActionProvider = ActionKey("OfferStageChangeActionProvider"), OfferStageChangeActionProvider_Sprl = ActionKey("OfferStageChangeActionProvider_Sprl"), AddingPlanItems_Sprl = ActionKey("AddingPlanItems_Sprl");

        public static UniqueKey OfferPreActionProvider = ActionKey("OfferPreActionProvider"), OfferIncludedTagsActionProvider = ActionKey("OfferIncludedTagsActionProvider"), PlanStatusChangePreActionProvider = ActionKey("PlanStatusChangePreActionProvider"), AddingPlanItems = ActionKey("AddingPlanItems"), PlanDeactivate = ActionKey("PlanDeactivate"), LuckyCouponPostAction = ActionKey("LuckyCouponPostAction"), GenerateLedgerTypeSerialNumber = ActionKey("LedGenerateLedgerTypeSerialNumbergers");

        /// <summary>
        /// The Post key here and the Pre key on the next line are built the same way and differ
        /// only in their name strings.
        /// </summary>
        public static UniqueKey LedgerGroupPostActionProvider = ActionKey("LedgerGroupPostActionProvider");
        public static UniqueKey LedgerGroupPreActionProvider = ActionKey("LedgerGroupPreActionProvider");

        /// <summary>
        /// OfferStageChangeActionProvider_Calbetra sits among the item keys, but it is a third
        /// offer stage change key, distinct from the plain one and the _Sprl one.
        /// </summary>
        public static UniqueKey Items = ActionKey("Items"), ItemPreAction = ActionKey("ItemPreAction"), ItemHSNPreAction = ActionKey("ItemHSNPreAction"), ItemGroupPreAction = ActionKey("ItemGroupPreAction"), ItemGroupTagPreAction = ActionKey("ItemGroupTagPreAction"), ItemPostAction = ActionKey("ItemPostAction"), OfferStageChangeActionProvider_Calbetra = ActionKey("OfferStageChangeActionProvider_Calbetra"), ExpenseItemStageChangePreActionProvider = ActionKey("ExpenseItemStageChangePreActionProvider");

        /// <summary>
        /// Apps declares CampaignRulePostProvider with the same string, but as a Module key. This
        /// one is an Action key, so the two do not match.
        /// </summary>
        public static UniqueKey LedgerOpeningBalance = ActionKey("LedgerOpeningBalance"), CampaignRulePostProvider = ActionKey("CampaignRulePostProvider");

        public static UniqueKey OrderStageChange = ActionKey("OrderStageChange"), OrderApproveStageChange = ActionKey("OrderApproveStageChange"), WorkOrderStageChange = ActionKey("WorkOrderStageChange");

        /// <summary>
        /// Several fields here carry longer "...ActionProvider" names. For example, EwayBill is
        /// "EwayBillActionProvider", IRNwithEwaybill is "EInvoicewithEwaybillActionProvider" and
        /// CanceleInvoice is "CancelEInvoiceActionProvider". Renaming a field leaves its key
        /// unchanged, but editing the string changes the key.
        /// </summary>
        public static UniqueKey EwayBill = ActionKey("EwayBillActionProvider"), BankReconcilitionPreAction = ActionKey("BankReconcilitionPreAction"), BankReconciliationPostActionProvider = ActionKey("BankReconciliationPostActionProvider"), EInvoice = ActionKey("EInvoiceActionProvider"), IRNwithEwaybill = ActionKey("EInvoicewithEwaybillActionProvider"), CanceleInvoice = ActionKey("CancelEInvoiceActionProvider");

        public static UniqueKey BalanceSheetPreAction = ActionKey("BalanceSheetPreAction");

        /// <summary>
        /// AddingPlanItems_Calbetra is one of three plan item keys, with AddingPlanItems and
        /// AddingPlanItems_Sprl, and all three names differ.
        /// </summary>
        public static UniqueKey AddingPlanItems_Calbetra = ActionKey("AddingPlanItems_Calbetra"), BankReconciliationStageChangePreAction = ActionKey("BankReconciliationStageChangePreAction");

        public static UniqueKey VlogReceiptPreActionProvider = ActionKey("VlogReceiptPreActionProvider"), InvoiceItemPortableControl = ActionKey("InvoiceItemPortableControl");

        public static UniqueKey LedgerMergerPostAction = ActionKey("LedgerMergerPostAction"), SchemeOfferContacts = ActionKey("SchemeOfferContacts"), OpportunityItems = ActionKey("OpportunityItems"), EstimateOrOrder = ActionKey("EstimateOrOrder"), BoMItem = ActionKey("BoMItem");

        /// <summary>
        /// The five print and campaign keys from EstimatePrint to
        /// CampaignContactTagsPostActionProvider are CustomAction keys, while the rest here are
        /// Action keys. CancelEwayBill and UpdateVehicleNo also carry "...ActionProvider" names
        /// that differ from the field names.
        /// </summary>
        public static UniqueKey CancelEwayBill = ActionKey("EwayBillCancelActionProvider"), UpdateVehicleNo = ActionKey("UpdateVehicleNoActionProvider"), EstimatePrint = CustomActionKey("EstimatePrint"), DcandGRNPrint = CustomActionKey("DcandGRNPrint"), InvoicePrint = CustomActionKey("InvoicePrint"), PurchaseIndentPrint = CustomActionKey("PurchaseIndentPrint"), CampaignContactTagsPostActionProvider = CustomActionKey("CampaignContactTagsPostActionProvider"), PaymentPortabilityPreAction = ActionKey("PaymentPortabilityPreAction"), PaymentPortability = ActionKey("PaymentPortability"), LoanRePayment = ActionKey("LoanRePayment"), EstimateItemPortableControl = ActionKey("EstimateItemPortableControl");

        /// <summary>
        /// DuplicateOffer and DuplicateJournalEntries here, and DuplicatePreActionProvider further
        /// down, carry different names and so give three separate keys.
        /// </summary>
        public static UniqueKey OpportunityItemPortability = ActionKey("OpportunityItemPortability"), DuplicateOffer = ActionKey("DuplicateOffer"), InvoiceDate = ActionKey("InvoiceDate"), DuplicateJournalEntries = ActionKey("DuplicateJournalEntries"), VoucherProductionLandingCost = ActionKey("VoucherProductionLandingCost"); 
        
        /// <summary>
        /// PreVoucherProductionLandingCost has a name separate from VoucherProductionLandingCost on
        /// the line above, so it is its own key.
        /// </summary>
        public static UniqueKey PreVoucherProductionLandingCost = ActionKey("PreVoucherProductionLandingCost");
        public static UniqueKey ExpenseItemClaimPostActionProvider = ActionKey("ExpenseItemClaimPostActionProvider");

        public static UniqueKey WorkOrderItems = ActionKey("WorkOrderItems"), WorkOrderOperations = ActionKey("WorkOrderOperations");

        public static UniqueKey ApproveExpenseItemPre = ActionKey("ApproveExpenseItemPre"), ApproveExpenseItems = ActionKey("ApproveExpenseItems");

        public static UniqueKey Invoice_Parsing = ActionKey("Invoice_Parsing"), ConfirmExpense = ActionKey("ConfirmExpense"), DuplicatePreActionProvider = ActionKey("DuplicatePreActionProvider");

        /// <summary>
        /// Apps has an LActionProvider field with the same string, typed UniqueType.Module and with
        /// that string in the app position. This Action key is therefore a different key.
        /// </summary>
        public static UniqueKey LActionProvider = ActionKey("LActionProvider"), LedgerSetting = ActionKey("LedgerSetting"), LedgerOpeningPreBalance = ActionKey("LedgerOpeningPreBalance"), AdvanceApprove = ActionKey("AdvanceApprove");

        /// <summary>
        /// RecreconcileApprove and RecreconcileReject share a prefix but have different names.
        /// Reconciliation is likewise separate from ReconciliationDetails in the first declaration.
        /// </summary>
        public static UniqueKey CreditDebitNoteInvoice = ActionKey("CreditDebitNoteInvoice"), SplitExpenses = ActionKey("SplitExpenses"), RejectExpense = ActionKey("RejectExpense"), Reconciliation = ActionKey("Reconciliation"), RecreconcileApprove = ActionKey("RecreconcileApprove"), RecreconcileReject = ActionKey("RecreconcileReject");

        public static UniqueKey ExpenseTire = ActionKey("ExpenseTire");
        public static UniqueKey GenerateVouchers = ActionKey("GenerateVouchers");

        /// <summary>
        /// The ITP_ prefix, underscore included, is part of this name and of the two ITP_ names
        /// below.
        /// </summary>
        public static UniqueKey ITP_AdjustLoyaltyPoints = ActionKey("ITP_AdjustLoyaltyPoints");

        public static UniqueKey ITP_SaveInvoice = ActionKey("ITP_SaveInvoice");

        public static UniqueKey ITP_RetrieveLoyaltyPoints = ActionKey("ITP_RetrieveLoyaltyPoints");

        public static UniqueKey InvoiceToDCStageChange = ActionKey("InvoiceToDCStageChange");
        /// <summary>
        /// FinanceApprovalRule and FinanceApprovalStageChange are both Action keys with different
        /// names.
        /// </summary>
        public static UniqueKey FinanceApprovalRule = ActionKey("FinanceApprovalRule"), FinanceApprovalStageChange = ActionKey("FinanceApprovalStageChange");

        public static UniqueKey TenderPayments = ActionKey("TenderPayments"), TendersFlowStageChange = ActionKey("TendersFlowStageChange");
        /// <summary>
        /// TenderReceivablePayments and TenderReceivablePrePayments on the next line are separate
        /// names and so separate keys, and TenderPayments is a third.
        /// </summary>
        public static UniqueKey TenderReceivablePayments = ActionKey("TenderReceivablePayments");
        public static UniqueKey TenderReceivablePrePayments = ActionKey("TenderReceivablePrePayments");
        /// <summary>
        /// This is the last field declared. A key added below it would be built after this one, but
        /// no key here reads another, so the order changes no value.
        /// </summary>
        public static UniqueKey TenderEmdPrePayments = ActionKey("TenderEmdPrePayments");
    }
}
