/*
 * Looks up organizations by several keys and fills their display details, builds autocomplete
 * option lists, and maintains the sales managers assigned to a customer address for each line of
 * business. Most reads build an Exp, hand it back through Filter(exp) on the same request object
 * the caller passed in, and then call the base GetSingleAsync or GetListAsync, so that request
 * carries the new filter afterwards. Other managers (contacts, addresses, tags, apps, followers,
 * membership) are resolved from the dependency container inside each call. SaveManagerAsync is the
 * shared write step: ChangeManagersAsync and ChangeOrganizationManagerAsync both call it inside
 * their own request transaction. ChangeOrganizationManagerAsync then moves open invoices and
 * orders from the old sales person to the new one.
 */
namespace Galmelio.CRM.Contacts.Managers
{
	using Galmelio.CRM.Contacts.Infos;
	using Galmelio.CRM.Contacts.Entities;
	using Galmelio.CRM.Contacts.Requests;
	using System.Threading.Tasks;
	using Unibase.Platform.Data;
	using Unibase.Platform.Managers;
	using Unibase.Data.Sql;
	using Unibase.Data;
	using Unibase.Core.Helpers;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using Unibase.Data.Expressions;
	using EXP = Unibase.Data.Expressions.Exp;
	using System.Formats.Asn1;
	using Unibase.Core.Helpers.AutoComplete;
	using Unibase.Platform.Common.Infos;

	/// <summary>
	/// Uses BaseManager helpers (GetSingleAsync, GetListAsync, GetDataTableAsync, GetJsonAsync,
	/// GetConnectionAsync) for all reads, and implements IOrganizationManager. The autocomplete
	/// methods resolve that interface from the container to reach the list overload of
	/// GetOrganizationAsync.
	/// </summary>
	internal class OrganizationManager:BaseManager,IOrganizationManager 
	{
	
		/// <summary>
		/// Returns the line-of-business rows of an address, but only after three gates pass. First,
		/// for users who are neither admin nor restricted, the signed-in user's own contact must
		/// share a LOB with the address. Second, the customer owning the address must have LOBs
		/// there. Third, a manager must be found and that sales person must have LOBs. If any gate
		/// fails, the result is an error naming every failed party. On success the customer list,
		/// sorted by LobName, is returned.
		/// </summary>
		public async Task<SelectResponse<List<Infos.OrganizationLob>>> GetOrgLobsByAddressAsync(SelectRequest srequest, long AddressId)
		{
			// Join condition reused by all three subqueries: groupwise tag rows reach their LOB
			// through a shared taggroupid. Each subquery then selects the lobid values for one
			// RefId.
			Exp onexpression=Exp.EqColumns("unibasecmn_groupwisetags.taggroupid", "galmeliocmn_lobs.taggroupid");
		    // The three responses stay as created when their branch is skipped. The checks near
		    // the end then judge each one only by whether its Result is null or empty.
		    SelectResponse<List<Infos.OrganizationLob>> EmployeeLobsInfo = new SelectResponse<List<Infos.OrganizationLob>>();
		    SelectResponse<List<Infos.OrganizationLob>> CustomerLobsInfo = new SelectResponse<List<Infos.OrganizationLob>>();
		    SelectResponse<List<Infos.OrganizationLob>> SalesPersonLobsInfo = new SelectResponse<List<Infos.OrganizationLob>>();

            // Admins and restricted users skip the employee gate entirely. The same condition
            // guards the "Employee" error further down, so both places must stay in step.
            if (!(srequest.Identity.IsAdmin||srequest.Identity.IsRestrictedUser))
			{
			    long UserId=srequest.Identity.UserId;

			    // Finds the contact record linked to the signed-in user. That contact's id is the
			    // RefId used in the employee subquery.
			    IContactManager _contactManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
			    SelectResponse<Infos.Contact> ContactInfo = await _contactManager.GetContactByUseridAsync(srequest, UserId);

			    if (ContactInfo.Result != null)
			    {
			        long RefId_Emp = ContactInfo.Result.ContactId;

				    // Subquery: the LOB ids reachable from the user's contact through its
				    // groupwise tags.
				    Select sql=new Unibase.Data.Sql.Select("unibasecmn_groupwisetags")
					.Columns("lobid")
				.InnerJoin("galmeliocmn_lobs",onexpression).Where("RefId", RefId_Emp);
                    // A new request with the same transaction and identity replaces srequest, so
                    // this filter does not combine with the caller's filter. Every later step in
                    // this method, including the address lookup, uses the replacement.
                    SelectRequest employeeRequest = new SelectRequest(srequest.Transaction);
                    employeeRequest.Identity = srequest.Identity;
                    srequest = employeeRequest;
				    // Keeps the address's LOB rows (RefTableId 1, RefId = address) whose LobId is
				    // in the employee's set. For example, if the employee's tags map to LOBs 3 and
				    // 5 and the address holds 5 and 7, only LOB 5 remains.
				    Exp exp=Exp.In(OrganizationLob.Property.LobId.ToString(),sql);
				    exp &= Exp.Eq(OrganizationLob.Property.RefId.ToString(), AddressId);
                    exp &= Exp.Eq(OrganizationLob.Property.RefTableId.ToString(), 1);

                    srequest.Filter(exp);

				    EmployeeLobsInfo = await base.GetListAsync<Infos.OrganizationLob>(srequest);
			        
			    }
                

			}

			// The address record supplies ContactId, which is the customer whose LOB set is
			// checked next.
			Galmelio.CRM.Places.Managers.IAddressManager addrsManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.CRM.Places.Managers.IAddressManager>();

			SelectResponse<Galmelio.CRM.Places.Infos.Address> org = await addrsManager.GetAddressAsync(srequest, AddressId);
		    if (org.Result != null)
		    {

		        
				long RefId_Org =org.Result.ContactId;
						
				// Same subquery shape as the employee one, keyed by the customer's contact id.
				Select sql=new Unibase.Data.Sql.Select("unibasecmn_groupwisetags")
						.Columns("lobid")
					.InnerJoin("galmeliocmn_lobs",onexpression).Where("RefId", RefId_Org);

				// Another fresh request, so the employee filter built above does not carry into
				// the customer query.
				SelectRequest customerRequest = new SelectRequest(srequest.Transaction);
				customerRequest.Identity = srequest.Identity;
				srequest = customerRequest;

                // The filter matches the employee step, but with the customer's LOB set. A LobName
                // ascending sort is added, and that order is the order of the list finally
                // returned.
                Exp exp= Exp.In(OrganizationLob.Property.LobId.ToString(),sql); 
                exp&=Exp.Eq(OrganizationLob.Property.RefId.ToString(), AddressId);
                exp &= Exp.Eq(OrganizationLob.Property.RefTableId.ToString(), 1);
                Unibase.Data.Sorting.SortList lobSort = new Unibase.Data.Sorting.SortList();
                lobSort.Add(new Unibase.Data.Sorting.Sort("LobName", Unibase.Data.Enums.SortOrder.Ascending));
                srequest.SortBy(lobSort);

                srequest.Filter(exp);

				CustomerLobsInfo= await base.GetListAsync<Infos.OrganizationLob>(srequest);
                
                IContactManager contactManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
				// The sales person gate is evaluated only when the customer has at least one LOB.
				// Otherwise the customer error is reported instead.
				if(CustomerLobsInfo.Result!=null&&CustomerLobsInfo.Result.Count!=0)
				{
					SelectResponse<Infos.Manager> SalesPersonResult =new SelectResponse<Infos.Manager>();
					// Each pass replaces SalesPersonResult, so after the loop it holds the manager
					// lookup for the last LOB in LobName order. Only that manager's employee feeds
					// the sales person check.
					foreach (var cusLob in CustomerLobsInfo.Result)
					{
						SalesPersonResult=await contactManager.GetManagerAsync(srequest, cusLob.LobId, AddressId);
						if(SalesPersonResult.Result!=null)
						{

						}
						else
						{

						}
					}

					if (SalesPersonResult.Result != null)
					{
				    // The manager's EmployeeId is the RefId for the sales person subquery.
				    long RefId_SalesPerson =SalesPersonResult.Result.EmployeeId; //Lob Sales Person
				    sql=new Unibase.Data.Sql.Select("unibasecmn_groupwisetags")
					    .Columns("lobid")
				.InnerJoin("galmeliocmn_lobs",onexpression).Where("RefId", RefId_SalesPerson);
                    // A fresh request again, carrying the same transaction and identity.
                    SelectRequest salesPersonRequest = new SelectRequest(srequest.Transaction);
                    salesPersonRequest.Identity = srequest.Identity;
                    srequest = salesPersonRequest;
				    // Unlike the two earlier filters, this one has no RefId or RefTableId terms.
				    // Any OrganizationLob row whose LobId is in the sales person's set counts
				    // toward passing the gate.
				    exp=Exp.In(OrganizationLob.Property.LobId.ToString(),sql);

                    srequest.Filter(exp);

					SalesPersonLobsInfo= await base.GetListAsync<Infos.OrganizationLob>(srequest);
					}
                }
                

            }
            
		    // The message is built from the failed gates in a fixed order: Employee, then Customer
		    // or Sales Person. For example, a non-admin with no shared LOBs and a customer with
		    // none gets "Lob not found for Employee and Customer".
		    string ErrorMsg="";
		    // srequest may be a replacement by now, but it was always given the original identity.
		    // This test therefore matches the earlier admin and restricted-user check.
		    if(!(srequest.Identity.IsAdmin||srequest.Identity.IsRestrictedUser))
		    {
		        if (EmployeeLobsInfo.Result==null || EmployeeLobsInfo.Result.Count==0)
		        {
		            ErrorMsg = "Employee";
			
		        }
				

		    }
		    // Customer and Sales Person are mutually exclusive: the sales person result is judged
		    // only when the customer list is non-empty.
		    if (CustomerLobsInfo.Result==null ||CustomerLobsInfo.Result.Count==0)
		    {

		        if (ErrorMsg=="")
		            ErrorMsg="Customer";
		        else
		            ErrorMsg+=" and Customer";
		    }
		    else
		    {
		        // This is also reached when no manager was found for the last LOB.
		        // SalesPersonLobsInfo then keeps its initial state and the "Sales Person" part is
		        // added.
		        if (SalesPersonLobsInfo.Result==null || SalesPersonLobsInfo.Result.Count==0)
		        {

		            if (ErrorMsg=="")
		                ErrorMsg="Sales Person";
		            else
		                ErrorMsg+=" and Sales Person";

		        }
		    }
				

			if(ErrorMsg!="")
		    {
		        
				// The failure is reported with code "Failed" and the joined party names.
				return SelectResponse<List<Infos.OrganizationLob>>.CreateErrorResponse("Failed","Lob not found for "+ErrorMsg);
		    }
			
			// Only the customer list is returned. The employee and sales person lists serve purely
			// as gates.
			return CustomerLobsInfo;

		

		}


