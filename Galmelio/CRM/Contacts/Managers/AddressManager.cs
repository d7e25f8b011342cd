/*
 * Stores and reads the addresses of CRM contacts. Read methods take the caller's SelectRequest,
 * AND extra conditions onto its existing filter, write that filter back, and then fetch a list or
 * a single row through the inherited manager helpers. Write methods open a request transaction and
 * commit only when that transaction was started here (StartedLocal), so an outer caller's
 * transaction decides the final commit. Most operations come in three forms: an async method (some
 * carry attributes that expose them as API methods), a synchronous wrapper that blocks on the
 * async one, and an _Old synchronous version built on the blocking helpers. Status changes also
 * keep the contact's DefaultAddressId pointing at another address when its current default changes
 * status.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Places.Infos;
using Galmelio.CRM.Places.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes;
using Galmelio.CRM.Contacts.Entities;
using Galmelio.CRM.Entities;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Core;
using System.Net;
using System.Net.Http;
using Unibase.Helpers;
using System.Threading.Tasks;


namespace Galmelio.CRM.Contacts.Managers
{
    /// <summary>
    /// Data access goes through members inherited from BaseManager: _repository for updates and
    /// saves, and GetListAsync, GetSingleAsync and GetDataTableAsync for reads.
    /// </summary>
    internal class AddressManager : BaseManager, IAddressManager
    {
        #region Get by methods
        /// <summary>
        /// Returns every address of one contact, ordered by DisplaySequence ascending; the caller's
        /// existing filter is kept and ANDed with the ContactId condition.
        /// </summary>
        [SelectMethod(ApiName = "getaddressbycontactid", ParamName1 = "contactid", AppName = "crm", Description = "getaddressbycontactid", UniqueName = "galmelio_crm_address_getaddressbycontactid", MethodName = "getaddressbycontactid", ModuleName = "address", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Address>>> GetAddressesByContactIdAsync(SelectRequest srequest, long ContactId)
        {
            // Filter() reads the request's current condition and Filter(e) writes the combined one
            // back, so the passed SelectRequest keeps the ContactId condition after this call; a
            // request reused for a later query carries it along.
            Exp e = srequest.Filter();
            e &= Exp.Eq(Address.Property.ContactId.ToString(), ContactId);
            srequest.Filter(e);
            srequest.SortBy(new SortList { new Sort(Address.Property.DisplaySequence.ToString(), SortOrder.Ascending) });
            SelectResponse<List<Address>> infoList = await GetListAsync<Address>(srequest);
            return infoList;
        }

        /// <summary>
        /// Synchronous form with the same filter and sort as the async method, reading through
        /// base.GetList.
        /// </summary>
        public SelectResponse<List<Address>> GetAddressesByContactId_Old(SelectRequest srequest, long ContactId)
        {
            Exp e = srequest.Filter();
            e &= Exp.Eq(Address.Property.ContactId.ToString(), ContactId);
            srequest.Filter(e);
            srequest.SortBy(new SortList { new Sort(Address.Property.DisplaySequence.ToString(), SortOrder.Ascending) });
            var res = base.GetList<Address>(srequest);

            SelectResponse<List<Address>> m = res;
            return m;
        }

        public SelectResponse<List<Address>> GetAddressesByContactId(SelectRequest srequest, long ContactId)
        {
            // Blocks on the async method; GetAwaiter().GetResult() rethrows the original exception
            // rather than wrapping it in an AggregateException.
            return GetAddressesByContactIdAsync(srequest, ContactId).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Fetches one address by its ContactAddressId, combined with whatever filter the caller's
        /// request already holds.
        /// </summary>
        [SelectMethod(ApiName = "getaddressbycontactaddressid", ParamName1 = "contactaddressid", AppName = "crm", Description = "getaddress", UniqueName = "galmelio_crm_address_getaddressbycontactaddressid", MethodName = "getaddressbycontactaddressid", ModuleName = "address", PackageName = "galmelio")]
        public async Task<SelectResponse<Address>> GetAddressAsync(SelectRequest srequest, long contactaddressid)
        {
            Exp e = srequest.Filter();
            e &= Exp.Eq(Address.Property.ContactAddressId.ToString(), contactaddressid);
            srequest.Filter(e);
            SelectResponse<Address> result = await base.GetSingleAsync<Address>(srequest);
            return result;
        }

        /// <summary>
        /// Synchronous form of GetAddressAsync using base.GetSingle with the same filter.
        /// </summary>
        public SelectResponse<Address> GetAddress_Old(SelectRequest srequest, long contactaddressid)
        {
            Exp e = srequest.Filter();
            e &= Exp.Eq(Address.Property.ContactAddressId.ToString(), contactaddressid);
            srequest.Filter(e);
            var result = base.GetSingle<Address>(srequest);

            SelectResponse<Address> m = result;
            return m;
        }

        public SelectResponse<Address> GetAddress(SelectRequest srequest, long contactaddressid)
        {
            // Blocking wrapper over GetAddressAsync; other code in this class, such as
            // RefreshRouteIndexes_Old, calls it with a shared SelectRequest.
            return GetAddressAsync(srequest, contactaddressid).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Finds the address that the contact row names as its default, through a subquery rather
        /// than by reading the contact first.
        /// </summary>
        [SelectMethod(ApiName = "getdefaultaddressbycontactid", ParamName1 = "contactid", AppName = "crm", Description = "getdefaultaddressbycontactid", UniqueName = "galmelio_crm_address_getdefaultaddressbycontactid", MethodName = "getdefaultaddressbycontactid", ModuleName = "address", PackageName = "galmelio")]
        public async Task<SelectResponse<Address>> GetDefaultAddressByContactIdAsync(SelectRequest srequest, long ContactId)
        {
            Exp e = srequest.Filter();
            // The subquery returns the contact's defaultaddressid; for a contact whose
            // DefaultAddressId is 42, the filter becomes contactaddressid IN (42). If no contact
            // row matches, the IN set is empty and no address is returned.
            Select select = new Select("galmeliocrm_contacts").Columns("defaultaddressid").Where("contactid", ContactId);
            e &= Exp.In("contactaddressid", select);
            srequest.Filter(e);
            SelectResponse<Address> infoList = await GetSingleAsync<Address>(srequest);
            return infoList;
        }
        /// <summary>
        /// Synchronous form using the same subquery filter and base.GetSingle.
        /// </summary>
        public SelectResponse<Address> GetDefaultAddressByContactId_Old(SelectRequest srequest, long ContactId)
        {
            Exp e = srequest.Filter();

            Select select = new Select("galmeliocrm_contacts").Columns("defaultaddressid").Where("contactid", ContactId);
            e &= Exp.In("contactaddressid", select);
            srequest.Filter(e);
            var infoList = base.GetSingle<Address>(srequest);

            SelectResponse<Address> s = infoList;
            return s;
        }

        public SelectResponse<Address> GetDefaultAddressByContactId(SelectRequest srequest, long ContactId)
        {
            // Blocking wrapper over GetDefaultAddressByContactIdAsync.
            return GetDefaultAddressByContactIdAsync(srequest, ContactId).GetAwaiter().GetResult();
        }
        #endregion
        #region Actions

        #region Change Default Address
        /// <summary>
        /// Makes the given address the contact's default and marks it active, doing both updates in
        /// one transaction so the contact never points at the new default while that address stays
        /// inactive. The responses of the two updates are not inspected; the success message is
        /// returned once both calls complete without throwing.
        /// </summary>
        [ActionMethod(ApiName = "changedefaultaddress", AppName = "crm", Description = "changedefaultaddress", UniqueName = "galmelio_crm_address_changedefaultaddress", MethodName = "changedefaultaddress", ModuleName = "address", PackageName = "galmelio")]
        public async Task<ActionResponse<Address>> ChangeDefaultAddressAsync(ActionRequest request, Galmelio.CRM.Places.Requests.Address obj)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // Built from the action request but not used by the updates below.
                SelectRequest srequest = SelectRequest.FromRequest(request);
                //Change default Address ID in Contact
                Update contactDefaultAddrUpdate = new Update("GalmelioCrm_Contacts").Value("DefaultAddressId", obj.ContactAddressId).Where(Exp.Eq("ContactId", obj.ContactId));
                // Writes obj.ContactAddressId into the contact's DefaultAddressId; the filter is
                // ContactId only, so the new value is written whatever the contact held before.
                ActionResponse ds = await _repository.ExecuteAsync(request, contactDefaultAddrUpdate);
                //Make Default Address as active
                Update contactAddressActivate = new Update("GalmelioCrm_ContactAddress").Value("StatusId", 1).Value("ActiveStatus", 1).Where(Exp.Eq("ContactAddressId", obj.ContactAddressId));
                // StatusId and ActiveStatus are both set to 1, the value that
                // ChangeAddressStatusAsync reports as "Activated".
                ActionResponse ds1 = await _repository.ExecuteAsync(request, contactAddressActivate);
                // A transaction begun by an outer caller is left open for that caller to commit;
                // leaving the using block without committing a local transaction does not save the
                // updates.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<Address>.CreateSuccessResponse("Default Address Changed Successfully");
            }
        }

        /// <summary>
        /// Synchronous form of ChangeDefaultAddressAsync with the same two updates and commit rule.
        /// </summary>
        public ActionResponse<Address> ChangeDefaultAddress_Old(ActionRequest request, Galmelio.CRM.Places.Requests.Address obj)
        {
            using (RequestTransaction requestTrans = request.BeginTransaction())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                //Change default Address ID in Contact
                Update contactDefaultAddrUpdate = new Update("GalmelioCrm_Contacts").Value("DefaultAddressId", obj.ContactAddressId).Where(Exp.Eq("ContactId", obj.ContactId));
                ActionResponse ds = _repository.Execute(request, contactDefaultAddrUpdate);
                //Make Default Address as active
                Update contactAddressActivate = new Update("GalmelioCrm_ContactAddress").Value("StatusId", 1).Value("ActiveStatus", 1).Where(Exp.Eq("ContactAddressId", obj.ContactAddressId));
                ActionResponse ds1 = _repository.Execute(request, contactAddressActivate);
                if (requestTrans.StartedLocal) request.CommitTransaction();
                return ActionResponse<Address>.CreateSuccessResponse("Default Address Changed Successfully");
            }
        }

        public ActionResponse<Address> ChangeDefaultAddress(ActionRequest request, Galmelio.CRM.Places.Requests.Address obj)
        {
            // Blocking wrapper over ChangeDefaultAddressAsync.
            return ChangeDefaultAddressAsync(request, obj).GetAwaiter().GetResult();
        }
        #endregion

        #region Change Address Status
        /// <summary>
        /// Sets an address's status to obj.Status. If that address is the contact's current
        /// default, it first moves the default to the next address of the contact whose StatusId is
        /// not 2, wrapping around to the first; this happens whatever status is requested. It
        /// refuses with "Last Address" when the address is the contact's only such address. The
        /// success message is chosen by the saved status value.
        /// </summary>
        [ActionMethod(ApiName = "changeaddressstatus", AppName = "crm", Description = "changeaddressstatus", UniqueName = "galmelio_crm_address_changeaddressstatus", MethodName = "changeaddressstatus", ModuleName = "address", PackageName = "galmelio")]
        public async Task<ActionResponse<Address>> ChangeAddressStatusAsync(ActionRequest request, Galmelio.CRM.Places.Requests.Address obj)
        {
            // ContactAddressId 0 is rejected before any transaction is opened.
            if (obj.ContactAddressId == 0) return ActionResponse<Address>.CreateErrorResponse("1", "Address is invalid");            
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                List<Parameter> parameter = new List<Parameter>();
                
                // The contact lookup starts from the caller's filter, so any condition already on
                // the request also restricts this select.
                Exp filter = srequest.Filter();
                filter &= Exp.Eq("ContactId", obj.ContactId);
                
                parameter.Add(new Parameter("ContactId", obj.ContactId));
                
                Select defaultcheck = new Select("GalmelioCrm_Contacts").Columns("DefaultAddressId").Where(filter);
                
                DataTable dt = await GetDataTableAsync(srequest, defaultcheck, parameter);
                
                // Rows[0] assumes the contact row exists; with no row, indexing throws. A null
                // DefaultAddressId turns into an empty string, which long.Parse rejects with a
                // FormatException.
                string str1 = dt.Rows[0]["DefaultAddressId"].ToString();

                long a = long.Parse(str1);

                // Only when the address being changed is the current default does the default need
                // moving to another address.
                if (a == obj.ContactAddressId)
                {
                    // Lists the contact's addresses whose StatusId is not 2, numbering them from 1
                    // in a Row column by ascending ContactAddressId; that Row number drives the
                    // rotation below. ContactId is a long, so only digits enter the SQL text.
                    string sqlstr = "select ca.ContactAddressId,ca.AddressName,ca.AliasName,ca.AddressLine1,ca.AddressLine2,ca.ZipCode,ca.GSTNo,c.CityName,d.DistrictName,ca.StatusId, ROW_NUMBER() OVER(ORDER BY ContactAddressId ASC) AS Row" +
                         " from GalmelioCrm_ContactAddress ca" +
                         " left outer join GalmelioCrm_Cities c on ca.CityId=c.CityId" +
                         " left outer join GalmelioCrm_Districts d on c.DistrictId=d.DistrictId" +
                         " left outer join GalmelioCrm_States s on c.CityId=s.StateId where ca.ContactId=" + obj.ContactId + " and ca.StatusId !=2";
                    Select select = new Select().FromQuery(sqlstr).AllColumns();
                    DataTable dt5 = await GetDataTableAsync(srequest, select);
                    // DataTable.Select finds the row of the address being changed; it can be empty
                    // when that address already has StatusId 2 and so is left out of the list.
                    var result = dt5.Select("ContactAddressId = " + obj.ContactAddressId);

                    // With one row that is this address, no other address could become default, so
                    // the method returns an error before any write, and the transaction is
                    // disposed without commit. With zero rows, Rows[0] throws.
                    if (dt5.Rows.Count <= 1)
                    {
                        if (long.Parse(dt5.Rows[0]["ContactAddressId"].ToString()) == obj.ContactAddressId)
                        {
                            return ActionResponse<Address>.CreateErrorResponse("1", "Last Address");
                        }
                    }

                    DataTable dt1g1 = dt5;
                    // The next default is the row after the current one. Example: addresses 10, 15
                    // and 22 get Row 1, 2 and 3; changing 15 gives b = 3, so 22 becomes default.
                    // If the address is not in the list, the first row's Row (1) is used, giving b
                    // = 2.
                    long b = long.Parse((result.Length > 0 ? result[0] : dt1g1.Rows[0])["Row"].ToString()) + 1;
                    var result1 = dt5.Select("Row = " + b);
                    // Wraps around past the last row: changing 22 above gives b = 4, no row
                    // matches, so b resets to 1 and address 10 becomes the default.
                    if (result1.Length == 0)
                    {
                        b = 1;
                        result1 = dt5.Select("Row = " + b);
                    }

                    long str2 = long.Parse(result1[0]["ContactAddressId"].ToString());
                    // Points the contact at the chosen address before the status save below,
                    // inside the same transaction.
                    Update contactDefaultAddrUpdate = new Update("GalmelioCrm_Contacts").Value("DefaultAddressId", str2).Where(Exp.Eq("ContactId", obj.ContactId));
                    ActionResponse ds = await _repository.ExecuteAsync(request, contactDefaultAddrUpdate);
                }

                // The status is saved as a keyed update on the address table: EntityOptions name
                // the table, primary-key column and id, and IsNewEntity false makes it an update
                // of the existing row rather than an insert.
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                EntityOptions options = new EntityOptions
                {
                    IsIdentity = true,
                    IsNewEntity = false,
                    TableName = "GalmelioCrm_ContactAddress",
                    PkColumn = "ContactAddressId",
                    IsExcludeFromAudit = false,
                    Id = obj.ContactAddressId,
                };
                // ActiveStatus and statusid both receive the numeric value of obj.Status, so the
                // two columns stay equal after this save.
                parameters.Add("ActiveStatus", (int)obj.Status);
                parameters.Add("__Id", obj.ContactAddressId);
                parameters.Add("__IsNewEntity", false);
                parameters.Add("statusid", (int)obj.Status);
                var response = await _repository.SaveAsync(request, options, parameters);
                // The commit happens before the response is read, so the message below describes a
                // change that is already stored when this method owns the transaction.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                if (response.Result != null)
                {
                    // The save result is read as a column dictionary; statusid "1" gives the
                    // activated message and "2" the de-activated one, and any other value or a
                    // null result falls back to the repository's own message, still as success.
                    var cdict = response.Result as IDictionary<string, object>;
                    if (cdict["statusid"].ToString() == "1")
                        return ActionResponse<Address>.CreateSuccessResponse("Address Activated successfully");
                    else if (cdict["statusid"].ToString() == "2")
                        return ActionResponse<Address>.CreateSuccessResponse("Address De-Activated successfully");
                    else
                        return ActionResponse<Address>.CreateSuccessResponse(response.Message);
                }
                else
                    return ActionResponse<Address>.CreateSuccessResponse(response.Message);
            }
        }

        /// <summary>
        /// Synchronous form of ChangeAddressStatusAsync with the same default rotation, "Last
        /// Address" check and status save.
        /// </summary>
        public ActionResponse<Address> ChangeAddressStatus_Old(ActionRequest request, Galmelio.CRM.Places.Requests.Address obj)
        {
            if (obj.ContactAddressId == 0) return ActionResponse<Address>.CreateErrorResponse("1", "Address is invalid");
            using (RequestTransaction requestTrans = request.BeginTransaction())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                List<Parameter> parameter = new List<Parameter>();

                #region default Check To get DefaultAddress from Contact
                Exp filter = srequest.Filter();
                filter &= Exp.Eq("ContactId", obj.ContactId);
                parameter.Add(new Parameter("ContactId", obj.ContactId));
                Select defaultcheck = new Select("GalmelioCrm_Contacts").Columns("DefaultAddressId").Where(filter);
                DataTable dt = GetDataTable(srequest, defaultcheck, parameter);
                #endregion
                string str1 = dt.Rows[0]["DefaultAddressId"].ToString();

                long a = long.Parse(str1);

                if (a == obj.ContactAddressId)
                {
                    string sqlstr = "select ca.ContactAddressId,ca.AddressName,ca.AliasName,ca.AddressLine1,ca.AddressLine2,ca.ZipCode,ca.GSTNo,c.CityName,d.DistrictName,ca.StatusId, ROW_NUMBER() OVER(ORDER BY ContactAddressId ASC) AS Row" +
                         " from GalmelioCrm_ContactAddress ca" +
                         " left outer join GalmelioCrm_Cities c on ca.CityId=c.CityId" +
                         " left outer join GalmelioCrm_Districts d on c.DistrictId=d.DistrictId" +
                         " left outer join GalmelioCrm_States s on c.CityId=s.StateId where ca.ContactId=" + obj.ContactId + " and ca.StatusId !=2";
                    Select select = new Select().FromQuery(sqlstr).AllColumns();
                    DataTable dt5 = GetDataTable(srequest, select);
                    var result = dt5.Select("ContactAddressId = " + obj.ContactAddressId);

                    if (dt5.Rows.Count <= 1)
                    {
                        if (long.Parse(dt5.Rows[0]["ContactAddressId"].ToString()) == obj.ContactAddressId)
                        {
                            return ActionResponse<Address>.CreateErrorResponse("1", "Last Address");
                        }
                    }

                    DataTable dt1g1 = dt5;
                    long b = long.Parse((result.Length > 0 ? result[0] : dt1g1.Rows[0])["Row"].ToString()) + 1;
                    var result1 = dt5.Select("Row = " + b);
                    if (result1.Length == 0)
                    {
                        b = 1;
                        result1 = dt5.Select("Row = " + b);
                    }

                    long str2 = long.Parse(result1[0]["ContactAddressId"].ToString());
                    Update contactDefaultAddrUpdate = new Update("GalmelioCrm_Contacts").Value("DefaultAddressId", str2).Where(Exp.Eq("ContactId", obj.ContactId));
                    ActionResponse ds = _repository.Execute(request, contactDefaultAddrUpdate);
                }

                Dictionary<string, object> parameters = new Dictionary<string, object>();
                EntityOptions options = new EntityOptions
                {
                    IsIdentity = true,
                    IsNewEntity = false,
                    TableName = "GalmelioCrm_ContactAddress",
                    PkColumn = "ContactAddressId",
                    IsExcludeFromAudit = false,
                    Id = obj.ContactAddressId,
                };
                parameters.Add("ActiveStatus", (int)obj.Status);
                parameters.Add("__Id", obj.ContactAddressId);
                parameters.Add("__IsNewEntity", false);
                parameters.Add("statusid", (int)obj.Status);
                var response = _repository.Save(request, options, parameters);
                if (requestTrans.StartedLocal) request.CommitTransaction();
                if (response.Result != null)
                {
                    var cdict = response.Result as IDictionary<string, object>;
                    if (cdict["statusid"].ToString() == "1")
                        return ActionResponse<Address>.CreateSuccessResponse("Address Activated successfully");
                    else if (cdict["statusid"].ToString() == "2")
                        return ActionResponse<Address>.CreateSuccessResponse("Address De-Activated successfully");
                    else
                        return ActionResponse<Address>.CreateSuccessResponse(response.Message);
                }
                else
                    return ActionResponse<Address>.CreateSuccessResponse(response.Message);
            }
        }

        public ActionResponse<Address> ChangeAddressStatus(ActionRequest request, Galmelio.CRM.Places.Requests.Address obj)
        {
            // Blocking wrapper over ChangeAddressStatusAsync.
            return ChangeAddressStatusAsync(request, obj).GetAwaiter().GetResult();
        }
        #endregion 

        #region Get By Name
        /// <summary>
        /// Finds a contact's address by name, sorted by ContactAddressId descending; when
        /// AddressName is null or empty only the ContactId condition is applied, so any address of
        /// the contact can be returned.
        /// </summary>
        public async Task<SelectResponse<Address>> GetAddressByNameAsync(SelectRequest srequest, long ContactId, string AddressName)
        {
            Exp e = srequest.Filter();
            e &= Exp.Eq(Address.Property.ContactId.ToString(), ContactId);
            if (!string.IsNullOrEmpty(AddressName))
                e &= Exp.EqString(Address.Property.AddressName.ToString(), AddressName);
            srequest.Filter(e);
            srequest.SortBy(new SortList { new Sort(Address.Property.ContactAddressId.ToString(), SortOrder.Descending) });
            return await base.GetSingleAsync<Address>(srequest);
        }

        /// <summary>
        /// Synchronous form with the same optional name filter and sort.
        /// </summary>
        public SelectResponse<Address> GetAddressByName_Old(SelectRequest srequest, long ContactId, string AddressName)
        {
            Exp e = srequest.Filter();
            e &= Exp.Eq(Address.Property.ContactId.ToString(), ContactId);
            if (!string.IsNullOrEmpty(AddressName))
                e &= Exp.EqString(Address.Property.AddressName.ToString(), AddressName);
            srequest.Filter(e);
            srequest.SortBy(new SortList { new Sort(Address.Property.ContactAddressId.ToString(), SortOrder.Descending) });
            return base.GetSingle<Address>(srequest);
        }

        public SelectResponse<Address> GetAddressByName(SelectRequest srequest, long ContactId, string AddressName)
        {
            // Blocking wrapper over GetAddressByNameAsync.
            return GetAddressByNameAsync(srequest, ContactId, AddressName).GetAwaiter().GetResult();
        }
        #endregion

        #region Get By Guid
        /// <summary>
        /// Looks up an address by its VersionGuid, sorted by ContactAddressId descending in case
        /// several rows share the value.
        /// </summary>
        public async Task<SelectResponse<Address>> GetAddressByGuidAsync(SelectRequest srequest, string VersionGuid)
        {
            Exp e = srequest.Filter();
            e &= Exp.Eq(Address.Property.VersionGuid.ToString(), VersionGuid);
            srequest.Filter(e);
            srequest.SortBy(new SortList { new Sort(Address.Property.ContactAddressId.ToString(), SortOrder.Descending) });
            return await base.GetSingleAsync<Address>(srequest);
        }

        /// <summary>
        /// Synchronous form with the same filter and sort.
        /// </summary>
        public SelectResponse<Address> GetAddressByGuid_Old(SelectRequest srequest, string VersionGuid)
        {
            Exp e = srequest.Filter();
            e &= Exp.Eq(Address.Property.VersionGuid.ToString(), VersionGuid);
            srequest.Filter(e);
            srequest.SortBy(new SortList { new Sort(Address.Property.ContactAddressId.ToString(), SortOrder.Descending) });
            return base.GetSingle<Address>(srequest);
        }

        public SelectResponse<Address> GetAddressByGuid(SelectRequest srequest, string VersionGuid)
        {
            // Blocking wrapper over GetAddressByGuidAsync.
            return GetAddressByGuidAsync(srequest, VersionGuid).GetAwaiter().GetResult();
        }
        #endregion
        #region Get By Alias Name
        /// <summary>
        /// The AddressName argument is compared with the AliasName column. There is no contact
        /// condition and no sort, so matches can come from any contact unless the caller's filter
        /// narrows them.
        /// </summary>
        public async Task<SelectResponse<Address>> GetAddressByAliasNameAsync(SelectRequest srequest, string AddressName)
        {
            Exp e = srequest.Filter();
            e &= Exp.Eq(Address.Property.AliasName.ToString(), AddressName);
            srequest.Filter(e);
            return await base.GetSingleAsync<Address>(srequest);
        }

        /// <summary>
        /// Synchronous form with the same AliasName filter.
        /// </summary>
        public SelectResponse<Address> GetAddressByAliasName_Old(SelectRequest srequest, string AddressName)
        {
            Exp e = srequest.Filter();
            e &= Exp.Eq(Address.Property.AliasName.ToString(), AddressName);
            srequest.Filter(e);
            return base.GetSingle<Address>(srequest);
        }

        public SelectResponse<Address> GetAddressByAliasName(SelectRequest srequest, string AddressName)
        {
            // Blocking wrapper over GetAddressByAliasNameAsync.
            return GetAddressByAliasNameAsync(srequest, AddressName).GetAwaiter().GetResult();
        }
        #endregion 
        #region save address coordinates
        /// <summary>
        /// Loads the stored address entity, replaces its AddrLatd and AddrLgtd text values with the
        /// request's coordinates, stamps a geotag time when the request carries none, and saves it
        /// in a transaction.
        /// </summary>
        [ActionMethod(ApiName = "saveaddresscoordinates", AppName = "crm", Description = "saveaddresscoordinates", UniqueName = "galmelio_crm_address_saveaddresscoordinates", MethodName = "saveaddresscoordinates", ModuleName = "address", PackageName = "galmelio")]
        public async Task<ActionResponse<Address>> SaveAddressCoordinatesAsync(ActionRequest request, Galmelio.CRM.Places.Requests.Address obj)
        {
            if (obj.ContactAddressId == 0) return ActionResponse<Address>.CreateErrorResponse("1", "Address is invalid");
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                ContactAddressEntity addressentity = new ContactAddressEntity();
                if (obj.ContactAddressId != 0)
                {
                    addressentity.__IsNewEntity = false;
                    // The entity is loaded by id, so every column not set below keeps its stored
                    // value when the entity is saved back.
                    addressentity = await _repository.GetAsync<ContactAddressEntity>(srequest, obj.ContactAddressId);
                }
                // A zero coordinate is stored as the text "0"; any other value is stored through
                // ToString.
                addressentity.AddrLatd = obj.Latd == 0 ? "0" : obj.Latd.ToString();
                addressentity.AddrLgtd = obj.Lgtd == 0 ? "0" : obj.Lgtd.ToString();
                // GeoTaggedDate gets the current local time only when the request's date is empty
                // or DateTime.MinValue; otherwise the entity keeps the date it was loaded with.
                if (!string.IsNullOrEmpty(obj.Latd.ToString()) && !string.IsNullOrEmpty(obj.Lgtd.ToString()) && (string.IsNullOrEmpty(obj.GeoTaggedDate.ToString()) || obj.GeoTaggedDate == DateTime.MinValue))
                    addressentity.GeoTaggedDate = DateTime.Now;
                var result = await _repository.SaveAsync<ContactAddressEntity>(request, addressentity);
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                // Success is judged by the id on the loaded entity rather than by the save result.
                if (addressentity.__Id != 0)
                {
                    return ActionResponse<Address>.CreateSuccessResponse("Address Updated Successfully");
                }
                else
                {
                    return ActionResponse<Address>.CreateErrorResponse("1", "Address Updated  Failed");
                }
            }
        }

        /// <summary>
        /// Synchronous form that writes the coordinates straight into four columns (latid, lngid,
        /// addrlatd, addrlgtd) with a text UPDATE on the request's connection; the affected-row
        /// count is not checked before it returns success.
        /// </summary>
        public ActionResponse<Address> SaveAddressCoordinates_Old(ActionRequest request, Galmelio.CRM.Places.Requests.Address obj)
        {
            if (obj.ContactAddressId == 0) return ActionResponse<Address>.CreateErrorResponse("1", "Address is invalid");
            using (RequestTransaction requestTrans = request.BeginTransaction())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                IDbContext db = DependencyConfig.Resolve<IDbContext>();
                string sql = "update GalmelioCrm_ContactAddress set latid='" + obj.Latd + "' , lngid='" + obj.Lgtd + "',addrlatd='" + obj.Latd + "',addrlgtd='" + obj.Lgtd + "' where contactaddressid=" + obj.ContactAddressId;
                int result = db.Execute(GetConnection(request), sql, Unibase.Data.Enums.InstructionType.Text, null);
                if (requestTrans.StartedLocal) request.CommitTransaction();
                bool flag = true;
                return ActionResponse<Address>.CreateSuccessResponse("Address Saved Successfully");
            }
        }

        public ActionResponse<Address> SaveAddressCoordinates(ActionRequest request, Galmelio.CRM.Places.Requests.Address obj)
        {
            // Blocking wrapper over SaveAddressCoordinatesAsync.
            return SaveAddressCoordinatesAsync(request, obj).GetAwaiter().GetResult();
        }
        #endregion 

        /// <summary>
        /// Calls a geocode endpoint with the address and returns the raw JSON body unparsed; an
        /// empty body comes back as an empty string.
        /// </summary>
        [SelectMethod(ApiName = "getlatlongbyaddress", ParamName1 = "address", AppName = "crm", Description = "getlatlongbyaddress", UniqueName = "galmelio_crm_address_getlatlongbyaddress", MethodName = "getlatlongbyaddress", ModuleName = "address", PackageName = "galmelio")]
        public async Task<string> GetLatLongByAddressAsync(string address)
        {
            string responseText = "";
            // The base host comes from the GALMELIO_MAPS environment variable, or a local default
            // when it is unset; the address is inserted into the query string as given.
            string url = $"{Environment.GetEnvironmentVariable("GALMELIO_MAPS") ?? "http://127.0.0.1:5090"}/maps/api/geocode/json?address={address}&sensor=true&key=YOUR_GOOGLE_MAPS_API_KEY";
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            // For an HTTP error status, HttpWebRequest's GetResponse methods throw a WebException,
            // so callers see an exception rather than an error body.
            HttpWebResponse webResponse = (HttpWebResponse)await webRequest.GetResponseAsync();
            using (StreamReader stream = new StreamReader(webResponse.GetResponseStream()))
            {
                responseText = await stream.ReadToEndAsync();
                if (!string.IsNullOrWhiteSpace(responseText))
                {
                }
            }
            return responseText;
        }

        /// <summary>
        /// Synchronous form that sends the request to the public geocoding host instead of the
        /// configurable base.
        /// </summary>
        public string GetLatLongByAddress_Old(string address)
        {
            string responseText = "";
            string url = $"https://maps.googleapis.com/maps/api/geocode/json?address={address}&sensor=true&key=YOUR_GOOGLE_MAPS_API_KEY";
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
            using (StreamReader stream = new StreamReader(webResponse.GetResponseStream()))
            {
                responseText = stream.ReadToEnd();
                if (!string.IsNullOrWhiteSpace(responseText))
                {
                }
            }
            return responseText;
        }

        public string GetLatLongByAddress(string address)
        {
            // Blocking wrapper over GetLatLongByAddressAsync.
            return GetLatLongByAddressAsync(address).GetAwaiter().GetResult();
        }

        #region Refresh Route Indexes By List of RouteAddressIds
        /// <summary>
        /// Gives each route address in a comma-separated id list a routeindex equal to its
        /// zero-based position in that list. Example: "31,8,56" sets 31 to 0, 8 to 1 and 56 to 2.
        /// Any failure rolls back a locally started transaction and returns an error that carries
        /// the exception message.
        /// </summary>
        [ActionMethod(ApiName = "refreshrouteindexes", AppName = "crm", Description = "refreshrouteindexes", UniqueName = "galmelio_crm_address_refreshrouteindexes", MethodName = "refreshrouteindexes", ModuleName = "address", PackageName = "galmelio", ParamName1 = "routeaddressids")]
        public async Task<ActionResponse> RefreshRouteIndexesAsync(ActionRequest request, string RouteAddressIds)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                try
                {
                    SelectRequest srequest = SelectRequest.FromRequest(request);
                    // A null or empty list skips the updates, and the method still commits and
                    // reports success.
                    if (!string.IsNullOrEmpty(RouteAddressIds))
                    {
                        int index = 0;
                        // Split keeps empty entries, so "1,,2" yields an empty string that
                        // Convert.ToInt64 rejects with a FormatException, caught below.
                        // Surrounding spaces such as "1, 2" parse fine.
                        string[] RouteAddressIdsListStr = RouteAddressIds.Split(',');
                        long[] Routeaddressidsarray = new long[RouteAddressIdsListStr.Length];
                        for (int i = 0; RouteAddressIdsListStr.Length > i; i++)
                        {
                            index = i;
                            long RouteAddressId = Convert.ToInt64(RouteAddressIdsListStr[i]);
                            Dictionary<string, object> IndexParameter = new Dictionary<string, object>();
                            IndexParameter.Add("routeindex", index);
                            // Each id gets its own UPDATE, so an id with no matching row changes
                            // nothing and raises no error.
                            Update UpdateRouteIndex = new Update("galmeliocrm_routeaddresses").Values(IndexParameter).Where(Exp.Eq("routeaddressid", RouteAddressId));
                            _repository.Execute(request, UpdateRouteIndex);
                        }
                    }
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    return ActionResponse.CreateSuccessResponse("Address indexes changed successfully");
                }
                catch (Exception ex)
                {
                    // Rollback happens only for a transaction started here; a caller's transaction
                    // is left for that caller to handle.
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse.CreateErrorResponse("1", "Error in update." + ex.Message);
                }
            }
        }

        /// <summary>
        /// Synchronous form that works on contact address ids instead: each id is looked up through
        /// GetAddress, and only ids that return an address get a RouteIndex, numbered from 1 in
        /// list order. Example: "5,9,12" with 9 not found sets 5 to 1 and 12 to 2.
        /// </summary>
        public ActionResponse RefreshRouteIndexes_Old(ActionRequest request, string ContactAddressIds)
        {
            using (RequestTransaction requestTrans = request.BeginTransaction())
            {
                try
                {
                    SelectRequest srequest = SelectRequest.FromRequest(request);
                    if (!string.IsNullOrEmpty(ContactAddressIds))
                    {
                        string[] ContactAddressIdsListStr = ContactAddressIds.Split(',');
                        long[] ContactAddressIdsarray = new long[ContactAddressIdsListStr.Length];
                        for (int i = 0; ContactAddressIdsListStr.Length > i; i++)
                        {
                            // All ids are parsed before any update, so a bad entry throws before
                            // the first save.
                            long ContactAddressId = Convert.ToInt64(ContactAddressIdsListStr[i]);
                            ContactAddressIdsarray[i] = ContactAddressId;
                        }
                        int Index = 0;
                        foreach (long ContactAddressId in ContactAddressIdsarray)
                        {
                            SelectResponse<Address> responseInfo = GetAddress(srequest, ContactAddressId);
                            if (responseInfo.Result != null)
                            {
                                Index = Index + 1;
                                Dictionary<string, object> GetParameters = new Dictionary<string, object>();
                                EntityOptions options = new EntityOptions();
                                options.IsNewEntity = false;
                                options.PkColumn = "contactaddressid";
                                options.Id = ContactAddressId;
                                options.TableName = "galmeliocrm_contactaddress";
                                GetParameters.Add("RouteIndex", Index);
                                // A keyed update on the contact address table writes only the
                                // RouteIndex column.
                                ActionResponse response1 = _repository.Save(request, options, GetParameters);
                            }
                        }
                    }
                    if (requestTrans.StartedLocal) request.CommitTransaction();
                    return ActionResponse.CreateSuccessResponse("Address indexes changed successfully");
                }
                catch (Exception ex)
                {
                    if (requestTrans.StartedLocal) request.RollbackTransaction();
                    return ActionResponse.CreateErrorResponse("1", "Error in update." + ex.Message);
                }
            }
        }

        public ActionResponse RefreshRouteIndexes(ActionRequest request, string RouteAddressIds)
        {
            // Blocking wrapper over RefreshRouteIndexesAsync.
            return RefreshRouteIndexesAsync(request, RouteAddressIds).GetAwaiter().GetResult();
        }
        #endregion
        #region save address
        /// <summary>
        /// Saves the contact's "Primary" address: when the contact already has a DefaultAddressId
        /// that address row is updated, otherwise a new row is inserted. The saved address id is
        /// returned as the response data. The contact's DefaultAddressId is not changed by this
        /// method.
        /// </summary>
        public async Task<ActionResponse> SaveAddressAsync(ActionRequest request, Galmelio.CRM.Places.Requests.Address obj)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                ContactAddressEntity addressentity = new ContactAddressEntity();
                // The contact manager is resolved from the dependency container to read the
                // contact's DefaultAddressId.
                IContactManager contactManager = DependencyConfig.Resolve<IContactManager>();
                SelectResponse<Contact> contactdata = await contactManager.GetContactAsync(srequest, obj.ContactId);
                SelectResponse<Address> contataddress = await GetAddressAsync(srequest, contactdata.Result.DefaultAddressId);
                // DefaultAddressId 0 means the contact has no default address yet, which selects
                // the insert branch.
                if (contactdata.Result.DefaultAddressId != 0)
                {
                    addressentity.__IsNewEntity = false;
                    // Setting __Id together with __IsNewEntity false makes the save update the
                    // existing default address row instead of creating one.
                    addressentity.__Id = contactdata.Result.DefaultAddressId;
                    addressentity.CityId = obj.CityId;
                    addressentity.ContactId = obj.ContactId;
                    addressentity.AddressLine1 = obj.Addressline1;
                    // AddressName is always written as "Primary", so saving this way renames an
                    // existing default address to "Primary".
                    addressentity.AddressName = "Primary";
                    addressentity.ZipCode = obj.ZipCode;
                }
                else
                {
                    // A new entity carries no __Id; the id is assigned by the save and read back
                    // from its result.
                    addressentity.__IsNewEntity = true;
                    addressentity.CityId = obj.CityId;
                    addressentity.ContactId = obj.ContactId;
                    addressentity.AddressLine1 = obj.Addressline1;
                    addressentity.AddressName = "Primary";
                    addressentity.ZipCode = obj.ZipCode;
                }
                var result = await _repository.SaveAsync<ContactAddressEntity>(request, addressentity);
                // For both an update and an insert, the returned entity's __Id is the address id
                // sent back to the caller.
                long contataddressid = result.Result.__Id;
                if (result == null)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                }
                // Commits only a locally started transaction, then reports success with the
                // address id.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse("Address Saved Successfully", contataddressid);
            }
        }

        #endregion
        #endregion
    }
}
