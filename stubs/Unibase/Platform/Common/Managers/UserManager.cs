using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Security.Principal;

namespace Unibase.Platform.Common.Managers
{
    /// <summary>Stand-in (Unibase platform): users and sessions.</summary>
    public class UserManager : BaseManager, IUserManager
    {
        /// <summary>The user of the phone number or of the e-mail address (either matching); null when none.</summary>
        public Task<SelectResponse<Infos.UserDetails>> GetUserByPhoneorMailAsync(SelectRequest request, string phoneNumber, string emailAddress) =>
            GetUserDetailsAsync(request, Unibase.Data.Expressions.Exp.Eq("phonenumber", phoneNumber ?? "") | Unibase.Data.Expressions.Exp.EqCaseInSensitive("emailaddress", emailAddress ?? ""));

        /// <summary>The user of the e-mail address; null when none.</summary>
        public Task<SelectResponse<Infos.UserDetails>> GetUserByEmailAsync(SelectRequest request, string emailAddress) =>
            GetUserDetailsAsync(request, Unibase.Data.Expressions.Exp.EqCaseInSensitive("emailaddress", emailAddress ?? ""));

        private async Task<SelectResponse<Infos.UserDetails>> GetUserDetailsAsync(SelectRequest request, Unibase.Data.Expressions.Exp where)
        {
            var dt = await GetDataTableAsync(request, new Unibase.Data.Sql.Select("unibasecmn_users").Where(where));
            if (dt.Rows.Count == 0) return new SelectResponse<Infos.UserDetails> { Result = null };
            var row = dt.Rows[0];
            string Text(string c) => dt.Columns.Contains(c) && row[c] != System.DBNull.Value ? System.Convert.ToString(row[c]) : null;
            long Long(string c) => dt.Columns.Contains(c) && row[c] != System.DBNull.Value ? System.Convert.ToInt64(row[c]) : 0;
            return new SelectResponse<Infos.UserDetails>
            {
                Result = new Infos.UserDetails
                {
                    UserId = Long("userid"), UnibaseId = Text("unibaseid"), UserName = Text("username"), EmailAddress = Text("emailaddress"),
                    PhoneNumber = Text("phonenumber"), PrimaryTenantId = Long("defaulttenantid")
                },
                TotalRecords = dt.Rows.Count
            };
        }

        /// <summary>Stores the encrypted one-time password, issued now; the new row's id comes back as PkValue.</summary>
        public async Task<ActionResponse<Requests.Otp>> SaveUserOtpAsync(ActionRequest request, Requests.Otp otp)
        {
            var saved = await _repository.SaveAsync(request, new EntityOptions { TableName = "unibasecmn_userotps", PkColumn = "otpid", Id = otp.OtpId, IsNewEntity = otp.OtpId == 0, IsIdentity = true },
                new System.Collections.Generic.Dictionary<string, object> { { "encrytedotp", otp.EncrytedOtp }, { "otpvalidatedate", System.DateTime.UtcNow } });
            if (saved.Status != ResponseStatus.Success) return ActionResponse<Requests.Otp>.CreateErrorResponse(saved.Code, saved.Message);
            if (otp.OtpId == 0) otp.OtpId = System.Convert.ToInt64(saved.PkValue);
            return ActionResponse<Requests.Otp>.CreateSuccessResponse("Saved", otp);
        }

        /// <summary>The one-time password row; null when none.</summary>
        public async Task<SelectResponse<Requests.Otp>> GetOtpAsync(SelectRequest request, long otpId)
        {
            var dt = await GetDataTableAsync(request, new Unibase.Data.Sql.Select("unibasecmn_userotps").Where(Unibase.Data.Expressions.Exp.Eq("otpid", otpId)));
            if (dt.Rows.Count == 0) return new SelectResponse<Requests.Otp> { Result = null };
            var row = dt.Rows[0];
            return new SelectResponse<Requests.Otp>
            {
                Result = new Requests.Otp { OtpId = otpId, EncrytedOtp = System.Convert.ToString(row["encrytedotp"]), OtpValidateDate = System.Convert.ToDateTime(row["otpvalidatedate"]) },
                TotalRecords = 1
            };
        }
        /// <summary>Builds the session's identity again (as at sign-in, so the user's financial year is read anew and
        /// OnIdentityCreated runs), under the same session id; null for an unknown session.</summary>
        public Task<AppIdentity> ReGenerateIdentityAsync(string sessionId)
        {
            var old = IdentityRegistry.GetIdentityBySessionId(sessionId);
            if (old == null) return Task.FromResult<AppIdentity>(null);
            var identity = new AppIdentity
            {
                UserId = old.UserId, TenantId = old.TenantId, Name = old.Name, SessionId = old.SessionId,
                IsAdmin = old.IsAdmin, SecDataEnabled = old.SecDataEnabled, Latd = old.Latd, LgId = old.LgId
            };
            if (identity.UserId != 0) AppIdentity.AddPartitionSettings(identity);
            AppIdentity.Raise(identity);
            IdentityRegistry.Register(identity);
            return Task.FromResult(identity);
        }
    
