/*
 * Defines the named action keys for a CRM module as public static UniqueKey fields, each built
 * from one set of shared key parts plus its own name. KeyParameters holds the company, module
 * type, module and app values, and every Actions initializer passes those four, then
 * UniqueType.ACTION, then a string. Because the first five arguments are the same for every key,
 * the final string is the only thing that tells two keys apart. Field names and their strings
 * match in all but one case, where the string ends in an extra s, so the string is the value to
 * use when matching a key by its text.
 */
using Unibase.Platform.Keys;

namespace Galmelio.CRM;

/// <summary>
/// Being internal, this class can be read only inside its own assembly, while the keys built from
/// it in Actions are public. Its fields are plain static fields, not readonly. Code in the assembly
/// can assign them, but a new value only reaches keys constructed afterwards. Actions builds all
/// its keys in one pass of type initialization, so a later assignment does not change the arguments
/// those keys were already constructed with.
/// </summary>
internal static class KeyParameters
{
    /// <summary>
    /// Passed as the first argument of every key in Actions. It is a separate value from the
    /// Actions field named CompanyAction, whose string is only the last argument of its own key.
    /// </summary>
    public static string Company = "Galmelio";
    /// <summary>
    /// Every key gets ADMIN as its module type, taken from the ModuleType enum in
    /// Unibase.Platform.Keys. Switching this value before Actions initializes would move every key
    /// to another module type at once, since no initializer in Actions passes its own module type.
    /// </summary>
    public static ModuleType ModuleType = ModuleType.ADMIN;
    /// <summary>
    /// Module and App hold the same text today, but they are separate arguments in a fixed order:
    /// Module is third and App is fourth. Changing one leaves the other as it is.
    /// </summary>
    public static string Module = "CRM";
    /// <summary>
    /// The fourth argument of every key, passed straight after Module. For example, LeadConversion
    /// is built from Company, ADMIN, Module, this value, UniqueType.ACTION and the string
    /// LeadConversion.
    /// </summary>
    public static string App = "CRM";
}
/// <summary>
/// Every field is a public static UniqueKey set by a field initializer, so all of them are
/// constructed together when the type initializes, in the order they appear, and all exist by the
/// time any one of them is first read. No initializer reads another Actions field, so reordering
/// the fields changes nothing. If the UniqueKey constructor throws for any one key, the type
/// initialization fails and every later read of any field in this class throws
/// TypeInitializationException. The fields are not readonly, so an assignment elsewhere replaces
/// the key that later readers see.
/// </summary>
public static class Actions
{
    //Actions DOmain
    public static UniqueKey ContactPoint = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"ContactPoint");

    //Actions DOmain
    public static UniqueKey GstinValidation = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"GstinValidation");

    //Actions DOmain
    public static UniqueKey UpdateCinLog = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"UpdateCinLog");

    //Actions DOmain
    public static UniqueKey UpdateCheckoutPreAction = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"UpdateCheckoutPreAction");

    //Actions DOmain
    public static UniqueKey LeadConversion = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"LeadConversion");

    //Actions DOmain

    public static UniqueKey ChangeSalesPerson = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"ChangeSalesPerson");

    //Actions Domain
    public static UniqueKey UpdateSapIntegration = new UniqueKey(
     KeyParameters.Company,
     KeyParameters.ModuleType,
     KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"UpdateSapIntegration");

    //Action Domain
    public static UniqueKey UpdateRetailer = new UniqueKey(
     KeyParameters.Company,
     KeyParameters.ModuleType,
     KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"UpdateRetailer");

    //Actions Domain

    public static UniqueKey UpdateLoginDetails = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"UpdateLoginDetails");

    //Actions Domain
    public static UniqueKey UpdateOrganizationGroup = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"UpdateOrganizationGroup");

    //Actions Domain
    public static UniqueKey RoleSetting = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"RoleSetting");

    //Actions Domain
    public static UniqueKey AssaignCustomerManager = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"AssaignCustomerManager");

    //Actions Domain
    public static UniqueKey Employees = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"Employees");

    //Actions Domain
    public static UniqueKey EmployeeleverageActionprovider = new UniqueKey(KeyParameters.Company,
    KeyParameters.ModuleType,
    KeyParameters.Module,
    KeyParameters.App,
    UniqueType.ACTION,
    $"EmployeeleverageActionprovider");

    //Actions Domain
    public static UniqueKey PhoneOTPActionprovider = new UniqueKey(KeyParameters.Company,
    KeyParameters.ModuleType,
    KeyParameters.Module,
    KeyParameters.App,
    UniqueType.ACTION,
    $"PhoneOTPActionprovider");

    //Actions Domain
    public static UniqueKey CityActionprovider = new UniqueKey(KeyParameters.Company,
    KeyParameters.ModuleType,
    KeyParameters.Module,
    KeyParameters.App,
    UniqueType.ACTION,
    $"CityActionprovider");

    //Actions Domain
    public static UniqueKey UploadUserImage = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"UploadUserImage");

    //Action Domain
    public static UniqueKey LeadStageChange = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"LeadStageChange");

    /// <summary>
    /// Built like LeadStageChange above it, with the same five leading arguments. Only the string
    /// LeadPreviousStageChange tells the two keys apart. Each $-prefixed string here has no
    /// placeholders, so it yields exactly the text between the quotes.
    /// </summary>
    public static UniqueKey LeadPreviousStageChange = new UniqueKey(KeyParameters.Company,
     KeyParameters.ModuleType,
     KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"LeadPreviousStageChange");

    //Actions Domain
    public static UniqueKey EmployeeBankDetails = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"EmployeeBankDetails");

    //Action Domain
    public static UniqueKey ChecklistActionProvider = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"ChecklistActionProvider");
    // Action DomainS
    public static UniqueKey CityAutoPreActionProvider = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"CityAutoPreActionProvider");

    //Action Domain
    public static UniqueKey CityUpdatePostActionProvider = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"CityUpdatePostActionProvider");

    //Actions Domain
    public static UniqueKey CityAutoPortabilityPreActionProvider = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"CityAutoPortabilityPreActionProvider");

    //Actions Domain
    public static UniqueKey UnlockOrganizationPrimary = new UniqueKey(KeyParameters.Company,
       KeyParameters.ModuleType,
       KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
       $"UnlockOrganizationPrimary");

    //Actions Domain
    public static UniqueKey ZipCodeAutoPreActionProvider = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"ZipCodeAutoPreActionProvider");

    //Actions Domain
    public static UniqueKey Group = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
      UniqueType.ACTION,
      $"Group");

    //Actions Domain
    public static UniqueKey Customers = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
      UniqueType.ACTION,
      $"Customers");

    //Actions Domain
    public static UniqueKey Organization = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
      UniqueType.ACTION,
        $"Organization");  //Action Domain

    /// <summary>
    /// The Organization initializer ends on the line above, including its trailing comment.
    /// OrganizationAddress, Organization, OrganizationDuplicate and UpdateOrganization are four
    /// separate keys. Their strings share a prefix, but nothing else passed to the constructor
    /// differs, so only the exact full string tells them apart.
    /// </summary>
    public static UniqueKey OrganizationAddress = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"OrganizationAddress");

    //Actions Domain
    public static UniqueKey LobBranchSettings = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"LobBranchSettings");

    //Actions Domain
    public static UniqueKey Lob = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"Lob");

    //Actions Domain
    public static UniqueKey BranchSettings = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
    UniqueType.ACTION,
      $"BranchSettings");

    //Actions Domain
    public static UniqueKey Branch = new UniqueKey(
        KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"Branch");

    //Actions Domain
    public static UniqueKey Contact_duplicate = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"Contact_duplicate");

    //Actions Domain
    public static UniqueKey ContactEdit_Duplicate = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"ContactEdit_Duplicate");

    //Actions Domain
    public static UniqueKey UserBranch = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"UserBranch");

    //Actions Domain
    public static UniqueKey EmployeeRoles = new UniqueKey(
        KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
       $"EmployeeRoles");

    //Actions Domain
    public static UniqueKey RoleSettings = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"RoleSettings");

    //Actions Domain
    public static UniqueKey MappingPrimaryContact = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
    $"MappingPrimaryContact");

    //Actions Domain
    public static UniqueKey ContactDefaults = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"ContactDefaults");
    //Actions Domain
    public static UniqueKey EmployeePreAction = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"EmployeePreAction");
    //Actions Domain
    public static UniqueKey SpocPreAction = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"SpocPreAction");
    //Actions Domain
    public static UniqueKey SaveGstinDetails = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"SaveGstinDetails");
    //Actions Domain
    public static UniqueKey SaveSubriptionUser = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"SaveSubriptionUser");
    //Actions Domain
    public static UniqueKey SprlcPreAction = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"SprlcPreAction");
    //Actions Domain
    public static UniqueKey CalbetraContactsPreAction = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"CalbetraContactsPreActions");
    //Actions Domain
    public static UniqueKey Calbetra_ItemTagsPreAction = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"Calbetra_ItemTagsPreAction");

    /// <summary>
    /// LeadPreAction is a separate key from LeadStageChange, LeadConversion and
    /// LeadsTagsPreActionProvider. All of them take the same KeyParameters values and
    /// UniqueType.ACTION, and only the last argument differs.
    /// </summary>
    public static UniqueKey LeadPreAction = new UniqueKey(
     KeyParameters.Company,
     KeyParameters.ModuleType,
     KeyParameters.Module,
    KeyParameters.App,
    UniqueType.ACTION,
    $"LeadPreAction");

    /// <summary>
    /// The field name and the string are spelled the same, letter for letter. Renaming one without
    /// the other would split the name callers write in code from the text the key is built with.
    /// </summary>
    public static UniqueKey SerialNumberStatusChnage = new UniqueKey(
     KeyParameters.Company,
     KeyParameters.ModuleType,
     KeyParameters.Module,
    KeyParameters.App,
    UniqueType.ACTION,
    $"SerialNumberStatusChnage");

    //Actions Domain
    public static UniqueKey LeadsCountTargetPostAction = new UniqueKey(KeyParameters.Company,
       KeyParameters.ModuleType,
       KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
       $"LeadsCountTargetPostAction");

    //Actions Domain
    public static UniqueKey UpdateConfirmedCountTarget = new UniqueKey(KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"UpdateConfirmedCountTarget");

    //Actions Domain
    public static UniqueKey EnableStageUserLock = new UniqueKey(KeyParameters.Company,
KeyParameters.ModuleType,
KeyParameters.Module,
KeyParameters.App,
UniqueType.ACTION,
$"EnableStageUserLock");

    //Actions Domain
    public static UniqueKey DisableEmployeeLogin = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"DisableEmployeeLogin");

    //Actions Domain
    public static UniqueKey CreditLimit = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
        KeyParameters.App,
        UniqueType.ACTION,
        $"CreditLimit");

    /// <summary>
    /// Built with the string AccountStagetoLead, with a lower-case t in "to" as written. Casing is
    /// part of the string, so text that differs only in case is still different text.
    /// </summary>
    public static UniqueKey AccountStagetoLead = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
        KeyParameters.App,
        UniqueType.ACTION,
        $"AccountStagetoLead");

    /// <summary>
    /// CustomerTags and CustomerTags_primary further down are separate keys. The underscore suffix
    /// is part of the string, so the shared prefix does not link them in anything this class
    /// passes.
    /// </summary>
    public static UniqueKey CustomerTags = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
        KeyParameters.App,
        UniqueType.ACTION,
        $"CustomerTags");

    /// <summary>
    /// Uses the same four KeyParameters values as CustomerTags above it, with CustomerSubTypes as
    /// its only distinct argument.
    /// </summary>
    public static UniqueKey CustomerSubTypes = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
        KeyParameters.App,
        UniqueType.ACTION,
        $"CustomerSubTypes");
    /// <summary>
    /// The word Company in this field name is unrelated to KeyParameters.Company. That value still
    /// supplies the first argument here, as it does for every key, while CompanyAction is only this
    /// key's final string.
    /// </summary>
    public static UniqueKey CompanyAction = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
        KeyParameters.App,
        UniqueType.ACTION,
        $"CompanyAction");

    /// <summary>
    /// TcsContactsAction and CompanyAction both end in Action in their strings, while other keys
    /// end in PreAction or PreActionProvider. These endings are just part of each string, and every
    /// key is created with UniqueType.ACTION either way.
    /// </summary>
    public static UniqueKey TcsContactsAction = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
        KeyParameters.App,
        UniqueType.ACTION,
        $"TcsContactsAction");

    /// <summary>
    /// TagsLogs sits beside the tag-related keys CustomerTags and LeadsTagsPreActionProvider, but
    /// it shares nothing with them beyond the common KeyParameters values and UniqueType.ACTION.
    /// </summary>
    public static UniqueKey TagsLogs = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
        KeyParameters.App,
        UniqueType.ACTION,
        $"TagsLogs");
    /// <summary>
    /// The field name and the string are both LeadsTagsPreActionProvider, with Leads in the plural.
    /// This is unlike LeadPreAction and LeadStageChange, which use the singular, so the two
    /// prefixes are separate texts.
    /// </summary>
    public static UniqueKey LeadsTagsPreActionProvider = new UniqueKey(KeyParameters.Company,
            KeyParameters.ModuleType,
            KeyParameters.Module,
           KeyParameters.App,
            UniqueType.ACTION,
            $"LeadsTagsPreActionProvider");

    /// <summary>
    /// Built from the same five leading arguments as every other key in this class, followed by the
    /// string LeadGroupingInfo.
    /// </summary>
    public static UniqueKey LeadGroupingInfo = new UniqueKey(KeyParameters.Company,
          KeyParameters.ModuleType,
          KeyParameters.Module,
         KeyParameters.App,
          UniqueType.ACTION,
          $"LeadGroupingInfo");

    /// <summary>
    /// UserCallAction and LeadCallAction below are a pair whose strings differ only in their first
    /// word. Because every other argument is identical, that first word is the whole difference
    /// between the two keys.
    /// </summary>
    public static UniqueKey UserCallAction = new UniqueKey(KeyParameters.Company,
            KeyParameters.ModuleType,
            KeyParameters.Module,
           KeyParameters.App,
            UniqueType.ACTION,
            $"UserCallAction");

    /// <summary>
    /// Second of the pair with UserCallAction, built with the string LeadCallAction.
    /// </summary>
    public static UniqueKey LeadCallAction = new UniqueKey(KeyParameters.Company,
            KeyParameters.ModuleType,
            KeyParameters.Module,
           KeyParameters.App,
            UniqueType.ACTION,
            $"LeadCallAction");

    /// <summary>
    /// DuplicateRoute puts Duplicate first, while Contact_duplicate, ContactEdit_Duplicate,
    /// Address_Duplicate and OrganizationDuplicate put it last. These word orders and casings are
    /// kept exactly in each string.
    /// </summary>
    public static UniqueKey DuplicateRoute = new UniqueKey(KeyParameters.Company,
            KeyParameters.ModuleType,
            KeyParameters.Module,
           KeyParameters.App,
            UniqueType.ACTION,
            $"DuplicateRoute");

    /// <summary>
    /// RouteIndexUpdate belongs with the other route keys: DuplicateRoute,
    /// RouteSaveWithScheduleType, SaveRouteSchedules and SaveChangeRouteManager. They share no
    /// argument beyond the common ones, so each is identified only by its own string.
    /// </summary>
    public static UniqueKey RouteIndexUpdate = new UniqueKey(KeyParameters.Company,
            KeyParameters.ModuleType,
            KeyParameters.Module,
           KeyParameters.App,
            UniqueType.ACTION,
            $"RouteIndexUpdate");

    //Actions Domain
    public static UniqueKey GstUpdate = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"GstUpdate");

    //Action Domain
    public static UniqueKey LobsAssignto = new UniqueKey(KeyParameters.Company,
          KeyParameters.ModuleType,
          KeyParameters.Module,
         KeyParameters.App,
          UniqueType.ACTION,
          $"LobsAssignto");

    //Actions Domain
    public static UniqueKey UpdateBranchPreActionProvider = new UniqueKey(
     KeyParameters.Company,
     KeyParameters.ModuleType,
     KeyParameters.Module,
    KeyParameters.App,
      UniqueType.ACTION,
     $"UpdateBranchPreActionProvider");

    //Actions Domain
    public static UniqueKey Address_Duplicate = new UniqueKey(
     KeyParameters.Company,
     KeyParameters.ModuleType,
     KeyParameters.Module,
    KeyParameters.App,
      UniqueType.ACTION,
     $"Address_Duplicate");

    /// <summary>
    /// Spread over several lines like the keys near it, but the arguments are the same six in the
    /// same order: Company, ModuleType, Module, App, UniqueType.ACTION and the string
    /// CustomerCurrencyTagPostActionProvider.
    /// </summary>
    public static UniqueKey CustomerCurrencyTagPostActionProvider = new UniqueKey(
    KeyParameters.Company,
    KeyParameters.ModuleType,
    KeyParameters.Module,
   KeyParameters.App,
      UniqueType.ACTION,
    $"CustomerCurrencyTagPostActionProvider");


    //Action Domain
    public static UniqueKey VisitorStageChangeAndUpDateContacts = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
      KeyParameters.App,
      UniqueType.ACTION,
      $"VisitorStageChangeAndUpDateContacts");

    /// <summary>
    /// VisitorPhonenumberVerify keeps the lower-case n in "number" in both its field name and its
    /// string. The visitor keys around it, VisitorStageChangeAndUpDateContacts,
    /// UpdateVisitorBeenHere and UpdateVisitorPreInvite, are each told apart only by their strings.
    /// </summary>
    public static UniqueKey VisitorPhonenumberVerify = new UniqueKey(KeyParameters.Company,
    KeyParameters.ModuleType,
    KeyParameters.Module,
   KeyParameters.App,
   UniqueType.ACTION,
    $"VisitorPhonenumberVerify");
    //Actions Domain
    public static UniqueKey UpdateVisitorBeenHere = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"UpdateVisitorBeenHere");

    //Actions Domain
    public static UniqueKey FeedBack = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"FeedBack");

    /// <summary>
    /// This key and AlremexCustomerCreation just below share a prefix in their strings but are
    /// separate keys. Their first five constructor arguments match, so the rest of each string is
    /// the only difference.
    /// </summary>
    public static UniqueKey AlremexSystemsCustomerPostActionProvider = new UniqueKey(
    KeyParameters.Company,
    KeyParameters.ModuleType,
    KeyParameters.Module,
    KeyParameters.App,
    UniqueType.ACTION,
    $"AlremexSystemsCustomerPostActionProvider");

    //Actions Domain
    public static UniqueKey AlremexCustomerCreation = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
        UniqueType.ACTION,
        $"AlremexCustomerCreation");

    //Actions Domain
    public static UniqueKey UpdateVisitorPreInvite = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"UpdateVisitorPreInvite");

    //Actions Domain
    public static UniqueKey AutoAssignLobTag = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"AutoAssignLobTag");

    //Actions Domain
    public static UniqueKey CreateLedgersfromCustomers = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"CreateLedgersfromCustomers");

    //Actions Domain
    public static UniqueKey RouteSaveWithScheduleType = new UniqueKey(
      KeyParameters.Company,
      KeyParameters.ModuleType,
      KeyParameters.Module,
     KeyParameters.App,
     UniqueType.ACTION,
     $"RouteSaveWithScheduleType");

    //Actions Domain
    public static UniqueKey OrganizationDuplicate = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"OrganizationDuplicate");

    /// <summary>
    /// AddingNewEmployee sits beside other employee keys, including Employees, EmployeePreAction,
    /// EmployeeStagePre and EmployeeValidatePreAction. None of these strings matches another, so
    /// each field yields a separate key.
    /// </summary>
    public static UniqueKey AddingNewEmployee = new UniqueKey(KeyParameters.Company,
    KeyParameters.ModuleType,
    KeyParameters.Module,
   KeyParameters.App,
   UniqueType.ACTION,
    $"AddingNewEmployee");
    
      /// <summary>
      /// The deeper indent of this line has no effect. The initializer passes the same six
      /// arguments in the same order as every other field, ending with the string
      /// ChangeManagerForOpportunity.
      /// </summary>
      public static UniqueKey ChangeManagerForOpportunity = new UniqueKey(KeyParameters.Company,
    KeyParameters.ModuleType,
    KeyParameters.Module,
    KeyParameters.App,
   UniqueType.ACTION,
    $"ChangeManagerForOpportunity");

    /// <summary>
    /// Built with the string SessionCases. Like every initializer in this class, it runs once
    /// during type initialization, and reading the field afterwards returns that same key until
    /// some code assigns the field.
    /// </summary>
    public static UniqueKey SessionCases = new UniqueKey(KeyParameters.Company,
    KeyParameters.ModuleType,
    KeyParameters.Module,
    KeyParameters.App,
   UniqueType.ACTION,
    $"SessionCases");

    //Actions Domain
    public static UniqueKey ChangeRouteManagerDefinitionStageChange = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"ChangeRouteManagerDefinitionStageChange");

    //Actions Domain
    public static UniqueKey SaveChangeRouteManager = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"SaveChangeRouteManager");

    //Actions Domain
    public static UniqueKey ChangeSchedulerType = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"ChangeSchedulerType");

    //Actions Domain
    public static UniqueKey SaveRouteSchedules = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"SaveRouteSchedules");

    //Actions Domain
    public static UniqueKey StartTripGroupValidation = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"StartTripGroupValidation");

    //Actions Domain
    public static UniqueKey AddressAndLoBValidation = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"AddressAndLoBValidation");

    //Actions Domain
    public static UniqueKey ContactValidateDefaults = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"ContactValidateDefaults");

    //Actions Domain
    public static UniqueKey CustomerStagePre = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"CustomerStagePre");

    //Actions Domain
    public static UniqueKey E_KYCValidation = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"E_KYCValidation");

    //Actions Domain
    public static UniqueKey EmployeeStagePre = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"EmployeeStagePre");

    //Actions Domain
    public static UniqueKey EmployeeTagValidationPreAction = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"EmployeeTagValidationPreAction");

    //Actions Domain
    public static UniqueKey SpocValidations = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"SpocValidations");

    //Actions Domain
    public static UniqueKey EmployeeValidatePreAction = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"EmployeeValidatePreAction");

    //Actions Domain
    public static UniqueKey SalesPerson = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"SalesPerson");

    //Actions Domain
    public static UniqueKey CustomerTags_primary = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"CustomerTags_primary");

    //Actions Domain
    public static UniqueKey UpdateOrganization = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"UpdateOrganization");

    //Actions Domain
    public static UniqueKey Masters = new UniqueKey(KeyParameters.Company,
        KeyParameters.ModuleType,
        KeyParameters.Module,
       KeyParameters.App,
       UniqueType.ACTION,
        $"Masters");
}
