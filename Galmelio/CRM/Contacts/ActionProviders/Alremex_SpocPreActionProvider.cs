/*
 * Prepares a contact form's data before a customer is created from it. The public ExecuteAsync
 * unpacks the provider object and hands the id, request object and default key to the private
 * overload. That overload reads the contact's location and generates and advances a
 * customer-number series and a balance-statement series. It then merges those numbers, the first
 * phone and email, the default manager's user id, the name fields and a serialized customer-info
 * JSON into the ExpandoObject. Each merge serializes a small expando and passes it with the
 * current object to ToExpando, and the result replaces obj, so later steps read what earlier ones
 * added. Any exception becomes a failed response.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Data.Helpers;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Membership.Entities;
using Unibase.Platform.Membership.Helpers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class Alremex_SpocPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public override bool isOptional => true;
        /// <summary>
        /// Uses the runtime type, so a subclass reports its own assembly-qualified name rather than
        /// this class's.
        /// </summary>
        public string ControllerClass => this.GetType().AssemblyQualifiedName;

        public string FormActionName
        {
            get
            {
                return "SpocPre_Customer";
            }
        }
        public string Description
        {
            get
            {
                return "Alremex_Spoc PreActionProvider";
            }
        }

        /// <summary>
        /// UniqueId returns AlremexCustomerCreation, while AppliedApps returns Customers; these are
        /// two different keys.
        /// </summary>
        public UniqueKey UniqueId
        {
            get
            {
                return Actions.AlremexCustomerCreation;
            }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns Ok with obj enriched only as far as the flow got. If either series generation
        /// fails, at most locationid is merged. If the current user has no default manager, the
        /// result stops after the numbers, phone and email.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            var res = new ActionResponse<FormActionResponse>();
            try
            {

                // Reused as a scratch dictionary for each batch of fields merged into obj.
                IDictionary<string, object> imp_data = new ExpandoObject();

                IContactManager conMgr = Factory.Resolve<IContactManager>();
                Select select = new Select();
                select = select.From("galmeliocrm_contacts");
                select = select.Select(new SelectField("locationid"));
                // Looks up the contact row by IdValue only to read its location id; when no row
                // matches, locationId is null and the merge below is skipped.
                Exp contactExp = new Unibase.Data.Expressions.Eq("contactid", IdValue);
                select = select.Where(contactExp);
                // The same context is used again later for the org-contact query.
                IDbContext dbContext = DataService.CreateContext();
                DataTable dt = await dbContext.ExecuteQueryAsync(select.Parse());
                var locationId = dt.Rows.Count > 0 ? dt.Rows[0]["locationid"] : null;

                if (locationId is not null)
                {

                    imp_data = CreateExpando(new List<Obj>() { new Obj("locationid", locationId) });
                    obj = ToExpando(JsonConvert.SerializeObject(imp_data), obj);
                }



                //Generate Customer No
                IDocTypeManager docTypeManager = Factory.Resolve<IDocTypeManager>();
                // Both series are generated for the customers doc type before either is checked;
                // numbers are written back only when both generations report Success.
                GenerateSeries generateSeries = new GenerateSeries("galmeliocrm_customers", "customerno", "Customer No");
                var customerNoSeries = await docTypeManager.GenerateSeriesAsync(generateSeries);

                GenerateSeries balanceStatementGenSeries = new GenerateSeries("galmeliocrm_customers", "balancestatementno", "Balance Statement No");
                var balancestatementnoSeries = await docTypeManager.GenerateSeriesAsync(balanceStatementGenSeries);

                if (customerNoSeries.Success)
                {

                    if (balancestatementnoSeries.Success)
                    {
                        string seriesBalanceNo = "";
                        // The current number, type id and doc type id from each result are passed
                        // back to UpdateSeries below.
                        var seriesNo = customerNoSeries.Result.CurrentDocNo;
                        var TypeId = customerNoSeries.Result.SeriesTypeId;
                        var DocTypeId = customerNoSeries.Result.SeriesDocTypeId;

                        var seriesNo2 = balancestatementnoSeries.Result.CurrentDocNo;
                        var TypeId2 = balancestatementnoSeries.Result.SeriesTypeId;
                        var DocTypeId2 = balancestatementnoSeries.Result.SeriesDocTypeId;
                        // Repeats both series updates until the balance-statement update succeeds;
                        // only that update's Success decides when the loop ends.
                        while (true)
                        {
                            ISeriesManager seriesMan = Factory.Resolve<ISeriesManager>();
                            // seriesNo is passed both to the constructor and to CurrentSeriesNo as
                            // the customer-number series' current value.
                            Unibase.Platform.Series.Requests.UpdateSeries updateSeriesReq = new Unibase.Platform.Series.Requests.UpdateSeries(seriesNo, TypeId, DocTypeId);
                            updateSeriesReq.CurrentSeriesNo = seriesNo;
                            var usr = await seriesMan.UpdateSeriesAsync(updateSeriesReq);

                            if (seriesNo2 is not null)
                            {
                               // A number without a '/' is used as it is. Otherwise the part
                               // before it is kept and the part after is parsed as an integer,
                               // so leading zeros are dropped. For example, "X/0005"
                               // becomes "X/AL5".
                               string[] seriesSplitted = seriesNo2.Split('/');
                               // An "AL" prefix after the slash is stripped before parsing, so
                               // "X/AL0005" also becomes "X/AL5". Only the first two parts are
                               // used, so "X/12/3" becomes "X/AL12". A non-numeric part makes
                               // Convert.ToInt32 throw, which ends in the failure response.
                               if (seriesSplitted.Length > 1)
                               {
                               var year = seriesSplitted[0];
                               var balancestatementno = seriesSplitted[1].StartsWith("AL") ? seriesSplitted[1].Substring(2) : seriesSplitted[1];
                               seriesBalanceNo = year + "/" + "AL" + (Convert.ToInt32(balancestatementno));
                               }
                               else
                                   seriesBalanceNo = seriesNo2;
                            }
                            else
                            {
                                // With no current number, a fixed starting value is used; it has
                                // no slash, so the formatting above does not apply to it.
                                seriesBalanceNo = "AL-00000001";
                            }
                            
                            // The computed seriesBalanceNo becomes the balance-statement series'
                            // current number and is also the value merged into the form later.
                            var seriesInUpdatedFlag = await seriesMan.UpdateSeriesAsync(new Unibase.Platform.Series.Requests.UpdateSeries(seriesBalanceNo, TypeId2, DocTypeId2));
                            if (seriesInUpdatedFlag.Success)
                                break;
                        }


                        // Finds the customers doc type with access control disabled. Find
                        // re-checks the name on the returned list; if none matches,
                        // customerDocType is null and building the next filter throws into the
                        // catch.
                        SelectResponse<List<DocType>> selectDocTypeRes = await docTypeManager.GetDocTypesAsync(new SelectRequest()
                        {
                            AccessControlDisabled = true,
                            Options = new EntityOptions()
                            {
                                Filter = "*.docTypeName == 'galmeliocrm_customers'"
                            }
                        });

                        var customerDocType = selectDocTypeRes.Data.Find(x => x.DocTypeName == "galmeliocrm_customers");

                        // Fetches the customerno and balancestatementno properties of that doc
                        // type, because their Alias values, not the property names, are used as
                        // keys in obj.
                        SelectResponse<List<DocProperty>> selectDocPropRes = await docTypeManager.GetDocPropertiesAsync(new SelectRequest()
                        {
                            AccessControlDisabled = true, // Disable Access Control
                            Options = new EntityOptions()
                            {
                                Filter = "*.docTypeId==\"" + customerDocType.Id + "\" && (*.docPropertyName==\"customerno\" || *.docPropertyName==\"balancestatementno\")"
                            }
                        });

                        var fields = selectDocPropRes.Data;

                        var CustNoField = fields.Find(x => x.DocPropertyName == "customerno");
                        var balanceNoField = fields.Find(x => x.DocPropertyName == "balancestatementno");


                        // The customer number merged here is GeneratedSeriesNo, while the series
                        // update above used CurrentDocNo.
                        var customerno = new Obj(CustNoField.Alias, customerNoSeries.Result.GeneratedSeriesNo.ToString());
                        var balanceno = new Obj(balanceNoField.Alias, seriesBalanceNo.ToString());


                        imp_data = CreateExpando(new List<Obj>() { customerno, balanceno });
                        obj = ToExpando(JsonConvert.SerializeObject(imp_data), obj);

                        Contact contact;
                        // Round-trips obj into a Contact to read its typed collections. Only the
                        // first phone number and email address are taken, and each is null when
                        // its list is missing or empty.
                        var json = JsonConvert.SerializeObject(obj);
                        contact = JsonConvert.DeserializeObject<Contact>(json);
                        var contactPhone = contact.ContactNumbers;
                        var contactEmail = contact.ContactEmails;
                        var contactPhoneno = contactPhone?.FirstOrDefault()?.PhoneNumber;
                        var contactEmailId = contactEmail?.FirstOrDefault()?.EmailAddress;

                        // phoneno and emailid are merged even when their values are null.
                        imp_data = CreateExpando(new List<Obj>() { new Obj("phoneno", contactPhoneno) });
                        obj = ToExpando(JsonConvert.SerializeObject(imp_data), obj);
                        imp_data = CreateExpando(new List<Obj>() {  new Obj("emailid", contactEmailId) });
                        obj = ToExpando(JsonConvert.SerializeObject(imp_data), obj);

                        //Initializing Customer Info for Approval Process - Starts
                        var defaultManager = AppsHelper.GetUserDefaultManager(DataContext.CurrentUser.Identifier);// Get Default Manager 

                        if (string.IsNullOrWhiteSpace(defaultManager))
                            return res.Ok(new FormActionResponse(obj));

                        //Change loginname to UserId(Guid)
                        var userMgr = Factory.Resolve<IUserManager>();// Resolve User Manager
                        // Turns the manager's login name into a user record whose UserId is stored
                        // under userspocname.
                        var user = await userMgr.GetUserByLoginNameAsync(defaultManager);

                        imp_data = CreateExpando(new List<Obj>() { new Obj("userspocname", user.Data.UserId) });
                        obj = ToExpando(JsonConvert.SerializeObject(imp_data), obj);

                        //Initializing Customer Info for Approval Process - Ends

                        //Initializing Customer Info for Org & Indi Persons
                        var json1 = JsonConvert.SerializeObject(obj);
                        var contact1 = JsonConvert.DeserializeObject<Contact>(json1);
                        var jsonData = "";
                        var orgcon = new OrgContact();
                        var detainfo = new DetailedCustomerInfo();

                        // ContactTypeId 1 is handled as an individual and any other value as an
                        // organization. Name joins the parts with single spaces, so empty parts
                        // leave double spaces: Title "Mr", empty Initial, FirstName "Ann", empty
                        // MiddleName and LastName "Lee" give "Mr  Ann  Lee".
                        if (contact1.ContactTypeId == 1)
                        {
                            detainfo.IsOrganization = false;
                            detainfo.FirstName = contact1.FirstName;
                            detainfo.Title = contact1.Title;
                            detainfo.LastName = contact1.LastName;
                            detainfo.MiddleName = contact1.MiddleName;
                            detainfo.Initial = contact1.Initial;
                            detainfo.Name = contact1.Title + ' ' + contact1.Initial + ' ' + contact1.FirstName + ' ' + contact1.MiddleName + ' ' + contact1.LastName;
                            imp_data = CreateExpando(new List<Obj>() { new Obj("title", contact1.Title), new Obj("initial", contact1.Initial), new Obj("firstname", contact1.FirstName), new Obj("middlename", contact1.MiddleName), new Obj("lastname", contact1.LastName) });
                            obj = ToExpando(JsonConvert.SerializeObject(imp_data), obj);
                        }
                        else
                        {
                            // Organizations get empty name parts, use OrganizationName as Name,
                            // and re-merge only organizationname.
                            detainfo.IsOrganization = true;
                            detainfo.FirstName = "";
                            detainfo.Title = "";
                            detainfo.LastName = "";
                            detainfo.MiddleName = "";
                            detainfo.Initial = "";
                            detainfo.Name = contact1.OrganizationName;
                            imp_data = CreateExpando(new List<Obj>() { new Obj("organizationname", contact1.OrganizationName) });
                            obj = ToExpando(JsonConvert.SerializeObject(imp_data), obj);
                        }

                        // Reads every column of the contact's org-contact row to choose between
                        // the create and update cases.
                        SelectRequest selectDocTypeReq1 = new SelectRequest();
                        selectDocTypeReq1.Table = "galmeliocrm_orgcontacts";
                        selectDocTypeReq1.Select = new List<string>();
                        selectDocTypeReq1.Select.Add("*");
                        Select select3 = new Select(selectDocTypeReq1);

                        Exp contactExp3 = new Eq("contactid", IdValue);
                        select3 = select3.Where(contactExp3);
                        DataTable dt3 = await dbContext.ExecuteQueryAsync(select3.Parse());

                        // With no row, the static StaticValues.isCreate flag is set to true; with
                        // a row, the first row's OrgContactId becomes detainfo.Id instead.
                        if (dt3.Rows.Count < 1)
                        {
                            StaticValues.isCreate = true;
                        }
                        else
                        {
                            DataRow dr = dt3.Rows[0];
                            orgcon = new OrgContact(dr);
                            detainfo.Id = (long)orgcon.OrgContactId;
                        }

                        detainfo.LocationId = (long)contact1.LocationId;
                        detainfo.Address =contact1.Address;
                        detainfo.FullName = contact1.ContactName;
                        // Individuals use the contact's first email; organizations use the
                        // OrganizationEmail setting for the contact's location.
                        detainfo.Email = detainfo.IsOrganization == false ? contactEmailId : userMgr.GetSettingValue(SettingTypes.OrganizationEmail, contact1.LocationId);
                        detainfo.PhoneNo = contactPhoneno;
                        detainfo.CustomerNo = customerNoSeries.Result.GeneratedSeriesNo.ToString();
                        // (long)IdValue unboxes, so IdValue must hold a boxed long; any other
                        // boxed type throws InvalidCastException, which reaches the catch.
                        detainfo.ContactId = (long)IdValue;
                        // CustomerId takes the default primary-key value supplied by the caller
                        // through providerObject.
                        detainfo.CustomerId = defaultPKValue;

                        // The whole DetailedCustomerInfo is stored in obj as one JSON string under
                        // jsondata.
                        jsonData= JsonConvert.SerializeObject(detainfo);

                        imp_data = CreateExpando(new List<Obj>() { new Obj("jsondata", jsonData) });
                        obj = ToExpando(JsonConvert.SerializeObject(imp_data), obj);

                        //Initializing Customer Info for Org & Indi Persons ends

                    }
                }
                // Also reached when either series generation failed, returning obj with at most
                // locationid merged.
                return res.Ok(new FormActionResponse(obj));
            }
            catch (Exception ex)
            {
                // Any exception, including failed casts and null lookups above, becomes a failed
                // response with the message and stack trace. Series updates made before the
                // exception are not reverted in this block.
                return res.Fail($"{ex.Message} : {ex.StackTrace}");
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Public entry point that unpacks providerObject into the private overload's separate
            // arguments.
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new list holding only Customers is built on each read.
                return new List<UniqueKey>() { Actions.Customers };
            }
        }
    }
}
