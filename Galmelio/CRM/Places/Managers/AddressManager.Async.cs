/*
 * Reads and writes contact addresses for the CRM, and also runs the billing-info save that links
 * an organization to its contact, tax number, address, tags, manager and currency. Read methods
 * add conditions to the filter already on the caller's SelectRequest and pass the request to the
 * inherited GetListAsync or GetSingleAsync helpers, so the request object is changed by each call.
 * Write methods open a RequestTransaction, write through the inherited _repository, and commit or
 * roll back only when that transaction was started by the call itself, so they can join a
 * transaction the caller already holds. ChangeAddressStatusAsync moves the contact's default to
 * another address before changing the status of the current default. SaveBillingInfoAsync runs a
 * long chain of inserts and updates in one transaction and calls GetAddressesByContactIdAsync to
 * find the organization's existing address.
 */
using Galmelio.CRM.Contacts.Entities;
using Galmelio.CRM.Contacts.Enums;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Infos;
using Galmelio.CRM.Places.Requests;
using Galmelio.CRM.Requests;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Apps.Enums;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Data.Helpers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;
using Unibase.Platform.Membership.Managers;
using Unibase.Platform.Membership.Requests;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using User = Unibase.Platform.Membership.Requests.User;
using Unibase.Platform.Managers;
using Unibase.Data.Sql;
using Unibase.Data;
using Unibase.Data.Expressions;
using System.Data.Common;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using System.Net;
using Galmelio.CRM.Places.Entities;
using Galmelio.CRM.Publish.Infos.Routes;
using Galmelio.CRM.Leads.Enums;

namespace Galmelio.CRM.Places.Managers
{
    /// <summary>
    /// Address manager built on BaseManager, which supplies _repository and the list, single-row
    /// and DataTable query helpers used here. Collaborating managers are resolved once in the
    /// constructor and kept in readonly fields for the lifetime of the instance.
    /// </summary>
    internal class AddressManager : BaseManager, IAddressManager
    {
        /// <summary>
        /// Used by SaveBillingInfoAsync to load the organization by id and to read its
        /// DefaultOrgContactId.
        /// </summary>
        private readonly Galmelio.CRM.Contacts.Managers.IOrganizationManager _organizationManager;
        /// <summary>
        /// Used by SaveBillingInfoAsync to find the fixed default employee and any existing manager
        /// row for a LOB and address.
        /// </summary>
        private readonly Galmelio.CRM.Contacts.Managers.IContactManager _conatactManager;
        /// <summary>
        /// Looks up installed apps by unique id, which gives the InstalledAppId that series
        /// settings, stages and contact rows are tied to.
        /// </summary>
        private readonly IAppManager _appManager;
        /// <summary>
        /// Generates the series code that becomes the CIN of a user and contact created in
        /// SaveBillingInfoAsync.
        /// </summary>
        private readonly ISeriesManager _seriesManager;
        /// <summary>
        /// Resolves stages by status name or as the first stage of an app, so that new contacts and
        /// organizations are placed in the customer stage.
        /// </summary>
        private readonly IStageManager _stageManager;
        /// <summary>
        /// Resolves every dependency from DependencyConfig when the manager is created, so those
        /// registrations must exist before the first instance is built. SaveAddressAsync resolves
        /// IContactManager again locally instead of using _conatactManager.
        /// </summary>
        public AddressManager()
        {
            _organizationManager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IOrganizationManager>();
            _appManager = DependencyConfig.Resolve<IAppManager>();
            _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            _stageManager = DependencyConfig.Resolve<IStageManager>();
            _conatactManager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IContactManager>();
        }
        /// <summary>
        /// Lists every address of one contact. The ContactId condition is ANDed onto the caller's
        /// existing filter, so any earlier conditions still apply. Results are sorted by CityName
        /// ascending. SaveBillingInfoAsync passes an organization id here and treats the first row
        /// as the organization's primary address.
        /// </summary>
        [SelectMethod(ApiName = "getaddressbycontactid", AppName = "crm", Description = "getaddressbycontactid", UniqueName = "galmelio_crm_address_getaddressbycontactid", ModuleName = "address", PackageName = "galmelio", MethodName = "getaddressbycontactid", ParamName1 = "contactid")]
        public async Task<SelectResponse<List<Galmelio.CRM.Places.Infos.Address>>> GetAddressesByContactIdAsync(SelectRequest srequest, long ContactId)
        {
            // The current filter is read first and written back with the extra condition. Because
            // srequest is mutated, reusing the same request after this call keeps the ContactId
            // filter and the sort.
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(Galmelio.CRM.Places.Infos.Address.Property.ContactId.ToString(), ContactId);
            srequest.Filter(filter);
            srequest.SortBy(new SortList { new Sort(Galmelio.CRM.Places.Infos.Address.Property.CityName.ToString(), SortOrder.Ascending) });
            var infoList = await base.GetListAsync<Galmelio.CRM.Places.Infos.Address>(srequest);
            return infoList;
        }
        /// <summary>
        /// Returns the single address whose ContactAddressId matches, combined with whatever filter
        /// the caller already set on srequest.
        /// </summary>
        [SelectMethod(ApiName = "getaddressbycontactaddressid", AppName = "crm", Description = "getaddress", UniqueName = "galmelio_crm_address_getaddressbycontactaddressid", ModuleName = "address", PackageName = "galmelio", MethodName = "getaddressbycontactaddressid", ParamName1 = "contactaddressid")]
        public async Task<SelectResponse<Galmelio.CRM.Places.Infos.Address>> GetAddressAsync(SelectRequest srequest, long contactaddressid)
        {
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(Galmelio.CRM.Places.Infos.Address.Property.ContactAddressId.ToString(), contactaddressid);
            srequest.Filter(filter);

            var result = await base.GetSingleAsync<Galmelio.CRM.Places.Infos.Address>(srequest);
            return result;
        }
        /// <summary>
        /// Finds a contact's default address with a subquery rather than a second round trip. The
        /// subquery selects defaultaddressid from the contact row, and the address must have a
        /// ContactAddressId IN that result. If the contact has no row, or its default id matches no
        /// address, the single result comes back empty.
        /// </summary>
        [SelectMethod(ApiName = "getdefaultaddressbycontactid", AppName = "crm", Description = "getdefaultaddressbycontactid", UniqueName = "galmelio_crm_address_getdefaultaddressbycontactid", ModuleName = "address", PackageName = "galmelio", MethodName = "getdefaultaddressbycontactid", ParamName1 = "contactid")]
        public async Task<SelectResponse<Galmelio.CRM.Places.Infos.Address>> GetDefaultAddressByContactIdAsync(SelectRequest srequest, long ContactId)
        {
            Exp filter = srequest.Filter();
            Select subQry = new Select(GalmelioCrmContactsEntity.ObjectName).Columns("defaultaddressid").Where(GalmelioCrmContactsEntity.Property.ContactId.PropertyName(), ContactId);
            // The IN subquery is evaluated by the database together with the caller's other filter
            // conditions in one statement.
            filter &= Exp.In(GalmelioCrmContactAddressEntity.Property.ContactAddressId.PropertyName(), subQry);
            srequest.Filter(filter);

            var infoList = await base.GetSingleAsync<Galmelio.CRM.Places.Infos.Address>(srequest);
            return infoList;
        }

        /// <summary>
        /// Makes obj.ContactAddressId the default address of obj.ContactId. It then sets both
        /// StatusId and ActiveStatus of that address to Active, so the address chosen as default is
        /// not left inactive. Both updates run in one transaction.
        /// </summary>
        [ActionMethod(ApiName = "changedefaultaddress", AppName = "crm", Description = "changedefaultaddress", UniqueName = "galmelio_crm_address_changedefaultaddress", ModuleName = "address", PackageName = "galmelio", MethodName = "changedefaultaddress")]