        /// <summary>The user's sign-in e-mail becomes the given one.</summary>
        public Task<ActionResponse> ChangeUserEmailLoginAsync(ActionRequest request, string unibaseId, string emailAddress) =>
            UpdateUserAsync(request, unibaseId, "emailaddress", emailAddress);

        /// <summary>The user's sign-in phone number becomes the given one.</summary>
        public Task<ActionResponse> ChangeUserPhoneNumberLoginAsync(ActionRequest request, string unibaseId, string phoneNumber) =>
            UpdateUserAsync(request, unibaseId, "phonenumber", phoneNumber);

        /// <summary>A column of the user of that unibase id; no id (a contact's or employee's user without one) names no user: none is changed.</summary>
        internal Task<ActionResponse> UpdateUserAsync(ActionRequest request, string unibaseId, string column, object value) =>
            string.IsNullOrEmpty(unibaseId) ? Task.FromResult(ActionResponse.CreateSuccessResponse("Executed", 0))
                : _repository.ExecuteAsync(request, new Unibase.Data.Sql.Update("unibasecmn_users").Value(column, value).Where("unibaseid", unibaseId));

        /// <summary>Marks the user deleted (statusid 2); the row stays for the records that name it.</summary>
        public Task<ActionResponse> DeleteUserAsync(ActionRequest request, string unibaseId) =>
            UpdateUserAsync(request, unibaseId, "statusid", 2);

        /// <summary>Locks the user out of signing in.</summary>
        public Task<ActionResponse> EnableUserLockAsync(ActionRequest request, string unibaseId) =>
            UpdateUserAsync(request, unibaseId, "islocked", true);

        /// <summary>An admin identity of the tenant (as the platform signs in its system user there).</summary>
        public Task<AppIdentity> GenerateAdminAuthenticationAsync(long tenantId)
        {
            var identity = AppIdentity.Create(0, tenantId, "admin");
            identity.IsAdmin = true;
            return Task.FromResult(identity);
        }

        /// <summary>The user of that unibase id.</summary>
        public Task<SelectResponse<Membership.Infos.User>> GetUserAsync(SelectRequest request, string unibaseId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Unibase.Data.Expressions.Exp.Eq("unibaseid", unibaseId));
            return GetSingleAsync<Membership.Infos.User>(srequest);
        }

        public async Task<AppIdentity> GenerateSessionAsync(string unibaseId, long tenantId)
        {
            var dt = await GetDataTableAsync(new SelectRequest(AppIdentity.Create(0, tenantId, "system")),
                new Unibase.Data.Sql.Select("unibasecmn_users").Where(Unibase.Data.Expressions.Exp.Eq("unibaseid", unibaseId)));
            if (dt.Rows.Count == 0) return null;
            var user = RowMapper.Map<Membership.Infos.User>(dt.Rows[0]);
            var identity = AppIdentity.Create(user.UserId, tenantId, user.UserName);
            identity.UnibaseId = unibaseId;
            return identity;
        }

        /// <summary>Registers the user (a new unibasecmn_users row).</summary>
        public Task<ActionResponse> SaveUserAsync(ActionRequest request, Requests.User user)
        {
            var values = new System.Collections.Generic.Dictionary<string, object>
            {
                ["username"] = user.UserName, ["phonenumber"] = user.ContactNumber ?? user.PhoneNumber, ["emailaddress"] = user.Email,
                ["unibaseid"] = user.UnibaseId, ["defaulttenantid"] = user.DefaultTenantId
            };
            return _repository.SaveAsync(request, new EntityOptions { TableName = "unibasecmn_users", PkColumn = "userid", IsNewEntity = true, IsIdentity = true }, values);
        }
    }
}
