/*
 * Reads and updates CRM contacts, organizations, employees, managers, e-mails, numbers, self
 * declarations and the customer qualification matrix. Most reads take the caller's filter, AND a
 * condition onto it, copy the request through Narrow and pass the copy to GetSingleAsync or
 * GetListAsync. Hand-built Select statements go through GetDataTableAsync instead, and RowsAsync
 * turns their rows into dictionaries. Writes go through _repository and set lastupdatedby and
 * lastupdateddate on the way. Before a default e-mail or number is changed, OwnEmailAsync or
 * OwnNumberAsync checks that the item belongs to the contact.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Communication.Managers;
using Galmelio.Communication.Requests;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Apps.Managers;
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
    /// </summary>
    internal class ContactManager : BaseManager, IContactManager
    {
        public ContactManager() { }
        /// <summary>Made with the request it works for (the older providers make it so).</summary>
        public ContactManager(BaseRequest request) { MadeWith = request; }

        /// <summary>The organizations the request's filter keeps, of the request's app when it names one.</summary>
        public Task<SelectResponse<List<Organization>>> SelectAsync(SelectRequest request)
        {
            // InContext runs before the filter is read. This method does not use Narrow: the app
            // condition is written back onto the caller's own request, so after the call the
            // caller's filter holds the installedappid condition too.
            InContext(request);
            // Example: an AppId with Id 9 turns a filter F into F AND installedappid = 9. With
            // AppId null, the filter stays as it was.
            if (request.AppId != null) request.Filter(request.Filter() & Exp.Eq("installedappid", request.AppId.Id));
            return GetListAsync<Organization>(request);
        }

        /// <summary>The stages the request's filter keeps.</summary>
        public Task<SelectResponse<List<Unibase.Platform.Apps.Infos.Stage>>> SelectStageAsync(SelectRequest request) =>
            GetListAsync<Unibase.Platform.Apps.Infos.Stage>(InContext(request));

        /// <summary>The statuses of the stages the request's filter keeps (stageid, isdefault): a stage has its
        /// one status (unibase_stages.stagestatusid), which is its default.</summary>
        public async Task<SelectResponse<List<Unibase.Platform.Apps.Infos.StageStatus>>> SelectStageStatusAsync(SelectRequest request)
        {
            InContext(request);
            var b = new SqlBuilder();
            // The filter is rendered to SQL through the builder b, which collects the parameter
            // values that the query below passes on. With no filter, or one that renders to an
            // empty string, the WHERE clause is left out.
            var where = request.Filter()?.ToSql(b);
            // The join is wrapped in a subquery named info so the filter can use the output names
            // stageid, stagestatusid, stagestatusname and isdefault as plain columns. Each stage
            // yields at most one row, the status named by its stagestatusid, and every row has
            // isdefault true. A stage whose status row is missing drops out because of the inner
            // join.
            var sql = "SELECT * FROM (SELECT s.stageid, ss.stagestatusid, ss.refstatusid, ss.stagestatusname, true AS isdefault FROM unibase_stages s " +
                "INNER JOIN unibase_stagestatus ss ON ss.stagestatusid = s.stagestatusid) AS info" + (string.IsNullOrEmpty(where) ? "" : " WHERE " + where) + " ORDER BY stagestatusid";
            var dt = await Db.TableAsync(request.Connection, sql, b.Parameters);
            var statuses = RowMapper.MapAll<Unibase.Platform.Apps.Infos.StageStatus>(dt);
            // No paging is applied, so TotalRecords is simply the number of rows mapped.
            return new SelectResponse<List<Unibase.Platform.Apps.Infos.StageStatus>> { Result = statuses, TotalRecords = statuses.Count };
        }

        #region Manager
        public async Task<SelectResponse<Manager>> GetManagerAsync(SelectRequest srequest, long LobId, long AddressId)
        {
            // The caller's filter is kept, and the line of business and address are ANDed onto it.
            // Example: a filter statusid = 1 with LobId 4 and AddressId 11 gives statusid = 1 AND
            // LobId = 4 AND ContactAddressId = 11.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(Manager.Property.LobId.ToString(), LobId);
            exp &= Exp.Eq(Manager.Property.ContactAddressId.ToString(), AddressId);
            return await GetSingleAsync<Manager>(Narrow(srequest, exp));
        }

        public async Task<SelectResponse<Manager>> GetManagerAsync(SelectRequest srequest, long LobId, long AddressId, long ContactId)
        {
            // This overload adds only the contact condition and passes the narrowed copy to the
            // overload above. That overload reads the copy's filter and adds the line of business
            // and address, so all three conditions meet in one query along with the caller's.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(Manager.Property.ContactId.ToString(), ContactId);
            return await GetManagerAsync(Narrow(srequest, exp), LobId, AddressId);
        }

        public async Task<SelectResponse<Manager>> GetManagerDetailsAsync(SelectRequest srequest, long ManagerId)
        {
            // The manager is looked up by its ManagerId inside the caller's filter, not by the
            // contact or employee it points to.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(Manager.Property.ManagerId.ToString(), ManagerId);
            return await GetSingleAsync<Manager>(Narrow(srequest, exp));
        }

        public async Task<SelectResponse<List<Manager>>> GetAddressManagersAsync(SelectRequest srequest, long AddressId)
        {
            // Returns every manager record of the address within the caller's filter, across all
            // lines of business.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(Manager.Property.ContactAddressId.ToString(), AddressId);
            return await GetListAsync<Manager>(Narrow(srequest, exp));
        }

        /// <summary>
        /// The name is compared ignoring case, so a user name that differs only in letter case
        /// finds the same contact.
        /// </summary>
        public Task<SelectResponse<Contact>> GetContactByUserNameAsync(SelectRequest srequest, string UserName) =>
            GetContactByAsync(srequest, Exp.EqCaseInSensitive(Contact.Property.ContactName.ToString(), UserName));

        public Task<SelectResponse<Contact>> GetContactByCINAsync(SelectRequest request, string CIN) =>
            GetContactByAsync(request, Exp.Eq(Contact.Property.CIN.ToString(), CIN));

        /// <summary>
        /// Returns an Organization matched on its VersionGuid. The Contact lookup by version guid
        /// is GetContactByVersionguidAsync, spelled with a lower-case g.
        /// </summary>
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

        /// <summary>
        /// The caller's request is passed on unchanged, so its filter, sort and paging apply as
        /// given.
        /// </summary>
        public Task<SelectResponse<List<Contact>>> GetContactsAsync(SelectRequest srequest) => GetListAsync<Contact>(srequest);

        public Task<SelectResponse<Contact>> GetContactByVersionguidAsync(SelectRequest srequest, string Versionguid) =>
            GetContactByAsync(srequest, Exp.Eq(Contact.Property.VersionGuid.ToString(), Versionguid));

        /// <summary>Contacts whose name holds the term, as options (name, id).</summary>
        public Task<SelectResponse<List<Option>>> GetContactsAsync(SelectRequest srequest, string term, string authtoken) =>
            OptionsAsync<Contact>(srequest, Contact.Property.ContactName, term, c => new Option(c.ContactName, c.ContactId.ToString()));

        /// <summary>Makes the contact's e-mail its default; an e-mail of another contact is refused.</summary>
        public async Task<ActionResponse<Email>> ChangeDefaultEmailAsync(ActionRequest request, long ContactId, long ContactEmailId)
        {
            // The ownership check comes first, so no update runs for an e-mail that is missing or
            // belongs to another contact. Both cases give the same error code 1.
            var email = await OwnEmailAsync(request, ContactId, ContactEmailId);
            if (email == null) return ActionResponse<Email>.CreateErrorResponse("1", "The e-mail is not the contact's");
            // On success, the response carries the e-mail read during the check, not a fresh read
            // taken after the update.
            var result = await ChangeContactAsync(request, ContactId, new Update("galmeliocrm_contacts").Value("defaultemailid", ContactEmailId));
            return result.Status == ResponseStatus.Success ? ActionResponse<Email>.CreateSuccessResponse("Default e-mail changed", email) : ActionResponse<Email>.CreateErrorResponse(result.Code, result.Message);
        }

        /// <summary>Makes the URL (its id) the contact's default.</summary>
        public async Task<ActionResponse<Email>> ChangeDefaultURLAsync(ActionRequest request, long ContactId, long ContactUrlId)
        {
            // No ownership check is made for the URL id, which is written as given. The success
            // response carries no Email even though its type is ActionResponse<Email>.
            var result = await ChangeContactAsync(request, ContactId, new Update("galmeliocrm_contacts").Value("defaulturlid", ContactUrlId));
            return result.Status == ResponseStatus.Success ? ActionResponse<Email>.CreateSuccessResponse("Default URL changed") : ActionResponse<Email>.CreateErrorResponse(result.Code, result.Message);
        }

        /// <summary>Makes the branch the contact's default.</summary>
        public Task<ActionResponse> ChangeDefaultBranchAsync(ActionRequest request, long ContactId, long DefaultBranchId) =>
            ChangeContactAsync(request, ContactId, new Update("galmeliocrm_contacts").Value("defaultbranchid", DefaultBranchId));

        /// <summary>The branch is no longer the default of any contact of the tenant.</summary>
        public Task<ActionResponse> DeleteDefaultBranchAsync(ActionRequest request, long DefaultBranchId) =>
            _repository.ExecuteAsync(request, new Update("galmeliocrm_contacts").Value("defaultbranchid", 0)
                .Where(Exp.Eq("defaultbranchid", DefaultBranchId) & Exp.Eq("tenantid", request.Identity.TenantId)));

        /// <summary>Sets the SAP code of the organization whose contact has the CIN.</summary>
        public async Task<ActionResponse> ChangeSapCinAsync(ActionRequest request, string GalmelioCin, string SapCin)
        {
            // A fresh select request is built from the action request for the CIN lookup, and an
            // unknown CIN stops before any update. Organization rows are keyed by their contact's
            // id, which is why the found ContactId is used as organizationid below.
            var contact = await GetContactByCINAsync(SelectRequest.FromRequest(request), GalmelioCin);
            if (contact.Result == null) return ActionResponse.CreateErrorResponse("1", "No contact has the CIN " + GalmelioCin);
            return await _repository.ExecuteAsync(request, new Update("galmeliocrm_organizations").Value("sapcin", SapCin)
                .Value("lastupdatedby", request.Identity.UserId).Value("lastupdateddate", DateTime.Now)
                .Where(Exp.Eq("organizationid", contact.Result.ContactId)));
        }

        /// <summary>The id of the organization (its contact) that has the SAP code, 0 when none has it.</summary>
        public async Task<long> GetOrganizationBySAPCinAsync(SelectRequest request, string SapCin)
        {
            // The search covers only the request's tenant. No order is given, so if several
            // organizations hold the same SAP code, the first row the database returns is used.
            var select = new Select("galmeliocrm_organizations").Columns("organizationid")
                .Where(Exp.Eq("sapcin", SapCin) & Exp.Eq("tenantid", request.Identity.TenantId));
            var dt = await GetDataTableAsync(request, select);
            // 0 stands for no match, so callers must treat 0 as not found rather than as an id.
            return dt.Rows.Count == 0 ? 0 : Convert.ToInt64(dt.Rows[0][0]);
        }

        /// <summary>Makes the contact's e-mail the one its user signs in with (and the user name).</summary>
        public async Task<ActionResponse<Email>> ChangeDefaultLoginEmailAsync(ActionRequest request, long ContactId, long ContactEmailId, string UserName)
        {
            var email = await OwnEmailAsync(request, ContactId, ContactEmailId);
            if (email == null) return ActionResponse<Email>.CreateErrorResponse("1", "The e-mail is not the contact's");
            // ChangeLoginAsync writes defaultloginemail on the contact. In the same transaction it
            // writes the user name and emailaddress on the user row, using the address read during
            // the ownership check.
            var result = await ChangeLoginAsync(request, ContactId, UserName, "defaultloginemail", ContactEmailId, "emailaddress", email.EmailAddress);
            return result.Status == ResponseStatus.Success ? ActionResponse<Email>.CreateSuccessResponse("Login e-mail changed", email) : ActionResponse<Email>.CreateErrorResponse(result.Code, result.Message);
        }

        public async Task<SelectResponse<Email>> GetEmailAsync(SelectRequest request, long ContactEmailId)
        {
            // Filters by the e-mail's own key within the caller's filter, without checking which
            // contact owns it.
            Exp exp = request.Filter();
            exp &= Exp.Eq(Email.Property.ContactEmailId.ToString(), ContactEmailId);
            return await GetSingleAsync<Email>(Narrow(request, exp));
        }

        public async Task<SelectResponse<Email>> GetEmailAsync(SelectRequest request, string EmailAddress)
        {
            Exp exp = request.Filter();
            // The address is compared ignoring case, so stored addresses that differ only in
            // letter case still match.
            exp &= Exp.EqCaseInSensitive(Email.Property.EmailAddress.ToString(), EmailAddress);
            return await GetSingleAsync<Email>(Narrow(request, exp));
        }

        public async Task<SelectResponse<List<Email>>> GetEmailsAsync(SelectRequest request, long ContactId)
        {
            // Returns all of the contact's e-mails that pass the caller's filter, in the e-mail
            // default sort by address.
            Exp exp = request.Filter();
            exp &= Exp.Eq(Email.Property.ContactId.ToString(), ContactId);
            return await GetListAsync<Email>(Narrow(request, exp));
        }

        /// <summary>The verified number equal to the given one, if any.</summary>
        public async Task<ActionResponse<ContactNumber>> GetVerifiedContactAsync(ActionRequest request, string phonenumber)
        {
            // The condition is set on a fresh select request built from the action request. Both
            // the number and IsVerified = true must match, so an unverified row with the same
            // number is not returned.
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(ContactNumber.Property.PhoneNumber.ToString(), phonenumber) & Exp.Eq(ContactNumber.Property.IsVerified.ToString(), true));
            var number = await GetSingleAsync<ContactNumber>(srequest);
            // A missing match gives error code 404 with the number in the message. A match is
            // returned as the success payload.
            return number.Result == null ? ActionResponse<ContactNumber>.CreateErrorResponse("404", "No verified contact has the number " + phonenumber)
                : ActionResponse<ContactNumber>.CreateSuccessResponse("Verified", number.Result);
        }

        public async Task<SelectResponse<ContactNumber>> GetContactNumberAsync(SelectRequest request, long ContactNumberId)
        {
            // Looks the number up by its key within the caller's filter; which contact owns it is
            // not checked here.
            Exp exp = request.Filter();
            exp &= Exp.Eq(ContactNumber.Property.ContactNumberId.ToString(), ContactNumberId);
            return await GetSingleAsync<ContactNumber>(Narrow(request, exp));
        }

        public async Task<SelectResponse<ContactNumber>> GetContactNumberAsync(SelectRequest request, string ContactNumber)
        {
            Exp exp = request.Filter();
            // The parameter ContactNumber hides the type name in this method, which is why the
            // Property enum is reached through Infos.ContactNumber.
            exp &= Exp.Eq(Infos.ContactNumber.Property.PhoneNumber.ToString(), ContactNumber);
            return await GetSingleAsync<ContactNumber>(Narrow(request, exp));
        }

        /// <summary>The contact's default number (the one its defaultnumberid names).</summary>
        public async Task<SelectResponse<ContactNumber>> getdefautcontactnumberAsync(SelectRequest request, long ContactId)
        {
            // The contact is read on a fresh request, so the caller's filter, meant for numbers,
            // does not narrow the contact lookup; the caller's request is used only for the
            // number. A missing contact gives an empty response.
            var contact = await GetContactAsync(SelectRequest.FromRequest(request), ContactId);
            if (contact.Result == null) return new SelectResponse<ContactNumber>();
            // A contact without a default number has DefaultNumberId 0, and the lookup is then
            // made for id 0.
            return await GetContactNumberAsync(request, contact.Result.DefaultNumberId);
        }

        /// <summary>The contact's default e-mail (the one its defaultemailid names).</summary>
        public async Task<SelectResponse<Email>> getdefautcontactemailAsync(SelectRequest request, long ContactId)
        {
            // This works like the default-number lookup above: a fresh request reads the contact,
            // and the caller's request reads the e-mail named by DefaultEmailId.
            var contact = await GetContactAsync(SelectRequest.FromRequest(request), ContactId);
            if (contact.Result == null) return new SelectResponse<Email>();
            return await GetEmailAsync(request, contact.Result.DefaultEmailId);
        }

        /// <summary>Makes the contact's number its default; a number of another contact is refused.</summary>
        public async Task<ActionResponse> ChangeDefaultContactNumberAsync(ActionRequest request, long ContactId, long ContactNumberId)
        {
            // This uses the same ownership check as for e-mails, so a missing number, or one owned
            // by another contact, changes nothing. The response is the plain ActionResponse from
            // the update.
            if (await OwnNumberAsync(request, ContactId, ContactNumberId) == null) return ActionResponse.CreateErrorResponse("1", "The number is not the contact's");
            return await ChangeContactAsync(request, ContactId, new Update("galmeliocrm_contacts").Value("defaultnumberid", ContactNumberId));
        }

        /// <summary>Makes the contact's number the one its user signs in with (and the user name).</summary>
        public async Task<ActionResponse> ChangeDefaultLoginPhoneNumberAsync(ActionRequest request, long ContactId, long ContactNumberId, string UserName)
        {
            var number = await OwnNumberAsync(request, ContactId, ContactNumberId);
            if (number == null) return ActionResponse.CreateErrorResponse("1", "The number is not the contact's");
            // The number's text, read during the check, is written to the user's phonenumber
            // column, together with the user name, in the same transaction as the contact's
            // defaultloginphonenumber.
            return await ChangeLoginAsync(request, ContactId, UserName, "defaultloginphonenumber", ContactNumberId, "phonenumber", number.PhoneNumber);
        }

        /// <summary>The contact's e-mails and numbers that a user other than the given one signs in with.</summary>
        public async Task<SelectResponse<List<string>>> GetContactConflictAsync(SelectRequest srequest, long ContactId, long UserId)
        {
            var conflicts = new List<string>();
            // Each e-mail and each number costs one query through UserHoldsAsync. For example, a
            // contact with 3 e-mails and 2 numbers makes 5 lookups after the two list reads. The
            // conflicting addresses and numbers come back as plain strings, e-mails first.
            foreach (var email in (await GetEmailsAsync(srequest, ContactId)).Result)
                if (await UserHoldsAsync(srequest, "emailaddress", email.EmailAddress, UserId)) conflicts.Add(email.EmailAddress);
            // Numbers are listed with the caller's filter plus the contact id, the same way
            // GetEmailsAsync lists e-mails.
            var numbers = await GetListAsync<ContactNumber>(Narrow(srequest, srequest.Filter() & Exp.Eq(ContactNumber.Property.ContactId.ToString(), ContactId)));
            foreach (var number in numbers.Result)
                if (await UserHoldsAsync(srequest, "phonenumber", number.PhoneNumber, UserId)) conflicts.Add(number.PhoneNumber);
            return new SelectResponse<List<string>> { Result = conflicts, TotalRecords = conflicts.Count };
        }

        /// <summary>The employees who report to the manager (id) and whose name holds the term, as options.</summary>
        public Task<SelectResponse<List<Option>>> GetManagerFollowersAutoCompleteAsync(SelectRequest srequest, long id, string term, string authtoken) =>
            OptionsAsync<Employee>(Narrow(srequest, srequest.Filter() & Exp.Eq(Employee.Property.ManagerId.ToString(), id)), Employee.Property.EmployeeName, term,
                e => new Option(e.EmployeeName, e.EmployeeId.ToString()));

        /// <summary>A page of the managers of the line of business, narrowed by contact and employee where given.</summary>
        public Task<SelectResponse<List<Manager>>> GetForGridByLOBAsync(SelectRequest srequest, long LOBId, long ContactId, long empId, int page, int rows)
        {
            // Example: LOBId 3, ContactId 0 and empId 12 give the caller's filter AND LobId = 3
            // AND EmployeeId = 12. A ContactId or empId of 0 or less adds nothing.
            Exp exp = srequest.Filter() & Exp.Eq(Manager.Property.LobId.ToString(), LOBId);
            if (ContactId > 0) exp &= Exp.Eq(Manager.Property.ContactId.ToString(), ContactId);
            if (empId > 0) exp &= Exp.Eq(Manager.Property.EmployeeId.ToString(), empId);
            var narrowed = Narrow(srequest, exp);
            // The page and rows passed in replace the caller's paging that Narrow copied.
            narrowed.SetPaging(page, rows);
            return GetListAsync<Manager>(narrowed);
        }

        /// <summary>The contact with the e-mail and the number (each where given).</summary>
        public Task<SelectResponse<Contact>> GetContactDetailsAsync(SelectRequest request, string email, string phone)
        {
            // exp starts as null, and each value that is given is ANDed on.
            Exp exp = null;
            if (!string.IsNullOrEmpty(email)) exp &= Exp.EqCaseInSensitive(Contact.Property.EmailAddress.ToString(), email);
            if (!string.IsNullOrEmpty(phone)) exp &= Exp.Eq(Contact.Property.PhoneNumber.ToString(), phone);
            // With neither value given, no query runs and an empty response comes back. With both
            // given, the contact must have that e-mail and that number.
            return exp == null ? Task.FromResult(new SelectResponse<Contact>()) : GetContactByAsync(request, exp);
        }

        /// <summary>The contact whose number or e-mail is the given one.</summary>
        public Task<SelectResponse<Contact>> GetContactByPhoneEmailAsync(SelectRequest srequest, string ContactNumber, string Email) =>
            GetContactByAsync(srequest, Exp.Eq(Contact.Property.PhoneNumber.ToString(), ContactNumber) | Exp.EqCaseInSensitive(Contact.Property.EmailAddress.ToString(), Email));

        /// <summary>Keeps a new one-time code on the contact number and sends it by SMS.</summary>
        public async Task<ActionResponse> sendOtpAsync(ActionRequest request, Otp ObjReq)
        {
            // The number is matched exactly on PhoneNumber, using a fresh request built from the
            // action request. If no contact has it, the method returns 404 before any code is
            // made.
            var number = await GetContactNumberAsync(SelectRequest.FromRequest(request), ObjReq.PhoneNumber);
            if (number.Result == null) return ActionResponse.CreateErrorResponse("404", "No contact has the number " + ObjReq.PhoneNumber);
            // GetInt32 has an exclusive upper bound, so the code is a six-digit number from 100000
            // to 999999. 100000 can occur; 1000000 cannot.
            var code = System.Security.Cryptography.RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            // The code is written to the number's otp column before the SMS is sent, so it stays
            // stored even when sending fails.
            await _repository.ExecuteAsync(request, new Update("galmeliocrm_contactnumbers").Value("otp", code).Where(Exp.Eq("contactnumberid", number.Result.ContactNumberId)));
            // To no user (0), so that the SMS goes to this number rather than the contact's default one.
            var sms = await Resolve<ISmsManager>().SendSmsAsync(request, 0, 0,
                new Sms { SmsBody = code + " is your one-time code", ToPhoneNumber = ObjReq.PhoneNumber, IsSystemGenerated = true });
            // The SMS manager's status decides the outcome, and its code and message are passed on
            // when it fails.
            return sms.Status == ResponseStatus.Success ? ActionResponse.CreateSuccessResponse("OTP sent") : ActionResponse.CreateErrorResponse(sms.Code, sms.Message);
        }

        /// <summary>The setting of the request's tenant under the key (unibase_settings), or none.</summary>
        public async Task<SelectResponse<Setting>> GetSettingByKeyAsync(SelectRequest request, string UniqueKey)
        {
            // The key is matched against settingname within the request's tenant only. Top(1)
            // keeps a single row when several settings share the name.
            var select = new Select("unibase_settings").Columns("settingid", "settingname", "settingvalue")
                .Where(Exp.Eq("settingname", UniqueKey) & Exp.Eq("tenantid", request.Identity.TenantId)).Top(1);
            var dt = await GetDataTableAsync(request, select);
            if (dt.Rows.Count == 0) return new SelectResponse<Setting>();
            // SettingKey is filled from the key passed in, since the query reads no key column.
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
            // The app's active series comes first, and a missing series returns null before any
            // code is generated.
            var series = await seriesManager.GetActiveSeriesAsync(SelectRequest.FromRequest(request), Installedappid);
            if (series.Result == null) return null;
            // The code is generated for the cin column of galmeliocrm_contacts at the current
            // time. A null result from generation also yields null.
            var code = await seriesManager.GenerateSeriesCodeAsync(request, new GenerateSeries
            {
                SeriesId = series.Result.SeriesId, TransactionDate = DateTime.Now, TableName = "galmeliocrm_contacts", SeriesColumnName = "cin"
            });
            return code.Result?.SeriesCode;
        }

        /// <summary>The GPS tracking row of the user whose sign-in has the session id.</summary>
        public async Task<SelectResponse<GpsUser>> GpsUserStatusAsync(SelectRequest request, string SessionId)
        {
            // The subquery collects every userid whose login row carries the session id. The GPS
            // row is then picked by UserId IN that set, within the caller's filter.
            var users = new Select("unibasecmn_userlogins").Columns("userid").Where(Exp.Eq("sessionid", SessionId));
            return await GetSingleAsync<GpsUser>(Narrow(request, Exp.InQuery(GpsUser.Property.UserId.ToString(), users)));
        }

        /// <summary>Removes the contact's link to a company (a galmeliocrm_tcscontacts row).</summary>
        public Task<ActionResponse> DeleteTcsContactAsync(ActionRequest arequest, long Id) =>
            _repository.DeleteAsync(arequest, new EntityOptions { TableName = "galmeliocrm_tcscontacts", PkColumn = "tcscontactid", Id = Id });

        /// <summary>The employees of the designation (a list in Result).</summary>
        public async Task<SelectResponse> GetContactByDesignationAsync(SelectRequest request, long DesignationId)
        {
            // The typed list is placed in the untyped response's Result, and TotalRecords is
            // copied from the list read.
            var list = await GetListAsync<Employee>(Narrow(request, request.Filter() & Exp.Eq(Employee.Property.DesignationId.ToString(), DesignationId)));
            return new SelectResponse { Result = list.Result, TotalRecords = list.TotalRecords };
        }

        /// <summary>The tenant (unibase_tenants) of the id.</summary>
        public async Task<SelectResponse<Unibase.Platform.Data.Tenant>> GetTenantAsync(SelectRequest srequest, long TenantId)
        {
            // Only the first row is mapped. TotalRecords is the row count, so 0 marks a missing
            // tenant, together with a null Result.
            var dt = await GetDataTableAsync(srequest, new Select("unibase_tenants").Columns("tenantid", "tenantname", "asseturl").Where(Exp.Eq("tenantid", TenantId)));
            var tenant = dt.Rows.Count == 0 ? null : RowMapper.Map<Unibase.Platform.Data.Tenant>(dt.Rows[0]);
            return new SelectResponse<Unibase.Platform.Data.Tenant> { Result = tenant, TotalRecords = dt.Rows.Count };
        }

        /// <summary>Saves the user's declaration (a new one when it has no id).</summary>
        public async Task<ActionResponse<Infos.SelfDeclaration>> SaveSelfDeclarationAsync(ActionRequest request, Requests.SelfDeclaration requestObject)
        {
            // The keys are the table's column names. The id is not among them; it goes through
            // EntityOptions instead.
            var values = new Dictionary<string, object>
            {
                ["pcideclared"] = requestObject.PciDeclared, ["userid"] = requestObject.UserId, ["monthofdeclaration"] = requestObject.MonthOfDeclaration,
                ["declarationdate"] = requestObject.DeclarationDate, ["partitionid"] = requestObject.PartitionId
            };
            // An id of 0 marks a new row whose key the database assigns as an identity.
            var options = new EntityOptions { TableName = "galmeliocrm_selfdeclaration", PkColumn = "selfdeclarationid", IsIdentity = true,
                IsNewEntity = requestObject.SelfDeclarationId == 0, Id = requestObject.SelfDeclarationId };
            var saved = await _repository.SaveAsync(request, options, values);
            if (saved.Status != ResponseStatus.Success) return ActionResponse<Infos.SelfDeclaration>.CreateErrorResponse(saved.Code, saved.Message);
            // For a new row, the key comes from the "_Id" entry of the saved result, read as a
            // dictionary. For an update, the id passed in is kept.
            var id = requestObject.SelfDeclarationId != 0 ? requestObject.SelfDeclarationId : Convert.ToInt64(((IDictionary<string, object>)saved.Result)["_Id"]);
            // The row is read back through SelfDeclarationsAsync, which also limits it to the
            // request's tenant. The response therefore carries the stored values along with the
            // month and year columns.
            var rows = await SelfDeclarationsAsync(SelectRequest.FromRequest(request), Exp.Eq("selfdeclarationid", id));
            return ActionResponse<Infos.SelfDeclaration>.CreateSuccessResponse("Declaration saved", RowMapper.MapAll<Infos.SelfDeclaration>(rows).FirstOrDefault());
        }

        /// <summary>The request user's declaration of the month (name) and year, if any.</summary>
        public async Task<SelectResponse<Infos.SelfDeclaration>> CheckingDeclarationMonthAsync(SelectRequest srequest, string Month, int Year)
        {
            // The declaration must belong to the request's user, have the month name Month, and
            // have a declarationdate whose year part equals Year. SelfDeclarationsAsync adds the
            // tenant condition.
            var rows = await SelfDeclarationsAsync(srequest, Exp.Eq("userid", srequest.Identity.UserId) & Exp.Eq("monthofdeclaration", Month)
                & Exp.Eq("extract(year from declarationdate)", Year, "year"));
            var declaration = RowMapper.MapAll<Infos.SelfDeclaration>(rows).FirstOrDefault();
            // Result holds the first matching row, while TotalRecords counts all matches. A value
            // above 1 therefore means that month has more than one declaration.
            return new SelectResponse<Infos.SelfDeclaration> { Result = declaration, TotalRecords = rows.Rows.Count };
        }

        /// <summary>The request user's declarations of the date and month (rows in Result).</summary>
        public async Task<SelectResponse> GetSelfDeclarationByDateAsync(SelectRequest srequest, string DeclarationDate, string Month)
        {
            // DeclarationDate is parsed with DateTime.Parse, which follows the current culture and
            // throws FormatException on text it cannot read. Only the date part is compared,
            // because declarationdate is cast to date in SQL.
            var rows = await SelfDeclarationsAsync(srequest, Exp.Eq("userid", srequest.Identity.UserId) & Exp.Eq("monthofdeclaration", Month)
                & Exp.Eq("declarationdate::date", DateTime.Parse(DeclarationDate).Date, "declarationdate"));
            // Rows are returned as the dictionaries from ToJson, not as mapped infos.
            return new SelectResponse { Result = rows.ToJson(), TotalRecords = rows.Rows.Count };
        }
        #endregion

        #region CustomerTracking
        /// <summary>The contact as the person of an organization (its org-contact row).</summary>
        public async Task<OrgContact> GetContactInfoByContactIdAsync(SelectRequest srequest, long ContactId) =>
            (await GetSingleAsync<OrgContact>(Narrow(srequest, srequest.Filter() & Exp.Eq(OrgContact.Property.OrgContactId.ToString(), ContactId)))).Result;

        /// <summary>The geotagged addresses of the tenant's customers.</summary>
        public async Task<List<GPSLocation>> GetCustomerLocations1Async(SelectRequest request) =>
            new List<GPSLocation>(await GetCustomerLocationsAsync(request));

        /// <summary>The geotagged addresses of the tenant's customers (organizations).</summary>
        public async Task<IEnumerable<GPSLocation>> GetCustomerLocationsAsync(SelectRequest srequest)
        {
            // The inner join to galmeliocrm_organizations keeps only addresses whose contact is an
            // organization, and the second join supplies the contact's name. Kept rows are active,
            // belong to the request's tenant and have a latitude that is neither null nor empty;
            // the longitude is not tested.
            var select = new Select("galmeliocrm_contactaddress a")
                .Columns("a.contactaddressid", "a.contactid", "c.contactname", "a.addressname", "a.addrlatd", "a.addrlgtd")
                .InnerJoin("galmeliocrm_organizations o", Exp.EqColumns("o.organizationid", "a.contactid"))
                .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("c.contactid", "a.contactid"))
                .Where(Exp.Eq("a.tenantid", srequest.Identity.TenantId) & Exp.Eq("a.statusid", 1) & !Exp.Null("a.addrlatd") & Exp.NotEq("a.addrlatd", ""));
            var dt = await GetDataTableAsync(srequest, select);
            var locations = new List<GPSLocation>();
            // Latitude and longitude are carried as the strings read. A null longitude becomes an
            // empty string, since DBNull.ToString returns one.
            foreach (DataRow row in dt.Rows)
                locations.Add(new GPSLocation
                {
                    Id = Convert.ToInt64(row["contactaddressid"]), ContactId = Convert.ToInt64(row["contactid"]), Name = row["contactname"].ToString(),
                    Address = row["addressname"].ToString(), Latitude = row["addrlatd"].ToString(), Longitude = row["addrlgtd"].ToString()
                });
            return locations;
        }

        /// <summary>
        /// Matched exactly on GlobalCIN within the caller's filter, through the same single-contact
        /// path as the other lookups.
        /// </summary>
        public Task<SelectResponse<Contact>> GetContactByGlobalCINAsync(SelectRequest request, string GlobalCIN) =>
            GetContactByAsync(request, Exp.Eq(Contact.Property.GlobalCIN.ToString(), GlobalCIN));

        /// <summary>The sub types of the customer type.</summary>
        public Task<SelectResponse<List<Dictionary<string, object>>>> GetCustomerSubTypesAsync(SelectRequest request, long CustomerTypeId) =>
            RowsAsync(request, new CustomerSubType().GetQuery().Where(Exp.Eq("galmeliocrm_customersubtypes.customertypeid", CustomerTypeId)));

        /// <summary>The rows (one a customer sub type) of the qualification matrix.</summary>
        public Task<SelectResponse<List<Dictionary<string, object>>>> GetCustomerQualificationMatrixAsync(SelectRequest request, long CustomerQualificationMatrixId) =>
            RowsAsync(request, new Select("galmeliocrm_customerqualificationmatrix").AllColumns()
                .Where(Exp.Eq("customerqualificationmatrixid", CustomerQualificationMatrixId) & Exp.Eq("statusid", 1)));

        /// <summary>Removes every row of the qualification matrix.</summary>
        public Task<ActionResponse> DeleteCustomerQualificationMatrixAsync(ActionRequest request, long CustomerQualificationMatrixId) =>
            _repository.DeleteAsync(request, new EntityOptions { TableName = "galmeliocrm_customerqualificationmatrix", PkColumn = "customerqualificationmatrixid", Id = CustomerQualificationMatrixId });

        /// <summary>Adds a row (a customer sub type of a customer type) to the qualification matrix (id 0: a new row with a fresh key), or updates the row of its id.</summary>
        public Task<ActionResponse> SaveCustomerQualificationAsync(ActionRequest request, Requests.CustomerQualificationMatrix obj)
        {
            // The key is placed both in the values and in EntityOptions, and IsNewEntity is set
            // when the key is 0.
            var values = new Dictionary<string, object>
            {
                ["customerqualificationmatrixid"] = obj.CustomerQualificationMatrixId, ["customersubtypeid"] = obj.CustomerSubTypeId,
                ["customertypeid"] = obj.CustomerTypeId, ["leadid"] = obj.LeadId, ["description"] = obj.Description, ["installedappid"] = obj.InstalledappId
            };
            return _repository.SaveAsync(request, new EntityOptions { TableName = "galmeliocrm_customerqualificationmatrix", PkColumn = "customerqualificationmatrixid", Id = obj.CustomerQualificationMatrixId, IsNewEntity = obj.CustomerQualificationMatrixId == 0, IsIdentity = true }, values);
        }

        /// <summary>The customer sub type (with its type).</summary>
        public Task<SelectResponse<List<Dictionary<string, object>>>> GetCustomerSubTypeAsync(SelectRequest request, long CustomerSubTypeId) =>
            RowsAsync(request, new CustomerSubType().GetQuery().Where(Exp.Eq("galmeliocrm_customersubtypes.customersubtypeid", CustomerSubTypeId)));

        /// <summary>The contact's links to the company (galmeliocrm_tcscontacts rows).</summary>
        public Task<SelectResponse<List<Dictionary<string, object>>>> GetTCSContactCompanyIdandContactIdAsync(SelectRequest request, long ContactId, long CompanyId) =>
            RowsAsync(request, new Select("galmeliocrm_tcscontacts").AllColumns()
                .Where(Exp.Eq("contactid", ContactId) & Exp.Eq("companyid", CompanyId) & Exp.Eq("statusid", 1)));

        public Task<SelectResponse<Organization>> GetOrganizationByCINAsync(SelectRequest request, string CIN) =>
            GetOrganizationByAsync(request, Exp.Eq(Organization.Property.CIN.ToString(), CIN));

        public Task<SelectResponse<Organization>> GetOrganizationByGlobalCINAsync(SelectRequest request, string GlobalCIN) =>
            GetOrganizationByAsync(request, Exp.Eq(Organization.Property.GlobalCIN.ToString(), GlobalCIN));

        /// <summary>The name and CIN of an organization of that name, type and number, or null when there is none.</summary>
        public async Task<SelectResponse<string>> GetDuplicateContactAsync(SelectRequest srequest, string OrganizationName, long OrganizationTypeId, string PhoneNumber)
        {
            // All three must match, ANDed with the caller's filter: the name ignoring case, and
            // the type and phone number exactly.
            var exp = srequest.Filter() & Exp.EqCaseInSensitive(Organization.Property.OrganizationName.ToString(), OrganizationName)
                & Exp.Eq("organizationtypeid", OrganizationTypeId) & Exp.Eq(Organization.Property.PhoneNumber.ToString(), PhoneNumber);
            var duplicate = await GetSingleAsync<Organization>(Narrow(srequest, exp));
            if (duplicate.Result == null) return new SelectResponse<string>();
            // Example: a match named Blue Mill with CIN C-17 gives the text "Blue Mill (C-17)". No
            // match gives an empty response with a null Result.
            return new SelectResponse<string> { Result = duplicate.Result.OrganizationName + " (" + duplicate.Result.CIN + ")", TotalRecords = 1 };
        }

        /// <summary>Makes the person the organization's default contact point.</summary>
        public Task<ActionResponse> ChangeDefaultContactPoint(ActionRequest request, long DefaultOrgContactId, long OrganizationId) =>
            _repository.ExecuteAsync(request, new Update("galmeliocrm_organizations").Value("defaultorgcontactid", DefaultOrgContactId)
                .Value("lastupdatedby", request.Identity.UserId).Value("lastupdateddate", DateTime.Now).Where(Exp.Eq("organizationid", OrganizationId)));

        /// <summary>An organization outside the group that holds the GSTIN, or none (the GSTIN is free for the group).</summary>
        public Task<SelectResponse<Organization>> ValidateGstInNoForOrgGroupAsync(SelectRequest srequest, long OrganizationGroupId, string GstInNo) =>
            GetOrganizationByAsync(srequest, Exp.EqCaseInSensitive(Organization.Property.GSTINNo.ToString(), GstInNo)
                & Exp.NotEq(Organization.Property.OrganizationGroupId.ToString(), OrganizationGroupId));
        #endregion

        #region Employees
        /// <summary>The employees in the stage (Id) who report to one of the managers (ids, comma separated).</summary>
        public Task<SelectResponse<List<Employee>>> GetOnboardEmployeesAsync(SelectRequest srequest, long Id, string managerIds) =>
            GetListAsync<Employee>(Narrow(srequest, srequest.Filter() & Exp.Eq(Employee.Property.StageId.ToString(), Id)
                & Exp.In(Employee.Property.ManagerId.ToString(), Ids(managerIds))));

        /// <summary>The employees in the stage (Id).</summary>
        public Task<SelectResponse<List<Employee>>> GetOnboardEmployeesAsync(SelectRequest srequest, long Id) =>
            GetListAsync<Employee>(Narrow(srequest, srequest.Filter() & Exp.Eq(Employee.Property.StageId.ToString(), Id)));

        public Task<SelectResponse<Employee>> GetEmployeeAsync(SelectRequest srequest, long EmployeeId) =>
            GetEmployeeByAsync(srequest, Exp.Eq(Employee.Property.EmployeeId.ToString(), EmployeeId));

        /// <summary>The request user as an employee, as a row.</summary>
        public async Task<SelectResponse<Dictionary<string, object>>> GetEmployeeAsync(SelectRequest srequest)
        {
            // The request user's id is used as the employee id. The Employee query is used
            // directly, so the caller's filter plays no part here. Result is the first row, and
            // TotalRecords counts the rows.
            var rows = await RowsAsync(srequest, new Employee().GetQuery().Where(Exp.Eq("galmeliocrm_employees.employeeid", srequest.Identity.UserId)));
            return new SelectResponse<Dictionary<string, object>> { Result = rows.Result.FirstOrDefault(), TotalRecords = rows.TotalRecords };
        }

        /// <summary>The employees with the role whose name holds the term, as options.</summary>
        public Task<SelectResponse<List<Option>>> GetEmployeesbyRoleIdAsync(SelectRequest srequest, string roleid, string term, string authtoken) =>
            OptionsAsync<Employee>(Narrow(srequest, srequest.Filter() & WithRoles(roleid)), Employee.Property.EmployeeName, term, e => new Option(e.EmployeeName, e.EmployeeId.ToString()));

        /// <summary>The employees with one of the roles (ids, comma separated); a list in Result.</summary>
        public async Task<SelectResponse> GetEmployeesbyRoleIdsAsync(SelectRequest srequest, string roleid)
        {
            // WithRoles adds an IN subquery over active user-role rows, so an employee with
            // several of the roles still appears once.
            var list = await GetListAsync<Employee>(Narrow(srequest, srequest.Filter() & WithRoles(roleid)));
            return new SelectResponse { Result = list.Result, TotalRecords = list.TotalRecords };
        }

        /// <summary>The active employees whose name holds the term, as options.</summary>
        public Task<SelectResponse<List<Option>>> GetEmployeesAsync(SelectRequest srequest, string term, string authtoken) =>
            AutoTextEmpAsync(srequest, term, authtoken);

        /// <summary>The employees who report to the employee; a list in Result.</summary>
        public async Task<SelectResponse> GetEmployeesAsync(SelectRequest srequest, long employeeid)
        {
            // Lists the employees whose ManagerId is the given employee, within the caller's
            // filter.
            var list = await GetListAsync<Employee>(Narrow(srequest, srequest.Filter() & Exp.Eq(Employee.Property.ManagerId.ToString(), employeeid)));
            return new SelectResponse { Result = list.Result, TotalRecords = list.TotalRecords };
        }

        /// <summary>The employees of the manager other than the employee; a list in Result.</summary>
        public async Task<SelectResponse> GetEmployeesByManagerIdAsync(SelectRequest srequest, long employeeid, long managerid)
        {
            // Example: managerid 5 and employeeid 8 list everyone reporting to 5 except employee
            // 8.
            var list = await GetListAsync<Employee>(Narrow(srequest, srequest.Filter() & Exp.Eq(Employee.Property.ManagerId.ToString(), managerid)
                & Exp.NotEq(Employee.Property.EmployeeId.ToString(), employeeid)));
            return new SelectResponse { Result = list.Result, TotalRecords = list.TotalRecords };
        }

        public Task<SelectResponse<Employee>> GetEmployeeByGuidAsync(SelectRequest sRequest, string versionguid) =>
            GetEmployeeByAsync(sRequest, Exp.Eq(Employee.Property.VersionGuid.ToString(), versionguid));

        /// <summary>The employee's manager (an Employee in Result), or none.</summary>
        public async Task<SelectResponse> GetEmployeeManagerAsync(SelectRequest request, long employeeid)
        {
            // The employee is read on a fresh request, so the caller's filter applies only to the
            // manager lookup. A missing employee, or one with ManagerId 0, yields an empty
            // response.
            var employee = await GetEmployeeAsync(SelectRequest.FromRequest(request), employeeid);
            if (employee.Result == null || employee.Result.ManagerId == 0) return new SelectResponse();
            var manager = await GetEmployeeAsync(request, employee.Result.ManagerId);
            return new SelectResponse { Result = manager.Result, TotalRecords = manager.TotalRecords };
        }

        /// <summary>The employees whose default branch is the branch.</summary>
        public Task<SelectResponse<List<Employee>>> GetEmployeesListAsync(SelectRequest srequest, long branchid) =>
            GetListAsync<Employee>(Narrow(srequest, srequest.Filter() & Exp.InQuery(Employee.Property.EmployeeId.ToString(),
                new Select("galmeliocrm_contacts").Columns("contactid").Where(Exp.Eq("defaultbranchid", branchid)))));

        public Task<SelectResponse<Employee>> GetEmployeeByNameAsync(SelectRequest srequest, string EmployeeName) =>
            GetEmployeeByAsync(srequest, Exp.EqCaseInSensitive(Employee.Property.EmployeeName.ToString(), EmployeeName));

        /// <summary>The employees (of every status) whose name holds the term, as options.</summary>
        public Task<SelectResponse<List<Option>>> AutoTextAllEmployeeAsync(SelectRequest request, string term, string authtoken) =>
            OptionsAsync<Employee>(request, Employee.Property.EmployeeName, term, e => new Option(e.EmployeeName, e.EmployeeId.ToString()));

        /// <summary>The active employees whose name holds the term, as options.</summary>
        public Task<SelectResponse<List<Option>>> AutoTextEmpAsync(SelectRequest request, string term, string authtoken) =>
            OptionsAsync<Employee>(Narrow(request, request.Filter() & Exp.Eq(Employee.Property.StatusId.ToString(), 1)), Employee.Property.EmployeeName, term,
                e => new Option(e.EmployeeName, e.EmployeeId.ToString()));

        /// <summary>Moves the employee to its app's "Terminated" stage.</summary>
        public async Task<ActionResponse> TerminationStageAsync(ActionRequest request, long employeeid)
        {
            var srequest = SelectRequest.FromRequest(request);
            var employee = await GetEmployeeAsync(srequest, employeeid);
            if (employee.Result == null) return ActionResponse.CreateErrorResponse("404", "No employee " + employeeid);
            // The stage is found by the status name "Terminated" within the employee's own
            // installed app. If either lookup fails, 404 is returned before anything is written.
            var stage = await Resolve<IStageManager>().GetStageByStageStatusAsync(srequest, employee.Result.InstalledAppId, "Terminated");
            if (stage.Result == null) return ActionResponse.CreateErrorResponse("404", "The app has no Terminated stage");
            // Only the employee row's stage and audit columns change.
            return await _repository.ExecuteAsync(request, new Update("galmeliocrm_employees").Value("stageid", stage.Result.StageId)
                .Value("lastupdatedby", request.Identity.UserId).Value("lastupdateddate", DateTime.Now).Where(Exp.Eq("employeeid", employeeid)));
        }

        /// <summary>The count (TotalRecords) of the tenant's employees who may sign in.</summary>
        public Task<SelectResponse> GetCurrentInternalUserLoginCount(SelectRequest request) =>
            CountLoginsAsync(request, false);

        /// <summary>The count (TotalRecords) of the tenant's active employees who may sign in.</summary>
        public Task<SelectResponse> GetCurrentInternalUserLoginActiveCount(SelectRequest request) =>
            CountLoginsAsync(request, true);
        #endregion

        public Task<SelectResponse<Organization>> GetOrganizationAsync(SelectRequest request, long Organizationid) =>
            GetOrganizationByAsync(request, Exp.Eq(Organization.Property.OrganizationId.ToString(), Organizationid));

        /// <summary>The organizations whose name holds the term, as options.</summary>
        public Task<SelectResponse<List<Option>>> GetOrganizationDetailsAsync(SelectRequest srequest, string term, string authtoken) =>
            OptionsAsync<Organization>(srequest, Organization.Property.OrganizationName, term, o => new Option(o.OrganizationName, o.OrganizationId.ToString()));

        /// <summary>The tenant's active designations; a list in Result.</summary>
        public async Task<SelectResponse> GetDesignationsAsync(SelectRequest request)
        {
            // statusid 1 and the request's tenant are both ANDed onto the caller's filter.
            var list = await GetListAsync<Designation>(Narrow(request, request.Filter() & Exp.Eq(Designation.Property.statusid.ToString(), 1)
                & Exp.Eq("tenantid", request.Identity.TenantId)));
            return new SelectResponse { Result = list.Result, TotalRecords = list.TotalRecords };
        }

        /// <summary>The tenant's designation of the name (a Designation in Result), or none.</summary>
        public async Task<SelectResponse> GetDesignationAsync(SelectRequest request, string Name)
        {
            // The name is compared ignoring case within the request's tenant. The Designation, if
            // found, goes into the untyped Result.
            var designation = await GetSingleAsync<Designation>(Narrow(request, request.Filter() & Exp.EqCaseInSensitive(Designation.Property.designationname.ToString(), Name)
                & Exp.Eq("tenantid", request.Identity.TenantId)));
            return new SelectResponse { Result = designation.Result, TotalRecords = designation.TotalRecords };
        }

        /// <summary>The bank of the name (a row in Result), or none.</summary>
        public async Task<SelectResponse> GetBankByNameAsync(SelectRequest request, string Name)
        {
            // Only active banks (statusid 1) are searched, the name is compared ignoring case, and
            // Result is the first row or null.
            var rows = await RowsAsync(request, new Select("galmeliotransact_banks").AllColumns()
                .Where(Exp.EqCaseInSensitive("bankname", Name) & Exp.Eq("statusid", 1)));
            return new SelectResponse { Result = rows.Result.FirstOrDefault(), TotalRecords = rows.TotalRecords };
        }

        /// <summary>The infos whose column holds the term (all of them without one), at most 20, as options.</summary>
        private async Task<SelectResponse<List<Option>>> OptionsAsync<T>(SelectRequest request, object column, string term, Func<T, Option> option) where T : new()
        {
            Exp exp = request.Filter();
            // An empty term, or the literal text "undefined", adds no condition, so the options
            // are then simply the first 20 rows of the filter.
            if (!string.IsNullOrEmpty(term) && term != "undefined") exp &= Exp.Like(column.ToString(), term);
            var narrowed = Narrow(request, exp);
            // This fixed paging replaces whatever paging Narrow copied from the caller.
            narrowed.SetPaging(0, 20);
            var options = (await GetListAsync<T>(narrowed)).Result.Select(option).ToList();
            // TotalRecords is the number of options returned, at most 20, not the number of
            // matches.
            return new SelectResponse<List<Option>> { Result = options, TotalRecords = options.Count };
        }

        private async Task<Email> OwnEmailAsync(ActionRequest request, long ContactId, long ContactEmailId)
        {
            // A fresh request built from the action request is used, so no caller filter applies.
            // null covers both a missing e-mail and one owned by another contact.
            var email = await GetEmailAsync(SelectRequest.FromRequest(request), ContactEmailId);
            return email.Result != null && email.Result.ContactId == ContactId ? email.Result : null;
        }

        private async Task<ContactNumber> OwnNumberAsync(ActionRequest request, long ContactId, long ContactNumberId)
        {
            // This works like OwnEmailAsync, for numbers: the number must exist and its ContactId
            // must equal the contact passed in.
            var number = await GetContactNumberAsync(SelectRequest.FromRequest(request), ContactNumberId);
            return number.Result != null && number.Result.ContactId == ContactId ? number.Result : null;
        }

        /// <summary>Runs the update of the contact's row (with who changed it and when).</summary>
        private static Task<ActionResponse> ChangeContactAsync(ActionRequest request, long ContactId, Update update) =>
            _repository.ExecuteAsync(request, update.Value("lastupdatedby", request.Identity.UserId).Value("lastupdateddate", DateTime.Now)
                .Where(Exp.Eq("contactid", ContactId)));

        /// <summary>Sets the contact's login default and its user's name and sign-in value, in one transaction.</summary>
        private async Task<ActionResponse> ChangeLoginAsync(ActionRequest request, long ContactId, string UserName, string contactColumn, long id, string userColumn, string value)
        {
            // The contact update and the user update share one transaction. Commit or rollback
            // runs here only when scope.StartedLocal is true; otherwise the method returns without
            // either.
            using (RequestTransaction scope = await request.BeginTransactionAsync())
            {
                var result = await ChangeContactAsync(request, ContactId, new Update("galmeliocrm_contacts").Value(contactColumn, id));
                // The user update runs only after the contact update has succeeded. The user row
                // changed is the one whose userid equals the contact id.
                if (result.Status == ResponseStatus.Success)
                    result = await _repository.ExecuteAsync(request, new Update("unibasecmn_users").Value("username", UserName).Value(userColumn, value)
                        .Value("lastupdatedby", request.Identity.UserId).Value("lastupdateddate", DateTime.Now).Where(Exp.Eq("userid", ContactId)));
                // If either update fails, that update's response is returned, so the caller sees
                // which step failed.
                if (result.Status != ResponseStatus.Success)
                {
                    if (scope.StartedLocal) await request.RollbackTransactionAsync();
                    return result;
                }
                if (scope.StartedLocal) await request.CommitTransactionAsync();
                return result;
            }
        }

        /// <summary>Whether a user other than the given one signs in with the value.</summary>
        private async Task<bool> UserHoldsAsync(SelectRequest request, string column, string value, long UserId)
        {
            // An empty value never counts as a conflict, and no query runs for it.
            if (string.IsNullOrEmpty(value)) return false;
            // Only active users (statusid 1) other than UserId are searched, and the value is
            // compared ignoring case. Top(1) is enough because only existence matters.
            var dt = await GetDataTableAsync(request, new Select("unibasecmn_users").Columns("userid")
                .Where(Exp.EqCaseInSensitive(column, value) & Exp.NotEq("userid", UserId) & Exp.Eq("statusid", 1)).Top(1));
            return dt.Rows.Count > 0;
        }

        /// <summary>The declarations (galmeliocrm_selfdeclaration) that meet the condition, with their month and year.</summary>
        private Task<DataTable> SelfDeclarationsAsync(SelectRequest request, Exp condition) =>
            GetDataTableAsync(request, new Select("galmeliocrm_selfdeclaration").Columns("*", "monthofdeclaration AS month",
                "extract(year from declarationdate)::int AS year").Where(condition & Exp.Eq("tenantid", request.Identity.TenantId)));

        /// <summary>The employees who are users with one of the roles (ids, comma separated).</summary>
        private static Exp WithRoles(string roleIds) =>
            Exp.InQuery(Employee.Property.EmployeeId.ToString(), new Select("unibasecmn_userroles").Columns("userid")
                .Where(Exp.In("roleid", Ids(roleIds)) & Exp.Eq("statusid", 1)));

        /// <summary>
        /// Example: "3, 7,,9" becomes 3, 7 and 9 as boxed longs, and null or an empty string gives
        /// an empty list. An entry that is not a number makes Convert.ToInt64 throw
        /// FormatException.
        /// </summary>
        private static List<object> Ids(string ids) =>
            (ids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(id => (object)Convert.ToInt64(id)).ToList();

        /// <summary>A copy of the request (identity, session, sort) with the condition added to its
        /// filter, so that the caller's request keeps its own filter.</summary>
        private static SelectRequest Narrow(SelectRequest request, Exp exp)
        {
            // FromRequest builds a new request from the caller's. The filter, sort and paging are
            // then set explicitly, so the copy matches the caller's request except for the filter.
            var narrowed = SelectRequest.FromRequest(request);
            narrowed.Filter(exp);
            // A null sort is not copied, which leaves the copy's sort as FromRequest built it.
            if (request.Sort != null) narrowed.SortBy(request.Sort);
            narrowed.SetPaging(request.Page, request.Rows);
            return narrowed;
        }

        private async Task<SelectResponse> CountLoginsAsync(SelectRequest request, bool activeOnly)
        {
            // count(*) with no grouping always yields exactly one row, even for a tenant with no
            // employees, so Rows[0][0] exists and reads 0 in that case. An employee counts only
            // when its user row has loginenabled true.
            var select = new Select("galmeliocrm_employees e").Columns("count(*)")
                .InnerJoin("unibasecmn_users u", Exp.EqColumns("u.userid", "e.employeeid"))
                .Where(Exp.Eq("u.loginenabled", true) & Exp.Eq("e.tenantid", request.Identity.TenantId));
            if (activeOnly) select.Where(Exp.Eq("e.statusid", 1));
            var dt = await GetDataTableAsync(request, select);
            // The count is placed in both Result and TotalRecords.
            var count = Convert.ToInt64(dt.Rows[0][0]);
            return new SelectResponse { Result = count, TotalRecords = count };
        }

        private async Task<SelectResponse<List<Dictionary<string, object>>>> RowsAsync(SelectRequest request, Select select)
        {
            // Each row becomes a dictionary through ToJson, and TotalRecords is the number of rows
            // read.
            var rows = (await GetDataTableAsync(request, select)).ToJson();
            return new SelectResponse<List<Dictionary<string, object>>> { Result = rows, TotalRecords = rows.Count };
        }

        private async Task<SelectResponse<Contact>> GetContactByAsync(SelectRequest srequest, Exp condition)
        {
            // The caller's filter and the condition are ANDed, so a condition built with OR, as in
            // the phone-or-e-mail lookup, stays grouped as one term.
            Exp exp = srequest.Filter();
            exp &= condition;
            return await GetSingleAsync<Contact>(Narrow(srequest, exp));
        }

        private async Task<SelectResponse<Employee>> GetEmployeeByAsync(SelectRequest srequest, Exp condition)
        {
            // This follows the contact helper above: the caller's filter is ANDed with the
            // condition and a single Employee is read from the narrowed copy.
            Exp exp = srequest.Filter();
            exp &= condition;
            return await GetSingleAsync<Employee>(Narrow(srequest, exp));
        }

        private async Task<SelectResponse<Organization>> GetOrganizationByAsync(SelectRequest srequest, Exp condition)
        {
            // The same pattern for organizations: the caller's filter is ANDed with the condition
            // before one Organization is read.
            Exp exp = srequest.Filter();
            exp &= condition;
            return await GetSingleAsync<Organization>(Narrow(srequest, exp));
        }
    }
}