        public async Task<ActionResponse<Galmelio.CRM.Places.Infos.Address>> ChangeDefaultAddressAsync(ActionRequest request, Galmelio.CRM.Places.Requests.Address obj)
        {
            // BeginTransactionAsync either starts a new transaction or joins the caller's.
            // StartedLocal is true only in the first case, and only then does this method commit,
            // leaving an outer transaction for its owner to finish.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);

                //Update Default Address To Related Contnacts  
                Update updateQryh = new Update(GalmelioCrmContactsEntity.ObjectName).Value(GalmelioCrmContactsEntity.Property.DefaultAddressId.PropertyName(), obj.ContactAddressId).Where(Exp.Eq(GalmelioCrmContactsEntity.Property.ContactId.PropertyName(), obj.ContactId));
                // The contact row is the one that records which address is the default. This
                // update points it at the chosen address.
                var ds = await _repository.ExecuteAsync(request, updateQryh);

                // Both status columns are set to the same Active value, so later reads that check
                // either column see the address as active.
                Update updateQrya = new Update(GalmelioCrmContactAddressEntity.ObjectName).Value(GalmelioCrmContactAddressEntity.Property.StatusId.PropertyName(), (int)EntityStatus.Active).Value(GalmelioCrmContactAddressEntity.Property.ActiveStatus.PropertyName(), (int)EntityStatus.Active).Where(Exp.Eq(GalmelioCrmContactAddressEntity.Property.ContactAddressId.PropertyName(), obj.ContactAddressId));
                var ds1 = await _repository.ExecuteAsync(request, updateQrya);

                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return Unibase.Platform.Data.ActionResponse<Galmelio.CRM.Places.Infos.Address>.CreateSuccessResponse("Default Address Changed Successfully");
            }
        }

        /// <summary>
        /// Sets the status of one address, with obj.Status written to both ActiveStatus and
        /// StatusId. If the address is the contact's current default, the default is first moved to
        /// the next non-deactivated address. The change is refused when that address is the
        /// contact's only remaining one. The reply message depends on the StatusId value returned
        /// from the save.
        /// </summary>
        [ActionMethod(ApiName = "changeaddressstatus", AppName = "crm", Description = "changeaddressstatus", UniqueName = "galmelio_crm_address_changeaddressstatus", ModuleName = "address", PackageName = "galmelio", MethodName = "changeaddressstatus")]

