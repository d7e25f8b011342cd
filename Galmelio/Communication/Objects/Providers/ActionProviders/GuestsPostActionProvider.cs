/*
 * Runs as a form event action after a guest is saved. It reads the guest's saved parameters and
 * the submitted field values, and can rename and copy the guest's photo. When the submitted userid
 * is 0, it links the guest to a branch, gives it the Guests role, updates contact and user rows,
 * and stores a QR code path. SQL Update builders go through _repository and file moves go through
 * IFileHelper, with each step awaited in order. The one error response it builds is for a tenant
 * without branches; otherwise it returns the request object and default PK value.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using System;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Membership.Managers;
using Unibase.Platform.Membership.Requests;
using Galmelio.CRM.Companies.Infos;
using Galmelio.Communication.Managers;
using Galmelio.Communications;
using Galmelio.Communications.Resources;
using Unibase.Dependency;
using Unibase.Core.Helpers;


namespace Galmelio.Communication.Objects.Providers.ActionProviders
{
    /// <summary>
    /// Implements IFormActionProvider: the metadata properties describe the action to the forms
    /// framework, and ExecuteAsync does the work.
    /// </summary>
    internal class GuestsPostActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                // Uses the runtime type's assembly-qualified name, so a subclass would report its
                // own name.
                return GetType().AssemblyQualifiedName;
            }
        }

        public string FormActionName
        {
            get
            {
                return "Guests Post";
            }
        }

        public string Description
        {
            get
            {
                return "Guests PostActionProvider";
            }
        }

        public int ActionType
        {
            get
            {
                // The framework sees the FormActions.EventAction value as a plain int.
                return (int)FormActions.EventAction;
            }
        }

        public UniqueKey UniqueId => Actions.Guests;

        /// <summary>
        /// Builds a new one-item list on each read, holding the same key as UniqueId.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.Guests };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var pkValue = providerObject.IdValue;
            var ro = providerObject.RequestObject;
            var d = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            SelectRequest selectRequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> roDict = ro;
            // The request object is read as a dictionary whose "RequestObj" entry holds the
            // submitted field values; po is null if that entry is not a string-keyed dictionary.
            var po = roDict["RequestObj"] as IDictionary<string, object>;
            // cd holds the saved guest row's parameters; if no document of this type is present,
            // Find returns null and the next line throws.
            var cd = d.Find(x => x.DocType == "galmeliocommunications_guests");
            IDictionary<string, object> guestParams = cd.Parameters;
            // A null guestid value converts to 0, which skips the photo block below.
            var guestId = Convert.ToInt64(guestParams["guestid"]);
            var guestName = Convert.ToString(guestParams["guestname"]);
            // These values are passed through ToString first, so a null entry throws instead of
            // converting to 0.
            var contactId = Convert.ToInt64(po["contactid"].ToString());
            var emailAddress = po["emailaddress"].ToString();
            var phoneNumber = po["phonenumber"].ToString();
            var userId = Convert.ToInt64(po["userid"].ToString());
            #region Image Uploader
            var IEvent = DependencyConfig.Resolve<IEventManager>();
            var IFile = DependencyConfig.Resolve<IFileHelper>();
            // Photo handling needs a real guest id, because the new file name is built from it.
            if (guestId != default(long))
            {
                var tags = JsonHelper.DeserializeJson(po["TagControl"].ToString(), typeof(List<object>)) as List<object>;
                if (tags.Count > 0)
                {
                    var data = (ExpandoObject)JsonHelper.DeserializeJson(tags[0].ToString(), typeof(ExpandoObject));
                }

                var oldImageFile = guestParams["photourl"].ToString();
                var isUpdateImage = po["isupdateimage"].ToString();
                // Runs only when a photo URL already exists and isupdateimage equals "true" in any
                // letter case.
                if (!string.IsNullOrEmpty(oldImageFile) && isUpdateImage.ToLower() == "true")
                {
                    //update to db
                    var fileName = oldImageFile.Split("/");
                    // fname splits the last segment on dots so that its last piece is the file
                    // extension.
                    var fname = fileName[fileName.Length - 1].Split(".");

                    // Example: for guestId 42, "_files/a/b/Tmp/x.png" becomes segments where index
                    // 3 is "Guest" and the last is "42.png". The URL needs at least four segments
                    // for index 3 to exist.
                    fileName[3] = "Guest".ToString();
                    fileName[fileName.Length - 1] = guestId.ToString() + "." + fname[fname.Length - 1];

                    var path = "";
                    foreach (var p in fileName)
                    {
                        path = path + p + "/";
                    }
                    // Joins the segments with "/" and then drops the trailing slash, which gives
                    // "_files/a/b/Guest/42.png".
                    path = path.Remove(path.Length - 1, 1);

                    // The database gets the new URL first; the file is moved only if that update
                    // reports Success.
                    var query1 = new Update("galmeliocommunications_guests").Value("photourl", path)
                    .Where(Exp.Eq("guestid", guestId));

                    string sourcefilename = fileName[fileName.Length - 1];
                    var r1 = await _repository.ExecuteAsync(request, query1);



                    ActionResponse r2 = r1;
                    string oldpath = string.Empty;

                    if (r2.Status == ResponseStatus.Success)
                    {
                        // Maps web URLs to on-disk paths by replacing every "_files" with
                        // "/wwwroot/_files".
                        oldImageFile = oldImageFile.Replace("_files", "/wwwroot/_files");
                        path = path.Replace("_files", "/wwwroot/_files");
                        var oldpath1 = oldImageFile;
                        oldpath = path;

                        // The move is skipped when the old and new paths are equal or the old file
                        // is missing. Any file already at the target is deleted first so the copy
                        // can land there, then the source is removed.
                        if (oldpath != oldpath1 && await IFile.IsFileExistsAsync(oldpath1))
                        {
                            if (await IFile.IsFileExistsAsync(oldpath))
                            {
                                await IFile.DeleteFileAsync(oldpath);
                            }
                            await IFile.CopyFileAsync(oldpath1, oldpath);
                            await IFile.DeleteFileAsync(oldpath1);
                        }
                        oldpath1 = null;
                    }

                    // A second copy is kept under the People folder, named by guest id plus
                    // extension. oldpath is the new on-disk path only when the update succeeded;
                    // otherwise it is still string.Empty.
                    var fileMainPath = "/wwwroot/_files/People/";
                    path = fileMainPath;
                    // IsFileExistsAsync is used here to test for the folder before creating it.
                    if (!await IFile.IsFileExistsAsync(path))
                    {
                        await IFile.CreateDirectoryAsync(path);
                    }
                    // An existing People copy is deleted and then replaced, so the folder ends up
                    // with the current photo.
                    if (!await IFile.IsFileExistsAsync(path + guestId.ToString() + "." + fname[fname.Length - 1]))
                    {
                        await IFile.CopyFileAsync(oldpath, path + guestId.ToString() + "." + fname[fname.Length - 1]);
                    }
                    else
                    {
                        await IFile.DeleteFileAsync(path + guestId.ToString() + "." + fname[fname.Length - 1]);
                        await IFile.CopyFileAsync(oldpath, path + guestId.ToString() + "." + fname[fname.Length - 1]);
                    }
                    oldpath = null;
                    fileName = null;
                    fname = null;
                    path = null;
                    query1 = null;
                    sourcefilename = null;
                    r2 = null;
                }
            }

            #endregion

            // Branch, role, contact, user and QR setup all run only when the submitted userid is
            // 0.
            if (userId == 0)
            {
                var contactEmail = d.Find(x => x.DocType == "galmeliocrm_contactemails");
                // Stays 0 when no contact-email document is present, and is still written later as
                // defaultemailid.
                var contactEmailId = 0L;
                if (contactEmail != null)
                {
                    contactEmailId = Convert.ToInt64(((IDictionary<string, object>)contactEmail.Parameters)["contactemailid"]);

                    // Sets emailnameid to 2 on every contact-email row of this contact, not only
                    // on the row whose id was just read.
                    var query = new Update("galmeliocrm_contactemails")
                        .Values(new Dictionary<string, dynamic>() {
                              { "emailnameid", 2 }
                   }).Where(Exp.Eq("contactid", contactId));
                    var resultset = await _repository.ExecuteAsync(request, query);
                }

                #region cin
                var cin = Convert.ToString(guestParams["code"]);
                // Falls back to guestcode when code is null, empty or "0" and guestcode is
                // non-empty; for example, code "0" with guestcode "G7" gives cin "G7".
                if ((cin == null || cin == "" || cin == "0") &&
                    (Convert.ToString(guestParams["guestcode"]) != null && Convert.ToString(guestParams["guestcode"]) != ""))
                {
                    cin = Convert.ToString(guestParams["guestcode"]);
                }
                var sortList = new SortList();
                // Branches are requested in ascending BranchId order before a single one is taken;
                // that branch is used for both the user-branch link and the contact's default
                // branch.
                sortList.Add(new Sort(Branch.Property.BranchId.ToString(), Unibase.Data.Enums.SortOrder.Ascending));
                selectRequest.SortBy(sortList);
                var result1 = await GetSingleAsync<Branch>(selectRequest);
                dynamic defaultBranchId = "";
                if (result1.Result != null)
                {
                    var opts = new EntityOptions
                    {
                        Id = 0,
                        IsIdentity = true,
                        IsNewEntity = true,
                        TableName = "galmeliocrm_userbranches",
                        PkColumn = "userbranchid",
                        IsExcludeFromAudit = false
                    };
                    // The __Id 0 and __IsNewEntity flags, together with IsNewEntity in the
                    // options, make SaveAsync insert a new user-branch row for the guest id.
                    dynamic e = new Dictionary<string, object> {
                                { "userid", guestId},
                                { "branchid",result1.Result.BranchId },
                                { "__Id",0},
                                {"__IsNewEntity",true },
                                { "statusid", 1},
                                { "ownerid",0}
                     };
                    defaultBranchId = await _repository.SaveAsync(request, opts, e);
                }
                else
                {
                    // Returns error code "3" before role, contact, user and QR work. The photo
                    // move and the contact-email update have already been applied at this point.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("3", "Atleast Create one Branch to this Tenant to save guest");
                }
                var iId = DependencyConfig.Resolve<IIdentityManager>();
                // Looks up the role named "Guests" and reads rolres.Result directly, so that role
                // must exist.
                var rolres = await iId.GetRoleAsync(selectRequest, "Guests");
                var req = new UserRole {
                    UserId = guestId,
                    RoleId = rolres.Result.RoleId,
                    IsSysGenerated = true
                };
                var resp = await iId.AddRoleToUserAsync(request, req);

                var contactNumber = d.Find(x => x.DocType == "galmeliocrm_contactnumbers");
                // The contact's default email, number, branch and cin are written only when a
                // contact-number document is present.
                if (contactNumber != null)
                {
                    var contactNumberId = Convert.ToInt64(((IDictionary<string, object>)contactNumber.Parameters)["contactnumberid"]);
                    var query1 = new Update("galmeliocrm_contacts")
                        .Values(new Dictionary<string, dynamic>() {
                                      { "defaultemailid", contactEmailId},
                                      { "defaultnumberid", contactNumberId},
                                      { "defaultbranchid", result1.Result.BranchId},
                                       { "cin", cin}
                        })
                    .Where(Exp.Eq("contactid", contactId));
                    var resultset = await _repository.ExecuteAsync(request, query1);
                }
                #region ---USER UPDATE---
                // The user row gets the submitted phone and email, the resolved cin, and a new
                // 32-character hex unibaseid (a Guid without dashes). The filter matches userid
                // against contactId.
                var query2 = new Update("unibasecmn_users").Values(new Dictionary<string, dynamic> {
                           { "phonenumber", phoneNumber },
                           { "emailaddress", emailAddress },
                             { "cin", cin },
                                 { "unibaseid",Guid.NewGuid().ToString().Replace("-", "") }
               })
            .Where(Exp.Eq("userid", contactId));

                var r2 = await _repository.ExecuteAsync(request, query2);

                #endregion

                #region save Barcode
                // The QR payload is three labelled lines: name, phone number and email.
                string guestQR = "Name : " + guestName
                                   + "\nPhoneNo : " + phoneNumber
                                   + "\nEmail : " + emailAddress;
                string relatedModule = "Guests";
                string qrPath = await IEvent.GenerateQrCodeAsync(request, guestId, guestQR, relatedModule);
                #endregion

                // Stores the path returned by GenerateQrCodeAsync on the guest row so the code can
                // be found later.
                var query3 = new Update("galmeliocommunications_guests").Value("qrcodepath", qrPath)
                    .Where(Exp.Eq("guestid", guestId));
                var query4 = await _repository.ExecuteAsync(request, query3);
                cd = null;
                cin = null;
                result1 = null;
                defaultBranchId = null;
                iId = null;
                rolres = null;
                req = null;
                resp = null;
                contactNumber = null;
                r2 = null;
                query2 = null;
                qrPath = null;
                query3 = null;
                query4 = null;
            }


            #endregion
            // The success response echoes the submitted request object and the default PK value,
            // and uses the same message whether or not a photo was moved.
            var data1 = new FormActionResponse();
            data1.Obj = ro as ExpandoObject;
            data1.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>
                .CreateSuccessResponse("Image Saved Successfully.", data1);
        }
    }
}