		/// <summary>
		/// Published as the "getorganization" select method. It loads one organization whose
		/// OrganizationId or OrgContactId equals the given id, and falls back to treating the id as
		/// an org contact id. It then fills in the address line, city and state names, email,
		/// phone, tag name and currency conversion fields from separate queries.
		/// </summary>
		[Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "getorganization",  ParamName1 ="organizationid"  , AppName = "crm", Description = "getorganization", UniqueName = "galmelio_crm_organization_getorganization", MethodName = "getorganization", ModuleName = "organization", PackageName = "galmelio")]
		public async Task<SelectResponse<Infos.Organization>> GetOrganizationAsync(SelectRequest request, long OrganizationId)
		{
		    Exp exp = request.Filter();

		    var orginfo = new SelectResponse<Infos.Organization>();

		    // With id 0 no lookup runs, so orginfo keeps its initial Result. Enrichment below runs
		    // only if that Result is non-null.
		    if (OrganizationId!=0)
		    {

			    // Assigning rather than AND-ing means the caller's existing filter is dropped.
			    // Either id column may match.
			    exp= EXP.Eq(Organization.Property.OrganizationId.ToString(),OrganizationId);
			    exp|= EXP.Eq(Organization.Property.OrgContactId.ToString(),OrganizationId);

			    request.Filter(exp);
			    orginfo = await base.GetSingleAsync<Organization>(request);

			    // If that lookup does find the org contact, it returns the contact's organization.
			    // If it does not, it returns a fresh Organization instead of null, so the
			    // enrichment below still runs using that object's default ids.
			    if (orginfo.Result==null)
				    orginfo = await GetOrganizationBySpocIdAsync(request, OrganizationId);

		    }

			if (orginfo.Result != null)
			{
				// The default address row is read by its id. The id is passed both through the
				// Where builder and as the @contactaddressid parameter.
				var Addressid= orginfo.Result.DefaultAddressId;
				var select = new Unibase.Data.Sql.Select()
				.AllColumns()
				.From("galmeliocrm_contactaddress")
				.Where("contactaddressid", Addressid);
				var parameters = new List<Parameter>
				{
					new ("@contactaddressid", Addressid)
				};

				var dt = await base.GetDataTableAsync(request, select, parameters);
				long cityid = 0;
				if (dt !=null)
				{
					if(dt.Rows.Count != 0)
					{
						// City id and address line come from the first row of the address result.
						cityid = Convert.ToInt64(dt.Rows[0]["cityid"].ToString());
						orginfo.Result.AddressName = dt.Rows[0]["addressline1"].ToString();
						// Looks up state and city names for that city id by joining contact
						// addresses to states and cities.
						var sql = $" select galmeliocrm_states.statename,galmeliocrm_cities.cityname,galmeliocrm_contactaddress.cityid,galmeliocrm_contactaddress.stateid from galmeliocrm_contactaddress inner join galmeliocrm_states on galmeliocrm_states.stateid = galmeliocrm_contactaddress.stateid inner join galmeliocrm_cities on galmeliocrm_contactaddress.cityid = galmeliocrm_cities.cityid  where galmeliocrm_contactaddress.cityid in({cityid})";
						var _dbContext = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();

						// Runs as plain text on the request's connection through the container's
						// IDbContext.
						var dt11 = await _dbContext.GetTableAsync(GetConnectionAsync(request), sql, Unibase.Data.Enums.InstructionType.Text);
						if (dt11 != null)
						{
							// Names are taken from the first joined row. If the joined query
							// returns an empty table, the names keep their previous values. If it
							// returns no table at all, the names are read from the address row's
							// own columns instead.
							if (dt11.Rows.Count != 0)
							{
								orginfo.Result.CityName = dt11.Rows[0]["cityname"].ToString();
								orginfo.Result.StateName = dt11.Rows[0]["statename"].ToString();
							}
						}
						else
						{
							orginfo.Result.StateName = dt.Rows[0]["statename"].ToString();
							orginfo.Result.CityName = dt.Rows[0]["cityname"].ToString();
						}

					}
				}
				// Emails belong to the default org contact, or to the organization itself when no
				// default is set. For example, DefaultOrgContactId 0 and OrganizationId 42 means
				// emails of contact 42 are read.
				var Emailid= orginfo.Result.DefaultOrgContactId;
				if (Emailid ==0)
				{
					Emailid = orginfo.Result.OrganizationId;
				}
				var emailselect = new Unibase.Data.Sql.Select()
				.AllColumns()
				.From("galmeliocrm_contactemails")
				.Where("contactid", Emailid);
				var emailparameters = new List<Parameter>
				{
					new ("@contactid", Emailid)
				};

				var emaildt = await base.GetDataTableAsync(request, emailselect, emailparameters);
				if (emaildt !=null)
				{
					if(emaildt.Rows.Count!= 0)
					{
						// Only the first email row is used. No ordering is requested, so with
						// several rows the database decides which one comes first.
						orginfo.Result.EmailAddress = emaildt.Rows[0]["emailaddress"].ToString();

					}
				}
				// Phone numbers use the same fallback, from the default org contact to the
				// organization id.
				var defaultcontactid = orginfo.Result.DefaultOrgContactId;
				if (defaultcontactid == 0)
				{
					defaultcontactid = orginfo.Result.OrganizationId;
				}
				var Phoneselect = new Unibase.Data.Sql.Select()
				.AllColumns()
				.From("galmeliocrm_contactnumbers")
				.Where("contactid", defaultcontactid);
				var ContactNumbersparameters = new List<Parameter>
				{
					new ("@contactid", defaultcontactid)
				};

				var phonedt = await base.GetDataTableAsync(request, Phoneselect, ContactNumbersparameters);
				if(phonedt != null)
				{
					if (phonedt.Rows.Count!= 0)
					{
						orginfo.Result.PhoneNumber = phonedt.Rows[0]["phonenumber"].ToString();

					}
				}
				// The tag is found through the first UnibaseCmn_TagItems row whose refid is the
				// organization id. That row's tagid is then resolved to a name by the tag manager.
				var orgid = orginfo.Result.OrganizationId;
				var orgselect = new Unibase.Data.Sql.Select()
				.AllColumns()
				.From("UnibaseCmn_TagItems")
				.Where("refid", orgid);
				var tagparameters = new List<Parameter>
				{
					new ("@refid", orgid)
				};

				var tagitemdt = await base.GetDataTableAsync(request, orgselect, tagparameters);
				long tagid = 0;
				if (tagitemdt != null)
				{
					if (tagitemdt.Rows.Count!=0)
					{
						tagid = Convert.ToInt64(tagitemdt.Rows[0]["tagid"].ToString());
						Unibase.Platform.Forms.Managers.ITagManager tagManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Forms.Managers.ITagManager>();
						var tagdt = await tagManager.GetTagAsync(request, tagid);
						if (tagdt.Result != null)
						{
							orginfo.Result.TagName = tagdt.Result.TagName;
						}
					}
				}
			}

		    // Conversion fields are filled only for organizations with a currency. The lookup uses
		    // the original OrganizationId argument and resolves it again through the same
		    // id-or-org-contact rules. When no conversion is found, the rate is set to 1 and
		    // OperatorType is left unchanged.
		    if (orginfo.Result != null && orginfo.Result.CurrencyId != 0)
		    {
				var Cd = await GetCurrencyConversionByOrganizationAsync(request, OrganizationId);
				if (Cd.Result != null)
				{
					orginfo.Result.ConversionRate =Cd.Result.ConversionRate;
					orginfo.Result.OperatorType =Cd.Result.OperatorType;
				}
				else
				{
					orginfo.Result.ConversionRate = 1;
				}
			}
			return orginfo;
		}

		/// <summary>
		/// Adds an exact-equality name term to whatever filter the request already has, so existing
		/// terms still apply.
		/// </summary>
		public async Task<SelectResponse<Infos.Organization>> GetOrganizationByOrganizationNameAsync(SelectRequest request, string OrganizationName)
		{
			Exp exp = request.Filter();

		    exp &= EXP.Eq(Organization.Property.OrganizationName.ToString(),OrganizationName);
			request.Filter(exp);
			var res= await base.GetSingleAsync<Organization>(request);
			return res;
		}