        public async Task<ActionResponse<Galmelio.CRM.Places.Infos.Address>> ChangeAddressStatusAsync(ActionRequest request, Galmelio.CRM.Places.Requests.Address obj)
        {
            // A zero id means no address was chosen, so the method returns error code "1" before
            // opening any transaction.
            if (obj.ContactAddressId == 0)
            {
                return ActionResponse<Galmelio.CRM.Places.Infos.Address>.CreateErrorResponse("1", "Address is invalid");
            }
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                var parameter = new List<Parameter>();
                // Starts from the caller's filter and adds ContactId so that only this contact's
                // row is read. The value is also passed as a named parameter for the query.
                var filter = srequest.Filter();
                filter &= Exp.Eq("ContactId", obj.ContactId);
                parameter.Add(new Parameter("ContactId", obj.ContactId));
                var cQuery = new Select("GalmelioCrm_Contacts").Columns("DefaultAddressId").Where(filter);
                // The contact row must exist and hold a numeric DefaultAddressId. Rows[0] and
                // long.Parse are applied without checks, so a missing row or a NULL value throws
                // inside the transaction.
                var dt = await GetDataTableAsync(srequest, cQuery, parameter);
                string cs = dt.Rows[0]["DefaultAddressId"].ToString();
                var Result = long.Parse(cs);
                // The default moves whenever the address being changed is the default, whatever
                // status is being set.
                if (Result == obj.ContactAddressId)
                {
                    // Lists the contact's addresses whose StatusId is not 2, joined to city and
                    // district names. Each address is numbered 1, 2, 3 and so on in a Row column
                    // by ascending ContactAddressId, and that number is used to step to the next
                    // address.
                    var SqlCom = "select ca.ContactAddressId,ca.AddressName,ca.AliasName,ca.AddressLine1,ca.AddressLine2,ca.ZipCode,ca.GSTNo,c.CityName,d.DistrictName,ca.StatusId, ROW_NUMBER() OVER(ORDER BY ContactAddressId ASC) AS Row from GalmelioCrm_ContactAddress ca left outer join GalmelioCrm_Cities c on ca.CityId=c.CityId left outer join GalmelioCrm_Districts d on c.DistrictId=d.DistrictId left outer join GalmelioCrm_States s on c.CityId=s.StateId where ca.ContactId=" + obj.ContactId + " and ca.StatusId !=2";
                    var query = new Select().FromQuery(SqlCom).AllColumns();
                    var addrdt = await GetDataTableAsync(srequest, query);
                    // DataTable.Select picks, in memory, the row of the address being changed, if
                    // it is still in the non-deactivated list.
                    DataRow[] filteredRows = addrdt.Select($"ContactAddressId = {obj.ContactAddressId}");
                    // With at most one listed address, if that address is the one being changed,
                    // the contact would be left without another default, so the call fails with
                    // "Last Address". The table must hold at least one row here, because Rows[0]
                    // is read without a check.
                    if (addrdt.Rows.Count <= 1)
                    {
                        if (long.Parse(addrdt.Rows[0]["ContactAddressId"].ToString()) == obj.ContactAddressId)
                        {
                            return ActionResponse<Galmelio.CRM.Places.Infos.Address>.CreateErrorResponse("1", "Last Address");
                        }
                    }

                    // If the address is not in the list, for example because it already has
                    // StatusId 2, the first row stands in as the current row.
                    DataRow currentRow = filteredRows.Length > 0 ? filteredRows[0] : addrdt.Rows[0];
                    // The next address is the one numbered one higher. For addresses 10, 15 and 22
                    // numbered 1, 2 and 3, changing 15 (Row 2) looks for Row 3 and picks 22.
                    var rowno = long.Parse(currentRow["Row"].ToString()) + 1;
                    DataRow[] filteredRows1 = addrdt.Select($"Row = {rowno}");
                    // When there is no higher row, the search wraps to Row 1. In the example
                    // above, changing 22 (Row 3) finds no Row 4 and picks 10.
                    if (filteredRows1.Length == 0)
                    {
                        rowno = 1;
                        filteredRows1 = addrdt.Select($"Row = {rowno}");
                    }
                    // Falls back to the first row if even Row 1 is missing, so nextRow is never
                    // null once the table has rows.
                    DataRow nextRow = filteredRows1.Length > 0 ? filteredRows1[0] : addrdt.Rows[0];
                    var exaddrid = long.Parse(nextRow["ContactAddressId"].ToString());


                    // Points the contact's DefaultAddressId at the chosen neighbour before the
                    // status change below is saved.
                    Update updateQryh = new Update(GalmelioCrmContactsEntity.ObjectName).Value(GalmelioCrmContactsEntity.Property.DefaultAddressId.PropertyName(), exaddrid).Where(Exp.Eq(GalmelioCrmContactsEntity.Property.ContactId.PropertyName(), obj.ContactId));
                    var ds1 = await _repository.ExecuteAsync(request, updateQryh);
                }

                // The key/value save below needs its own options. IsNewEntity false together with
                // Id set to the address id marks it as a write to the existing ContactAddress row
                // keyed by ContactAddressId. The "__Id" and "__IsNewEntity" entries repeat the
                // same values inside the parameter set.
                Dictionary<string, object> Parameters = new Dictionary<string, object>();
                var options = new EntityOptions
                {
                    IsIdentity = true,
                    IsNewEntity = false,
                    TableName = "GalmelioCrm_ContactAddress",
                    PkColumn = "ContactAddressId",
                    IsExcludeFromAudit = false,
                    Id = obj.ContactAddressId
                };
                // The same integer from obj.Status goes into both ActiveStatus and StatusId,
                // keeping the two columns in step.
                Parameters.Add("ActiveStatus", (int)obj.Status);
                Parameters.Add("__Id", obj.ContactAddressId);
                Parameters.Add("__IsNewEntity", false);
                Parameters.Add(GalmelioCrmContactAddressEntity.Property.StatusId.ToString() , (int)obj.Status);
                var response = await _repository.SaveAsync(request, options, Parameters);
                // The commit happens before the response is read, so the message below describes
                // data that has already been committed when this call owns the transaction.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                // The saved values come back as a dictionary keyed by column name. StatusId "1"
                // reports activation, "2" reports deactivation, and any other value passes the
                // repository's own message through. A null Result also returns a success response
                // carrying that message.
                if (response.Result != null)
                {
                    IDictionary<string, object> cdict = response.Result as IDictionary<string, object>;
                    if (cdict[GalmelioCrmContactAddressEntity.Property.StatusId.ToString()].ToString() == "1")
                        return ActionResponse<Galmelio.CRM.Places.Infos.Address>.CreateSuccessResponse("Address Activated successfully");
                    else if (cdict[GalmelioCrmContactAddressEntity.Property.StatusId.ToString()].ToString() == "2")
                        return ActionResponse<Galmelio.CRM.Places.Infos.Address>.CreateSuccessResponse("Address De-Activated successfully");
                    else
                        return ActionResponse<Galmelio.CRM.Places.Infos.Address>.CreateSuccessResponse(response.Message);
                }
                else
                    return ActionResponse<Galmelio.CRM.Places.Infos.Address>.CreateSuccessResponse(response.Message);
            }
        }
        /// <summary>
        /// Returns one address of a contact, optionally narrowed to an exact AddressName. An empty
        /// or null name skips that condition, so any address of the contact can match. Sorting by
        /// ContactAddressId descending makes the single result the matching address with the
        /// highest id.
        /// </summary>
        public async Task<SelectResponse<Galmelio.CRM.Places.Infos.Address>> GetAddressByNameAsync(SelectRequest srequest, long ContactId, string AddressName)
        {
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(Galmelio.CRM.Places.Infos.Address.Property.ContactId.ToString(), ContactId);
            if (!string.IsNullOrEmpty(AddressName))
                filter &= Exp.EqString(Galmelio.CRM.Places.Infos.Address.Property.AddressName.ToString(), AddressName);
            srequest.Filter(filter);
            srequest.SortBy(new SortList { new Sort(Galmelio.CRM.Places.Infos.Address.Property.ContactAddressId.ToString(), SortOrder.Descending) });
            return await base.GetSingleAsync<Galmelio.CRM.Places.Infos.Address>(srequest);
        }

        /// <summary>
        /// Returns the address with the given VersionGuid. If several rows share it, the descending
        /// ContactAddressId sort returns the one with the highest id.
        /// </summary>
        public async Task<SelectResponse<Galmelio.CRM.Places.Infos.Address>> GetAddressByGuidAsync(SelectRequest srequest, string VersionGuid)
        {
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(Galmelio.CRM.Places.Infos.Address.Property.VersionGuid.ToString(), VersionGuid);
            srequest.Filter(filter);
            srequest.SortBy(new SortList { new Sort(Galmelio.CRM.Places.Infos.Address.Property.ContactAddressId.ToString(), SortOrder.Descending) });
            return await base.GetSingleAsync<Galmelio.CRM.Places.Infos.Address>(srequest);
        }
        /// <summary>
        /// Matches the AliasName column against the value passed as AddressName, with no contact
        /// condition and no sort. When several addresses share an alias, which one is returned
        /// depends on the order the query yields rows.
        /// </summary>
        public async Task<SelectResponse<Galmelio.CRM.Places.Infos.Address>> GetAddressByAliasNameAsync(SelectRequest srequest, string AddressName)
        {
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(Galmelio.CRM.Places.Infos.Address.Property.AliasName.ToString(), AddressName);
            srequest.Filter(filter);
            return await base.GetSingleAsync<Galmelio.CRM.Places.Infos.Address>(srequest);
        }
        /// <summary>
        /// Stores latitude and longitude on an existing address as text and stamps the geotag date
        /// when the caller sent none. The row is loaded first and saved back whole, so its other
        /// columns keep their stored values. A zero id is rejected before the transaction opens.
        /// </summary>
        [ActionMethod(ApiName = "saveaddresscoordinates", AppName = "crm", Description = "saveaddresscoordinates", UniqueName = "galmelio_crm_address_saveaddresscoordinates", ModuleName = "address", PackageName = "galmelio", MethodName = "saveaddresscoordinates")]
        public async Task<ActionResponse<Galmelio.CRM.Places.Infos.Address>> SaveAddressCoordinatesAsync(ActionRequest request, Galmelio.CRM.Places.Requests.Address obj)
        {
            if (obj.ContactAddressId == 0)
            {
                return ActionResponse<Galmelio.CRM.Places.Infos.Address>.CreateErrorResponse("1", "Address is invalid");
            }
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                ContactAddressEntity addressentity = new ContactAddressEntity();
                if (obj.ContactAddressId != 0)
                {
                    addressentity.__IsNewEntity = false;
                    // Loading through the repository replaces the empty entity created above with
                    // the stored row.
                    addressentity = await _repository.GetAsync<ContactAddressEntity>(srequest, obj.ContactAddressId);
                }
                // A zero coordinate is written as the literal "0". Any other value is written with
                // the numeric type's ToString.
                addressentity.AddrLatd = (obj.Latd == 0) ? "0" : obj.Latd.ToString();
                addressentity.AddrLgtd = (obj.Lgtd == 0) ? "0" : obj.Lgtd.ToString();
                // The coordinate checks pass for any value whose text is not empty. The date is
                // stamped with UtcNow only when the incoming GeoTaggedDate is null or
                // DateTime.MinValue; a supplied date leaves GeoTaggedDate and lastupdateddate as
                // they were loaded.
                if (!string.IsNullOrEmpty(obj.Latd.ToString()) && !string.IsNullOrEmpty(obj.Lgtd.ToString()) && (string.IsNullOrEmpty(obj.GeoTaggedDate.ToString()) || obj.GeoTaggedDate == DateTime.MinValue))
                {
                    addressentity.GeoTaggedDate = DateTime.UtcNow;
                    addressentity.lastupdateddate = DateTime.UtcNow;
                }
                // The whole loaded entity is saved, so the coordinate and date changes are written
                // together with the unchanged columns.
                var result = await _repository.SaveAsync<ContactAddressEntity>(request, addressentity);
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                // Success is judged by the entity's own __Id. Because the entity was loaded by id,
                // a non-zero id gives the success message.
                if (addressentity.__Id != 0)
                {
                    return ActionResponse<Galmelio.CRM.Places.Infos.Address>.CreateSuccessResponse("Address Updated Successfully");
                }
                else
                {
                    return ActionResponse<Galmelio.CRM.Places.Infos.Address>.CreateErrorResponse("1", "Address Updated  Failed");
                }
			}
        }


        /// <summary>
        /// Creates or updates the single "Primary" address of a contact and returns the address id
        /// in the success response. If the contact already has a DefaultAddressId, that row is
        /// overwritten with the city, first line and zip code. Otherwise a new row is inserted.
        /// Only the address row is written here.
        /// </summary>
        public async Task<ActionResponse> SaveAddressAsync(ActionRequest request, Galmelio.CRM.Places.Requests.Address obj)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                ContactAddressEntity addressentity = new ContactAddressEntity();
                var contactManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IContactManager>();
                // The contact must exist, because Result is dereferenced directly to read
                // DefaultAddressId.
                var contactdata = await contactManager.GetContactAsync(srequest, obj.ContactId);
                // A non-zero DefaultAddressId selects an update of that address. Zero means the
                // contact has no default yet, so a new row is inserted.
                if (contactdata.Result.DefaultAddressId != 0)
                {
                    addressentity.__IsNewEntity = false;
                    // Setting __Id to the default address id makes the save target that existing
                    // row instead of creating one.
                    addressentity.__Id = contactdata.Result.DefaultAddressId;
                    addressentity.CityId = obj.CityId;
                    addressentity.ContactId = obj.ContactId;
                    addressentity.AddressLine1 = obj.Addressline1;
                    addressentity.AddressName = "Primary";
                    addressentity.ZipCode = obj.ZipCode;
                }
                else
                {
                    addressentity.__IsNewEntity = true;
                    addressentity.CityId = obj.CityId;
                    addressentity.ContactId = obj.ContactId;
                    addressentity.AddressLine1 = obj.Addressline1;
                    addressentity.AddressName = "Primary";
                    addressentity.ZipCode = obj.ZipCode;
                }
                
                var result = await _repository.SaveAsync<ContactAddressEntity>(request, addressentity);
                // A null response or a null Result counts as failure. The transaction is rolled
                // back when this call owns it, and error code "1" is returned.
                if (result == null || result.Result == null)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse("1", "Address Save Failed");
                }
                // For an insert, the saved entity's __Id is the newly assigned key. For an update,
                // it is the existing default address id.
                long contataddressid = result.Result.__Id;
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse("Address Saved Successfully", contataddressid);                
            }
        }

        [SelectMethod(ApiName = "getlatlongbyaddress", AppName = "crm", Description = "getlatlongbyaddress", UniqueName = "galmelio_crm_address_getlatlongbyaddress", ModuleName = "address", PackageName = "galmelio", MethodName = "getlatlongbyaddress", ParamName1 = "address")]
        public async Task<string> GetLatLongByAddressAsync_delete(string address)
        {
            string result = "";
            return result;
        }

        /// <summary>
        /// Saves a route order given as a comma-separated list of route address ids. Each id's
        /// RouteIndex is set to its zero-based position, so "41,7,19" gives 41 index 0, 7 index 1
        /// and 19 index 2. A null or empty string updates nothing and still reports success.
        /// </summary>
        [ActionMethod(ApiName = "refreshrouteindexes", AppName = "crm", Description = "refreshrouteindexes", UniqueName = "galmelio_crm_address_refreshrouteindexes", ModuleName = "address", PackageName = "galmelio", MethodName = "refreshrouteindexes", ParamName1 = "routeaddressids")]
        public async Task<ActionResponse> RefreshRouteIndexesAsync(ActionRequest request, string RouteAddressIds)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // Any exception, such as a non-numeric entry that makes Convert.ToInt64 throw,
                // rolls back the updates already made when this call owns the transaction, and the
                // exception message is returned in the error.
                try
                {
                    SelectRequest srequest = SelectRequest.FromRequest(request);
                    if (!string.IsNullOrEmpty(RouteAddressIds))
                    {
                        int index = 0;
                        string[] RouteAddressIdsListStr = RouteAddressIds.Split(',');
                        Int64[] Routeaddressidsarray = new Int64[RouteAddressIdsListStr.Length];
                        // One UPDATE runs per id, all inside the same transaction. An id listed
                        // twice ends with the index of its last position.
                        for (int i = 0; RouteAddressIdsListStr.Length > i; i++)
                        {
                            index = i;
                            Int64 RouteAddressId = Convert.ToInt64(RouteAddressIdsListStr[i]);

                            //Update RouteIndex To Order
                            Dictionary<string, object> IndexParameter = new Dictionary<string, object>();
                            // The loop counter itself is the stored index, so indexes start at 0
                            // and follow the order of the input list.
                            IndexParameter.Add(RouteAddress.Property.RouteIndex.ToString(), index);
                            Update UpdateRouteIndex = new Update().From(RouteAddressesEntity.ObjectName).Values(IndexParameter).Where(Exp.Eq(RouteAddressesEntity.Property.RouteAddressId.ToString(), RouteAddressId));
                            var ds = await _repository.ExecuteAsync(request, UpdateRouteIndex);
                        }
                    }
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    return ActionResponse.CreateSuccessResponse("Address indexes changed successfully");
                }
                catch (Exception ex)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse("1", "Error in update." + ex.Message);
                }
            }
        }

        #region BillingInfo

        /// <summary>
        /// Saves an organization's billing details in one transaction: contact, tax number, primary
        /// address, phone, default address, LOB tag, manager, currency and follower. When
        /// OrganizationType is 1 and no ContactId is given, it first creates a restricted user and
        /// a matching contact and org-contact row, creates a GST detail, and promotes the
        /// organization. Every step checks its result and, on error, rolls back a locally started
        /// transaction before returning.
        /// </summary>
        [ActionMethod(ApiName = "Save Billing Info", AppName = "crm", Description = "To save billing info", UniqueName = "galmelio_crm_servers_savebillinginfo", MethodName = "savebillinginfo", ModuleName = "address", PackageName = "Galmelio")]
        public async Task<ActionResponse> SaveBillingInfoAsync(ActionRequest aRequest, Galmelio.CRM.Requests.BillingAddress Obj)
        {
            // Unique id of the installed customers app, whose InstalledAppId supplies the contact
            // series and the customer stage for a newly created contact.
            string appUniqueId = "Galmelio_Platform_Crm_Customers_App_Customers";
            EntityOptions options = new EntityOptions();
            // Stays 0 unless billing info already exists or a new GST detail row is created below.
            // Its final value is written into the address row.
            long gstInDetailId = 0;
            // Filled from the organization's existing address or from the id returned by the
            // address save, and later used as the default address and as the manager's address.
            long contactAddressId = 0;
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // HttpStatusCode.NotFound.GetHashCode() is the enum's underlying value, so every error
            // code produced this way is the text "404". All input checks run before anything is
            // written.
            if (Obj.OrganizationId == 0)
                return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "Organization id shouldn't be zero");
            // A ContactId is required only when updating existing billing info for an organization
            // of type 1. A zero ContactId otherwise leads to creating a new contact.
            if (Obj.ContactId == 0 && Obj.OrganizationType == 1 && Obj.BillingInfoExists)
                return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "Contact id shouldn't be zero");
            // Existing billing info must name its LOB. New billing info may leave LobId at 0, and
            // the LOB is then resolved from tags further down.
            if (Obj.BillingInfoExists && Obj.LobId == 0)
                return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "LOB id shouldn't be zero");
            if (Obj.CurrencyId == 0)
                return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "Currency Id shouldn't be zero");
            // The city must be given either by id or by name.
            if (Obj.CityId == 0 && string.IsNullOrEmpty(Obj.CityName))
                return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "City name can't be empty");

            SelectRequest sRequest = SelectRequest.FromRequest(aRequest);
            // The organization must exist. Its record also provides DefaultOrgContactId for the
            // rename step later on.
            var contactInfo = await _organizationManager.GetOrganizationByIdAsync(sRequest, Obj.OrganizationId);
            if (contactInfo.Result == null)
                return ActionResponse.CreateErrorResponse("404", "Invalid contact");
            // Existing billing info reuses the GST detail id sent by the caller instead of
            // creating a new row.
            if (Obj.BillingInfoExists)
                gstInDetailId = Obj.GstIndetailId;

            Update updateQry;
            ActionResponse response;
            DataTable dt;
            IDictionary<string, object> dict;
            // From here on, each write joins this transaction. A failing step rolls back only when
            // this call started the transaction, and returns the step's message.
            using (RequestTransaction reqTran = await aRequest.BeginTransactionAsync())
            {
                // Only organizations of type 1 get contact handling: an existing contact is
                // updated, or a new one is created.
                if (Obj.OrganizationType == 1)
                {
                    if (Obj.ContactId != 0)
                    {
                        if (!string.IsNullOrEmpty(Obj.ContactName))
                        {
                            // New contacts are created below with the user's id as their
                            // ContactId, so the same id keys both the user row and the contact
                            // row. A new name is therefore written to both tables.
                            updateQry = new Update(UserEntity.ObjectName).Value(UserEntity.Property.UserName.ToString(), Obj.ContactName).Where(Exp.Eq(UserEntity.Property.UserId.ToString(), Obj.ContactId));
                            response = await _repository.ExecuteAsync(aRequest, updateQry);
                            if (response.Status == ResponseStatus.Error)
                            {
                                if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                                return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                            }

                            updateQry = new Update(ContactsEntity.ObjectName).Value(ContactsEntity.Property.ContactName.ToString(), Obj.ContactName).Where(Exp.Eq(ContactsEntity.Property.ContactId.ToString(), Obj.ContactId));
                            response = await _repository.ExecuteAsync(aRequest, updateQry);
                            if (response.Status == ResponseStatus.Error)
                            {
                                if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                                return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                            }
                        }

                        if (!string.IsNullOrEmpty(Obj.TaxNo))
                        {
                            // The GST detail rows are keyed by organization through their
                            // ContactId column, so every GST row of the organization receives the
                            // new number.
                            updateQry = new Update(GstInDetailEntity.ObjectName).Value(GstInDetailEntity.Property.GstInNo.ToString(), Obj.TaxNo).Where(Exp.Eq(GstInDetailEntity.Property.ContactId.ToString(), Obj.OrganizationId));
                            response = await _repository.ExecuteAsync(aRequest, updateQry);
                            if (response.Status == ResponseStatus.Error)
                            {
                                if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                                return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                            }
                        }
                    }
                    else
                    {
                        // No contact yet, so one is created. The installed customers app must
                        // exist because its id ties together the series settings, the contact row
                        // and the customer stage.
                        var appInfo = await _appManager.GetInstalledAppAsync(sRequest, appUniqueId);
                        if (appInfo.Result == null)
                        {
                            if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "Customers app info doesn't exists");
                        }

                        // Reads the contact series configured for the customers app, ordered by
                        // CreatedDate. Only the first row returned is used.
                        Select seriesSql = new Select(GalmelioCrmContactSeriesSettingsEntity.ObjectName).Columns(GalmelioCrmContactSeriesSettingsEntity.Property.ContactSeriesId.ToString()).Where(GalmelioCrmContactSeriesSettingsEntity.Property.AppInstalledAppId.ToString(), appInfo.Result.InstalledAppId).OrderBy(GalmelioCrmContactSeriesSettingsEntity.Property.CreatedDate.ToString(), false);
                        dt = await GetDataTableAsync(sRequest, seriesSql, seriesSql.GetParameters(SqlDialect.Default()));
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "Series is not configured.");
                        }
                        var seriesId = System.Convert.ToInt64(dt.Rows[0]["" + GalmelioCrmContactSeriesSettingsEntity.Property.ContactSeriesId.ToString() + ""]);

                        // The series code is generated against the Users table's CIN column and
                        // dated with the current UTC time. It becomes the CIN of both the new user
                        // and the new contact.
                        GenerateSeries _generateReq = new GenerateSeries { SeriesId = seriesId, TransactionDate = DateTime.UtcNow, TableName = UserEntity.ObjectName, SeriesColumnName = UserEntity.Property.CIN.ToString() };
                        var seriesInfo = await _seriesManager.GenerateSeriesCodeAsync(aRequest, _generateReq);
                        if (seriesInfo.Result == null)
                        {
                            if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "Error in generation of series code");
                        }

                        User userObj = new User();
                        userObj.UserName = Obj.ContactName;
                        userObj.PhoneNumber = Obj.PhoneNumber;
                        // A new GUID with its hyphens removed gives a 32-character hexadecimal
                        // UnibaseId for the user.
                        string uniid = Guid.NewGuid().ToString();
                        uniid = uniid.Replace("-", "");
                        userObj.UnibaseId = uniid;
                        // UserId 0 asks the membership manager to create a new user. The user
                        // belongs to the caller's tenant and is marked as restricted.
                        userObj.DefaultTenantId = aRequest.Identity.TenantId;
                        userObj.UserId = 0;
                        userObj.Cin = seriesInfo.Result.SeriesCode;
                        userObj.IsRestrictedUser = true;

                        var membershipManager = DependencyConfig.Resolve<IMembershipManager>();
                        var userResponse = await membershipManager.SaveUserAsync(aRequest, userObj);
                        if (userResponse.Status == ResponseStatus.Error)
                        {
                            if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), userResponse.Message);
                        }

                        // IsIdentity false with Id set to the new user's id makes the contact row
                        // take the user's id as its ContactId instead of receiving a generated
                        // key.
                        options = new EntityOptions { IsIdentity = false, IsNewEntity = true, TableName = GalmelioCrmContactsEntity.ObjectName, PkColumn = GalmelioCrmContactsEntity.Property.ContactId.ToString(), IsExcludeFromAudit = false, Id = userResponse.Result.UserId };
                        // The customer stage is found by the name of LeadStatus.Customer within
                        // the customers app. The new contact is placed in that stage.
                        var csInfo = await _stageManager.GetStageByStageStatusAsync(sRequest, appInfo.Result.InstalledAppId, LeadStatus.Customer.ToString());
                        if (csInfo.Result == null)
                        {
                            if (reqTran.StartedLocal) await sRequest.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "Customer stage doesn't found");
                        }

                        parameters = new Dictionary<string, object>();
                        parameters.Add(GalmelioCrmContactsEntity.Property.ContactName.ToString(), Obj.ContactName);
                        parameters.Add(GalmelioCrmContactsEntity.Property.CIN.ToString(), seriesInfo.Result.SeriesCode);
                        parameters.Add(GalmelioCrmContactsEntity.Property.InstalledAppId.ToString(), appInfo.Result.InstalledAppId);
                        parameters.Add(GalmelioCrmContactsEntity.Property.UserId.ToString(), userResponse.Result.UserId);
                        parameters.Add(GalmelioCrmContactsEntity.Property.StageId.ToString(), csInfo.Result.StageId);
                        parameters.Add(GalmelioCrmContactsEntity.Property.StatusId.ToString(), (int)EntityStatus.Active);
                        parameters.Add("__Id", userResponse.Result.UserId);
                        parameters.Add("__IsNewEntity", true);
                        response = await _repository.SaveAsync(aRequest, options, parameters);
                        if (response.Status == ResponseStatus.Error)
                        {
                            if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                        }

                        // The phonebook app's installed id is stored on the org-contact row
                        // created below.
                        appInfo = await _appManager.GetInstalledAppAsync(sRequest, "Galmelio_Platform_CRM_PhoneBook_App_PhoneBook");
                        if (appInfo.Result == null)
                        {
                            if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "Phonebook app info doesn't exists");
                        }

                        // The designation is the active one whose AppliedTypeId is 2 or 3, taken
                        // as the single top row ordered by DesignationId. If none exists,
                        // designationId stays 0 and the save continues.
                        long designationId = 0;
                        List<int> appliedTypes = new List<int> { 2, 3 };
                        Exp filter = Exp.In(GalmelioCrmDesignationsEntity.Property.AppliedTypeId.ToString(), appliedTypes) & Exp.Eq(GalmelioCrmDesignationsEntity.Property.StatusId.ToString(), (int)EntityStatus.Active);
                        var selectQry = new Select(GalmelioCrmDesignationsEntity.ObjectName).Columns(GalmelioCrmDesignationsEntity.Property.DesignationId.ToString()).Where(filter).OrderBy(GalmelioCrmDesignationsEntity.Property.DesignationId.ToString(), true).Top(1);
                        dt = await GetDataTableAsync(sRequest, selectQry, selectQry.GetParameters(SqlDialect.Default()));
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            designationId = System.Convert.ToInt64(dt.Rows[0]["DesignationId"].ToString());
                        }

                        var phoneBookAppInfo = await _appManager.GetInstalledAppAsync(sRequest, "Galmelio_Platform_CRM_PhoneBook_App_PhoneBook");
                        if (phoneBookAppInfo.Status == ResponseStatus.Error)
                        {
                            if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), phoneBookAppInfo.Message);
                        }

                        // An error from this stage lookup stops the whole save.
                        var stageInfo = await _stageManager.GetFirstStageAsync(sRequest, phoneBookAppInfo.Result.InstalledAppId, 3);
                        if(stageInfo.Status == ResponseStatus.Error)
                        {
                            if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), stageInfo.Message);
                        }

                        // The org-contact row is also keyed by the new user's id (IsIdentity
                        // false). It links the organization, the designation, the phonebook app
                        // and the tenant.
                        options = new EntityOptions { IsIdentity = false, IsNewEntity = true, TableName = OrgContactsEntity.ObjectName, PkColumn = OrgContactsEntity.Property.OrgContactId.ToString(), IsExcludeFromAudit = false, Id = userResponse.Result.UserId };
                        parameters = new Dictionary<string, object>();
                        parameters.Add(OrgContactsEntity.Property.OrgId.ToString(), Obj.OrganizationId);
                        parameters.Add(OrgContactsEntity.Property.DesignationId.ToString(), designationId);
                        parameters.Add(OrgContactsEntity.Property.InstalledAppId.ToString(), appInfo.Result.InstalledAppId);
                        parameters.Add(GalmelioCrmContactsEntity.Property.StatusId.ToString(), (int)EntityStatus.Active);
                        parameters.Add(OrgContactsEntity.Property.TenantId.ToString(), aRequest.Identity.TenantId);
                        parameters.Add("__Id", userResponse.Result.UserId);
                        parameters.Add("__IsNewEntity", true);
                        response = await _repository.SaveAsync(aRequest, options, parameters);
                        if (response.Status == ResponseStatus.Error)
                        {
                            if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                        }
                        // The repository reports the saved key under "_Id". Here it becomes the
                        // organization's DefaultOrgContactId in the update below.
                        dict = response.Result as IDictionary<string, object>;
                        var orgContactId = Convert.ToInt64(dict["_Id"].ToString());

                        // A new GST detail row with a generated key holds the tax number. Its
                        // valid-from and valid-to dates are both set to the current UTC time, and
                        // its id is carried into the address row.
                        options = new EntityOptions { IsIdentity = true, IsNewEntity = true, TableName = GstInDetailEntity.ObjectName, PkColumn = GstInDetailEntity.Property.GstInDetailId.ToString(), IsExcludeFromAudit = false, Id = 0 };
                        parameters = new Dictionary<string, object>();
                        parameters.Add(GstInDetailEntity.Property.ContactId.ToString(), Obj.OrganizationId);
                        parameters.Add(GstInDetailEntity.Property.GstInNo.ToString(), Obj.TaxNo);
                        parameters.Add(GstInDetailEntity.Property.GstValidFromDate.ToString(), DateTime.UtcNow);
                        parameters.Add(GstInDetailEntity.Property.GstValidToDate.ToString(), DateTime.UtcNow);
                        parameters.Add(GstInDetailEntity.Property.StatusId.ToString(), (int)EntityStatus.Active);
                        parameters.Add("__Id", 0);
                        parameters.Add("__IsNewEntity", true);
                        response = await _repository.SaveAsync(aRequest, options, parameters);
                        if (response.Status == ResponseStatus.Error)
                        {
                            if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                        }
                        dict = response.Result as IDictionary<string, object>;
                        gstInDetailId = Convert.ToInt64(dict["_Id"].ToString());

                        // Reads one InstalledAppId from the organizations table (top 1 row) to
                        // find that app's customer stage. This failure path returns without a
                        // rollback call.
                        Select selectQuery = new Select($"{OrganizationsEntity.ObjectName} ca").Columns(OrganizationsEntity.Property.InstalledAppId.ToString()).Top(1);
                        var Dt = await GetDataTableAsync(sRequest, selectQuery, selectQuery.GetParameters(SqlDialect.Default()));
                        if (Dt == null || Dt.Rows.Count == 0)
                        {
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "organizations installedappid  doesn't exists");
                        }
                        var InstalledappId = Convert.ToInt64(Dt.Rows[0][OrganizationsEntity.Property.InstalledAppId.ToString()]);

                        var sInfo = await _stageManager.GetStageByStageStatusAsync(sRequest, InstalledappId, LeadStatus.Customer.ToString());
                        if (sInfo.Result == null)
                        {
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), sInfo.Message);
                        }

                        // Promotes the organization: type 1, the new org contact as its default,
                        // and the customer stage.
                        Dictionary<string, object> updateValues = new Dictionary<string, object>();
                        updateValues = new Dictionary<string, object>();
                        updateValues.Add(OrganizationsEntity.Property.OrganizationTypeId.ToString(), 1);
                        updateValues.Add(OrganizationsEntity.Property.DefaultOrgContactId.ToString(), orgContactId);
                        updateValues.Add(OrganizationsEntity.Property.StageId.ToString(), sInfo.Result.StageId);
                        updateQry = new Update(OrganizationsEntity.ObjectName).Values(updateValues).Where(Exp.Eq(OrganizationsEntity.Property.OrganizationId.ToString(), Obj.OrganizationId));
                        response = await _repository.ExecuteAsync(aRequest, updateQry);
                        if (response.Status == ResponseStatus.Error)
                        {
                            if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                        }
                    }
                }

                // On every path the organization is moved to the customer stage of the
                // organizations app, found the same way as above.
                Select Query = new Select($"{OrganizationsEntity.ObjectName} ca").Columns(OrganizationsEntity.Property.InstalledAppId.ToString()).Top(1);
                var OrgDt = await GetDataTableAsync(sRequest, Query, Query.GetParameters(SqlDialect.Default()));
                if (OrgDt == null || OrgDt.Rows.Count == 0)
                {
                    return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "organizations installedappid  doesn't exists");
                }
                var OrgInstalledappId = Convert.ToInt64(OrgDt.Rows[0][OrganizationsEntity.Property.InstalledAppId.ToString()]);
                var StageInfo = await _stageManager.GetStageByStageStatusAsync(sRequest, OrgInstalledappId, LeadStatus.Customer.ToString());
                if (StageInfo.Result == null)
                {
                    return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), StageInfo.Message);
                }

                Dictionary<string, object> updateValue = new Dictionary<string, object>();
                updateValue.Add(OrganizationsEntity.Property.StageId.ToString(), StageInfo.Result.StageId);
                updateQry = new Update(OrganizationsEntity.ObjectName).Values(updateValue).Where(Exp.Eq(OrganizationsEntity.Property.OrganizationId.ToString(), Obj.OrganizationId));
                response = await _repository.ExecuteAsync(aRequest, updateQry);
                if (response.Status == ResponseStatus.Error)
                {
                    if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                }
                // When an organization name is given, the organization's own contacts row is
                // renamed. Its default org contact is renamed as well when a contact name is also
                // given and the organization already has such a contact.
                if (!string.IsNullOrEmpty(Obj.OrganizationName))
                {
                    if (!string.IsNullOrEmpty(Obj.ContactName) && contactInfo.Result.DefaultOrgContactId != 0)
                    {
                        updateQry = new Update(ContactsEntity.ObjectName).Value(ContactsEntity.Property.ContactName.ToString(), Obj.ContactName).Where(Exp.Eq(ContactsEntity.Property.ContactId.ToString(), contactInfo.Result.DefaultOrgContactId));
                        response = await _repository.ExecuteAsync(aRequest, updateQry);
                        if (response.Status == ResponseStatus.Error)
                        {
                            if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                        }
                    }

                    // The organization is itself a contacts row keyed by OrganizationId, so its
                    // display name lives in ContactName.
                    updateQry = new Update(ContactsEntity.ObjectName).Value(ContactsEntity.Property.ContactName.ToString(), Obj.OrganizationName).Where(Exp.Eq(ContactsEntity.Property.ContactId.ToString(), Obj.OrganizationId));
                    response = await _repository.ExecuteAsync(aRequest, updateQry);
                    if (response.Status == ResponseStatus.Error)
                    {
                        if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                        return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                    }
                }

                // The organization id is passed as the contact id. The first address returned,
                // lowest CityName first, is the one updated below.
                var addressInfo = await GetAddressesByContactIdAsync(sRequest, Obj.OrganizationId);
                if (addressInfo.Result.Count > 0)
                {
                    contactAddressId = addressInfo.Result[0].ContactAddressId;
                }

                // Writes the organization's "Primary" address. It is inserted with a generated key
                // when none exists, and otherwise overwrites the first existing address. The same
                // choice is repeated in the "__Id" and "__IsNewEntity" parameters.
                options = new EntityOptions { IsIdentity = true, IsNewEntity = addressInfo.Result.Count == 0, TableName = ContactAddressEntity.ObjectName, PkColumn = ContactAddressEntity.Property.ContactAddressId.ToString(), IsExcludeFromAudit = false, Id = addressInfo.Result.Count == 0 ? 0 : addressInfo.Result[0].ContactAddressId };
                parameters = new Dictionary<string, object>();
                parameters.Add(ContactAddressEntity.Property.ContactId.ToString(), Obj.OrganizationId);
                parameters.Add(ContactAddressEntity.Property.ZipCode.ToString(), Obj.ZipCode);
                parameters.Add(ContactAddressEntity.Property.CityId.ToString(), Obj.CityId);
                parameters.Add(ContactAddressEntity.Property.AddressLine1.ToString(), Obj.AddressLine1);
                // Links the address to the GST detail. This is 0 when billing info is new and no
                // GST detail was created in this call.
                parameters.Add(ContactAddressEntity.Property.GstInDetailId.ToString(), gstInDetailId);
                parameters.Add(ContactAddressEntity.Property.AddressName.ToString() , "Primary");
                parameters.Add(ContactAddressEntity.Property.OwnerId.ToString(), 0);
                parameters.Add(ContactAddressEntity.Property.StatusId.ToString(), (int)EntityStatus.Active);
                parameters.Add("__Id", addressInfo.Result.Count == 0 ? 0 : addressInfo.Result[0].ContactAddressId);
                parameters.Add("__IsNewEntity", addressInfo.Result.Count == 0 ? true : false);
                response = await _repository.SaveAsync(aRequest, options, parameters);
                if (response.Status == ResponseStatus.Error)
                {
                    if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                }

                // The saved key comes back under "_Id". When present it replaces the id taken from
                // the existing address.
                dict = response.Result as IDictionary<string, object>;
                if (dict.ContainsKey("_Id"))
                    contactAddressId = Convert.ToInt64(dict["_Id"].ToString());

                if (!string.IsNullOrEmpty(Obj.PhoneNumber))
                {
                    // The new phone number is written to every contact-number row of the
                    // organization.
                    updateQry = new Update(GalmelioCrmContactNumbersEntity.ObjectName).Value(GalmelioCrmContactNumbersEntity.Property.PhoneNumber.ToString(), Obj.PhoneNumber).Where(Exp.Eq(GalmelioCrmContactNumbersEntity.Property.ContactId.ToString(), Obj.OrganizationId));
                    response = await _repository.ExecuteAsync(aRequest, updateQry);
                    if (response.Status == ResponseStatus.Error)
                    {
                        if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                        return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "Failed to update default phonenumber of contact");
                    }
                }


                // Makes the address just saved the organization's default address.
                Update updateQry1 = new Update(ContactsEntity.ObjectName).Value(ContactsEntity.Property.DefaultAddressId.ToString(), contactAddressId).Where(Exp.Eq(ContactsEntity.Property.ContactId.ToString(), Obj.OrganizationId));
                response = await _repository.ExecuteAsync(aRequest, updateQry1);
                if (response.Status == ResponseStatus.Error)
                {
                    if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "Failed to update default address of contact");
                }

                // Without a LOB id, the organization is tagged into a tag group so that a LOB can
                // be found through that group. LobName selects the group, with a fixed group name
                // used when it is empty.
                if (Obj.LobId == 0)
                {
                    string TagGroupName = "AlremexSystems";
                    if (!string.IsNullOrEmpty(Obj.LobName))
                    {
                        TagGroupName = Obj.LobName;
                    }
                    // Accepts only active tags in the "Organizations" category that belong to the
                    // chosen tag group. The single top row, ordered by TagId, supplies the tag and
                    // its tag group.
                    Exp exp = Exp.And(Exp.Eq($"{TagGroupsEntity.ObjectName}.{TagGroupsEntity.Property.GroupName.ToString()}", TagGroupName), Exp.Eq($"{TagCategoriesEntity.ObjectName}.{TagCategoriesEntity.Property.CategoryName.ToString()}", "Organizations"));
                    exp &= Exp.Eq($"{TagsEntity.ObjectName}.{TagsEntity.Property.StatusId.ToString()}", (int)EntityStatus.Active);
                    Select selectQry = new Select(TagsEntity.ObjectName).Columns($"{TagsEntity.ObjectName}.{TagsEntity.Property.TagId.ToString()}", $"{TagsEntity.ObjectName}.{TagsEntity.Property.TagGroupId.ToString()}").InnerJoin(TagCategoriesEntity.ObjectName, Exp.EqColumns($"{TagsEntity.ObjectName}.{TagsEntity.Property.TagCategoryId.ToString()}", $"{TagCategoriesEntity.ObjectName}.{TagCategoriesEntity.Property.TagCategoryId.ToString()}")).LeftOuterJoin("unibasecmn_tags roottag", Exp.EqColumns($"{TagsEntity.ObjectName}.{TagsEntity.Property.ParentRootId.ToString()}", "roottag.tagid")).LeftOuterJoin("unibasecmn_tags parent", Exp.EqColumns($"{TagsEntity.ObjectName}.{TagsEntity.Property.ParentId.ToString()}", "parent.tagid")).LeftOuterJoin("unibasecmn_taggroups", Exp.EqColumns($"{TagsEntity.ObjectName}.{TagsEntity.Property.TagGroupId.ToString()}", $"{TagGroupsEntity.ObjectName}.{TagGroupsEntity.Property.TagGroupId.ToString()}")).Where(exp).OrderBy($"{TagsEntity.ObjectName}.{TagsEntity.Property.TagId.ToString()}", false).Top(1);
                    dt = await GetDataTableAsync(sRequest, selectQry, selectQry.GetParameters(SqlDialect.Default()));
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                        return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "Tags not available for the category & tagGroupname \" " + TagGroupName + " \" doesn't exists create tagGroup  TagGroupName should be    \" "+ TagGroupName +" \" ");
                    }

                    // Links the organization to the chosen tag through a new tag-item row.
                    options = new EntityOptions { IsIdentity = true, IsNewEntity = true, TableName = TagsItemEntity.ObjectName, PkColumn = TagsItemEntity.Property.TagItemId.ToString(), IsExcludeFromAudit = false, Id = 0 };
                    parameters = new Dictionary<string, object>();
                    parameters.Add(TagsItemEntity.Property.RefId.ToString(), Obj.OrganizationId);
                    parameters.Add(TagsItemEntity.Property.TagId.ToString(), Convert.ToInt64(dt.Rows[0][TagsEntity.Property.TagId.ToString()].ToString()));
                    parameters.Add(TagsItemEntity.Property.TenantId.ToString(), sRequest.Identity.TenantId);
                    parameters.Add(TagsItemEntity.Property.StatusId.ToString(), (int)EntityStatus.Active);
                    parameters.Add(TagsItemEntity.Property.OwnerId.ToString(), 0);
                    parameters.Add("__Id", 0);
                    parameters.Add("__IsNewEntity", true);
                    response = await _repository.SaveAsync(aRequest, options, parameters);
                    if (response.Status == ResponseStatus.Error)
                    {
                        if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                        return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                    }

                    // A fresh request built from aRequest replaces sRequest, so the filter and
                    // sort that GetAddressesByContactIdAsync set on the old request do not carry
                    // over.
                    sRequest = SelectRequest.FromRequest(aRequest);
                    // Org-contact rows whose OrgContactId equals the organization id give extra
                    // OrgIds, so the LOB lookup also matches tag items attached to those
                    // organizations.
                    Select subQry = new Select(OrgContactsEntity.ObjectName).Columns(OrgContactsEntity.Property.OrgId.ToString()).Where(Exp.Eq(OrgContactsEntity.Property.OrgContactId.ToString(), Obj.OrganizationId));

                    // Follows tag item, then tag, then LOB through the shared tag group to find an
                    // active LOB for the organization's tags.
                    Select select = new Select($"{TagsItemEntity.ObjectName} ti")
                        .LeftOuterJoin($"{TagsEntity.ObjectName} t"
                        , Exp.EqColumns("ti.tagid", "t.tagid"))
                        .LeftOuterJoin($"{LobsEntity.ObjectName} lob"
                        , Exp.EqColumns("t.taggroupid", "lob.taggroupid"))
                        .Columns("lob.lobid")
                        .Where(Exp.Or(Exp.Eq($"ti.refid", Obj.OrganizationId, "spocid"), Exp.In($"ti.refid", subQry)))
                        .Where(Exp.Eq("lob.statusid", (int)EntityStatus.Active));

                    // The first active LOB found becomes Obj.LobId for the manager row. If none is
                    // found, LobId stays 0.
                    var lobdt = await GetDataTableAsync(sRequest, select, select.GetParameters(SqlDialect.Default()));
                    if (lobdt != null && lobdt.Rows.Count > 0)
                        Obj.LobId = Convert.ToInt64(lobdt.Rows[0]["lobid"]);

                    // Records the organization's membership in the tag group through a new
                    // group-wise tag row.
                    options = new EntityOptions { IsIdentity = true, IsNewEntity = true, TableName = GroupWiseTagEntity.ObjectName, PkColumn = GroupWiseTagEntity.Property.GroupWiseTagId.ToString(), IsExcludeFromAudit = false, Id = 0 };
                    parameters = new Dictionary<string, object>();
                    parameters.Add(GroupWiseTagEntity.Property.RefId.ToString(), Obj.OrganizationId);
                    parameters.Add(GroupWiseTagEntity.Property.TagGroupId.ToString(), Convert.ToInt64(dt.Rows[0][TagsEntity.Property.TagGroupId.ToString()].ToString()));
                    parameters.Add(GroupWiseTagEntity.Property.TenantId.ToString(), sRequest.Identity.TenantId);
                    parameters.Add(GroupWiseTagEntity.Property.OwnerId.ToString(), 0);
                    parameters.Add(GroupWiseTagEntity.Property.InstalledAppId.ToString(), 0);
                    parameters.Add(GroupWiseTagEntity.Property.StatusId.ToString(), (int)EntityStatus.Active);
                    parameters.Add("__Id", 0);
                    parameters.Add("__IsNewEntity", true);
                    response = await _repository.SaveAsync(aRequest, options, parameters);
                    if (response.Status == ResponseStatus.Error)
                    {
                        if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                        return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                    }
                }

                // An employee with the fixed name shown must exist. That employee is assigned as
                // manager of the address for the LOB.
                var employeeInfo = await _conatactManager.GetEmployeeByNameAsync(sRequest, "AS Default Employee");
                if (employeeInfo.Result == null)
                {
                    if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), " \"AS Default Employee\" info doesn't exists create employee employee name should be \"AS Default Employee\" ");
                }
                // An existing manager row for this LOB and address is updated. Otherwise a new one
                // is inserted.
                var managerInfo = await _conatactManager.GetManagerAsync(sRequest, Obj.LobId, contactAddressId);
                options = new EntityOptions { IsIdentity = true, IsNewEntity = managerInfo.Result == null ? true : false, TableName = ManagersEntity.ObjectName, PkColumn = ManagersEntity.Property.ManagerId.ToString(), IsExcludeFromAudit = false, Id = managerInfo.Result == null ? 0 : managerInfo.Result.ManagerId };
                parameters = new Dictionary<string, object>();
                parameters.Add(ManagersEntity.Property.EmployeeId.ToString(), employeeInfo.Result.EmployeeId);
                parameters.Add(ManagersEntity.Property.ContactAddressId.ToString(), contactAddressId);
                parameters.Add(ManagersEntity.Property.LobId.ToString(), Obj.LobId);
                parameters.Add(ManagersEntity.Property.StatusId.ToString(), (int)EntityStatus.Active);
                parameters.Add(ManagersEntity.Property.OwnerId.ToString(), 0);
                parameters.Add("__Id", managerInfo.Result == null ? 0 : managerInfo.Result.ManagerId);
                parameters.Add("__IsNewEntity", managerInfo.Result == null ? true : false);
                response = await _repository.SaveAsync(aRequest, options, parameters);
                if (response.Status == ResponseStatus.Error)
                {
                    if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                }

                // The requested currency must exist and be active before it is assigned.
                Exp exp1 = Exp.Eq($"uc.{UnibaseCurrencyEntity.Property.CurrencyId.ToString()}", Obj.CurrencyId) & Exp.Eq($"uc.{UnibaseCurrencyEntity.Property.StatusId.ToString()}", (int)EntityStatus.Active);
                Select qry = new Select($"{UnibaseCurrencyEntity.ObjectName} uc").Columns($"uc.{UnibaseCurrencyEntity.Property.CurrencyId.ToString()}").Where(exp1);
                var currencyInfo = await GetDataTableAsync(sRequest, qry, qry.GetParameters(SqlDialect.Default()));
                if (currencyInfo.Rows.Count == 0)
                {
                    if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), "No currency found for given currency id");
                }

                // Finds the organization's current currency row, keyed through UserId. If one
                // exists, its UserCurrencyId makes the save below an update instead of an insert.
                Select qry1 = new Select($"{UserCurrencyEntity.ObjectName} uc").Columns($"uc.{UserCurrencyEntity.Property.CurrencyId.ToString()}", $"uc.{UserCurrencyEntity.Property.UserCurrencyId.ToString()}", $"c.{UnibaseCurrencyEntity.Property.CurrencyName.ToString()}", $"uc.{UserCurrencyEntity.Property.UserId.ToString()}").InnerJoin($"{UnibaseCurrencyEntity.ObjectName} c", Exp.EqColumns($"c.{UnibaseCurrencyEntity.Property.CurrencyId.ToString()}", $"uc.{UnibaseCurrencyEntity.Property.CurrencyId.ToString()}")).Where(Exp.Eq($"uc.{UserCurrencyEntity.Property.UserId.ToString()}", Obj.OrganizationId));
                var userCurrencyInfo = await GetDataTableAsync(sRequest, qry1, qry1.GetParameters(SqlDialect.Default()));
                long userCurrencyId = 0;
                if (userCurrencyInfo.Rows.Count != 0)
                    userCurrencyId = Convert.ToInt64(userCurrencyInfo.Rows[0][UserCurrencyEntity.Property.UserCurrencyId.ToString()].ToString());

                // A userCurrencyId of 0 means no row was found, so a new currency row with a
                // generated key is inserted.
                options = new EntityOptions { IsIdentity = true, IsNewEntity = userCurrencyId == 0 ? true : false, TableName = UserCurrencyEntity.ObjectName, PkColumn = UserCurrencyEntity.Property.UserCurrencyId.ToString(), IsExcludeFromAudit = false, Id = userCurrencyId };
                parameters = new Dictionary<string, object>();
                parameters.Add(UserCurrencyEntity.Property.UserId.ToString(), Obj.OrganizationId);
                parameters.Add(UserCurrencyEntity.Property.CurrencyId.ToString(), Obj.CurrencyId);
                parameters.Add(UserCurrencyEntity.Property.StatusId.ToString(), (int)EntityStatus.Active);
                parameters.Add(UserCurrencyEntity.Property.OwnerId.ToString(), 0);
                parameters.Add("__Id", userCurrencyId);
                parameters.Add("__IsNewEntity", userCurrencyId == 0 ? true : false);
                response = await _repository.SaveAsync(aRequest, options, parameters);
                if (response.Status == ResponseStatus.Error)
                {
                    if (reqTran.StartedLocal) await aRequest.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse(HttpStatusCode.NotFound.GetHashCode().ToString(), response.Message);
                }

                // Only for new billing info, the organization is added as a follower of itself
                // (FollowId and UserId are both the organization id).
                if (!Obj.BillingInfoExists)
                {
                    IFollowerManager _followerManager = DependencyConfig.Resolve<IFollowerManager>();
                    var followerObj = new Follower { FollowerId = 0, FollowId = Obj.OrganizationId, UserId = Obj.OrganizationId };
                    await _followerManager.AddFollowerAsync(aRequest, followerObj);
                }
                 
                // Commits when this call owns the transaction. HttpStatusCode.OK gives the code
                // "200" in the success response.
                if (reqTran.StartedLocal) await aRequest.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse(HttpStatusCode.OK.GetHashCode().ToString(), "Billing info saved succesfully");
            }
        }

        #endregion
    }
}
