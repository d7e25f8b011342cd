/*
 * Checks and adjusts an employee form submission before it is saved, working on the submitted
 * ExpandoObject through its dictionary view. The main ExecuteAsync returns an error response at
 * the first failed check: mobile number, OTP, designation, manager, self-assigned manager,
 * duplicate name, birth versus join date, and duplicate address names. If every check passes, it
 * rewrites fields in place. For an existing employee it also carries over the stored address id,
 * records the previous manager and inserts any default roles of the designation that the user
 * lacks. The second ExecuteAsync unpacks a provider object and calls the first, and the changed
 * object is returned in a success response.
 */
using Galmelio.CRM.Places.Infos;
using Galmelio.CRM.Contacts.Managers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System.Dynamic;
using Unibase.Dependency;
using Newtonsoft.Json;
using Galmelio.CRM.Contacts.Infos;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// Form action provider registered under the EmployeeValidatePreAction key; all of its logic
    /// runs inside ExecuteAsync.
    /// </summary>
    class EmployeeValidtePreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
       

        #region Action Providers

        /// <summary>
        /// Identifies the provider by the full assembly-qualified name of its runtime type.
        /// </summary>
        public string ControllerClass { get { return this.GetType().AssemblyQualifiedName; } }

       
        public string FormActionName { get { return "EmployeeValidatePreAction"; } }

        public string Description { get { return "Employee Validate Pre Action"; } }

        public UniqueKey UniqueId
        {
            get { return Actions.EmployeeValidatePreAction; }
        }

        public int ActionType
        {
            get { return 1; }
        }

        /// <summary>
        /// Changes obj in place and returns that same object as the response Obj. The keys
        /// emailaddress, phonenumber, employeeid, firstname, dob and joindate are read without a
        /// ContainsKey check, so a payload missing any of them throws KeyNotFoundException. An
        /// employeeid of 0 marks a new employee.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            ExpandoObject expandoObject = obj;
            IDictionary<string, object> requestObject = (IDictionary<string, object>)expandoObject;
            IDbContext db = DependencyConfig.Resolve<IDbContext>();
            SelectRequest selectRequest = SelectRequest.FromRequest(request);

            // Only an empty web URL is handled here: urlnameid is zeroed so no url name id goes
            // with a blank URL.
            if (requestObject.ContainsKey("weburl"))
            {

                if (requestObject["weburl"].ToString() == "")
                {
                    requestObject["urlnameid"] = 0;
                }
            }
            string email;
            email = requestObject["emailaddress"].ToString();

            // A blank email address also zeroes the email contact and email name ids.
            if (email == null || email =="")
            {
                requestObject["emails_contactid"] = 0;
                requestObject["emailnameid"] = 0;
            }
            // Mobile number is mandatory. This error uses an empty code, while most later errors
            // use code "1".
            if (string.IsNullOrEmpty(requestObject["phonenumber"].ToString()))
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Mobile Number should mandatory.");
            }
            // Runs only when both keys are present. A non-empty otp paired with isverified "False"
            // is rejected. Convert.ToBoolean accepts only "True" or "False" text, in any case, and
            // throws FormatException for anything else.
            if (requestObject.ContainsKey("otp") && requestObject.ContainsKey("isverified"))
            {
                if (!string.IsNullOrEmpty(requestObject["otp"].ToString()) && !Convert.ToBoolean(requestObject["isverified"].ToString()))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Otp Not Verified ", null);
                }
            }


            // Designation and manager are required only when the form sends those keys; a present
            // but empty value is rejected.
            if (requestObject.ContainsKey("designationid"))
            {
                if (string.IsNullOrEmpty(requestObject["designationid"].ToString()))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Designation is required", null);
                }
            }
            if (requestObject.ContainsKey("managerid"))
            {
                if (string.IsNullOrEmpty(requestObject["managerid"].ToString()))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Manager is required", null);
                }
            }
            IContactManager contactManager = DependencyConfig.Resolve<IContactManager>();

            // A missing managerid counts as 0, and the self-manager check below is skipped
            // whenever either id is 0.
            long ManagerUserId = requestObject.ContainsKey("managerid") ? Convert.ToInt64(requestObject["managerid"].ToString()) : 0;
            long EmployeeUserId = Convert.ToInt64(requestObject["employeeid"].ToString());
            if (EmployeeUserId != 0 && ManagerUserId != 0)
            {
                if (EmployeeUserId == ManagerUserId)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "can't assign same user as manager.", null);
                }
            }

            // Validation for Name Aleady Exists
           
            string n1 = "", n2 = "", employeename = "";
            // Builds the full name used for the duplicate lookup. For example, firstname "First"
            // and lastname "Last" give "First Last", and without a lastname key the name is just
            // the first name. Trim removes a trailing space when lastname is empty.
            if (requestObject.ContainsKey("lastname"))
            {

                 n1 = requestObject["firstname"].ToString();
                n2 = requestObject["lastname"].ToString();
                employeename = n1 + " " + n2;

            }
            else
            {
                n1 = requestObject["firstname"].ToString();
                employeename = n1;

            }
            // The lookup returns a wrapper whose Result is null when no employee has that name.
            var emp = await contactManager.GetEmployeeByNameAsync(selectRequest, employeename.Trim());
            var existcontact = emp ;
            // A new employee (id 0) whose name matches an existing employee is rejected.
            if (EmployeeUserId == 0 && existcontact.Result != null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", string.Format("{0}" + "  " + "{1}" + " Already Exist.", n1, n2), null);

            }
            // For an existing employee with a name match, the employee's own record is reloaded.
            // The save is rejected if the submitted first name differs from the stored one, or if
            // the submitted last name differs while the stored last name is not null.
            if (EmployeeUserId != 0 && existcontact.Result != null)
            {            
                 emp = await contactManager.GetEmployeeAsync(selectRequest, EmployeeUserId);
                var empname = emp ;

                if (n1 != empname.Result.FirstName || (n2 != empname.Result.LastName && empname.Result.LastName != null))
                {
                 
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", string.Format("{0}" + "  " + "{1}" + " Already Exist.", n1, n2), null);
                }

            }

            string dateofbirth = requestObject["dob"].ToString();
            string dateofjoin = requestObject["joindate"].ToString();
            // The strings "1901/01/01" and "0001/01/01" serve as unset markers, and the comparison
            // is skipped only when both dates hold the same marker. For example, dob "1901/01/01"
            // with joindate "1901/01/01" skips it, while dob "2000/05/01" with joindate
            // "0001/01/01" enters it.
            if ((dateofbirth != "1901/01/01" || dateofjoin != "1901/01/01") && (dateofjoin != "0001/01/01" || dateofbirth != "0001/01/01"))
            {
                // Empty strings and the "01-01-1901 00:00:00" join text are excluded before
                // parsing. Convert.ToDateTime parses with the current culture and throws on text
                // it cannot read.
                if (dateofbirth != "" && dateofjoin != "" && dateofjoin != "01-01-1901 00:00:00")
                {
                    // The date of birth must be strictly earlier than the join date, so equal
                    // dates are rejected as well.
                    if (Convert.ToDateTime(dateofbirth) > Convert.ToDateTime(dateofjoin))
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Date of Birth cannot be greater than Date of Join");
                    }
                    else if (Convert.ToDateTime(dateofbirth) == Convert.ToDateTime(dateofjoin))
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Date of Birth cannot be equal to Date of Join");
                    }

                }
            }
            //validation for Duplicate Address Name
            string Addressvalues = "";
            if(requestObject.ContainsKey("Address"))
            {
                Addressvalues = requestObject["Address"].ToString();

            }
            if (Addressvalues != "")
            {
                var searchaddress = new List<Address>();
                searchaddress = JsonConvert.DeserializeObject<List<Address>>(Addressvalues);
                // Address names are grouped case-insensitively: "Home" and "home" form one group
                // of two, which rejects the save.
                List<List<Address>> duplicateAddressname = (from u in searchaddress group u by u.AddressName.ToLower() into grp select grp.ToList()).ToList();               
                for (int i = 0; i < duplicateAddressname.Count; i++)                 
                {
                    if (duplicateAddressname[i].Count > 1)
                    {
                        // duplicate name                    
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Address Name Already exists ", null);
                    }
                }
            }
                 

           
            // When an existing employee arrives with contactid 0, the employee id is copied into
            // contactid and contactemailid defaults to 0. The contactid key must be present
            // whenever employeeid is.
            if (requestObject.ContainsKey("employeeid")) {
                long employeeid = Convert.ToInt64(requestObject["employeeid"].ToString());
                long contactid = Convert.ToInt64(requestObject["contactid"].ToString());
                if (employeeid != 0 && contactid == 0) {
                    requestObject["contactid"] = Convert.ToInt64(requestObject["employeeid"]);
                    if (!requestObject.ContainsKey("contactemailid"))
                    { 
                    requestObject.Add("contactemailid", 0);
                    }
                
                }
            }

            #region ContactAddressAdd
            // Everything from here down applies only to existing employees.
            long userId = Convert.ToInt64(requestObject["employeeid"].ToString());
            if (userId != 0)
            {
                var emp1 = await contactManager.GetEmployeeAsync(selectRequest, userId);
                var empdetails = emp1;
                // A non-zero stored manager is passed along in the returned object as
                // oldManagerUserId.
                if (empdetails.Result.ManagerId != 0)
                {
                    requestObject.Add("oldManagerUserId", empdetails.Result.ManagerId);
                }

                if (requestObject.ContainsKey("Address"))
                {
                    if (requestObject["Address"].ToString() != "")
                    {
                        // The address JSON is parsed again with System.Text.Json, and only the
                        // first element is kept as a dictionary. If three addresses are submitted,
                        // the rewritten Address holds one.
                        List<object> jsonlist = System.Text.Json.JsonSerializer.Deserialize(requestObject["Address"].ToString(), typeof(List<Object>)) as List<object>;
                        var expando = jsonlist.Count > 0 ? (ExpandoObject)System.Text.Json.JsonSerializer.Deserialize(jsonlist[0].ToString(), typeof(ExpandoObject)) : null;
                        var dictionary = (IDictionary<string, object>)expando;
                        var newlist = new List<IDictionary<string, object>>();

                        if (jsonlist.Count > 0)
                        {
                            long contactid1 = Convert.ToInt64(requestObject["employeeid"].ToString());

                            // Clears any earlier filter on the shared selectRequest before setting
                            // the contact filter, because the same request object is reused for
                            // each query below.
                            selectRequest.Filter(null);
                            Exp filter = Exp.Eq("contactid", contactid1);
                            List<Parameter> param = new List<Parameter>();
                            Parameter param1 = new Parameter("@contactid", contactid1);
                            param.Add(param1);
                            selectRequest.Filter(filter);
                            Select query = new Select("galmeliocrm_contactaddress").Columns(new string[] { "contactaddressid" }).Where(filter);
                            string sql = query.ToString();
                            // ExecuteScalarAsync yields the first column of the first row, or null
                            // when the contact has no address row. The parameter list supplies
                            // @contactid for the query.
                            var result = db.ExecuteScalarAsync<object>(GetConnection(selectRequest), sql, InstructionType.Sql, param);

                            var a = await result;
                            if (a != null)
                            {
                                // Copies the stored address id onto the submitted address, so the
                                // existing row is referenced rather than a second one being added.
                                dictionary["contactaddressid"] = a.ToString();
                            }

                            newlist.Add(dictionary);
                            requestObject["Address"] = System.Text.Json.JsonSerializer.Serialize(newlist);
                        }

                    }
                }

                //Default Role Add 

                string defaultrole = "";
                if (userId != 0)
                {
                    // A missing designationid queries designation 0.
                    long designation = requestObject.ContainsKey("designationid") ? Convert.ToInt64(requestObject["designationid"].ToString()) : 0;
                    selectRequest.Filter(null);
                    Exp filter = Exp.Eq("designationid", designation);
                    selectRequest.Filter(filter);

                    Select query = new Select("galmeliocrm_designations").Columns(new string[] { "defaultroles" }).Where(filter);
                    string sql = query.ToString();

                    var result = db.ExecuteScalarAsync<object>(GetConnection(selectRequest), sql, InstructionType.Sql, query.GetParameters(SqlDialect.Default()));

                    var a = await result;
                    // defaultroles holds role ids separated by '|'. A null result, an empty string
                    // or "0" means no default roles.
                    defaultrole = (string)a;

                    if (!(string.IsNullOrEmpty(defaultrole)) && defaultrole != "0")
                    {
                        // Each non-empty segment is one role id; for example, "3|7|" yields roles
                        // 3 and 7 and skips the trailing empty segment.
                        var split = defaultrole.Split('|');
                        for (int i = 0; i < split.Length; i++)                 
                        {
                            if (!string.IsNullOrEmpty(defaultrole.Split('|')[i]))
                            {
                                selectRequest.Filter(null);
                                dynamic lstRole = new Dictionary<string, object>();
                                Exp filter1 = Exp.Eq("userid", userId);
                                filter1 &= Exp.Eq("roleid", Convert.ToInt64(defaultrole.Split('|')[i]));
                                selectRequest.Filter(filter1);

                                // Looks for an existing user-role row for this user and role. A
                                // new row is inserted only when none is found, so repeated saves
                                // do not duplicate roles.
                                Select query1 = new Select("unibasepermissions_userroles").AllColumns().Where(filter1);
                                string sql1 = query1.ToString();
                                var result1 = db.ExecuteScalarAsync<object>(GetConnection(selectRequest), sql1, InstructionType.Sql, query1.GetParameters(SqlDialect.Default()));
                                var a1 = await result1;

                                if (a1 == null)
                                {

                                    bool _isNewEntity = true;
                                    // Options for inserting a new row into the user-role table,
                                    // with userroleid as its identity key.
                                    EntityOptions _opts = new EntityOptions
                                    {
                                        Id = 0,
                                        IsIdentity = true,
                                        IsNewEntity = _isNewEntity,
                                        TableName = "unibasepermissions_userroles",
                                        PkColumn = "userroleid",
                                        IsExcludeFromAudit = false
                                    };

                                    // The inserted role row is marked as not system-generated,
                                    // with statusid 0. The __Id and __IsNewEntity entries mark it
                                    // as new for the save.
                                    lstRole.Add("roleid", Convert.ToInt64(defaultrole.Split('|')[i]));
                                    lstRole.Add("userid", userId);
                                    lstRole.Add("issysgenerated", false);
                                    lstRole.Add("__Id", 0);
                                    lstRole.Add("__IsNewEntity", _isNewEntity);
                                    lstRole.Add("statusid", 0);

                                    var result2 = await _repository.SaveAsync(request, _opts, lstRole);
                                }
                            }
                        }
                    }     
                }
            }
            #endregion 
            FormActionResponse _response = new FormActionResponse();
            _response.Obj = requestObject as ExpandoObject;
            // The primary key passed in is returned unchanged.
            _response.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", _response);

        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Unpacks the provider object and forwards its fields to the main overload.
            return await ExecuteAsync(request, providerObject.IdValue,
            providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // This action applies only to the Branch app key.
                return new List<UniqueKey> { Actions.Branch };
            }
        }
        #endregion
    }
   
}
