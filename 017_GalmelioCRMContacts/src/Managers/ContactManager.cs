using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.GPS.Infos;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Manager = Galmelio.CRM.Contacts.Infos.Manager;

namespace Galmelio.CRM.Contacts.Managers
{
    /// <summary>
    /// The contact service of IContactManager: contacts, employees, their e-mails, numbers and
    /// managers, read through the Infos. Each read adds its condition to the caller's filter, on a copy
    /// of the request, so that one request can serve several reads (as at sign-in).
    /// Members that no part calls yet throw NotImplementedException.
    /// </summary>
    internal class ContactManager : BaseManager, IContactManager
    {
        #region Manager
        public async Task<SelectResponse<Manager>> GetManagerAsync(SelectRequest srequest, long LobId, long AddressId)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(Manager.Property.LobId.ToString(), LobId);
            exp &= Exp.Eq(Manager.Property.ContactAddressId.ToString(), AddressId);
            return await GetSingleAsync<Manager>(Narrow(srequest, exp));
        }

        public async Task<SelectResponse<Manager>> GetManagerAsync(SelectRequest srequest, long LobId, long AddressId, long ContactId)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(Manager.Property.ContactId.ToString(), ContactId);
            return await GetManagerAsync(Narrow(srequest, exp), LobId, AddressId);
        }

        public async Task<SelectResponse<Manager>> GetManagerDetailsAsync(SelectRequest srequest, long ManagerId)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(Manager.Property.ManagerId.ToString(), ManagerId);
            return await GetSingleAsync<Manager>(Narrow(srequest, exp));
        }

        public async Task<SelectResponse<List<Manager>>> GetAddressManagersAsync(SelectRequest srequest, long AddressId)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(Manager.Property.ContactAddressId.ToString(), AddressId);
            return await GetListAsync<Manager>(Narrow(srequest, exp));
        }

        public Task<SelectResponse<Contact>> GetContactByUserNameAsync(SelectRequest srequest, string UserName) =>
            GetContactByAsync(srequest, Exp.EqCaseInSensitive(Contact.Property.ContactName.ToString(), UserName));

        public Task<SelectResponse<Contact>> GetContactByCINAsync(SelectRequest request, string CIN) =>
            GetContactByAsync(request, Exp.Eq(Contact.Property.CIN.ToString(), CIN));

        public async Task<SelectResponse<Organization>> GetContactByVersionGuidAsync(SelectRequest request, string VersionGuid)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Organization.Property.VersionGuid.ToString(), VersionGuid);
            return await GetSingleAsync<Organization>(Narrow(request, exp));
        }

        public Task<SelectResponse<Contact>> GetContactByUseridAsync(SelectRequest srequest, long Userid) =>
            GetContactByAsync(srequest, Exp.Eq(Contact.Property.UserId.ToString(), Userid));

        public Task<SelectResponse<Contact>> GetContactAsync(SelectRequest srequest, long ContactId) =>
            GetContactByAsync(srequest, Exp.Eq(Contact.Property.ContactId.ToString(), ContactId));

        public Task<SelectResponse<List<Contact>>> GetContactsAsync(SelectRequest srequest) => GetListAsync<Contact>(srequest);

        public Task<SelectResponse<Contact>> GetContactByVersionguidAsync(SelectRequest srequest, string Versionguid) =>
            GetContactByAsync(srequest, Exp.Eq(Contact.Property.VersionGuid.ToString(), Versionguid));

        public Task<SelectResponse<List<Option>>> GetContactsAsync(SelectRequest srequest, string term, string authtoken) =>
            throw new NotImplementedException("ContactManager.GetContactsAsync");

        public Task<ActionResponse<Email>> ChangeDefaultEmailAsync(ActionRequest request, long ContactId, long ContactEmailId) =>
            throw new NotImplementedException("ContactManager.ChangeDefaultEmailAsync");

        public Task<ActionResponse<Email>> ChangeDefaultURLAsync(ActionRequest request, long ContactId, long ContactUrlId) =>
            throw new NotImplementedException("ContactManager.ChangeDefaultURLAsync");

        public Task<ActionResponse> ChangeDefaultBranchAsync(ActionRequest request, long ContactId, long DefaultBranchId) =>
            throw new NotImplementedException("ContactManager.ChangeDefaultBranchAsync");

        public Task<ActionResponse> DeleteDefaultBranchAsync(ActionRequest request, long DefaultBranchId) =>
            throw new NotImplementedException("ContactManager.DeleteDefaultBranchAsync");

        public Task<ActionResponse> ChangeSapCinAsync(ActionRequest request, string GalmelioCin, string SapCin) =>
            throw new NotImplementedException("ContactManager.ChangeSapCinAsync");

        public Task<ActionResponse<Email>> ChangeDefaultLoginEmailAsync(ActionRequest request, long ContactId, long ContactEmailId, string UserName) =>
            throw new NotImplementedException("ContactManager.ChangeDefaultLoginEmailAsync");

        public async Task<SelectResponse<Email>> GetEmailAsync(SelectRequest request, long ContactEmailId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Email.Property.ContactEmailId.ToString(), ContactEmailId);
            return await GetSingleAsync<Email>(Narrow(request, exp));
        }

        public async Task<SelectResponse<Email>> GetEmailAsync(SelectRequest request, string EmailAddress)
        {
            Exp exp = request.Filter();
            exp &= Exp.EqCaseInSensitive(Email.Property.EmailAddress.ToString(), EmailAddress);
            return await GetSingleAsync<Email>(Narrow(request, exp));
        }

        public async Task<SelectResponse<List<Email>>> GetEmailsAsync(SelectRequest request, long ContactId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Email.Property.ContactId.ToString(), ContactId);
            return await GetListAsync<Email>(Narrow(request, exp));
        }

        public Task<ActionResponse<ContactNumber>> GetVerifiedContactAsync(ActionRequest request, string phonenumber) =>
            throw new NotImplementedException("ContactManager.GetVerifiedContactAsync");

        public async Task<SelectResponse<ContactNumber>> GetContactNumberAsync(SelectRequest request, long ContactNumberId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(ContactNumber.Property.ContactNumberId.ToString(), ContactNumberId);
            return await GetSingleAsync<ContactNumber>(Narrow(request, exp));
        }

        public async Task<SelectResponse<ContactNumber>> GetContactNumberAsync(SelectRequest request, string ContactNumber)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(Infos.ContactNumber.Property.PhoneNumber.ToString(), ContactNumber);
            return await GetSingleAsync<ContactNumber>(Narrow(request, exp));
        }

        /// <summary>The contact's default number (the one its defaultnumberid names).</summary>
        public async Task<SelectResponse<ContactNumber>> getdefautcontactnumberAsync(SelectRequest request, long ContactId)
        {
            var contact = await GetContactAsync(SelectRequest.FromRequest(request), ContactId);
            if (contact.Result == null) return new SelectResponse<ContactNumber>();
            return await GetContactNumberAsync(request, contact.Result.DefaultNumberId);
        }

        /// <summary>The contact's default e-mail (the one its defaultemailid names).</summary>
        public async Task<SelectResponse<Email>> getdefautcontactemailAsync(SelectRequest request, long ContactId)
        {
            var contact = await GetContactAsync(SelectRequest.FromRequest(request), ContactId);
            if (contact.Result == null) return new SelectResponse<Email>();
            return await GetEmailAsync(request, contact.Result.DefaultEmailId);
        }

        public Task<ActionResponse> ChangeDefaultContactNumberAsync(ActionRequest request, long ContactId, long ContactNumberId) =>
            throw new NotImplementedException("ContactManager.ChangeDefaultContactNumberAsync");

        public Task<ActionResponse> ChangeDefaultLoginPhoneNumberAsync(ActionRequest request, long ContactId, long ContactNumberId, string UserName) =>
            throw new NotImplementedException("ContactManager.ChangeDefaultLoginPhoneNumberAsync");

        public Task<SelectResponse<List<string>>> GetContactConflictAsync(SelectRequest srequest, long ContactId, long UserId) =>
            throw new NotImplementedException("ContactManager.GetContactConflictAsync");

        public Task<SelectResponse<List<Option>>> GetManagerFollowersAutoCompleteAsync(SelectRequest srequest, long id, string term, string authtoken) =>
            throw new NotImplementedException("ContactManager.GetManagerFollowersAutoCompleteAsync");

        public Task<SelectResponse<List<Manager>>> GetForGridByLOBAsync(SelectRequest srequest, long LOBId, long ContactId, long empId, int page, int rows) =>
            throw new NotImplementedException("ContactManager.GetForGridByLOBAsync");

        public Task<SelectResponse<Contact>> GetContactDetailsAsync(SelectRequest request, string email, string phone) =>
            throw new NotImplementedException("ContactManager.GetContactDetailsAsync");

        /// <summary>The contact whose number or e-mail is the given one.</summary>
        public Task<SelectResponse<Contact>> GetContactByPhoneEmailAsync(SelectRequest srequest, string ContactNumber, string Email) =>
            GetContactByAsync(srequest, Exp.Eq(Contact.Property.PhoneNumber.ToString(), ContactNumber) | Exp.EqCaseInSensitive(Contact.Property.EmailAddress.ToString(), Email));

        public Task<ActionResponse> sendOtpAsync(ActionRequest request, Otp ObjReq) =>
            throw new NotImplementedException("ContactManager.sendOtpAsync");

        /// <summary>The setting of the request's tenant under the key (unibase_settings), or none.</summary>
        public async Task<SelectResponse<Setting>> GetSettingByKeyAsync(SelectRequest request, string UniqueKey)
        {
            var select = new Select("unibase_settings").Columns("settingid", "settingname", "settingvalue")
                .Where(Exp.Eq("settingname", UniqueKey) & Exp.Eq("tenantid", request.Identity.TenantId)).Top(1);
            var dt = await GetDataTableAsync(request, select);
            if (dt.Rows.Count == 0) return new SelectResponse<Setting>();
            var setting = new Setting
            {
                SettingId = Convert.ToInt64(dt.Rows[0]["settingid"]), SettingName = dt.Rows[0]["settingname"].ToString(),
                SettingKey = UniqueKey, SettingValue = dt.Rows[0]["settingvalue"].ToString()
            };
            return new SelectResponse<Setting> { Result = setting, TotalRecords = 1 };
        }

        /// <summary>The next code (CIN) of the app's active series; null when the app has no series.</summary>
        public async Task<string> GenerateSeriesAsync(ActionRequest request, long Installedappid)
        {
            var seriesManager = Resolve<ISeriesManager>();
            var series = await seriesManager.GetActiveSeriesAsync(SelectRequest.FromRequest(request), Installedappid);
            if (series.Result == null) return null;
            var code = await seriesManager.GenerateSeriesCodeAsync(request, new GenerateSeries
            {
                SeriesId = series.Result.SeriesId, TransactionDate = DateTime.Now, TableName = "galmeliocrm_contacts", SeriesColumnName = "cin"
            });
            return code.Result?.SeriesCode;
        }

        public Task<SelectResponse<GpsUser>> GpsUserStatusAsync(SelectRequest request, string SessionId) =>
            throw new NotImplementedException("ContactManager.GpsUserStatusAsync");

        /// <summary>Removes the contact's link to a company (a galmeliocrm_tcscontacts row).</summary>
        public Task<ActionResponse> DeleteTcsContactAsync(ActionRequest arequest, long Id) =>
            _repository.DeleteAsync(arequest, new EntityOptions { TableName = "galmeliocrm_tcscontacts", PkColumn = "tcscontactid", Id = Id });

        public Task<SelectResponse> GetContactByDesignationAsync(SelectRequest request, long DesignationId) =>
            throw new NotImplementedException("ContactManager.GetContactByDesignationAsync");

        public Task<SelectResponse<Unibase.Platform.Data.Tenant>> GetTenantAsync(SelectRequest srequest, long TenantId) =>
            throw new NotImplementedException("ContactManager.GetTenantAsync");

        public Task<ActionResponse<Infos.SelfDeclaration>> SaveSelfDeclarationAsync(ActionRequest request, Requests.SelfDeclaration requestObject) =>
            throw new NotImplementedException("ContactManager.SaveSelfDeclarationAsync");

        public Task<SelectResponse<Infos.SelfDeclaration>> CheckingDeclarationMonthAsync(SelectRequest srequest, string Month, int Year) =>
            throw new NotImplementedException("ContactManager.CheckingDeclarationMonthAsync");

        public Task<SelectResponse> GetSelfDeclarationByDateAsync(SelectRequest srequest, string DeclarationDate, string Month) =>
            throw new NotImplementedException("ContactManager.GetSelfDeclarationByDateAsync");
        #endregion

        #region CustomerTracking
        public Task<OrgContact> GetContactInfoByContactIdAsync(SelectRequest srequest, long ContactId) =>
            throw new NotImplementedException("ContactManager.GetContactInfoByContactIdAsync");

        public Task<List<GPSLocation>> GetCustomerLocations1Async(SelectRequest request) =>
            throw new NotImplementedException("ContactManager.GetCustomerLocations1Async");

        public Task<IEnumerable<GPSLocation>> GetCustomerLocationsAsync(SelectRequest srequest) =>
            throw new NotImplementedException("ContactManager.GetCustomerLocationsAsync");

        public Task<SelectResponse<Contact>> GetContactByGlobalCINAsync(SelectRequest request, string GlobalCIN) =>
            GetContactByAsync(request, Exp.Eq(Contact.Property.GlobalCIN.ToString(), GlobalCIN));

        public Task<SelectResponse<List<Dictionary<string, object>>>> GetCustomerSubTypesAsync(SelectRequest request, long CustomerTypeId) =>
            throw new NotImplementedException("ContactManager.GetCustomerSubTypesAsync");

        /// <summary>The rows (one a customer sub type) of the qualification matrix.</summary>
        public Task<SelectResponse<List<Dictionary<string, object>>>> GetCustomerQualificationMatrixAsync(SelectRequest request, long CustomerQualificationMatrixId) =>
            RowsAsync(request, new Select("galmeliocrm_customerqualificationmatrix").AllColumns()
                .Where(Exp.Eq("customerqualificationmatrixid", CustomerQualificationMatrixId) & Exp.Eq("statusid", 1)));

        /// <summary>Removes every row of the qualification matrix.</summary>
        public Task<ActionResponse> DeleteCustomerQualificationMatrixAsync(ActionRequest request, long CustomerQualificationMatrixId) =>
            _repository.DeleteAsync(request, new EntityOptions { TableName = "galmeliocrm_customerqualificationmatrix", PkColumn = "customerqualificationmatrixid", Id = CustomerQualificationMatrixId });

        /// <summary>Adds a row (a customer sub type of a customer type) to the qualification matrix.</summary>
        public Task<ActionResponse> SaveCustomerQualificationAsync(ActionRequest request, Requests.CustomerQualificationMatrix obj)
        {
            var values = new Dictionary<string, object>
            {
                ["customerqualificationmatrixid"] = obj.CustomerQualificationMatrixId, ["customersubtypeid"] = obj.CustomerSubTypeId,
                ["customertypeid"] = obj.CustomerTypeId, ["leadid"] = obj.LeadId, ["description"] = obj.Description, ["installedappid"] = obj.InstalledappId
            };
            return _repository.SaveAsync(request, new EntityOptions { TableName = "galmeliocrm_customerqualificationmatrix", PkColumn = "qualificationmatrixitemid", IsNewEntity = true, IsIdentity = true }, values);
        }

        public Task<SelectResponse<List<Dictionary<string, object>>>> GetCustomerSubTypeAsync(SelectRequest request, long CustomerSubTypeId) =>
            throw new NotImplementedException("ContactManager.GetCustomerSubTypeAsync");

        /// <summary>The contact's links to the company (galmeliocrm_tcscontacts rows).</summary>
        public Task<SelectResponse<List<Dictionary<string, object>>>> GetTCSContactCompanyIdandContactIdAsync(SelectRequest request, long ContactId, long CompanyId) =>
            RowsAsync(request, new Select("galmeliocrm_tcscontacts").AllColumns()
                .Where(Exp.Eq("contactid", ContactId) & Exp.Eq("companyid", CompanyId) & Exp.Eq("statusid", 1)));

        public Task<SelectResponse<Organization>> GetOrganizationByCINAsync(SelectRequest request, string CIN) =>
            GetOrganizationByAsync(request, Exp.Eq(Organization.Property.CIN.ToString(), CIN));

        public Task<SelectResponse<Organization>> GetOrganizationByGlobalCINAsync(SelectRequest request, string GlobalCIN) =>
            GetOrganizationByAsync(request, Exp.Eq(Organization.Property.GlobalCIN.ToString(), GlobalCIN));

        public Task<SelectResponse<string>> GetDuplicateContactAsync(SelectRequest srequest, string OrganizationName, long OrganizationTypeId, string PhoneNumber) =>
            throw new NotImplementedException("ContactManager.GetDuplicateContactAsync");

        public Task<ActionResponse> ChangeDefaultContactPoint(ActionRequest request, long DefaultOrgContactId, long OrganizationId) =>
            throw new NotImplementedException("ContactManager.ChangeDefaultContactPoint");

        public Task<SelectResponse<Organization>> ValidateGstInNoForOrgGroupAsync(SelectRequest srequest, long OrganizationGroupId, string GstInNo) =>
            throw new NotImplementedException("ContactManager.ValidateGstInNoForOrgGroupAsync");
        #endregion

        #region Employees
        public Task<SelectResponse<List<Employee>>> GetOnboardEmployeesAsync(SelectRequest srequest, long Id, string managerIds) =>
            throw new NotImplementedException("ContactManager.GetOnboardEmployeesAsync");

        public Task<SelectResponse<List<Employee>>> GetOnboardEmployeesAsync(SelectRequest srequest, long Id) =>
            throw new NotImplementedException("ContactManager.GetOnboardEmployeesAsync");

        public Task<SelectResponse<Employee>> GetEmployeeAsync(SelectRequest srequest, long EmployeeId) =>
            GetEmployeeByAsync(srequest, Exp.Eq(Employee.Property.EmployeeId.ToString(), EmployeeId));

        public Task<SelectResponse<Dictionary<string, object>>> GetEmployeeAsync(SelectRequest srequest) =>
            throw new NotImplementedException("ContactManager.GetEmployeeAsync");

        public Task<SelectResponse<List<Option>>> GetEmployeesbyRoleIdAsync(SelectRequest srequest, string roleid, string term, string authtoken) =>
            throw new NotImplementedException("ContactManager.GetEmployeesbyRoleIdAsync");

        public Task<SelectResponse> GetEmployeesbyRoleIdsAsync(SelectRequest srequest, string roleid) =>
            throw new NotImplementedException("ContactManager.GetEmployeesbyRoleIdsAsync");

        public Task<SelectResponse<List<Option>>> GetEmployeesAsync(SelectRequest srequest, string term, string authtoken) =>
            throw new NotImplementedException("ContactManager.GetEmployeesAsync");

        public Task<SelectResponse> GetEmployeesAsync(SelectRequest srequest, long employeeid) =>
            throw new NotImplementedException("ContactManager.GetEmployeesAsync");

        public Task<SelectResponse> GetEmployeesByManagerIdAsync(SelectRequest srequest, long employeeid, long managerid) =>
            throw new NotImplementedException("ContactManager.GetEmployeesByManagerIdAsync");

        public Task<SelectResponse<Employee>> GetEmployeeByGuidAsync(SelectRequest sRequest, string versionguid) =>
            GetEmployeeByAsync(sRequest, Exp.Eq(Employee.Property.VersionGuid.ToString(), versionguid));

        public Task<SelectResponse> GetEmployeeManagerAsync(SelectRequest request, long employeeid) =>
            throw new NotImplementedException("ContactManager.GetEmployeeManagerAsync");

        public Task<SelectResponse<List<Employee>>> GetEmployeesListAsync(SelectRequest srequest, long branchid) =>
            throw new NotImplementedException("ContactManager.GetEmployeesListAsync");

        public Task<SelectResponse<Employee>> GetEmployeeByNameAsync(SelectRequest srequest, string EmployeeName) =>
            GetEmployeeByAsync(srequest, Exp.EqCaseInSensitive(Employee.Property.EmployeeName.ToString(), EmployeeName));

        public Task<SelectResponse<List<Option>>> AutoTextAllEmployeeAsync(SelectRequest request, string term, string authtoken) =>
            throw new NotImplementedException("ContactManager.AutoTextAllEmployeeAsync");

        public Task<SelectResponse<List<Option>>> AutoTextEmpAsync(SelectRequest request, string term, string authtoken) =>
            throw new NotImplementedException("ContactManager.AutoTextEmpAsync");

        public Task<ActionResponse> TerminationStageAsync(ActionRequest request, long employeeid) =>
            throw new NotImplementedException("ContactManager.TerminationStageAsync");

        /// <summary>The count (TotalRecords) of the tenant's employees who may sign in.</summary>
        public Task<SelectResponse> GetCurrentInternalUserLoginCount(SelectRequest request) =>
            CountLoginsAsync(request, false);

        /// <summary>The count (TotalRecords) of the tenant's active employees who may sign in.</summary>
        public Task<SelectResponse> GetCurrentInternalUserLoginActiveCount(SelectRequest request) =>
            CountLoginsAsync(request, true);
        #endregion

        public Task<SelectResponse<Organization>> GetOrganizationAsync(SelectRequest request, long Organizationid) =>
            GetOrganizationByAsync(request, Exp.Eq(Organization.Property.OrganizationId.ToString(), Organizationid));

        public Task<SelectResponse<List<Option>>> GetOrganizationDetailsAsync(SelectRequest srequest, string term, string authtoken) =>
            throw new NotImplementedException("ContactManager.GetOrganizationDetailsAsync");

        public Task<SelectResponse> GetDesignationsAsync(SelectRequest request) =>
            throw new NotImplementedException("ContactManager.GetDesignationsAsync");

        public Task<SelectResponse> GetDesignationAsync(SelectRequest request, string Name) =>
            throw new NotImplementedException("ContactManager.GetDesignationAsync");

        public Task<SelectResponse> GetBankByNameAsync(SelectRequest request, string Name) =>
            throw new NotImplementedException("ContactManager.GetBankByNameAsync");

        /// <summary>A copy of the request (identity, session, sort) with the condition added to its
        /// filter, so that the caller's request keeps its own filter.</summary>
        private static SelectRequest Narrow(SelectRequest request, Exp exp)
        {
            var narrowed = SelectRequest.FromRequest(request);
            narrowed.Filter(exp);
            if (request.Sort != null) narrowed.SortBy(request.Sort);
            narrowed.SetPaging(request.Page, request.Rows);
            return narrowed;
        }

        private async Task<SelectResponse> CountLoginsAsync(SelectRequest request, bool activeOnly)
        {
            var select = new Select("galmeliocrm_employees e").Columns("count(*)")
                .InnerJoin("unibasecmn_users u", Exp.EqColumns("u.userid", "e.employeeid"))
                .Where(Exp.Eq("u.loginenabled", true) & Exp.Eq("e.tenantid", request.Identity.TenantId));
            if (activeOnly) select.Where(Exp.Eq("e.statusid", 1));
            var dt = await GetDataTableAsync(request, select);
            var count = Convert.ToInt64(dt.Rows[0][0]);
            return new SelectResponse { Result = count, TotalRecords = count };
        }

        private async Task<SelectResponse<List<Dictionary<string, object>>>> RowsAsync(SelectRequest request, Select select)
        {
            var rows = (await GetDataTableAsync(request, select)).ToJson();
            return new SelectResponse<List<Dictionary<string, object>>> { Result = rows, TotalRecords = rows.Count };
        }

        private async Task<SelectResponse<Contact>> GetContactByAsync(SelectRequest srequest, Exp condition)
        {
            Exp exp = srequest.Filter();
            exp &= condition;
            return await GetSingleAsync<Contact>(Narrow(srequest, exp));
        }

        private async Task<SelectResponse<Employee>> GetEmployeeByAsync(SelectRequest srequest, Exp condition)
        {
            Exp exp = srequest.Filter();
            exp &= condition;
            return await GetSingleAsync<Employee>(Narrow(srequest, exp));
        }

        private async Task<SelectResponse<Organization>> GetOrganizationByAsync(SelectRequest srequest, Exp condition)
        {
            Exp exp = srequest.Filter();
            exp &= condition;
            return await GetSingleAsync<Organization>(Narrow(srequest, exp));
        }
    }
}
