/*
 * Moves a visitor to a new stage and creates a matching user and contact record for them, run as a
 * workflow form action. ExecuteAsync opens a request transaction and reads the visitor's id, code,
 * type and app id from a document parameter. It then loads the visitor row and info and takes one
 * of two paths: type 1 stores captured photos and sets the CheckIn stage, while any other type
 * sets the agreement flag and moves the visitor to the Pre-Invite stage. Both paths insert a user,
 * reuse its generated identity as the contact id, and point the visitor at that contact.
 * Afterwards, a checkout row is added for the visitor found by code when none exists yet. A failed
 * save rolls back only if this call began the transaction, then returns an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Threading.Tasks;
using System.Web;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Providers;
using Galmelio.CRM.Visitors.Managers;
using Galmelio.CRM.Visitors.Infos;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Common.Managers;
using Unibase.Core.Helpers;
using Unibase.Platform.Series.Managers;
using Unibase.Data;

namespace Galmelio.CRM.Visitors.ActionProviders
{
    public partial class VisitorStageChangeAndUpDateContacts : BaseFormActionProvider, IFormActionProvider
    {
        // The provider's name, key and action type, as the older VisitorStageChangeAndUpDateContacts.OtherVersion.cs gives
        // them (that file stays out: its ExecuteAsync is another version, over a facade nothing defines).
        public string ControllerClass { get { return typeof(VisitorStageChangeAndUpDateContacts).ToString(); } }

        public string FormActionName { get { return "VisitorStageChangeAndUpDateContacts"; } }

        public string Description { get { return "Visitor Stage Change And UpDate Contacts"; } }

        /// <summary>
        /// The key used to identify this provider; AppliedApps below returns a one-entry list
        /// holding this same key.
        /// </summary>
        public UniqueKey UniqueId { get { return Actions.VisitorStageChangeAndUpDateContacts; } }

        /// <summary>
        /// Reports the provider kind as the integer value of the Workflow enum member.
        /// </summary>
        public int ActionType { get { return (int)ProviderType.Workflow; } }

        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>() { Actions.VisitorStageChangeAndUpDateContacts }; } }




        /// <summary>
        /// Needs a "DocParameters" list and a "RequestObj" expando in the document request. Every
        /// write goes through the repository on the request, so all of them share the transaction
        /// opened below.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Error paths roll back only when scope.StartedLocal shows this call opened the
            // transaction; a transaction begun by a caller is left for that caller to end.
            using (RequestTransaction scope = await request.BeginTransactionAsync())
            {
                // Text form of the provider object's id, or null when it has none.
                string pkColumn = providerObject.IdValue?.ToString();
                SelectRequest selectRequest = SelectRequest.FromRequest(request);
                DocumentRequest docRequest = new DocumentRequest(providerObject);
                // Becomes PkValue in the success response; only the non-check-in path replaces it
                // with the visitor id.
                long defaultPKValue = providerObject.DefaultPKValue;
                IStageManager _IStageManager = DependencyConfig.Resolve<IStageManager>();
                IVisitorManager _IVisitorManager = DependencyConfig.Resolve<IVisitorManager>();

                // The visitor's values come from the "galmeliocrm_visitors" DocParameter. When
                // that entry is missing, no visitor work is done and a success response is still
                // returned.
                List<DocParameter> docTypes = docRequest["DocParameters"];



                DbConnection connection = GetConnection(request);


                // A dictionary view of the submitted form values; the check-in path reads its
                // CapturePhoto1 entry.
                IDictionary<string, object> reqObj = (ExpandoObject)docRequest["RequestObj"];

                // Filled from the stored visitor inside the check-in loop and copied into the new
                // user row there.
                string mobileNumber = "";
                string emailId = "";
                string visitorName = "";
                string photoUrl = "";

                // Find returns the first entry whose DocType matches, or null, which skips all
                // visitor, user, contact and checkout work.
                DocParameter docParameter = docTypes.Find(x => x.DocType == "galmeliocrm_visitors");
                if (docParameter != null)
                {
                    // v_stageId first holds the installed app id from the parameters, which scopes
                    // the stage lookup. The non-check-in path later swaps it for the visitor's own
                    // app id and then for the resolved stage id.
                    Int64 v_stageId = 0;
                    string v_stagestatus = "";
                    string v_code = "";

                    // The dictionary indexer throws KeyNotFoundException for a missing key, and
                    // Convert.ToInt64 turns a null value into 0. The code value must be non-null
                    // because ToString is called on it.
                    Int64 typeofvisitor = Convert.ToInt64(((IDictionary<string, object>)docParameter.Parameters)["typeofvisitor"]);
                    v_code = ((IDictionary<string, object>)docParameter.Parameters)["code"].ToString();
                    Int64 v_visitorId = Convert.ToInt64(((IDictionary<string, object>)docParameter.Parameters)["visitorid"]);

                    // The @visitorId parameter carries the same id that the Where clause filters
                    // on.
                    Select selectQuery = new Select("galmeliocrm_visitors").AllColumns()
                                                .Where("visitorid", v_visitorId);

                    var parameter = new List<Parameter>();
                    parameter.Add(new Parameter("@visitorId", v_visitorId));
                    object executedQuery = await GetDataTableAsync(selectRequest, selectQuery, parameter);
                    DataTable visitorTable = (DataTable)executedQuery;

                    // The tenant id is copied into the new user and checkout rows. An id that
                    // matches no row makes Rows[0] throw before anything is written.
                    int tenantid = Convert.ToInt32(visitorTable.Rows[0]["tenantid"]);

                    // The seriesid key must still be present, because the indexer throws for a
                    // missing key.
                    Int64 seriesId = Convert.ToInt64(((IDictionary<string, object>)docParameter.Parameters)["seriesid"]);
                    v_stageId = Convert.ToInt64(((IDictionary<string, object>)docParameter.Parameters)["installedappid"]);

                    // When Result is null, both paths are skipped and control goes straight to the
                    // checkout step.
                    SelectResponse<Galmelio.CRM.Visitors.Infos.Visitor> visitorInfo = await _IVisitorManager.GetVisitorByIdAsync(selectRequest, v_visitorId);

                    ISeriesManager _ISeriesManager = DependencyConfig.Resolve<ISeriesManager>();

                    if (visitorInfo.Result != null)
                    {

                        // The type comes from the document parameter, not the stored visitor.
                        // Value 1 takes the check-in path; every other value, including a
                        // missing-as-null 0, takes the Pre-Invite path.
                        if (typeofvisitor == 1)
                        {
                            v_stagestatus = "CheckIn";
                            // CapturePhoto1 must hold a JSON array of objects; a missing form key
                            // makes the indexer throw.
                            string CapturePhoto = reqObj["CapturePhoto1"].ToString();

                            var photoUrls = JsonHelper.DeserializeJson<List<ExpandoObject>>(CapturePhoto);

                            // Each array entry repeats the whole body: the visitor update, one
                            // user insert and one contact insert. An empty array runs none of them
                            // but still reaches the checkout step.
                            for (int i = 0; i < photoUrls.Count; i++)
                            {
                                dynamic expandoPhoto = photoUrls[i];
                                var expandoDict = (IDictionary<string, object>)expandoPhoto;
                                string imageContent = "";
                                // An entry without an image key ends the action at once with the
                                // "Take A Photo" error, before any write for that entry.
                                if (expandoDict.ContainsKey("image"))
                                    imageContent = (string)Convert.ChangeType(expandoDict["image"].ToString(),typeof(string));
                                else
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Take A Photo");
                                
                                mobileNumber = visitorInfo.Result.MobileNumber;
                                emailId = visitorInfo.Result.EmailId;
                                visitorName = visitorInfo.Result.FullName;
                                photoUrl = visitorInfo.Result.PhotoUrl;

                                // Resolves the CheckIn stage inside the installed app id. Result
                                // is read directly, so a missing stage ends in an exception.
                                SelectResponse<Stage> stageResponse = await _IStageManager.GetStageByStageStatusAsync(selectRequest, v_stageId, v_stagestatus);
                                Int64 stageId = stageResponse.Result.StageId;



                                // Stores the image content itself in photourl and marks agreement.
                                // It sets the stage and both dates from the server's local clock.
                                Update _updateQuery = new Update("galmeliocrm_visitors")
                                                .Value("photourl", imageContent)
                                                .Value("agreement", true)
                                                .Value("stageid", stageId)
                                                .Value("checkindate", DateTime.Now)
                                                .Value("lastupdateddate", DateTime.Now)
                                                .Where(Exp.Eq("visitorId", v_visitorId));
                                await _repository.ExecuteAsync(request, _updateQuery);


                                int visitorType = visitorInfo.Result.VisitorType;
                                int typeofVisitor = visitorInfo.Result.TypeofVisitor;

                                // Id 0 with IsNewEntity set inserts a new row, and IsIdentity lets
                                // the database generate userid. The code below reads that
                                // generated key from the response Result under "_Id".
                                var entityOptionsUsers = new EntityOptions
                                {
                                    IsIdentity = true,
                                    IsNewEntity = true,
                                    TableName = "unibasecmn_users",
                                    PkColumn = "userid",
                                    IsExcludeFromAudit = false,
                                    Id = 0
                                };

                                // Declared dynamic, so each Add is bound at run time. Each key
                                // names a users-table column.
                                dynamic userInsertDict = new Dictionary<string, object>();
                                userInsertDict.Add("username", visitorName);
                                userInsertDict.Add("createdby", selectRequest.Identity.UserId);
                                userInsertDict.Add("tenantid", tenantid);
                                userInsertDict.Add("createddate", DateTime.Now);
                                userInsertDict.Add("versionguid", Guid.NewGuid());
                                userInsertDict.Add("statusid", 1);
                                // The installed app id from the parameters, not a stage id,
                                // despite the variable it comes from.
                                userInsertDict.Add("installedappid", v_stageId);
                                userInsertDict.Add("phonenumber", mobileNumber);
                                userInsertDict.Add("emailaddress", emailId);
                                userInsertDict.Add("lastupdateddate", DateTime.Now);
                                dynamic insertUserResponse = await _repository.SaveAsync(request, entityOptionsUsers, userInsertDict);

                                dynamic newIdentity = insertUserResponse.Result;


                                // A failed user insert stops here, so the contact step never runs
                                // for this entry.
                                if (insertUserResponse.Status == ResponseStatus.Error)
                                {
                                    if (scope.StartedLocal)
                                        await request.RollbackTransactionAsync();

                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "user Are Not Saved");
                                }
                                else
                                {
                                    // A second transaction scope opened inside the first. Its
                                    // using block disposes it when the contact step completes or
                                    // returns.
                                    using (RequestTransaction scope1 = await request.BeginTransactionAsync())
                                    {
                                        Int64 contactId = 0;

                                        Dictionary<string, object> resultResponse = newIdentity as Dictionary<string, object>;
                                        // The contact reuses the new user's key, so the two rows
                                        // share one id; for example, user 57 gets contact 57. This
                                        // is why the contact options set IsIdentity to false and
                                        // supply contactid explicitly.
                                        contactId = Convert.ToInt64(resultResponse["_Id"]);
                                        resultResponse = null;



                                        var entityOptionsContacts = new EntityOptions
                                        {
                                            IsIdentity = false,
                                            IsNewEntity = true,
                                            TableName = "galmeliocrm_contacts",
                                            PkColumn = "contactid",
                                            IsExcludeFromAudit = false,
                                            Id = 0
                                        };

                                        dynamic dictionaryContacts = new Dictionary<string, object>();
                                        dictionaryContacts.Add("contactid", contactId);
                                        dictionaryContacts.Add("contactname", visitorName);
                                        dictionaryContacts.Add("createdby", selectRequest.Identity.UserId);
                                        dictionaryContacts.Add("createddate", DateTime.Now);
                                        dictionaryContacts.Add("versionguid", Guid.NewGuid());
                                        dictionaryContacts.Add("statusid", 1);
                                        dictionaryContacts.Add("installedappid", v_stageId);
                                        dynamic insertContactResponse = await _repository.SaveAsync(request, entityOptionsContacts, dictionaryContacts);
                                        // The rollback test reads the outer scope's StartedLocal,
                                        // not scope1's, so ownership follows the transaction
                                        // opened at the top.
                                        if (insertContactResponse.Status == ResponseStatus.Error)
                                        {
                                            if (scope.StartedLocal)
                                                await request.RollbackTransactionAsync();

                                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Contacts Are Not Saved");
                                        }
                                        else
                                        {

                                            // Links the visitor to the new contact and stores the
                                            // parameter code. The checkout step later looks the
                                            // visitor up by that code.
                                            Update _updateVisitorsQuery = new Update("galmeliocrm_visitors")
                                                .Value("contactid", contactId)
                                                .Value("code", v_code)
                                                .Where(Exp.Eq("visitorid", v_visitorId));
                                            await _repository.ExecuteAsync(request, _updateVisitorsQuery);

                                            entityOptionsContacts = null;
                                            dictionaryContacts = null;
                                            resultResponse = null;
                                            _updateVisitorsQuery = null;
                                        }

                                    }


                                }

                                entityOptionsUsers = null;
                                userInsertDict = null;
                                insertUserResponse = null;
                            }
                            CapturePhoto = null;
                            photoUrls = null;
                        }




                        else
                        {
                            // Path for any type other than 1: no photo is read. Agreement and the
                            // update date are set before the user is created.
                            Update _updateVisitorsQuery = new Update("galmeliocrm_visitors")
                              .Value("agreement", true)
                               .Value("lastupdateddate", DateTime.Now)
                                .Where(Exp.Eq("visitorId", v_visitorId));
                            await _repository.ExecuteAsync(request, _updateVisitorsQuery);



                            // The same user insert as the check-in path. Here the name, phone and
                            // email come straight from the visitor info, and no lastupdateddate is
                            // set.
                            var entityOptionsUsers = new EntityOptions
                            {
                                IsIdentity = true,
                                IsNewEntity = true,
                                TableName = "unibasecmn_users",
                                PkColumn = "userid",
                                IsExcludeFromAudit = false,
                                Id = 0
                            };

                            dynamic dictionaryUsers = new Dictionary<string, object>();
                            dictionaryUsers.Add("username", visitorInfo.Result.FullName);
                            dictionaryUsers.Add("createdby", selectRequest.Identity.UserId);
                            dictionaryUsers.Add("tenantid", tenantid);
                            dictionaryUsers.Add("createddate", DateTime.Now);
                            dictionaryUsers.Add("versionguid", Guid.NewGuid());
                            dictionaryUsers.Add("statusid", 1);
                            dictionaryUsers.Add("installedappid", v_stageId);
                            dictionaryUsers.Add("phonenumber", visitorInfo.Result.MobileNumber);
                            dictionaryUsers.Add("emailaddress", visitorInfo.Result.EmailId);
                            dynamic insertUserResponse = await _repository.SaveAsync(request, entityOptionsUsers, dictionaryUsers);
                            dynamic newIdentity = insertUserResponse.Result;

                            // Same handling as the check-in path: a failed user insert rolls back
                            // if this call owns the transaction and skips the contact step.
                            if (insertUserResponse.Status == ResponseStatus.Error)
                            {
                                if (scope.StartedLocal)
                                    await request.RollbackTransactionAsync();

                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "user Are Not Saved");
                            }
                            else
                            {
                                // Nested scope as in the check-in path; the rollback checks below
                                // still test the outer scope.
                                using (RequestTransaction scope1 = await request.BeginTransactionAsync())
                                {
                                    Int64 contactId = 0;

                                    Dictionary<string, object> resultResponse = newIdentity as Dictionary<string, object>;
                                    // The contact id again equals the generated user id.
                                    contactId = Convert.ToInt64(resultResponse["_Id"]);
                                    resultResponse = null;



                                    var entityOptionsContacts = new EntityOptions
                                    {
                                        IsIdentity = false,
                                        IsNewEntity = true,
                                        TableName = "galmeliocrm_contacts",
                                        PkColumn = "contactid",
                                        IsExcludeFromAudit = false,
                                        Id = 0
                                    };




                                    dynamic dictionaryContacts = new Dictionary<string, object>();
                                    dictionaryContacts.Add("contactid", contactId);
                                    dictionaryContacts.Add("contactname", visitorInfo.Result.FullName);
                                    dictionaryContacts.Add("createdby", selectRequest.Identity.UserId);
                                    dictionaryContacts.Add("createddate", DateTime.Now);
                                    dictionaryContacts.Add("versionguid", Guid.NewGuid());
                                    dictionaryContacts.Add("statusid", 1);
                                    dictionaryContacts.Add("installedappid", v_stageId);
                                    dynamic insertContactResponse = await _repository.SaveAsync(request, entityOptionsContacts, dictionaryContacts);
                                    // On a failed contact save the visitor is not linked; the
                                    // check runs against the outer scope's ownership flag.
                                    if (insertContactResponse.Status == ResponseStatus.Error)
                                    {
                                        if (scope.StartedLocal)
                                            await request.RollbackTransactionAsync();

                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Contacts Are Not Saved");
                                    }
                                    else
                                    {

                                        // Reuses the earlier variable to link the visitor to the
                                        // contact and store the code, as in the check-in path.
                                        _updateVisitorsQuery = new Update("galmeliocrm_visitors")
                                            .Value("contactid", contactId)
                                            .Value("code", v_code)
                                            .Where(Exp.Eq("visitorid", v_visitorId));
                                        await _repository.ExecuteAsync(request, _updateVisitorsQuery);

                                        entityOptionsContacts = null;
                                        dictionaryContacts = null;
                                        resultResponse = null;
                                        _updateVisitorsQuery = null;
                                    }

                                }


                            }

                            // Reads the stored versionguid so the SaveAsync update below writes
                            // the current value back unchanged.
                            Select visitorQuery = new Select("galmeliocrm_visitors")
                                               .Columns("versionguid")
                                               .Where("visitorid", v_visitorId);

                            var param = new List<Parameter>();
                            param.Add(new Parameter("@visitorId", v_visitorId));

                            object getVisitor = await GetDataTableAsync(selectRequest, visitorQuery, param);
                            DataTable visitor = (DataTable)getVisitor;

                            string uniqueId = string.Empty;
                            // Only a null table is guarded; a table with no rows makes Rows[0]
                            // throw.
                            if (visitor != null)
                            {
                                uniqueId = visitor.Rows[0]["versionguid"].ToString();
                            }

                            // The stage lookup now uses the visitor's own installed app id instead
                            // of the parameter value, with status Pre-Invite.
                            v_stageId = visitorInfo.Result.Installedappid;
                            v_stagestatus = "Pre-Invite";

                            // IsNewEntity false makes this save an update. Id takes defaultPKValue
                            // as it stands here, before the lines below reassign it.
                            var entityOptionsVisitor = new EntityOptions
                            {
                                IsIdentity = true,
                                IsNewEntity = false,
                                TableName = "galmeliocrm_visitors",
                                PkColumn = "visitorid",
                                IsExcludeFromAudit = false,
                                Id = defaultPKValue
                            };

                            // Result is read directly, so a missing Pre-Invite stage ends in an
                            // exception; otherwise v_stageId becomes the real stage id.
                            SelectResponse<Stage> stageResponse = await _IStageManager.GetStageByStageStatusAsync(selectRequest, v_stageId, v_stagestatus);
                            v_stageId = stageResponse.Result.StageId;

                            dynamic updateDictionaryVisitors = new Dictionary<string, object>();
                            updateDictionaryVisitors.Add("stageid", v_stageId);
                            updateDictionaryVisitors.Add("versionguid", uniqueId);
                            updateDictionaryVisitors.Add("lastupdateddate", DateTime.Now);
                            // Only this path makes the response PkValue the visitor id. For
                            // example, a default of 0 and visitor 42 give PkValue 42 here but 0 on
                            // the check-in path.
                            defaultPKValue = v_visitorId;
                            dynamic updateResponse = await _repository.SaveAsync(request, entityOptionsVisitor, updateDictionaryVisitors);

                            _updateVisitorsQuery = null;
                            entityOptionsUsers = null;
                            dictionaryUsers = null;
                            insertUserResponse = null;
                            visitorQuery = null;
                            param = null;
                            visitor = null;
                            uniqueId = null;
                            entityOptionsVisitor = null;
                            stageResponse = null;
                            updateDictionaryVisitors = null;
                            updateResponse = null;
                        }
                    }

                    // Runs whether or not visitor info was found. It finds a visitor by the code
                    // from the parameters, and Result is read directly, so no match ends in an
                    // exception.
                    SelectResponse<Galmelio.CRM.Visitors.Infos.Visitor> prevSelectResponse = await _IVisitorManager.GetpreVisitorsAsync(selectRequest, v_code);

                    // This id comes from the code lookup rather than from the parameters, and it
                    // drives both the checkout query and the insert.
                    Int64 Visitorid = Convert.ToInt64(prevSelectResponse.Result.VisitorId);

                    Select checkOutQuery = new Select("galmeliocrm_visitorcheckout").AllColumns()
                                            .Where("visitorId", Visitorid);

                    var checkOutParameter = new List<Parameter>();
                    checkOutParameter.Add(new Parameter("@visitorId", Visitorid));
                    object checkOutResult = await GetDataTableAsync(selectRequest, checkOutQuery, checkOutParameter);
                    DataTable visitorCheckOutTable = (DataTable)checkOutResult;

                    // A checkout row is inserted only when the visitor has none, so running the
                    // action again adds no second row.
                    if (visitorCheckOutTable.Rows.Count == 0)
                    {
                        var entityOptionVisitorCheckOut = new EntityOptions
                        {
                            IsIdentity = true,
                            IsNewEntity = true,
                            TableName = "galmeliocrm_visitorcheckout",
                            PkColumn = "visitorcheckoutid",
                            IsExcludeFromAudit = false,
                            Id = 0
                        };

                        dynamic dictionaryVisitorCheckOut = new Dictionary<string, object>();

                        dictionaryVisitorCheckOut.Add("createdby", selectRequest.Identity.UserId);
                        // Copies the check-in date from the looked-up visitor. The checkout date
                        // starts at DateTime.MinValue and the rating at 0.
                        dictionaryVisitorCheckOut.Add("checkindate", prevSelectResponse.Result.CheckInDate);
                        dictionaryVisitorCheckOut.Add("tenantid", tenantid);
                        dictionaryVisitorCheckOut.Add("comments", "");
                        dictionaryVisitorCheckOut.Add("checkoutdate", DateTime.MinValue);
                        dictionaryVisitorCheckOut.Add("rating", 0);
                        dictionaryVisitorCheckOut.Add("versionguid", Guid.NewGuid());
                        // Stores the visitor code as the checkout row's uniqueid.
                        dictionaryVisitorCheckOut.Add("uniqueid", v_code);
                        dictionaryVisitorCheckOut.Add("statusid", 1);
                        // The installed app id comes from the looked-up visitor, not from the
                        // parameters.
                        dictionaryVisitorCheckOut.Add("installedappid", prevSelectResponse.Result.Installedappid);
                        dictionaryVisitorCheckOut.Add("lastupdateddate", DateTime.Now);
                        dictionaryVisitorCheckOut.Add("visitorid", Visitorid);


                        dynamic insertResponse = await _repository.SaveAsync(request, entityOptionVisitorCheckOut, dictionaryVisitorCheckOut);

                        // A failed checkout insert rolls back if this call owns the transaction;
                        // earlier writes are then undone with it.
                        if (insertResponse.Status == ResponseStatus.Error)
                        {

                            if (scope.StartedLocal)
                                await request.RollbackTransactionAsync();

                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Visitor Check Out Data Not Saved");

                        }

                        entityOptionVisitorCheckOut = null;
                        dictionaryVisitorCheckOut = null;
                        insertResponse = null;
                    }

                    // These assignments only drop references; they change no stored data.
                    v_stagestatus = null;
                    v_code = null;
                    selectQuery = null;
                    parameter = null;
                    visitorTable = null;
                    visitorInfo = null;
                    _ISeriesManager = null;
                    prevSelectResponse = null;
                    checkOutQuery = null;
                    checkOutParameter = null;
                    visitorCheckOutTable = null;
                }



                // Reached after the visitor work and also when the visitors document parameter is
                // absent.
                FormActionResponse formActionResponse = new FormActionResponse();

                // The as cast yields null when RequestObj is not an ExpandoObject; otherwise the
                // submitted form values are echoed back.
                formActionResponse.Obj = docRequest["RequestObj"] as ExpandoObject;
                formActionResponse.PkValue = defaultPKValue;

                // Success is reported with the fixed message "success" whichever path ran.
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formActionResponse);
            }
        }

    }
}
