/*
 * Checks a submitted visitor form before saving and rejects it when its mobile number or email
 * already exists in the visitor number or visitor email tables. It reads the submitted fields from
 * the form's dynamic request object and runs one parameterized select per table through the base
 * provider's GetDataTableAsync. Any matching row id is copied back into that object. A mobile
 * match is reported ahead of an email match; with neither, the object and default primary key come
 * back as a success.
 */
using Galmelio.CRM.Visitors.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Forms.Providers;
using System.Dynamic;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data;
using Unibase.Platform.Keys;

namespace Galmelio.CRM.Visitors.ActionProviders
{
    public class Visitorphoneverifypreaction : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.CRM.Visitors.ActionProviders.Visitorphoneverifypreaction";

        public string FormActionName => "VisitorPhonenumberVerify";

        public string Description => "Visitor Phonenumber Verify";

        public UniqueKey UniqueId => Actions.VisitorPhonenumberVerify;

        public int ActionType => (int)PlatformFormActionTypeEnum.PreFormAction;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(Unibase.Platform.Data.ActionRequest request, FormActionProviderObject providerObject)
        {
            var visitornumberidAsDefaultPkValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            SelectRequest Request = SelectRequest.FromRequest(request);
            // The cast unboxes directly, so DefaultPKValue must hold a boxed long; a boxed int
            // would throw here.
            long defaultPK = (long)providerObject.DefaultPKValue;

            IVisitorManager _visitorManager = DependencyConfig.Resolve<IVisitorManager>();
            // Each key read below must be present in the submitted object, and its value non-null,
            // or the indexer or ToString throws.
            var now = ((IDictionary<String, dynamic>)obj);
            var typeofvisitor = Convert.ChangeType(now["typeofvisitor"].ToString(), typeof(string));
            var mobilenumber = Convert.ChangeType(now["mobilenumber1"].ToString(), typeof(string));
            var emailid = Convert.ChangeType(now["emailid_new"].ToString(), typeof(string));
            var sl = new Select("galmeliocrm_visitornumbers").AllColumns().Where("mobilenumber", mobilenumber);
            List<Parameter> vm = new List<Parameter>();
            vm.Add(new Parameter("@mobilenumber", mobilenumber));
            var mobilecheck = await this.GetDataTableAsync(Request, sl, vm);
            if (mobilecheck != null)
            {
                // With duplicate rows for one number, only the first returned row's id is copied.
                if((mobilecheck.Rows.Count)>0)
                now["visitornumberid"] = Convert.ToInt64(mobilecheck.Rows[0]["visitornumberid"]);
            }

            var cl = new Select("galmeliocrm_visitoremails").AllColumns().Where("emailid", emailid);
            List<Parameter> cm = new List<Parameter>();
            cm.Add(new Parameter("@emailid", emailid));
            var emailcheck = await this.GetDataTableAsync(Request, cl, cm);
            if (emailcheck != null)
            {
                if ((emailcheck.Rows.Count) > 0)
                    now["visitoremailid"] = Convert.ToInt64(emailcheck.Rows[0]["visitoremailid"]);
            }

            // Mobile is checked first, so a submission matching both tables gets only the mobile
            // error, with the same code "1".
            if ((mobilecheck.Rows.Count) > 0)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Mobile Number Already Exists");
            }
            else if ((emailcheck.Rows.Count) > 0)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Email already Exists");
            }
            else
            {
                var formActionResponse = new FormActionResponse();
                // Neither lookup matched on this branch, so no id fields were written and the
                // object returns as submitted.
                formActionResponse.Obj = now as ExpandoObject;
                formActionResponse.PkValue = defaultPK;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formActionResponse);
            }
        }
        /// <summary>
        /// Builds a new one-item list on each access, holding only this action's key.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Actions.VisitorPhonenumberVerify };
            }
        }
    }
}
