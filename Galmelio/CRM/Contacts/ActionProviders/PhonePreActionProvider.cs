using Galmelio.CRM.Common.Enums;
using System;
using System.Collections.Generic;
using System.Dynamic;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using System.Threading.Tasks;
using Unibase.Data.Enums;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Dependency;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// Pre-save check on a contact's phone: primary and mobile numbers must be verified, except for
    /// contacts whose organization is a customer.
    /// </summary>
    public class PhonePreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
            => this.GetType().AssemblyQualifiedName;

        public string FormActionName
            => "PhoneOTPActionprovider";

        public string Description
            => "PhoneOTP ActionProvider";

        public Unibase.Platform.Keys.UniqueKey UniqueId
            => Actions.PhoneOTPActionprovider;

        public int ActionType
            => (int)ActionProviderType.PreSaveExecution;

        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            var dictObj = (IDictionary<string, object>)obj;
            SelectRequest srequest = SelectRequest.FromRequest(request);

            IOrganizationManager _organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
            int _phoneTypeId = 0;

            // The contact id is matched against organizationid, so it must be present and numeric
            // or this throws before any check.
            long _contactId = Convert.ToInt64(dictObj["contactid"].ToString());
            var _selectQ = new Unibase.Data.Sql.Select("galmeliocrm_organizations")
           .Columns("organizationtypeid")
           .Where(Unibase.Data.Expressions.Exp.Eq("organizationid", _contactId));
            var OrganizationTypeId = await _dbContext.ExecuteScalarAsync<long>(
             GetConnectionAsync(srequest),
             _selectQ.ToString(),
             InstructionType.Sql,
             _selectQ.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));

            // Customers skip phone verification entirely, and the submitted values go back
            // unchanged.
            if (OrganizationTypeId == (int)OrganizationTypeName.Customer)
            {
                var Returnresponse1 = new FormActionResponse();
                Returnresponse1.Obj = dictObj as ExpandoObject;
                Returnresponse1.PkValue = defaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse1);
                
            }

            // Without a phonetype key the type stays 0, and Convert.ToInt16 throws on text outside
            // the short range.
            if (dictObj.ContainsKey("phonetype"))
                _phoneTypeId = Convert.ToInt16(dictObj["phonetype"].ToString());

            // Verification is enforced only when both otp and isverified are submitted; a request
            // lacking either passes.
            if (dictObj.ContainsKey("otp") && dictObj.ContainsKey("isverified"))
            {
                if (_phoneTypeId == (int)PhoneTypeName.Primary || _phoneTypeId == (int)PhoneTypeName.Mobile)
                {
                    await Task.Delay(0);
                    // isverified must read as True or False, in any letter case; other text throws
                    // a FormatException.
                    if (!Convert.ToBoolean(dictObj["isverified"].ToString()))
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Verify Mobile Number.");
                    }
                }
            }

            var Returnresponse = new FormActionResponse();
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
            
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        public List<UniqueKey> AppliedApps
            => new List<UniqueKey> { Actions.PhoneOTPActionprovider };
    }
}
