/*
 * Validates the EPF details of a statutory component form before it is saved, and rejects the
 * request with an error response when a check fails. When the submitted "pfenabled" flag is true,
 * it reads the account number, UAN and employee id from the request dictionary. It links the
 * submission to that employee's existing row, then checks the UAN length and the account number's
 * length and format. It then scans every stored row for another employee already using either
 * value. Otherwise it returns the request object unchanged, together with the default primary key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    /// <summary>
    /// Registered as a form action; the properties below only describe and identify the provider,
    /// and ExecuteAsync holds all the logic.
    /// </summary>
    internal class StatutoryComponentEPFActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        public string ControllerClass
        {
            get { return this.GetType().AssemblyQualifiedName; }
        }
        public string FormActionName
        {
            get { return "statutorycomponentEPF ActionProvider"; }
        }


        public string Description
        {
            get { return "statutorycomponentEPFActionProvider"; }
        }
        public UniqueKey UniqueId
        {
            get { return Resources.Actions.StatutoryComponent; }
        }

        public int ActionType
        {
            get { return 1; }
        }

        public List<UniqueKey> AppliedApps
        {
            // A new empty list is returned on every read.
            get { return new List<UniqueKey>(); }
        }


        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object id = providerObject.IdValue;
            dynamic obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long DefaultPKValue = providerObject.DefaultPKValue;

            var selRequest = SelectRequest.FromRequest(request);
            // The request object is treated as a string-keyed dictionary, so fields are read and
            // written by their column names.
            var model = obj as IDictionary<string, object>;

            // The flag is read through its string form and must parse as "True" or "False"
            // (case-insensitive); any other text makes Convert.ToBoolean throw.
            bool pfEnabled = Convert.ToBoolean(model["pfenabled"].ToString());

            if (pfEnabled == true)
            {
                string pfAccountNumber = model["pfaccountnumber"].ToString();
                long uanNumber = Convert.ToInt64(model["uannumber"].ToString());
                long employeeId = Convert.ToInt64(model["employeeid"].ToString());

                var employeeSelect = new Select().AllColumns().From("galmeliohrms_statutorycomponents").Where("employeeid", employeeId);
                var employeeParameters = new List<Parameter>();
                employeeParameters.Add(new Parameter("employeeid", employeeId));
                DataTable employeeTable = await GetDataTableAsync(selRequest, employeeSelect, employeeParameters);

                if (employeeTable.Rows.Count > 0)
                {
                    // Copying the stored id into the model makes a later save of this object
                    // target the employee's existing statutory component row instead of a new one.
                    model["statutorycomponentid"] = employeeTable.Rows[0]["statutorycomponentid"];
                }

                // Only the digit count is checked here, through the number's decimal string; for
                // example, 1234567890123 has 13 digits and is rejected.
                if (Convert.ToString(uanNumber).Length > 12) {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("101", "UAN Number should contain 12 digits");
                }
                if (pfEnabled == true && !string.IsNullOrEmpty(pfAccountNumber))
                {
                    // The pattern below allows at most 2+3+7+3+8 = 23 letters and digits plus four
                    // optional separators, so requiring 27 characters means all four separators
                    // must be present.
                    if (Convert.ToString(pfAccountNumber).Length != 27)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("101", "Please Enter Valid EPF Number");
                    }
                }

                string pfPattern = @"^[A-Z]{2}[s/]?[A-Z]{3}[s/]?[0-9]{7}[s/]?[0-9]{3}[s/]?[0-9]{8}$";

                // An empty account number is matched too, but the result is only used when the
                // number is non-empty.
                var isValidPfAccount = Regex.IsMatch(pfAccountNumber, pfPattern);
                if (pfEnabled == true && !string.IsNullOrEmpty(pfAccountNumber))
                {
                    if (Convert.ToBoolean(isValidPfAccount) == false)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("101", "Please Enter Valid EPF Number");
                    }
                }

                var select = new Select().AllColumns().From("galmeliohrms_statutorycomponents");
                var parameters = new List<Parameter>();
                DataTable dt = await GetDataTableAsync(selRequest, select, parameters);

                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // The employee's own rows are skipped so that resubmitting their current
                        // values is not reported as a duplicate.
                        if (Convert.ToString(dt.Rows[i]["employeeid"]) == Convert.ToString(employeeId))
                        {
                            continue;
                        }
                        string pfAccount = dt.Rows[i]["pfaccountnumber"].ToString();
                        long uan = Convert.ToInt64(dt.Rows[i]["uannumber"]);

                        // The combined case is tested first so it gets its own message, and the
                        // first conflicting row ends the scan.
                        if (pfAccount == pfAccountNumber && uan == uanNumber)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("101", "PFAccountNumber And UANNumber Already Exists");
                        }
                        else if (pfAccount == pfAccountNumber)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("101", "PFAccountNumber Already Exists");
                        }
                        else if (uan == uanNumber)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("101", "UANNumber Already Exists");
                        }
                    }
                }
            }


            FormActionResponse response = new FormActionResponse();
            response.Obj = ((IDictionary<string, object>)model) as ExpandoObject;
            // The default primary key is returned, not the statutorycomponentid copied into the
            // model.
            response.PkValue = DefaultPKValue;


            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", response);
        }
    }
}
