/*
 * Declares the asynchronous contact operations, grouped into regions for managers, customer
 * tracking and employees, followed by organization, designation and bank lookups. Reads take a
 * SelectRequest and writes take an ActionRequest. Most results come in SelectResponse or
 * ActionResponse wrappers, but a few return bare values. The Manager alias binds that name to the
 * Contacts.Infos type, so Manager in these signatures means that type. Auto-complete methods share
 * one pattern: a search term and an authtoken in, an Option list out.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.GPS.Infos;
using Unibase.Platform.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Requests;
using Manager = Galmelio.CRM.Contacts.Infos.Manager;

namespace Galmelio.CRM.Contacts.Managers
{
    public interface IContactManager : IManager
    {
        #region Manager

        Task<SelectResponse<Manager>> GetManagerAsync(SelectRequest srequest, long LobId, long AddressId);

        /// <summary>
        /// Same as the overload above, further narrowed by a ContactId.
        /// </summary>
        Task<SelectResponse<Manager>> GetManagerAsync(SelectRequest srequest, long LobId, long AddressId, long ContactId);

        Task<SelectResponse<Contact>> GetContactByUserNameAsync(SelectRequest srequest, string UserName);
        Task<SelectResponse<Contact>> GetContactByCINAsync(SelectRequest request, string CIN);
        /// <summary>
        /// Returns an Organization. GetContactByVersionguidAsync below differs only in letter case
        /// and returns a Contact.
        /// </summary>
        Task<SelectResponse<Organization>> GetContactByVersionGuidAsync(SelectRequest request, string VersionGuid);

        Task<SelectResponse<Contact>> GetContactByUseridAsync(SelectRequest srequest, long Userid);

        Task<SelectResponse<Contact>> GetContactAsync(SelectRequest srequest, long ContactId);

        Task<SelectResponse<List<Contact>>> GetContactsAsync(SelectRequest srequest);

        Task<SelectResponse<Contact>> GetContactByVersionguidAsync(SelectRequest srequest, string Versionguid);
        /// <summary>
        /// This overload of GetContactsAsync is the auto-complete form. It returns Options instead
        /// of Contact infos.
        /// </summary>
        Task<SelectResponse<List<Option>>> GetContactsAsync(SelectRequest srequest, string term, string authtoken);
        Task<ActionResponse<Email>> ChangeDefaultEmailAsync(ActionRequest request, long ContactId, long ContactEmailId);
        /// <summary>
        /// Declared with the same ActionResponse&lt;Email&gt; result type as
        /// ChangeDefaultEmailAsync, even though it changes a URL.
        /// </summary>
        Task<ActionResponse<Email>> ChangeDefaultURLAsync(ActionRequest request, long ContactId, long ContactUrlId);
        Task<ActionResponse> ChangeDefaultBranchAsync(ActionRequest request, long ContactId, long DefaultBranchId);

        Task<ActionResponse> DeleteDefaultBranchAsync(ActionRequest request, long DefaultBranchId);
        /// <summary>
        /// Both codes are passed as strings: first the Galmelio CIN, then the SAP CIN.
        /// </summary>
        Task<ActionResponse> ChangeSapCinAsync(ActionRequest request, string GalmelioCin, string SapCin);
        /// <summary>The id of the organization (its contact) that has the SAP code, 0 when none has it.</summary>
        Task<long> GetOrganizationBySAPCinAsync(SelectRequest request, string SapCin);
        /// <summary>
        /// Unlike ChangeDefaultEmailAsync, this one also takes the UserName, which pairs with
        /// ChangeDefaultLoginPhoneNumberAsync below.
        /// </summary>
        Task<ActionResponse<Email>> ChangeDefaultLoginEmailAsync(ActionRequest request, long ContactId, long ContactEmailId, string UserName);

        Task<SelectResponse<Email>> GetEmailAsync(SelectRequest request, long ContactEmailId);

        Task<SelectResponse<Email>> GetEmailAsync(SelectRequest request, string EmailAddress);

        Task<SelectResponse<List<Email>>> GetEmailsAsync(SelectRequest request, long ContactId);

        /// <summary>
        /// Although named Get, it takes an ActionRequest and returns an ActionResponse, unlike the
        /// other ContactNumber lookups.
        /// </summary>
        Task<ActionResponse<ContactNumber>> GetVerifiedContactAsync(ActionRequest request, string phonenumber);

        Task<SelectResponse<ContactNumber>> GetContactNumberAsync(SelectRequest request, long ContactNumberId);

        Task<SelectResponse<ContactNumber>> GetContactNumberAsync(SelectRequest request, string ContactNumber);

        /// <summary>
        /// Fetches the default contact number for a contact. The lowercase name must be matched
        /// exactly by implementations and callers.
        /// </summary>
        Task<SelectResponse<ContactNumber>> getdefautcontactnumberAsync(SelectRequest request, long ContactId);

        Task<SelectResponse<Email>> getdefautcontactemailAsync(SelectRequest request, long ContactId);

        Task<ActionResponse> ChangeDefaultContactNumberAsync(ActionRequest request, long ContactId, long ContactNumberId);

        Task<ActionResponse> ChangeDefaultLoginPhoneNumberAsync(ActionRequest request, long ContactId, long ContactNumberId, string UserName);

        /// <summary>
        /// Conflicts come back as plain strings for a given contact and user pair.
        /// </summary>
        Task<SelectResponse<List<string>>> GetContactConflictAsync(SelectRequest srequest, long ContactId, long UserId);

        Task<SelectResponse<List<Option>>> GetManagerFollowersAutoCompleteAsync(SelectRequest srequest, long id, string term, string authtoken);

        /// <summary>
        /// Results are paged by the page and rows arguments.
        /// </summary>
        Task<SelectResponse<List<Manager>>> GetForGridByLOBAsync(SelectRequest srequest, long LOBId, long ContactId, long empId, int page, int rows);

        Task<SelectResponse<Contact>> GetContactDetailsAsync(SelectRequest request, string email, string phone);

        Task<SelectResponse<Contact>> GetContactByPhoneEmailAsync(SelectRequest srequest, string ContactNumber, string Email);

        Task<ActionResponse> sendOtpAsync(ActionRequest request, Otp ObjReq);

        Task<SelectResponse<Setting>> GetSettingByKeyAsync(SelectRequest request, string UniqueKey);

        /// <summary>
        /// Returns a bare string for an installed app id, with no response wrapper.
        /// </summary>
        Task<string> GenerateSeriesAsync(ActionRequest request, long Installedappid);
        Task<SelectResponse<GpsUser>> GpsUserStatusAsync(SelectRequest request, string SessionId);

        Task<ActionResponse> DeleteTcsContactAsync(ActionRequest arequest, long Id);

        Task<SelectResponse> GetContactByDesignationAsync(SelectRequest request, long DesignationId);
        /// <summary>
        /// The Tenant type is fully qualified with its Unibase.Platform.Data namespace.
        /// </summary>
        Task<SelectResponse<Unibase.Platform.Data.Tenant>> GetTenantAsync(SelectRequest srequest, long TenantId);


        /// <summary>
        /// Both Infos and Requests are imported and both define SelfDeclaration, so the namespace
        /// prefixes are needed to resolve the name.
        /// </summary>
        Task<ActionResponse<Infos.SelfDeclaration>> SaveSelfDeclarationAsync(ActionRequest request, Requests.SelfDeclaration requestObject);

        /// <summary>
        /// The month is passed as a string and the year as an int.
        /// </summary>
        Task<SelectResponse<Infos.SelfDeclaration>> CheckingDeclarationMonthAsync(SelectRequest srequest, string Month, int Year);

        Task<SelectResponse> GetSelfDeclarationByDateAsync(SelectRequest srequest, string DeclarationDate, string Month);

        #endregion

        #region CustomerTracking
        /// <summary>
        /// Returns an OrgContact directly, with no SelectResponse around it.
        /// </summary>
        Task<OrgContact> GetContactInfoByContactIdAsync(SelectRequest srequest, long ContactId);

        /// <summary>
        /// Returns a List, while GetCustomerLocationsAsync below returns an IEnumerable of the same
        /// GPSLocation type.
        /// </summary>
        Task<List<GPSLocation>> GetCustomerLocations1Async(SelectRequest request);
        Task<IEnumerable<GPSLocation>> GetCustomerLocationsAsync(SelectRequest srequest);

        Task<SelectResponse<Contact>> GetContactByGlobalCINAsync(SelectRequest request, string GlobalCIN);

        /// <summary>
        /// Each item is a string-keyed dictionary of values rather than a typed info, and the same
        /// holds for the similar lookups below.
        /// </summary>
        Task<SelectResponse<List<Dictionary<string, object>>>> GetCustomerSubTypesAsync(SelectRequest request, long CustomerTypeId);

        Task<SelectResponse<List<Dictionary<string, object>>>> GetCustomerQualificationMatrixAsync(SelectRequest request, long CustomerQualificationMatrixId);

        Task<ActionResponse> DeleteCustomerQualificationMatrixAsync(ActionRequest request, long CustomerQualificationMatrixId);

        /// <summary>
        /// The Requests prefix selects the request type for saving.
        /// </summary>
        Task<ActionResponse> SaveCustomerQualificationAsync(ActionRequest request, Requests.CustomerQualificationMatrix obj);

        Task<SelectResponse<List<Dictionary<string, object>>>> GetCustomerSubTypeAsync(SelectRequest request, long CustomerSubTypeId);

        Task<SelectResponse<List<Dictionary<string, object>>>> GetTCSContactCompanyIdandContactIdAsync(SelectRequest request, long ContactId, long CompanyId);

        Task<SelectResponse<List<Manager>>> GetAddressManagersAsync(SelectRequest srequest, long AddressId);

        Task<SelectResponse<Organization>> GetOrganizationByCINAsync(SelectRequest request, string CIN);
        Task<SelectResponse<Organization>> GetOrganizationByGlobalCINAsync(SelectRequest request, string GlobalCIN);

        Task<SelectResponse<Manager>> GetManagerDetailsAsync(SelectRequest srequest, long ManagerId);

        /// <summary>
        /// Duplicate checking takes the organization name, its type id and a phone number, and the
        /// result is a single string.
        /// </summary>
        Task<SelectResponse<string>> GetDuplicateContactAsync(SelectRequest srequest, string OrganizationName, long OrganizationTypeId, string PhoneNumber);

        Task<ActionResponse> ChangeDefaultContactPoint(ActionRequest request, long DefaultOrgContactId, long OrganizationId);

        /// <summary>
        /// Checks a GSTIN within an organization group, and the result is an Organization.
        /// </summary>
        Task<SelectResponse<Organization>> ValidateGstInNoForOrgGroupAsync(SelectRequest srequest, long OrganizationGroupId, string GstInNo);

        #endregion

        #region Employees

        /// <summary>
        /// Same as the overload below, plus a string of manager ids.
        /// </summary>
        Task<SelectResponse<List<Employee>>> GetOnboardEmployeesAsync(SelectRequest srequest, long Id, string managerIds);

        Task<SelectResponse<List<Employee>>> GetOnboardEmployeesAsync(SelectRequest srequest, long Id);

        Task<SelectResponse<Employee>> GetEmployeeAsync(SelectRequest srequest, long EmployeeId);

        Task<SelectResponse<Dictionary<string, object>>> GetEmployeeAsync(SelectRequest srequest);

        /// <summary>
        /// Role ids are passed as one string, as in GetEmployeesbyRoleIdsAsync.
        /// </summary>
        Task<SelectResponse<List<Option>>> GetEmployeesbyRoleIdAsync(SelectRequest srequest, string roleid, string term, string authtoken);

        Task<SelectResponse> GetEmployeesbyRoleIdsAsync(SelectRequest srequest, string roleid);

        Task<SelectResponse<List<Option>>> GetEmployeesAsync(SelectRequest srequest, string term, string authtoken);

        /// <summary>
        /// Overloads GetEmployeesAsync by employee id and returns the non-generic SelectResponse.
        /// </summary>
        Task<SelectResponse> GetEmployeesAsync(SelectRequest srequest, long employeeid);
        Task<SelectResponse> GetEmployeesByManagerIdAsync(SelectRequest srequest, long employeeid, long managerid);

        Task<SelectResponse<Employee>> GetEmployeeByGuidAsync(SelectRequest sRequest, string versionguid);

        Task<SelectResponse> GetEmployeeManagerAsync(SelectRequest request, long employeeid);

        Task<SelectResponse<List<Employee>>> GetEmployeesListAsync(SelectRequest srequest, long branchid);

        Task<SelectResponse<Employee>> GetEmployeeByNameAsync(SelectRequest srequest,string EmployeeName);

        Task<SelectResponse<List<Option>>> AutoTextAllEmployeeAsync(SelectRequest request, string term, string authtoken);
        Task<SelectResponse<List<Option>>> AutoTextEmpAsync(SelectRequest request, string term, string authtoken);

        /// <summary>
        /// Takes only the employee id, so the request carries no further termination details.
        /// </summary>
        Task<ActionResponse> TerminationStageAsync(ActionRequest request, long employeeid);

        Task<SelectResponse> GetCurrentInternalUserLoginCount(SelectRequest request);

        Task<SelectResponse> GetCurrentInternalUserLoginActiveCount(SelectRequest request);
        #endregion

        Task<SelectResponse<Organization>> GetOrganizationAsync(SelectRequest request, long Organizationid);

        Task<SelectResponse<List<Option>>> GetOrganizationDetailsAsync(SelectRequest srequest, string term, string authtoken);

        Task<SelectResponse> GetDesignationsAsync(SelectRequest request);

        Task<SelectResponse> GetDesignationAsync(SelectRequest request, string Name);

        Task<SelectResponse> GetBankByNameAsync(SelectRequest request, string Name);
    }
}
