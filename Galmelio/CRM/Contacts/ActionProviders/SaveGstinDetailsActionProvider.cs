/*
 * Validates a GSTIN entered on a contact form and, if it matches, inserts it as a new row linked
 * to the contact. The public ExecuteAsync unpacks the provider object and passes it to a private
 * overload, which reads the GSTIN and contact id from the request dictionary, checks the GSTIN
 * against a regular expression, saves through the shared base repository and writes the new row's
 * key back into the same dictionary. The remaining properties describe the action to the form
 * framework: its name, key, add/edit type and the Customers app it applies to.
 */
using Galmelio.CRM.Contacts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Dynamic;
using System.Collections;
using System.Net.Mail;
using System.Net.Mime;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Requests;
using Unibase.Core;
using Galmelio.CRM.Contacts.Managers;
using System.Text.RegularExpressions;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// Action provider that validates and saves the GSTIN details of a contact
    /// </summary>
    public class SaveGstinDetailsActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        /// <summary>
        /// Controller class name
        /// </summary>
        public string ControllerClass
        {
            get
            {
                // Uses the assembly-qualified type name, which includes the assembly, as the
                // controller identifier.
                return this.GetType().AssemblyQualifiedName;
            }
        }

        /// <summary>
        /// Action name
        /// </summary>
        public string FormActionName
        {
            get { return "Gstin Details"; }
        }

        /// <summary>
        /// Action provider description
        /// </summary>
        public string Description
        {
            get { return "Save GstinDetailsActionProvider"; }
        }

        /// <summary>
        /// Unique action Id
        /// </summary>
        public Unibase.Platform.Keys.UniqueKey UniqueId
        {
            get
            {
                return Actions.SaveGstinDetails;
            }
        }


        /// <summary>
        /// Action type e.g. add, edit, refine, verify, approve, share, retract, etc.
        /// </summary>
        public int ActionType
        {
            get { return (int)FormActionTypes.AddEdit; }
        }

        /// <summary>
        /// The request object must contain "gstindetailid" and "contactid" keys; a missing key
        /// throws KeyNotFoundException and a null value throws on ToString.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, dynamic IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            var dictObj = (IDictionary<string, object>)obj;
            // Before saving, the "gstindetailid" field carries the GSTIN text itself, not a key.
            dynamic gstin = dictObj["gstindetailid"].ToString();

            //checking gstin
            string gstRegex = "^[0-9]{2}[A-Z]{5}[0-9]{4}[A-Z]{1}[1-9A-Z]{1}Z[0-9A-Z]{1}$";
            Regex gstrgx = new Regex(gstRegex);
            // The pattern is case-sensitive and anchored, so only exactly 15 characters match,
            // e.g. "22AAAAA0000A1Z5"; lowercase letters or a wrong fourteenth character fail.
            if (gstrgx.IsMatch(gstin))
            {
                dynamic dicVal = new Dictionary<string, object>();
                // Id 0 with IsNewEntity and IsIdentity makes this an insert whose key the database
                // generates.
                var entityOptions = new EntityOptions { Id = 0, IsIdentity = true, IsNewEntity = true, TableName = "galmeliocrm_gstindetails", PkColumn = "gstindetailid", IsExcludeFromAudit = false, UserColumns = null };
                dicVal.Add("gstinno", gstin);
                // A non-numeric contactid throws FormatException here, after validation has
                // passed.
                dicVal.Add("contactid", Convert.ToInt64(dictObj["contactid"].ToString()));
                var res = await Unibase.Platform.Managers.BaseManager._repository.SaveAsync(request, entityOptions, dicVal);
                // Replaces the GSTIN text with the generated key, so the returned form object
                // refers to the saved row.
                dictObj["gstindetailid"] = res.Result["_Id"];
                FormActionResponse data = new FormActionResponse();
                data.Obj = dictObj as System.Dynamic.ExpandoObject;
                // PkValue is the caller's default key, not the id of the new GSTIN row.
                data.PkValue = defaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", data);
            }
            else
            {
                // Nothing is saved when the pattern does not match.
                return ActionResponse<FormActionResponse>.CreateErrorResponse("error", "Please Enter Valid GST No.");
            }
        }
        /// <summary>
        /// Action Provider execution task
        /// </summary>
        /// <param name="request">Request Object</param>
        /// <param name="providerObject">Form data and parameters of the operation</param>
        /// <returns>Result of the operation</returns>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);

        }

        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps
        {
            get
            {
                return new List<Unibase.Platform.Keys.UniqueKey>()
                {
                    Actions.Customers
                };
            }
        }
    }
}