		/// <summary>
		/// Published as "getorganizationdetails". It combines the organization row, the CIN taken
		/// from the contact with the same id, and a one-item address list built from that contact's
		/// default address.
		/// </summary>
		[Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "getorganizationdetails",  ParamName1 ="organizationid"  , AppName = "crm", Description = "getorganizationdetails", UniqueName = "galmelio_crm_organization_getorganizationdetails", MethodName = "getorganizationdetails", ModuleName = "organization", PackageName = "galmelio")]
		public async Task<SelectResponse<Infos.Organization>> GetOrganizationDetailsAsync(SelectRequest request, long OrganizationId)
		{
			SelectResponse<Infos.Organization> finaldata = new SelectResponse<Infos.Organization>();
			Infos.Organization OrganizationData = new Infos.Organization();
			IContactManager _ContactManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
			Galmelio.CRM.Places.Managers.IAddressManager _AddressManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.CRM.Places.Managers.IAddressManager>();

			// The contact is read with the caller's request before its filter is changed below.
			SelectResponse<Infos.Contact> ContactData = await _ContactManager.GetContactAsync(request, OrganizationId);
			// The filter is cleared before the organization term is set, and cleared again before
			// the address call. The address manager therefore receives no organization expression.
			var filter = request.Filter(null);
			Exp exp = EXP.Eq(Organization.Property.OrganizationId.ToString(), OrganizationId);
			request.Filter(exp);
			SelectResponse<Infos.Organization> response = await base.GetSingleAsync<Organization>(request);
			OrganizationData = response.Result;
			// Both lookups must find a row: ContactData.Result and response.Result are
			// dereferenced without null checks.
			OrganizationData.CIN = ContactData.Result.CIN;
			var addressid = ContactData.Result.DefaultAddressId;
			request.Filter(null);
			SelectResponse<Places.Infos.Address> addaressdata = await _AddressManager.GetAddressAsync(request, addressid);
			// The list always holds exactly one entry, which is null when the address lookup finds
			// nothing.
			OrganizationData.Address = new List<Places.Infos.Address> { addaressdata.Result };
			finaldata.Result = OrganizationData;
			return finaldata;
		}

		/// <summary>
		/// Published as "getorganizationspocdetails". It treats Id as an org contact id and returns
		/// the organization that contact belongs to. If the contact is not found, Result is a new
		/// empty Organization. If the contact is found but its organization is not, Result is null.
		/// </summary>
		[Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "getorganizationspocdetails",  ParamName1 ="orgcontactid"  , AppName = "crm", Description = "getorganizationspocdetails", UniqueName = "galmelio_crm_organization_getorganizationspocdetails", MethodName = "getorganizationbyspocid", ModuleName = "organization", PackageName = "galmelio")]
		public async Task<SelectResponse<Infos.Organization>> GetOrganizationBySpocIdAsync(SelectRequest request, long Id)
		{
			SelectResponse<Infos.Organization> finaldata = new SelectResponse<Infos.Organization>();
			Infos.Organization OrganizationData = new Infos.Organization();
			IOrgContactManager _OrgContactManager = Unibase.Dependency.DependencyConfig.Resolve<IOrgContactManager>();

			SelectResponse<Infos.OrgContact> spocinfo = await _OrgContactManager.GetOrgContactAsync(request, Id);
			if (spocinfo.Result != null)
			{
				
				// The filter is cleared before the organization id term is set, so nothing from
				// the org contact lookup carries over.
				var filter = request.Filter(null);
				Exp exp = EXP.Eq(Organization.Property.OrganizationId.ToString(), spocinfo.Result.OrganizationId);//change here from OrgcontactId to OrgId for spoc in Contact(globalcin).
				request.Filter(exp);
				SelectResponse<Infos.Organization> response = await base.GetSingleAsync<Organization>(request);
				OrganizationData = response.Result;
			}


			finaldata.Result = OrganizationData;
			return finaldata;
		}

		/// <summary>
		/// Published as "autoorganization". It returns up to 20 organizations from the autocomplete
		/// view as name/id options, optionally narrowed by a LIKE match on the name.
		/// </summary>
		[Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "get Organizations ", AppName = "crm", Description = "getorganization", UniqueName = "galmelio_crm_organization_getorganizationAutoComplete", MethodName = "autoorganization", ModuleName = "organization", PackageName = "galmelio", ParamName1 = "term", ParamName2 = "authtoken")]
		public async Task<SelectResponse<List<Option>>> AutoOrganizationAsync(SelectRequest sreq, string term, string authToken)
		{
			try
			{
				// Starts from the caller's filter. The name term is added only for a real term,
				// because the literal text "undefined" is treated the same as an empty term.
				Exp exp = sreq.Filter();

			    if (!string.IsNullOrEmpty(term)
			        &&term!="undefined")
			        exp &= Exp.Like(Organization.Property.OrganizationName.ToString(), term);

				// The query runs on a separate request with no transaction. It carries the
				// caller's identity plus the view-customers role setting, and that setting goes
				// with the request into GetDataTableAsync.
				SelectRequest sRequest = new SelectRequest(null);
				sRequest.Identity = sreq.Identity;
				sRequest.RoleSetting = "Galmelio_Platform_Crm_Customers_RoleSetting_ViewCustomers";
				var sql = new Unibase.Data.Sql.Select()
				.Top(20)
				.From("vw_galmeliopaybacks_organizationautocompleteinfo")
				.AllColumns();
		
				// Without a term, no WHERE clause is applied and the first 20 view rows are
				// returned.
				if (!string.IsNullOrEmpty(term)
				    &&term!="undefined")   
				    sql=sql.Where(exp);
				// The term is wrapped in % wildcards and bound as @OrganizationName. For example,
				// "acme" becomes "%acme%", and an empty term becomes "%%".
				term = "%" + term + "%";
				var parameters = new List<Parameter>
				{
					new ("@OrganizationName", term)
				};

				var orgDt = await base.GetDataTableAsync(sRequest, sql, parameters);
				long orgId = 0;
				string orgName = "";
				List<Option> options = new List<Option>();
				// A null table gives an empty list. An empty table gives a single placeholder
				// option with an empty value. Otherwise there is one option per row, with the name
				// as text and the id as value.
				if (orgDt != null)
				{
					if (orgDt.Rows.Count > 0)
					{	
						for (int i = 0; i < orgDt.Rows.Count; i++)
						{
							DataRow dr = orgDt.Rows[i];
							orgId = Convert.ToInt64(dr["organizationid"].ToString());
							orgName = dr["organizationname"].ToString();
							options.Add(new Option(orgName, orgId.ToString()));
						}
					}
					else
					{
						options.Add(new  Option("Organization not found", ""));
					}
				}

				// TotalRecords counts the options, so the placeholder counts as one.
				SelectResponse<List<Option>> responseResult = new SelectResponse<List<Option>>() { Result = options, TotalRecords = options.Count };
				return responseResult;
			}
			catch(Exception ex)
			{ 
				throw ex;
			}
		}

		/// <summary>
		/// List overload that passes the request and its current filter straight to the base list
		/// query. The autocomplete methods set their filter and paging before calling it.
		/// </summary>
		public async Task<SelectResponse<List<Organization>>> GetOrganizationAsync(SelectRequest request)
		{
			return await base.GetListAsync<Organization>(request);
			
		}

		[Unibase.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "delete mapping contact",AppName = "crm", Description = "delete mapping contact", UniqueName = "galmelio_crm_organization_deletemappingcontact", MethodName = "deletemappingcontact", ModuleName = "organization", PackageName = "galmelio",ParamName1="mappingcontactid")]
		public async Task<ActionResponse> DeleteMappingContactAsync(ActionRequest request, long Id)
		{
			SelectRequest sRequest = new SelectRequest(request.Transaction);
			sRequest.Identity = request.Identity;
			IDbContext _dbContext = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();
			
			var __TableName = "sprlcrm_mappingprimarycontacts";
 			var __PkColumn = "mappingcontactid";
			// Table and key column are fixed strings, and the id value itself is passed only as a
			// parameter.
			string sql =$"DELETE FROM {__TableName} WHERE {__PkColumn}=@PkId";
			var parameters = new List<Parameter>
			{
				new ("@PkId", Id)
			};
			var connection = GetConnectionAsync(request);
			var returnvalue = await _dbContext.ExecuteAsync(connection, sql, Unibase.Data.Enums.InstructionType.Text, parameters);
			// The success response does not depend on how many rows the delete removed.
			return ActionResponse.CreateSuccessResponse("Contact Deleted Successfully",null);


		}


		/// <summary>
		/// Replaces the request filter with a single VersionGuid equality term.
		/// </summary>
		public async Task<SelectResponse<Infos.Organization>> GetOrganizationByGuidAsync(SelectRequest request, string VersionGuid)
		{
			Exp exp = EXP.Eq(Organization.Property.VersionGuid.ToString(), VersionGuid);
			request.Filter(exp);
			return await base.GetSingleAsync<Organization>(request);
		}


		/// <summary>
		/// Published as "getorganizationbyorgid". It uses the same OrganizationId-or-OrgContactId
		/// match as GetOrganizationAsync, but has no fallback and no enrichment.
		/// GetCurrencyConversionByOrganizationAsync calls it first.
		/// </summary>
		[Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "getorganizationbyid",  ParamName1 ="organizationid"  , AppName = "crm", Description = "getorganization", UniqueName = "galmelio_crm_organization_getorganizationbyorgid", MethodName = "getorganizationbyorgid", ModuleName = "organization", PackageName = "galmelio")]public async Task<SelectResponse<Infos.Organization>> GetOrganizationByIdAsync(SelectRequest request, long OrganizationId)
		{
			Exp exp = request.Filter();
			exp= EXP.Eq(Organization.Property.OrganizationId.ToString(),OrganizationId);
			exp|= EXP.Eq(Organization.Property.OrgContactId.ToString(),OrganizationId);
			request.Filter(exp);
			return await base.GetSingleAsync<Organization>(request);
		}


		/// <summary>
		/// Published as "getorganizationbylead". It replaces the filter with LeadId equality and
		/// returns one LeadOrganization.
		/// </summary>
		[Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "getorganizationbyleadid",  ParamName1 ="leadid"  , AppName = "crm", Description = "getorganizationbylead", UniqueName = "galmelio_crm_organization_getorganizationbyleadid", MethodName = "getorganizationbylead", ModuleName = "organization", PackageName = "galmelio")]public async Task<SelectResponse<Infos.LeadOrganization>> GetOrganizationByLeadIdAsync(SelectRequest request, long LeadId)
		{
			Exp exp = request.Filter();
			
			exp= EXP.Eq(LeadOrganization.Property.LeadId.ToString(),LeadId);
			request.Filter(exp);
			return await base.GetSingleAsync<LeadOrganization>(request);
		}

		/// <summary>
		/// AND-s an EmployeeId term onto any existing filter, or uses it alone when there is none.
		/// ChangeManagersAsync relies on this to keep the LobId term it set beforehand.
		/// </summary>
		public async Task<SelectResponse<List<Infos.Manager>>> GetManagersByEmployeeIdAsync(SelectRequest request, long EmployeeId)
		{
			Exp exp = request.Filter();
			if(exp!=null)
				exp &= EXP.Eq(Galmelio.CRM.Contacts.Infos.Manager.Property.EmployeeId.ToString(), EmployeeId);
			else
				exp = EXP.Eq(Galmelio.CRM.Contacts.Infos.Manager.Property.EmployeeId.ToString(), EmployeeId);
			request.Filter(exp);
			var list= await base.GetListAsync<Infos.Manager>(request);
			return list;
		}

		/// <summary>
		/// AND-s a LobId term onto the request's existing filter and returns every matching manager
		/// row.
		/// </summary>
		public async Task<SelectResponse<List<Infos.Manager>>> GetManagerByLobAsync(SelectRequest srequest, long LobId)
		{
			Exp exp = srequest.Filter();
			exp &= EXP.Eq(Galmelio.CRM.Contacts.Infos.Manager.Property.LobId.ToString(), LobId);
			srequest.Filter(exp);
			var list= await base.GetListAsync<Infos.Manager>(srequest);
			return list;
		}


		/// <summary>
		/// AND-s a ManagerId term onto the existing filter, so two calls on one request combine
		/// both ids. In SaveManagerAsync the first call is skipped for a new manager, and for an
		/// update both ids are the same.
		/// </summary>
		public async Task<SelectResponse<Infos.Manager>> GetManagerByIdAsync(SelectRequest request, long Id)
		{
			Exp exp = request.Filter();
			exp &= EXP.Eq(Galmelio.CRM.Contacts.Infos.Manager.Property.ManagerId.ToString(), Id);
			request.Filter(exp);
			var aa = await base.GetSingleAsync<Infos.Manager>(request);
			return aa;
		}

		/// <summary>
		/// Inserts or updates a manager row (LOB, contact address, employee) inside a request
		/// transaction and reads it back as Infos.Manager. It then rebuilds the followers of the
		/// address's contact: all existing followers are deleted and one system-generated manager
		/// follower is added for the new employee. It reports success when the saved entity has a
		/// non-zero id.
		/// </summary>
		public async Task<ActionResponse<Infos.Manager>> SaveManagerAsync(ActionRequest request, Requests.Manager obj)
		{

			using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
			{

				// Reads share the action request's transaction, so they see rows written earlier
				// in the same transaction.
				SelectRequest sRequest = new SelectRequest(request.Transaction);
				sRequest.Identity = request.Identity;

				ManagerEntity entity = new ManagerEntity();
				SelectResponse<Infos.Manager> Oldinfo = new SelectResponse<Infos.Manager>();
				// ManagerId 0 means insert. Otherwise the stored entity is loaded and its id is
				// copied back onto the request object.
				if (obj.ManagerId == 0)
				{
					entity.__IsNewEntity = true;
				} 
				else
				{
					entity.__IsNewEntity = false;
					entity = await _repository.GetAsync<ManagerEntity>(sRequest, obj.ManagerId);
					obj.ManagerId = entity.__Id;
					Oldinfo = await GetManagerByIdAsync(sRequest, obj.ManagerId);
					Requests.Manager oldrequest = new()
					{
						ManagerName = Oldinfo.Result.ManagerName,
						EmployeeId = Oldinfo.Result.EmployeeId
					};
				}

				
				// The request's OrganizationAddressId is stored as the entity's ContactAddressId.
				entity.LobId = obj.LobId;
				entity.ContactAddressId = obj.OrganizationAddressId;
				entity.EmployeeId = obj.EmployeeId;
				
				ActionResponse<ManagerEntity> result = await _repository.SaveAsync<ManagerEntity>(request, entity);

				// Reading the saved row back supplies ManagerName and the final ManagerId, which
				// the request object does not provide.
				SelectResponse<Infos.Manager> managerinfo = await GetManagerByIdAsync(sRequest, result.Result.__Id);
				obj.ManagerName = managerinfo.Result.ManagerName;
				obj.ManagerId =managerinfo.Result.ManagerId;

				Galmelio.CRM.Places.Managers.IAddressManager manager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.CRM.Places.Managers.IAddressManager>();
				IContactManager ConManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
				// Address, then owning contact: the contact's type and VersionGuid drive the
				// follower changes below.
				SelectResponse<Places.Infos.Address> addressInfo = await manager.GetAddressAsync(sRequest, obj.OrganizationAddressId);
				SelectResponse<Infos.Contact> contactInfo = await ConManager.GetContactAsync(sRequest, addressInfo.Result.ContactId);
				Unibase.Platform.Forms.Managers.IFollowerManager followerManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Forms.Managers.IFollowerManager>();
				Unibase.Platform.Apps.Managers.IAppManager Appmanager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
				long installedappid = 0;
				if (contactInfo.Result.ContactTypeId == 2) //Customer
				{
					// Customer contacts (type 2) use the customers app. It must be installed,
					// because pinfo.Result is dereferenced without a check.
					var pinfo = await Appmanager.GetInstalledAppAsync(sRequest, "Galmelio_Platform_Crm_Customers_App_Customers");
					installedappid = pinfo.Result.InstalledAppId;	
				}
				else
				{
					// Other contacts use the contacts app, or the phone book app when the contacts
					// app is not installed.
					var pinfo = await Appmanager.GetInstalledAppAsync(sRequest, "Galmelio_Platform_Crm_Contacts_App_Contacts");
					if (pinfo.Result == null)
						pinfo = await Appmanager.GetInstalledAppAsync(sRequest, "Galmelio_Platform_CRM_PhoneBook_App_PhoneBook");
					installedappid = pinfo.Result.InstalledAppId;

				}
				// Oldinfo starts as a new response and, for a new manager, is never reassigned.
				// This block therefore runs on inserts as well as updates.
				if (Oldinfo != null )
				{
					// Every follower of the contact's VersionGuid with a non-zero FollowerId is
					// deleted, not only earlier manager followers.
					SelectResponse<List<Unibase.Platform.Forms.Infos.Follower>> FollowerInfo = await followerManager.GetFollowersAsync(sRequest, contactInfo.Result.VersionGuid);
					long followerid = 0;
					if (FollowerInfo.Result.Count > 0)
					{
						for (int i = 0; i < FollowerInfo.Result.Count;i++)
						{
							followerid = FollowerInfo.Result[i].FollowerId;
							if (followerid != 0)
							{
								await _repository.DeleteAsync<Unibase.Platform.Forms.Entities.FollowerEntity>(request, followerid);
							}
						}
					}
				}
				{
					// The new follower ties the employee (UserId) to the contact's guid and to the
					// manager row (FollowId), and is marked as a system-generated manager
					// follower.
					Unibase.Platform.Forms.Requests.Follower followerRequest = new()
					{
						 UserId = obj.EmployeeId,
						 FollowGuid = contactInfo.Result.VersionGuid,
						InstalledAppId =installedappid,
						IsSystemGenerated = true,
						RefGuid =contactInfo.Result.VersionGuid,
						IsManager = true, 
						FollowId = managerinfo.Result.ManagerId
					};


					await followerManager.AddFollowerAsync(request, followerRequest);
				}


				// Commit depends on StartedLocal. When this method runs inside another call's
				// transaction, this call leaves the transaction to its owner.
				if (requestTrans.StartedLocal)
						await  request.CommitTransactionAsync();
					// A non-zero saved id is the success signal. The message says "Updated" for
					// inserts as well.
					if (entity.__Id != 0)
					{
						return ActionResponse<Infos.Manager>.CreateSuccessResponse("Manager Updated Successfully",managerinfo.Result); 
					}
					else
					{
					if (requestTrans.StartedLocal)
							await request.RollbackTransactionAsync();
						return ActionResponse<Infos.Manager>.CreateErrorResponse("1", "Manager Updated  Failed");
					}
				
			}
		}
		


		/// <summary>
		/// Moves every manager row of OldEmployeeId in obj.LobId over to obj.EmployeeId. It calls
		/// SaveManagerAsync once per row, keeping that row's own LOB, address and manager id.
		/// </summary>
		public async Task<ActionResponse<Infos.Manager>> ChangeManagersAsync(ActionRequest request, Requests.Manager obj)
        {
			using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
			{
				// The read request has no transaction. The saves use the action request and its
				// transaction.
				SelectRequest srequest = new SelectRequest(null);
				srequest.Identity = request.Identity;
				ActionResponse<Infos.Manager> result=new ();
				
				// The LobId term is set first, then GetManagersByEmployeeIdAsync AND-s the
				// employee term. For example, LobId 4 and OldEmployeeId 17 selects the manager
				// rows of employee 17 in LOB 4.
				Exp exp = srequest.Filter();
				exp &= EXP.Eq(Galmelio.CRM.Contacts.Infos.Manager.Property.LobId.ToString(), obj.LobId);
				srequest.Filter(exp);
				SelectResponse<List<Infos.Manager>> managerInfo = await GetManagersByEmployeeIdAsync(srequest,obj.OldEmployeeId);

				foreach (var info in managerInfo.Result)
				{

					Requests.Manager  ObjReq=new Requests.Manager()
					{
						EmployeeId = obj.EmployeeId,
						LobId = info.LobId,
						ManagerId=info.ManagerId,
						OrganizationAddressId=info.ContactAddressId,
						InvoiceDate = obj.InvoiceDate,
						InvoiceToDate = obj.InvoiceToDate,
						OldEmployeeId = obj.OldEmployeeId
					};
					// Each save replaces result, so only the last save's status is kept.
					result = await SaveManagerAsync(request, ObjReq);
				}

				if (requestTrans.StartedLocal)
					await  request.CommitTransactionAsync();
				// With no matching rows, result is the initial ActionResponse, and its Status
				// decides which response is returned.
				if (result.Status == Unibase.Platform.Data.ResponseStatus.Success)
				{
					return ActionResponse<Infos.Manager>.CreateSuccessResponse("Manager Updated Successfully",null);
				}
				else
				{
				if (requestTrans.StartedLocal)
						await request.RollbackTransactionAsync();
					return ActionResponse<Infos.Manager>.CreateErrorResponse("1", "Manager Updated  Failed");
				}

			
			}
		}


        /// <summary>
        /// Published as "changeorganizationmanager". It saves one manager change through
        /// SaveManagerAsync, then assigns the new employee as inchargeid on the address's invoices
        /// and orders in that LOB that are still held by the previous sales person. It returns
        /// success with an empty Manager.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "change organization manager",AppName = "crm", Description = "change organization manager", UniqueName = "galmelio_crm_organization_changeorganizationmanager", MethodName = "changeorganizationmanager", ModuleName = "organization", PackageName = "galmelio")]
        public async Task<ActionResponse<Infos.Manager>> ChangeOrganizationManagerAsync(ActionRequest request, Requests.Manager obj)
        {
	        using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
	        {
		        SelectRequest srequest = new SelectRequest(null);
		        srequest.Identity = request.Identity;
		        
		        // The old row is read before the save, so OldInfo.Result.EmployeeId is the
		        // previous sales person used in every update filter below. A LobId of 0 falls back
		        // to the stored LOB.
		        SelectResponse<Infos.Manager> OldInfo = await GetManagerByIdAsync(srequest, obj.ManagerId);
		        if (obj.LobId == 0)
			        obj.LobId=OldInfo.Result.LobId;

		        // The update statements below run whatever this save returns.
		        ActionResponse<Infos.Manager> result = await SaveManagerAsync(request, obj);

		        Infos.Manager managerInfo = new Infos.Manager();
		        DateTime changeFromThisDate = obj.InvoiceDate;
		        DateTime changeToThisDate = obj.InvoiceToDate;
		        
		        // First invoice update: matches by ship-to address, LOB and previous sales person,
		        // for invoice types 1 and 2 in stages whose refstatusid is 2, 3 or 4. It sets
		        // inchargeid and stamps LastUpdatedDate.
		        string invoiceQuery = @"update GalmelioTransact_Invoices set inchargeid = " + obj.EmployeeId.ToString() + ",LastUpdatedDate=current_date FROM  galmeliotransact_invoices As Invoice LEFT JOIN galmeliotransact_journals AS jounal ON Invoice.invoiceid = jounal.journalid JOIN unibase_stages ON Invoice.stageid = unibase_stages.stageid JOIN unibase_stagestatus ON unibase_stages.stagestatusid = unibase_stagestatus.stagestatusid where Invoice.shiptoaddressid =" + obj.OrganizationAddressId.ToString() + " AND Invoice.LobId=" + obj.LobId.ToString() + " and Invoice.invoicetypeid in (1,2) AND unibase_stagestatus.refstatusid in (2,3,4)  and Invoice.SalesPersonId= " + OldInfo.Result.EmployeeId.ToString() + "";
		        // The journal date window is applied only when both dates are set. Bounds are
		        // inclusive and formatted as yyyy-MM-dd.
		        if (changeFromThisDate != DateTime.MinValue && changeToThisDate != DateTime.MinValue)
		        {
			        invoiceQuery += " and jounal.journaldate >= '" + changeFromThisDate.ToString("yyyy-MM-dd") +
			                        "' and  jounal.journaldate <='" + changeToThisDate.ToString("yyyy-MM-dd") + "'";
		        }
		        
		        var connection = GetConnectionAsync(request);
		        // Each statement runs as plain text on the request's connection.
		        await _dbContext.ExecuteAsync(connection, invoiceQuery, Unibase.Data.Enums.InstructionType.Text);
		        
		        // Second invoice update: matches by bill-from address, for invoice types 2 and 4,
		        // with the same stage and sales person conditions.
		        invoiceQuery = @"update GalmelioTransact_Invoices set inchargeid = " + obj.EmployeeId.ToString() + ",LastUpdatedDate=current_date FROM  galmeliotransact_invoices As Invoice  LEFT JOIN galmeliotransact_journals AS jounal ON Invoice.invoiceid = jounal.journalid JOIN unibase_stages ON Invoice.stageid = unibase_stages.stageid JOIN unibase_stagestatus ON unibase_stages.stagestatusid = unibase_stagestatus.stagestatusid where Invoice.BillFromAddressId =" + obj.OrganizationAddressId.ToString() + " AND Invoice.LobId=" + obj.LobId.ToString() + " AND unibase_stagestatus.refstatusid in (2,3,4) and Invoice.invoicetypeid in (2,4)  and Invoice.SalesPersonId= " + OldInfo.Result.EmployeeId.ToString() + "";
		        // Here only the from-date decides whether the window is added, and both bounds are
		        // appended when it is.
		        if (changeFromThisDate != DateTime.MinValue)
		        {
			        invoiceQuery += " and  jounal.journaldate  >= '" + changeFromThisDate.ToString("yyyy-MM-dd") +
			                        "' and jounal.journaldate <='" + changeToThisDate.ToString("yyyy-MM-dd") + "'";
		        }
                

                await _dbContext.ExecuteAsync(connection, invoiceQuery, Unibase.Data.Enums.InstructionType.Text);
		        
		        // Order updates: shipping address with order types 1 and 3, then billing address
		        // with types 2 and 4. Both are limited to OrderStatusId 3 or 5 and the previous
		        // sales person.
		        string orderQuery = @"update GalmelioTransact_Orders set inchargeid = " + obj.EmployeeId.ToString() + " where ShippingAddressId =" + obj.OrganizationAddressId.ToString() + " AND LobId=" + obj.LobId.ToString() + " AND OrderStatusId in (3,5) and ordertypeid  in(1,3) and SalesPersonId= " + OldInfo.Result.EmployeeId.ToString() + "";
		        await _dbContext.ExecuteAsync(connection, orderQuery, Unibase.Data.Enums.InstructionType.Text);
		        orderQuery = @"update GalmelioTransact_Orders set inchargeid = " + obj.EmployeeId.ToString() + " where BillingAddressId =" + obj.OrganizationAddressId.ToString() + " AND LobId=" + obj.LobId.ToString() + " AND OrderStatusId in (3,5) and ordertypeid in(2,4) and SalesPersonId= " + OldInfo.Result.EmployeeId.ToString() + "";
                await _dbContext.ExecuteAsync(connection, orderQuery, Unibase.Data.Enums.InstructionType.Text);
                // The commit follows all four updates and happens only when this call opened the
                // transaction.
                if (requestTrans.StartedLocal)
			        await  request.CommitTransactionAsync();

                // The returned Manager is the empty instance created above, not the saved row.
                return ActionResponse<Infos.Manager>.CreateSuccessResponse("Manager Changed Successfully",managerInfo);
	        }
        }

		/// <summary>
		/// Reads every ContactDetails row of the contact and returns it as JSON text in an untyped
		/// SelectResponse.
		/// </summary>
		public async Task<SelectResponse> GetContactDeatilsAsync(SelectRequest request,long ContactId)
		{
            var select = new Unibase.Data.Sql.Select()
				.AllColumns()
				.From("GalmelioTransact_ContactDetails")
				.Where("ContactId", ContactId);
            var parameters = new List<Parameter>
				{
					new ("ContactId", ContactId)
				};

            var dt = await base.GetDataTableAsync(request, select, parameters);
            // The JsonHelper output is passed through System.Text.Json serialization, so Result
            // holds that serializer's encoding of it. When ToJson yields a string, Result is a
            // quoted JSON string.
            var tabledata = JsonHelper.ToJson(dt);
            string json = System.Text.Json.JsonSerializer.Serialize(tabledata);
			SelectResponse u = new SelectResponse();
			u.Result = json;
            return u;
        }

		/// <summary>
		/// Returns true when the contact carries at least one tag whose parent is the tag named
		/// "Industrial". It returns false when that parent tag does not exist or no child tag is
		/// attached.
		/// </summary>
		public async Task<bool> IsCustomerisIndustrialAsync(SelectRequest srequest,long ContactId)
		{
			long ParentTagId = 0;
			Unibase.Platform.Forms.Managers.ITagManager tagManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Forms.Managers.ITagManager>();
			var tagdt = await tagManager.GetTagAsync(srequest, "Industrial");
			if (tagdt.Result!=null)
			{
				ParentTagId = tagdt.Result.TagId;
			}

			if (ParentTagId != 0)
			{

				// Subquery: ids of every tag listed under the Industrial tag in the tag parent
				// table.
				var select1 = new Unibase.Data.Sql.Select()
				.From("unibasecmn_tagparents")
				.Columns("TagId")
				.Where("parentid", ParentTagId);

				Exp exp = Exp.In("t.TagId", select1);
				// Counts the contact's tag items (RefId = contact) whose tag is in that child set.
				// For example, a contact tagged with two child tags gives a count of 2, and the
				// method returns true.
				var select = new Unibase.Data.Sql.Select()
				.From("unibasecmn_tagitems ti")
				.InnerJoin("unibasecmn_tags t",Exp.EqColumns("t.tagid","ti.tagid"))
				.SelectCount("ti.tagid", "TagsCount")
				.Where(exp)
				.Where("RefId", ContactId);
				// The Select is rendered to SQL, and its parameters are rendered for the default
				// dialect before the scalar runs.
				var TagsCount = await _dbContext.ExecuteScalarAsync<int>(GetConnectionAsync(srequest), select.ToString(), Unibase.Data.Enums.InstructionType.Text, select.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));
				if (TagsCount > 0)
					return true;
				else
					return false;
			}
			else
				return false;

		}

		/// <summary>
		/// Replaces the filter with an AssaignedTenantId equality term and returns one
		/// organization.
		/// </summary>
		public async Task<SelectResponse<Infos.Organization>> GetOrganizationByAssignedTenantIdAsync (SelectRequest request,long AssignedTenantId)
		{
			Exp exp = EXP.Eq(Organization.Property.AssaignedTenantId.ToString(), AssignedTenantId);
			request.Filter(exp);
			return await base.GetSingleAsync<Organization>(request);
		}

		/// <summary>
		/// Replaces the filter with a RemoteId equality term.
		/// </summary>
		public async Task<SelectResponse<Infos.Organization>> GetOrganizationByRemoteIdAsync(SelectRequest request, string RemoteId)
		{
			Exp exp = request.Filter();
			exp = EXP.Eq(Organization.Property.RemoteId.ToString(), RemoteId);
			request.Filter(exp);
			return await base.GetSingleAsync<Organization>(request);
		}

		/// <summary>
		/// Published as "getstates". It lists states, optionally LIKE-filtered by name. Each option
		/// carries the name as both text and value and the state id as a third field. An empty list
		/// yields a single "No item found" option with id "0".
		/// </summary>
		[Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "getstates", AppName = "crm", Description = "get States Autocomplete", UniqueName = "galmelio_crm_organization_getstates", MethodName = "getstates", ModuleName = "organization", PackageName = "galmelio", ParamName1 = "term", ParamName2 = "authtoken")]
		public async Task<SelectResponse<List<Option>>> GetStatesAutoCompleteAsync(SelectRequest request, string term, string authtoken)
		{
			Exp exp = request.Filter();
			
			// The filter is written back only when a term is present. Otherwise the request's own
			// filter applies unchanged.
			if(!string.IsNullOrEmpty(term)&&term!="undefined")
			{
				exp &= EXP.Like(Places.Infos.State.Property.StateName.ToString(), term);
				request.Filter(exp);
			}

			var list = await GetListAsync<Places.Infos.State>(request);
			List<Option> options = new List<Option>();
			if (list.Result.Count() > 0)
				 options = list.Result.Select(obj => new Option(obj.StateName, obj.StateName,obj.StateId.ToString())).ToList();
			else
			{
				options.Add(new Option ("No item found", "", "0")) ;
			}
			SelectResponse<List<Option>> responseResult = new SelectResponse<List<Option>>() { Result = options, TotalRecords = options.Count };
			return responseResult;
		}

		/// <summary>
		/// Published as "getdistricts". It lists districts filtered by an optional name LIKE term
		/// and by a comma-separated list of state ids. The options are shaped like the state list.
		/// </summary>
		[Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "getdistricts", AppName = "crm", Description = "get districts Autocomplete", UniqueName = "galmelio_crm_organization_getdistricts", MethodName = "getdistricts", ModuleName = "organization", PackageName = "galmelio", ParamName1 = "stateId", ParamName2 = "term", ParamName3 = "authtoken")]
		public async Task<SelectResponse<List<Option>>> GetDistrictsAutoCompleteAsync(SelectRequest request, string StateId, string term, string authtoken)
		{
		    Exp exp = request.Filter();
			
			
			if(!string.IsNullOrEmpty(term)&&term!="undefined")
				exp &= EXP.Like(Places.Infos.District.Property.districtname.ToString(), term);
			// The single value "," means no state restriction. For example, "3,7," splits into 3
			// and 7 after empty parts are dropped, and becomes an IN term.
			if(StateId!= ",")
			{
				var selectedStateIds =StateId.Split(new[] { ',' })
				.Where(x => !string.IsNullOrEmpty(x)).ToArray();

				// Each part must parse as a long: a non-numeric part throws FormatException, and a
				// null StateId fails at Split.
				long[] StateIds = selectedStateIds.Select(x => long.Parse(x)).ToArray();
				exp&=EXP.In(Places.Infos.District.Property.stateid.ToString(),StateIds);
			}

			request.Filter(exp);
			var list = await GetListAsync<Places.Infos.District>(request);
			List<Option> options = new List<Option>();
			if (list.Result.Count() > 0)
				 options = list.Result.Select(obj => new Option(obj.districtname, obj.districtname,obj.districtid.ToString())).ToList();
			else
			{
				options.Add(new Option ("No item found", "", "0")) ;
			}
			SelectResponse<List<Option>> responseResult = new SelectResponse<List<Option>>() { Result = options, TotalRecords = options.Count };
			return responseResult;
		}

		/// <summary>
		/// Published as "getsegments". It returns every tag in the organizations tag category as
		/// options, with the name as text and value and the tag id as the third field.
		/// </summary>
		[Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "getsegments", AppName = "crm", Description = "get segments Autocomplete", UniqueName = "galmelio_crm_organization_getsegments", MethodName = "getsegments", ModuleName = "organization", PackageName = "galmelio", ParamName1 = "term", ParamName2 = "authtoken")]
		public async Task<SelectResponse<List<Option>>> GetSegmentsAutoCompleteAsync(SelectRequest request, string term, string authtoken)
		{
			Unibase.Platform.Forms.Managers.ITagManager _Tagmanager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Forms.Managers.ITagManager>();

			Exp exp = request.Filter();

			var uniqueId = "Galmelio_Platform_Crm_Crm_TagCategory_Organizations";
			var TagCategoryInfo = await _Tagmanager.GetTagCategoryByUniqueIdsAsync(request, uniqueId);
			// At least one category must match the unique id, because the first element is read
			// without a check.
			long TagCategoryId=TagCategoryInfo.Result[0].TagCategoryId;

			var list = await _Tagmanager.GetTagsByTagCategoryIdAsync(request, TagCategoryId);
			List<Option> options = new List<Option>();
			if (list.Result.Count() > 0)
				options = list.Result.Select(obj => new Option(obj.TagName, obj.TagName, obj.TagId.ToString())).ToList();
			else
			{
				options.Add(new Option("No item found", "", "0"));
			}
			SelectResponse<List<Option>> responseResult = new SelectResponse<List<Option>>() { Result = options, TotalRecords = options.Count };
			return responseResult;
		}

        /// <summary>
        /// Published as "usermaping". It loads the user for OrgContactId in the caller's tenant,
        /// then looks for a user with the same email, or else the same phone, in the assigned
        /// tenant. It gives the local user that user's UnibaseId and makes sure that UnibaseId is
        /// linked to the caller's tenant. It fails when either user is not found.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "usermaping",  ParamName1 ="orgcontactid",ParamName2="assaignedtenantid"  , AppName = "crm", Description = "usermaping", UniqueName = "galmelio_crm_organization_usermaping", MethodName = "usermaping", ModuleName = "organization", PackageName = "galmelio")]
        public async Task<SelectResponse<Unibase.Platform.Membership.Infos.User>> UserMapingAsync(SelectRequest srequest,long OrgContactId,long AssaignedTenantId)
        {
	        // The caller's tenant is captured here. Later lookups switch identities, and the
	        // tenant link must target this tenant.
	        long primaryTenantId= srequest.Identity.TenantId;
	        ActionRequest arequest = new ActionRequest();
            arequest.Identity = srequest.Identity;
            
            Unibase.Platform.Common.Managers.IUserManager _userManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Common.Managers.IUserManager>();
            IOrgContactManager _orgContactManager =Unibase.Dependency.DependencyConfig.Resolve<IOrgContactManager>() ;
            IContactManager _contactManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
            Unibase.Platform.Membership.Managers.IMembershipManager _membershipManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Membership.Managers.IMembershipManager>();
            Unibase.Platform.Common.Managers.ICommonManager _commonManager=Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Common.Managers.ICommonManager>();

            SelectResponse<Unibase.Platform.Membership.Infos.User> spcInfo=new SelectResponse<Unibase.Platform.Membership.Infos.User>();
            spcInfo = await _membershipManager.GetUserAsync(srequest, OrgContactId);
            if (spcInfo.Result!= null)
            {
		        
		        string emailAddress = spcInfo.Result.EmailAddress;
		        string phoneNumber = spcInfo.Result.PhoneNumber;
              
                // An admin identity for the assigned tenant is used only for the lookups in that
                // tenant.
                Unibase.Platform.Data.AppIdentity identity = await _userManager.GenerateAdminAuthenticationAsync(AssaignedTenantId);
                ActionRequest arequest1 = new ActionRequest() { Identity = identity };
                SelectRequest parentsrequest = SelectRequest.FromRequest(arequest1);
                
                SelectResponse<Unibase.Platform.Membership.Infos.User> userInfo = new SelectResponse<Unibase.Platform.Membership.Infos.User>();
                // Email is tried first. Phone is tried only when no user matches the email.
                userInfo = await _membershipManager.GetUserByPhoneorMailAsync(parentsrequest, emailAddress);
                if (userInfo.Result == null)
                {
	                userInfo = await _membershipManager.GetUserByPhoneorMailAsync(parentsrequest, phoneNumber);

                }

                if (userInfo.Result != null)
                {
                    {
	                    // The local user row is re-pointed only when the UnibaseIds differ. The
	                    // update runs with the caller's identity.
	                    if (spcInfo.Result.UnibaseId != userInfo.Result.UnibaseId)
	                    {
		                    Unibase.Data.Sql.Update select = new Unibase.Data.Sql.Update("unibasecmn_users").Value("unibaseid", userInfo.Result.UnibaseId).Where(Unibase.Data.Expressions.Exp.Eq("userid", spcInfo.Result.UserId));
		                    ActionResponse ds = await _repository.ExecuteAsync(arequest, select);
	                    }
	                    
	                    // Loads the tenant links of the matched UnibaseId and keeps those for the
	                    // caller's tenant. The result is a list, and its count decides whether to
	                    // insert.
	                    var userTenantsInfo =
		                    await _commonManager.GetUserTenantsAsync(srequest,userInfo.Result.UnibaseId);
	                    var assignedTenantsCount =
		                    userTenantsInfo.Result.Where(m => m.TenantId == primaryTenantId).ToList();
	                        if(assignedTenantsCount.Count==0)
	                        {
		                        Unibase.Platform.Common.Requests.UserTenant obj = new();
		                        obj.UserTenantId=0;
		                        obj.TenantId = primaryTenantId;
		                        obj.UnibaseId = userInfo.Result.UnibaseId;
		                        obj.StatusId = 1;
		                        obj.IsDefault = false;
		                        obj.TotalTickets = 0;
		                        obj.TotalAnswered = 0;
		                        obj.PendingTickets = 0;
		                        obj.AutoLogin = false;
                                
		                        
		                        // IsCommonRequest is switched on only around the tenant link save
		                        // and reset immediately after.
		                        arequest.IsCommonRequest = true;
		                        var userTenant = await _commonManager.SaveUserTenantAsync(arequest, obj);

		                        arequest.IsCommonRequest = false;
	                        }

                    }


                    // The user returned is the one loaded at the start, so its UnibaseId is the
                    // value from before any update above.
                    Unibase.Platform.Membership.Infos.User orgInfo = spcInfo.Result;
                        {
                            return Unibase.Platform.Data.SelectResponse<Unibase.Platform.Membership.Infos.User>.CreateSuccessResponse("User Maping Updated Successfully", orgInfo, spcInfo.TotalRecords);
                        }
                        
                }

            }
                // Reached when the local user or the matching user in the assigned tenant is not
                // found.
                return Unibase.Platform.Data.SelectResponse<Unibase.Platform.Membership.Infos.User>.CreateErrorResponse("1", "User Maping  Updated  Failed");
            
        
        }

		/// <summary>
		/// Published as "organizationautocompleteasync". It returns up to the first 100 active
		/// organizations (statusid 1), optionally LIKE-matched on the name. Rows with StatusId 2
		/// are removed in memory, and there is no placeholder option when nothing matches.
		/// </summary>
		[Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "Get Organization_autocomplete", AppName = "crm", Description = "Get Organization_autocomplete", ParamName1 = "term", ParamName2 = "authtoken", UniqueName = "galmelio_crm_organization_autocomplete_async", MethodName = "organizationautocompleteasync", ModuleName = "organization", PackageName = "galmelio")]
		public async Task<SelectResponse<List<Option>>> OrganizationAutoCompleteAsync(SelectRequest request, string term, string authtoken) 
		{
			IOrganizationManager _contactDetailmanager = Unibase.Dependency.DependencyConfig.Resolve<IOrganizationManager>();

			try
			{
				Exp exp = request.Filter();
				exp &= EXP.Eq("statusid", 1);

				if (!string.IsNullOrEmpty(term) && term != "undefined")
				{
					// Spaces are stripped from the term before matching, so "Blue Sky" is matched
					// as "BlueSky".
					term = term.Replace(" ", "");
					exp &= Exp.Like(Organization.Property.OrganizationName.ToString(), term);
				}
				request.Filter(exp);
				// Paging arguments 0 and 100 cap the list the query returns.
				request.SetPaging(0, 100);
				var list1 = await _contactDetailmanager.GetOrganizationAsync(request);

				// The StatusId 2 exclusion runs on the loaded page, after paging has been applied.
				var list = list1.Result.Where(x => x.StatusId != 2);
				List<Option> options = new List<Option>();
				if (list.Count() > 0)

					options = list.Select(obj => new Option(obj.OrganizationName, obj.OrganizationName, obj.OrganizationId.ToString(), obj.OrganizationId.ToString())).ToList();

				SelectResponse<List<Option>> responseResult = new SelectResponse<List<Option>>() { Result = options, TotalRecords = options.Count };
				return responseResult;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	    /// <summary>
	    /// Published as "customerautocompleteasync". It works like the organization autocomplete,
	    /// but adds the customers app's installedappid when that app is installed, uses paging with
	    /// 20, and also drops RefStatusId 4 in memory.
	    /// </summary>
	    [Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "Get customer_autocomplete", AppName = "crm", Description = "Get customer_autocomplete", ParamName1 = "term", ParamName2 = "authtoken", UniqueName = "galmelio_crm_customer_autocomplete_async", MethodName = "customerautocompleteasync", ModuleName = "organization", PackageName = "galmelio")]
	    public async Task<SelectResponse<List<Option>>> CustomerAutoCompleteAsync(SelectRequest request, string term, string authtoken)
	    {

		    IOrganizationManager _contactDetailmanager = Unibase.Dependency.DependencyConfig.Resolve<IOrganizationManager>();

		    try
		    {
			    Exp exp = request.Filter();
			    exp &= EXP.Eq("statusid", 1);

			    if (!string.IsNullOrEmpty(term) &&term != "undefined")
			    {
				    term = term.Replace(" ", "");
				    exp &= EXP.Like(Organization.Property.OrganizationName.ToString(), term);

			    }

			    Unibase.Platform.Apps.Managers.IAppManager appManager =Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
			    var CustInstalledappid =
				    await appManager.GetInstalledAppAsync(request, "Galmelio_Platform_Crm_Customers_App_Customers");
			    // When the customers app is not installed, no installedappid term is added and
			    // organizations from any app can match.
			    if (CustInstalledappid.Result!=null)
			    {
                    exp &= EXP.Eq("installedappid", CustInstalledappid.Result.InstalledAppId);

                }
                request.Filter(exp);
					request.SetPaging(0, 20);
				    var list1 = await _contactDetailmanager.GetOrganizationAsync(request);

				    var list = list1.Result.Where(x => x.StatusId!=2 && x.RefStatusId!=4);
				    List<Option> options = new List<Option>();
				    if (list.Count() > 0)

					    options = list.Select(obj => new Option(obj.OrganizationName, obj.OrganizationName, obj.OrganizationId.ToString(), obj.OrganizationId.ToString())).ToList();
				
				    SelectResponse<List<Option>> responseResult = new SelectResponse<List<Option>>() { Result = options, TotalRecords = options.Count };
				    return responseResult;
		    }
		    catch (Exception ex)
		    {
			    throw ex;
		    }

	    }

		/// <summary>
		/// Returns a one-row table for the contact: its currency joined to the latest conversion
		/// row (by effectivedate) whose target is that currency. Ids and values default to 0, and
		/// the target currency name falls back to the contact's own currency name when no
		/// conversion row exists.
		/// </summary>
		public async Task<DataTable> GetConversionRateByOrganizationAsync(SelectRequest request, long OrganizationId)
		{
			var select = new Unibase.Data.Sql.Select()
				.From("galmeliocrm_contacts c")
				.LeftOuterJoin("unibase_currency curr", Exp.EqColumns("c.currencyid", "curr.currencyid"))
				.LeftOuterJoin("unibase_currencyconversion cc", Exp.EqColumns("c.currencyid", "cc.tocurrencyid"))
				.LeftOuterJoin("unibase_currency to_curr", Exp.EqColumns("to_curr.currencyid", "cc.tocurrencyid"))
				.LeftOuterJoin("unibase_currency from_curr", Exp.EqColumns("from_curr.currencyid", "cc.fromcurrencyid"))
				.OrderBy(new()
				{
					new("effectivedate", Unibase.Data.Enums.SortOrder.Descending)
				})
				.Top(1)
				.Where("contactid", OrganizationId)
				.Columns("coalesce(tocurrencyid, 0) as tocurrencyid, coalesce(fromcurrencyid, 0) as fromcurrencyid, coalesce(tocurrencyvalue, 0) as tocurrencyvalue, coalesce(fromcurrencyvalue, 0) as fromcurrencyvalue, coalesce(to_curr.currencyname, curr.currencyname) as to_currencyname, from_curr.currencyname as from_currencyname, cc.*");
			DataTable dt = await base.GetDataTableAsync(request, select.ToString(), select.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));
			return dt;
		}
		/// <summary>
		/// Finds the organization by id, or by org contact id as a fallback. It then loads the
		/// latest conversion from the identity's base currency to the organization's currency and
		/// sets ConversionRate and OperatorType on it. The response stays empty when the
		/// organization or its currency is missing.
		/// </summary>
		public async Task<SelectResponse<Unibase.Platform.Currencies.Infos.CurrencyConversion>> GetCurrencyConversionByOrganizationAsync(SelectRequest srequest,long OrganizationId)
		{
			var orgInfo = await GetOrganizationByIdAsync(srequest, OrganizationId);
			if (orgInfo.Result == null)
				orgInfo = await GetOrganizationBySpocIdAsync(srequest, OrganizationId);
			long CurrencyId = 0;
			var currconvInfo = new SelectResponse<Unibase.Platform.Currencies.Infos.CurrencyConversion>();
			if (orgInfo.Result != null)
			{
				CurrencyId = orgInfo.Result.CurrencyId;
				
				if (CurrencyId != 0)
				{
					 currconvInfo = await GetLatestCurrencyConversionAsync(srequest, CurrencyId);
					if (currconvInfo.Result != null)
					{
						// For example, FromCurrencyValue 1 and ToCurrencyValue 83 take the else
						// branch and give rate 83 with "/". FromCurrencyValue 100 and
						// ToCurrencyValue 1 give the row's ExchangeValue with "*".
						if (currconvInfo.Result.FromCurrencyValue >= currconvInfo.Result.ToCurrencyValue)
						{
							currconvInfo.Result.ConversionRate = currconvInfo.Result.ExchangeValue;
							currconvInfo.Result.OperatorType = "*";
						}
						else
						{
							currconvInfo.Result.ConversionRate = currconvInfo.Result.ToCurrencyValue;
							currconvInfo.Result.OperatorType = "/";
						}

					}
				}
			}

			return currconvInfo;
		}
		/// <summary>
		/// The source currency comes from the identity's "basecurrencyid" setting. Both currency
		/// terms are AND-ed onto the existing filter, and sorting by effectivedate descending makes
		/// the single row returned the latest one.
		/// </summary>
		public async Task<SelectResponse<Unibase.Platform.Currencies.Infos.CurrencyConversion>> GetLatestCurrencyConversionAsync(SelectRequest srequest, long ToCurrencyId)
		{
			long FromCurrencyId = srequest.Identity.GetSetting<long>("basecurrencyid");
 
			Exp exp = srequest.Filter();
			exp &= EXP.Eq(Unibase.Platform.Currencies.Infos.CurrencyConversion.Property.ToCurrencyId.ToString(),ToCurrencyId );
			exp &= EXP.Eq(Unibase.Platform.Currencies.Infos.CurrencyConversion.Property.FromCurrencyId.ToString(), FromCurrencyId);
			srequest.Filter(exp);
			srequest.SortBy(new Unibase.Data.Sorting.SortList { new Unibase.Data.Sorting.Sort("effectivedate", Unibase.Data.Enums.SortOrder.Descending) });
			return await base.GetSingleAsync<Unibase.Platform.Currencies.Infos.CurrencyConversion>(srequest);
		}

		/// <summary>
		/// Finds organizations (organizationtypeid 1) whose contact name matches after lowercasing
		/// and removing spaces on both sides. For example, " Blue Sky " matches a stored "Blue
		/// sky". A null ContactName fails at Trim.
		/// </summary>
		public async Task<DataTable> GetOrgNameAsync(SelectRequest request,string ContactName)
		{
            string orgQuer = @"select contactname,contactid from galmeliocrm_contacts c inner join galmeliocrm_organizations o on o.organizationid=c.contactid where organizationtypeid=1 and  lower(replace(contactname,' ',''))=@contactname";
			var orgPara = new List<Parameter>
				{
					new ("@contactname", ContactName.Trim().ToString().Replace(" ", string.Empty).ToLower())
				};

			DataTable orgData = await GetDataTableAsync(request, orgQuer, orgPara);
			return orgData;
		}

		/// <summary>
		/// Published as "getorganizationbyorganizationname". It returns rows for organizations
		/// whose normalised name matches, or whose org contacts have the given phone number. It
		/// produces one row per matching organization, org contact and phone combination, so an
		/// organization can appear more than once.
		/// </summary>
		[Unibase.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "getorganizationnames",  ParamName1 ="organizationname" , ParamName2="phonenumber" , AppName = "crm", Description = "getorganization", UniqueName = "galmelio_crm_organization_getorganizationbyorganizationname", MethodName = "getorganizationbyorganizationname", ModuleName = "organization", PackageName = "galmelio")]
		public async Task<SelectResponse<List<Dictionary<string, object>>>> GetOrgNameAsync(SelectRequest request, string OrganizatioName, string PhoneNumber)
		{
            string orgQuer = @"select c.contactname,c.contactid,cn.phonenumber,c.cin from galmeliocrm_organizations org  inner join galmeliocrm_contacts  c  on c.contactid=org.organizationid inner join galmeliocrm_orgcontacts o on o.orgid=c.contactid  inner join galmeliocrm_contactnumbers cn on cn.contactid=o.orgcontactid where lower(replace(c.contactname,' ',''))=@organizationname or cn.phonenumber=@phonenumber";
            // The name is normalised the same way as the SQL side, lowercased with spaces removed.
            // A null phone is bound as an empty string.
            var Parameter = new List<Parameter>
				{
					new ("@organizationname", OrganizatioName.Trim().ToString().Replace(" ", string.Empty).ToLower()),
					new ("@phonenumber", PhoneNumber ?? string.Empty)
				};
			request.SortBy(new Unibase.Data.Sorting.SortList { new Unibase.Data.Sorting.Sort("contactid", Unibase.Data.Enums.SortOrder.Descending) });
			// The raw query goes through GetJsonAsync with contactid as default sort, and the
			// request is sorted by contactid descending. Its Data string is deserialized into one
			// dictionary per row, and TotalRecords comes from that call.
			var options1 = new SelectOptions
			{
				DefaultSort = "contactid",
				Parameters = Parameter,
				Query = orgQuer.ToString(),
				__TableName = ""
			};
			var data = await GetJsonAsync(request, "", options1);
			List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
			if (!string.IsNullOrEmpty(data.Result.Data))
				result = JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(data.Result.Data);
			SelectResponse<List<Dictionary<string, object>>>  responseResult = new SelectResponse<List<Dictionary<string, object>>>() { Result = result, TotalRecords = data.TotalRecords };
			return responseResult;
		}
        /// <summary>
        /// Published as "unlockorganization". It finds the contact for a global CIN and moves the
        /// matching organization rows to the "lead" stage of the "customers" app, clearing
        /// issystemlock. A contact id of 0 is reported as an error naming the CIN.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "unlockorganization",  ParamName1 ="organizationid"  , AppName = "crm", Description = "unlockorganization", UniqueName = "galmelio_crm_organization_lockorganization", MethodName = "unlockorganization", ModuleName = "organization", PackageName = "galmelio")]
        public async Task<ActionResponse<Infos.Organization>> UnLockOrganization(ActionRequest request,string GlobalCIN)
        {
			var connection = GetConnectionAsync(request);
			// Stage and app titles are matched case-insensitively. The first stageid returned is
			// the one applied.
			Select leadquery = new Select("unibase_stages s")
				.Columns("stageid")
				.InnerJoin("unibase_installedapps i", Exp.EqColumns("s.installedappid", "i.installedappid"))
				.Where(Exp.EqCaseInSensitive("stagename", "lead")).Where(Exp.EqCaseInSensitive("apptitle", "customers"));
			Select slct = new Select()
				.From("galmeliocrm_contacts")
				.Where("globalcin",GlobalCIN)
				.Columns("contactid");

			long contactid= await _dbContext.ExecuteScalarAsync<long>(GetConnectionAsync(request), slct.ToString(), Unibase.Data.Enums.InstructionType.Text, slct.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));
			if (contactid==0)
			{
				return ActionResponse<Infos.Organization>.CreateErrorResponse("1", "Global Cin Not found -" + GlobalCIN);
			}

			string query = leadquery.ToString();
			long leadstageid = await _dbContext.ExecuteScalarAsync<long>(GetConnectionAsync(request), query, Unibase.Data.Enums.InstructionType.Text, leadquery.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));
			Dictionary<string, object> _values = new Dictionary<string, object>
				{
					{ "stageid", leadstageid},
					{ "issystemlock", false }
				};
			// The update targets organizations through the CIN subquery, so every contact with
			// that global CIN is covered. Success is returned without checking the number of rows
			// updated.
			Update result = new Update("galmeliocrm_organizations")
				.Values(_values)
				.Where(Exp.InQuery("organizationid", slct));
			var res1 = await _repository.ExecuteAsync(request, result);

			return ActionResponse<Infos.Organization>.CreateSuccessResponse("Organization UnLocked Successfully", null);
		}


    }
}
