/*
 * For every tenant returned by a select on the ComModule connection, the private ExecuteAsync
 * looks up a "Country" schema row and a "City From Details" form record in that tenant, then reads
 * the record's detail row. When that row is marked default, or one of its four text values
 * converts to null, a chain of further schema lookups supplies replacement values and an
 * UpdateRequest writes them to the City entity. Each write adds one result card to a shared
 * FormActionResponse, which is returned as a success. Before every query, the request gets a
 * "networkReq.Connection" config entry and Network.Sets.OrgConnection is set for the querying
 * identity.
 */
using System;
using System.Data;
using System.Dynamic;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Helpers.FileHelper;
using Unibase.Web.Options;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Extensions;
using Unibase.Data.Expressions;
using Unibase.Collections.Entity;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Common.Provider;
using Unibase.Security.Principal;
using Unibase.Extensions;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Galmelio.CRM.Entities.CRM.Entities;
using Galmelio.CRM.Common.Action;
using Galmelio.CRM.Common.Keys;
using Galmelio.CRM.Contacts.Platform.Request;
using Galmelio.CRM.Contacts.Platform.Response;
using Galmelio.CRM.Contacts.Extensions;
using Unibase.Platform.GPS;
using Galmelio.CRM.Contacts.Keys;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class CityPreActionprovider : BaseFormActionProvider, IFormActionProvider
    {
        #region ExecuteAsync
        /// <summary>
        /// Works tenant by tenant in one sequential loop, awaiting each query before building the
        /// next. Of its parameters, only request is referred to, and only after an update. The
        /// public overload below is the caller; it unpacks a FormActionProviderObject into these
        /// arguments.
        /// </summary>
        async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            var result = default(ActionResponse<FormActionResponse>);

            var requestObject = obj as IDictionary<string, object>;
            // This first request lists the tenants; its "Connection" option points it at
            // Network.Sets.ComModule rather than at any one tenant's connection.
            SelectRequest networkReq = new SelectRequest();
            networkReq.AddOptions("Connection", Network.Sets.ComModule);
            // Both managers come from the DI container. The explicit casts throw
            // InvalidCastException if a resolved service does not implement the interface; a null
            // service stays null and fails at its first use.
            var platformManager = (IUserManager)DiManager.ServiceProvider.GetService(typeof(IUserManager));
            var entManager = (ICommonManager)DiManager.ServiceProvider.GetService(typeof(CommonProvider));
            // These are declared outside the tenant loop, so a value set for one tenant stays in
            // place for the next. For example, if tenant A finds a country and tenant B finds
            // none, countryId still holds A's id while B is processed.
            long cityId = 0, defaultVal = 0, screenFolderId = 0, countryId = 0, newCityId = 0, createdBy = 0, createdOn = 0, lastModifiedBy = 0, lastModifiedOn = 0, sourceDocId = 0;
            // These are typed object so one variable can hold a bool, a string, a long or null.
            // Country, for instance, takes either a long id or a fallback text.
            object isDisplayName, isDefault, Name, DisplayName, Code, ShortCode, ScreenFolder, Country;
            var dbContext = (IDbContext)DiManager.ServiceProvider.GetService(typeof(IDbContext));
            // The tenant list is fetched once; the loop below walks tenants.Data in the order
            // returned.
            var tenants = await platformManager.SelectHelper.GetManyAsync<ConnectedTenant>(networkReq);
            var sourceVal = default(string);
            var fileContentRow = default(DataTable);
            var fileContentRow1 = default(DataTable);
            var fileContentRow2 = default(DataTable);
            var fileContentRow3 = default(DataTable);
            var fileContentRow4 = default(DataTable);
            var fileContentRow5 = default(DataTable);
            var fileContentRow6 = default(DataTable);
            var fileContentRow7 = default(DataTable);
            var fileContentRow8 = default(DataTable);
            var screenFolderRow = default(DataTable);
            var screenFolderRow1 = default(DataTable);
            var countryRow = default(DataTable);
            var countryRow1 = default(DataTable);
            var response = new FormActionResponse();
            // The flags and query strings declared at the top of the body are reset for each
            // tenant. The id fields and DataTables declared above the loop are not reset.
            foreach (ConnectedTenant tenant in tenants.Data)
            {
                var exist = default(bool);
                var countryExist = default(bool);
                var fileQuery = default(string); var folderQuery = default(string);
                var fileTenant = default(string); var folderTenant = default(string);
                #region Country

                // The nested assignment also writes the criteria onto the request being replaced,
                // which is then discarded. The new request selects the schema row whose Name is
                // "Country".
                networkReq = new SelectRequest()
                {
                    Criteria = networkReq.Criteria = Exp.Property("Name", ExpOp.Eq, "Country")
                                                    & Exp.Property("Id", ExpOp.Eq, "Id"),
                    Entity = entManager.MapHelper.GetEntityType<Unibase.Platform.Common.Entities.FormsenterpriseSchema>().FullName
                };
                // Maps the key "networkReq.Connection" to the visited tenant's own connection key.
                fileTenant = $"{tenant.ConnectionKey}";
                // nameof yields "networkReq", so the key is the literal text
                // "networkReq.Connection". Renaming the local variable would change the key.
                fileQuery = nameof(networkReq) + @"." + "Connection";
                networkReq.Config.AddOrUpdate(fileQuery, fileTenant);
                AppIdentity appIdentity = null;
                // Every query in the loop runs under an identity of the tenant being visited, so
                // each tenant's city is read and updated in that tenant.
                appIdentity = new AppIdentity(1, "", Unibase.Platform.GPS.Domain.UbaseCore, "", "");
                // TenantId is set after construction; the constructor arguments carry no tenant.
                appIdentity.TenantId = tenant.TenantId;
                // The org connection is set from this identity before the query, so the query runs
                // against the visited tenant.
                Network.Sets.OrgConnection = dbContext.GetCurrentOrgConnection(appIdentity);
                fileContentRow = await platformManager.DataViewHelper.GetResultAsync(networkReq, appIdentity);
                // With no rows only countryExist is set, and countryId keeps its earlier value.
                // Otherwise the first row's Id must be a boxed Int64, or the cast throws
                // InvalidCastException.
                if (fileContentRow.Rows.Count == 0)
                {
                    countryExist = true;
                }
                else
                {
                    countryId = (long)fileContentRow.Rows[0]["Id"];                   
                }
                #endregion
                #region City From Details
                // This lookup alone targets the FormEnterprise entity rather than
                // FormsenterpriseSchema, and it matches the record named "City From Details".
                networkReq = new SelectRequest()
                {
                    Criteria = networkReq.Criteria = Exp.Property("Name", ExpOp.Eq, "City From Details")
                                                    & Exp.Property("Id", ExpOp.Eq, "Id"),
                    Entity = entManager.MapHelper.GetEntityType<Unibase.Platform.Common.Entities.FormEnterprise>().FullName
                };
                fileTenant = $"{tenant.ConnectionKey}";
                fileQuery = nameof(networkReq) + @"." + "Connection";
                networkReq.Config.AddOrUpdate(fileQuery, fileTenant);
               
                // This query reuses the identity built for the Country lookup, so it runs in the
                // same tenant.
                fileContentRow1 = await platformManager.DataViewHelper.GetResultAsync(networkReq, appIdentity);
                if (fileContentRow1.Rows.Count == 0)
                {
                    // A missing record skips the whole detail-and-update path for this tenant, so
                    // no card is added.
                    exist = true;
                }
                else
                {
                    
                    // The found id is written back into the same request's config, as both the
                    // criteria and the file name, before the detail read.
                    sourceDocId = (long)fileContentRow1.Rows[0]["Id"];
                    folderQuery = nameof(networkReq) + @"." + "Criteria";                   
                    networkReq.Config.AddOrUpdate(folderQuery, Exp.Property("Id", ExpOp.Eq, sourceDocId) & Exp.Property("Name", ExpOp.Eq, "City From Details"));
                    // The id is formatted with its default ToString; an id of 42 becomes the file
                    // name "42".
                    fileTenant = $"{fileContentRow1.Rows[0]["Id"]}";
                    folderQuery = nameof(networkReq) + @"." + "FileName";
                    networkReq.Config.AddOrUpdate(folderQuery, fileTenant);
                    AppIdentity appIdentity2 = null;
                    // A separate identity with the same TenantId is built for the detail read.
                    appIdentity2 = new AppIdentity(1, "", Unibase.Platform.GPS.Domain.UbaseCore, "", "");
                    appIdentity2.TenantId = tenant.TenantId;
                    Network.Sets.OrgConnection = dbContext.GetCurrentOrgConnection(appIdentity2);
                    // The detail read uses the request whose config now holds the id criteria and
                    // file name.
                    fileContentRow2 = await platformManager.DataViewHelper.GetResultAsync(networkReq, appIdentity2);
                    // Rows[0] needs at least one row; an empty detail result throws here, and the
                    // remaining tenants are left unprocessed.
                    cityId = (long)fileContentRow2.Rows[0]["Id"];
                    // Each direct cast needs the column to hold exactly that type. For example,
                    // IsDefault must be a boxed bool.
                    isDisplayName = (bool)fileContentRow2.Rows[0]["IsDisplayName"];
                    isDefault = (bool)fileContentRow2.Rows[0]["IsDefault"];
                    Name = (string)fileContentRow2.Rows[0]["Name"];
                    DisplayName = (string)fileContentRow2.Rows[0]["DisplayName"];
                    Code = (string)fileContentRow2.Rows[0]["Code"];
                    ShortCode = (string)fileContentRow2.Rows[0]["ShortCode"];
                    ScreenFolder = (bool)fileContentRow2.Rows[0]["ScreenFolder"];
                    // The creation fields are carried into the update unchanged. The last-modified
                    // pair is read here but is not part of the update data.
                    createdBy = (long)fileContentRow2.Rows[0]["CreatedBy"];
                    createdOn = (long)fileContentRow2.Rows[0]["CreatedOn"];
                    lastModifiedBy = (long)fileContentRow2.Rows[0]["LastModifiedBy"];
                    lastModifiedOn = (long)fileContentRow2.Rows[0]["LastModifiedOn"];
                    // The fallback path runs when IsDefault is true or any of the four text values
                    // converts to null. For example, IsDefault true with all four texts filled
                    // still takes it. IsDefault false with all four texts filled skips it, and the
                    // tenant adds no card.
                    if ((Convert.ToBoolean(isDefault) == true) || (Convert.ToString(Name) == null) || (Convert.ToString(DisplayName) == null) || (Convert.ToString(Code) == null) || (Convert.ToString(ShortCode) == null))
                    {
                        // This id serves twice below: as the id for the City lookup, and as the
                        // ScreenFolder value written in the update.
                        screenFolderId = (long)fileContentRow2.Rows[0]["ScreenFolder.Id"];

                        folderQuery = nameof(networkReq) + @"." + "Criteria";
                        networkReq.Config.AddOrUpdate(folderQuery, Exp.Property("Id", ExpOp.Eq, screenFolderId) & Exp.Property("Name", ExpOp.Eq, "City From Details"));
                        fileTenant = $"{fileContentRow2.Rows[0]["ScreenFolder.Id"]}";
                        folderQuery = nameof(networkReq) + @"." + "FileName";
                        networkReq.Config.AddOrUpdate(folderQuery, fileTenant);
                        
                        Network.Sets.OrgConnection = dbContext.GetCurrentOrgConnection(appIdentity);
                        // From here on, each lookup builds a fresh request and identity for the
                        // same tenant, and sets its Connection entry and org connection before
                        // querying.
                        networkReq = new SelectRequest()
                        {
                            Criteria = networkReq.Criteria = Exp.Property("Name", ExpOp.Eq, "Screen Folder")
                                                            & Exp.Property("Id", ExpOp.Eq, "Id"),
                            Entity = entManager.MapHelper.GetEntityType<Unibase.Platform.Common.Entities.FormsenterpriseSchema>().FullName
                        };
                        fileTenant = $"{tenant.ConnectionKey}";
                        fileQuery = nameof(networkReq) + @"." + "Connection";
                        networkReq.Config.AddOrUpdate(fileQuery, fileTenant);
                        // Replacing appIdentity here means every later query, including the
                        // update, runs under one of these fresh identities rather than the one
                        // from the Country lookup.
                        appIdentity = new AppIdentity(1, "", Unibase.Platform.GPS.Domain.UbaseCore, "", "");
                        appIdentity.TenantId = tenant.TenantId;
                        Network.Sets.OrgConnection = dbContext.GetCurrentOrgConnection(appIdentity);
                        fileContentRow3 = await platformManager.DataViewHelper.GetResultAsync(networkReq, appIdentity);
                        networkReq = new SelectRequest()
                        {
                            Criteria = networkReq.Criteria = Exp.Property("Name", ExpOp.Eq, "Disp Sett")
                                                            & Exp.Property("Id", ExpOp.Eq, "Id"),
                            Entity = entManager.MapHelper.GetEntityType<Unibase.Platform.Common.Entities.FormsenterpriseSchema>().FullName
                        };
                        fileTenant = $"{tenant.ConnectionKey}";
                        fileQuery = nameof(networkReq) + @"." + "Connection";
                        networkReq.Config.AddOrUpdate(fileQuery, fileTenant);
                        appIdentity = new AppIdentity(1, "", Unibase.Platform.GPS.Domain.UbaseCore, "", "");
                        appIdentity.TenantId = tenant.TenantId;
                        Network.Sets.OrgConnection = dbContext.GetCurrentOrgConnection(appIdentity);
                        fileContentRow4 = await platformManager.DataViewHelper.GetResultAsync(networkReq, appIdentity);
                        // The "Disp Sett" row is required: an empty result throws at Rows[0]
                        // before any update is sent.
                        defaultVal = (long)fileContentRow4.Rows[0]["Id"];
                        // These City lookups differ only in the text matched against Id:
                        // "DisplayName", "Code", "RegionCode" and "Country".
                        networkReq = new SelectRequest()
                        {
                            Criteria = networkReq.Criteria = Exp.Property("Name", ExpOp.Eq, "City")
                                                            & Exp.Property("Id", ExpOp.Eq, "DisplayName"),
                            Entity = entManager.MapHelper.GetEntityType<Unibase.Platform.Common.Entities.FormsenterpriseSchema>().FullName
                        };
                        fileTenant = $"{tenant.ConnectionKey}";
                        fileQuery = nameof(networkReq) + @"." + "Connection";
                        networkReq.Config.AddOrUpdate(fileQuery, fileTenant);
                        appIdentity = new AppIdentity(1, "", Unibase.Platform.GPS.Domain.UbaseCore, "", "");
                        appIdentity.TenantId = tenant.TenantId;
                        Network.Sets.OrgConnection = dbContext.GetCurrentOrgConnection(appIdentity);
                        fileContentRow5 = await platformManager.DataViewHelper.GetResultAsync(networkReq, appIdentity);
                        // This result replaces the IsDisplayName read from the detail row; with no
                        // match it becomes false rather than keeping the earlier value.
                        if (fileContentRow5.Rows.Count == 0)
                        {
                            isDisplayName = false;
                        }
                        else
                        {
                            isDisplayName = (bool)fileContentRow5.Rows[0]["IsDisplayName"];
                        }
                        networkReq = new SelectRequest()
                        {
                            Criteria = networkReq.Criteria = Exp.Property("Name", ExpOp.Eq, "City")
                                                            & Exp.Property("Id", ExpOp.Eq, "Code"),
                            Entity = entManager.MapHelper.GetEntityType<Unibase.Platform.Common.Entities.FormsenterpriseSchema>().FullName
                        };
                        fileTenant = $"{tenant.ConnectionKey}";
                        fileQuery = nameof(networkReq) + @"." + "Connection";
                        networkReq.Config.AddOrUpdate(fileQuery, fileTenant);
                        appIdentity = new AppIdentity(1, "", Unibase.Platform.GPS.Domain.UbaseCore, "", "");
                        appIdentity.TenantId = tenant.TenantId;
                        Network.Sets.OrgConnection = dbContext.GetCurrentOrgConnection(appIdentity);
                        fileContentRow6 = await platformManager.DataViewHelper.GetResultAsync(networkReq, appIdentity);
                        // All four texts are taken from one row, so a match overwrites every one
                        // of them. No match sets all four to null, and those nulls are what the
                        // update sends.
                        if (fileContentRow6.Rows.Count == 0)
                        {
                            Name = null;
                            DisplayName = null;
                            Code = null;
                            ShortCode = null;
                        }
                        else
                        {
                            Name = (string)fileContentRow6.Rows[0]["Name"];
                            DisplayName = (string)fileContentRow6.Rows[0]["DisplayName"];
                            Code = (string)fileContentRow6.Rows[0]["Code"];
                            ShortCode = (string)fileContentRow6.Rows[0]["ShortCode"];
                        }
                        networkReq = new SelectRequest()
                        {
                            Criteria = networkReq.Criteria = Exp.Property("Name", ExpOp.Eq, "City")
                                                            & Exp.Property("Id", ExpOp.Eq, "RegionCode"),
                            Entity = entManager.MapHelper.GetEntityType<Unibase.Platform.Common.Entities.FormsenterpriseSchema>().FullName
                        };
                        fileTenant = $"{tenant.ConnectionKey}";
                        fileQuery = nameof(networkReq) + @"." + "Connection";
                        networkReq.Config.AddOrUpdate(fileQuery, fileTenant);
                        appIdentity = new AppIdentity(1, "", Unibase.Platform.GPS.Domain.UbaseCore, "", "");
                        appIdentity.TenantId = tenant.TenantId;
                        Network.Sets.OrgConnection = dbContext.GetCurrentOrgConnection(appIdentity);
                        fileContentRow7 = await platformManager.DataViewHelper.GetResultAsync(networkReq, appIdentity);
                        // ScreenFolder becomes false when nothing matches. This flag is separate
                        // from screenFolderId, which is what the update sends.
                        if (fileContentRow7.Rows.Count == 0)
                        {
                            ScreenFolder = false;
                        }
                        else
                        {
                            ScreenFolder = (bool)fileContentRow7.Rows[0]["ScreenFolder"];
                        }
                        networkReq = new SelectRequest()
                        {
                            Criteria = networkReq.Criteria = Exp.Property("Name", ExpOp.Eq, "City")
                                                            & Exp.Property("Id", ExpOp.Eq, "Country"),
                            Entity = entManager.MapHelper.GetEntityType<Unibase.Platform.Common.Entities.FormsenterpriseSchema>().FullName
                        };
                        fileTenant = $"{tenant.ConnectionKey}";
                        fileQuery = nameof(networkReq) + @"." + "Connection";
                        networkReq.Config.AddOrUpdate(fileQuery, fileTenant);
                        appIdentity = new AppIdentity(1, "", Unibase.Platform.GPS.Domain.UbaseCore, "", "");
                        appIdentity.TenantId = tenant.TenantId;
                        Network.Sets.OrgConnection = dbContext.GetCurrentOrgConnection(appIdentity);
                        fileContentRow8 = await platformManager.DataViewHelper.GetResultAsync(networkReq, appIdentity);
                        if (fileContentRow8.Rows.Count == 0)
                        {
                            // Without a match Country holds this fallback text instead of an id; a
                            // match stores the row's Id as a long.
                            Country = "Default Value Not Filled";
                        }
                        else
                        {
                            Country = (long)fileContentRow8.Rows[0]["Id"];
                        }
                        // The City entity is queried by the screen folder id, with no Connection
                        // config entry.
                        networkReq = new SelectRequest()
                        {
                            Criteria = networkReq.Criteria = Exp.Property("Id", ExpOp.Eq, screenFolderId),
                            Entity = entManager.MapHelper.GetEntityType<Galmelio.CRM.Entities.CRM.Entities.City>().FullName
                        };                       
                        // This overload is called without an identity, and its result replaces the
                        // detail table held in fileContentRow2.
                        fileContentRow2 = await platformManager.DataViewHelper.GetResultAsync(networkReq);
                        var updateReq = new UpdateRequest()
                        {
                            Entity = entManager.MapHelper.GetEntityType<Galmelio.CRM.Entities.CRM.Entities.City>().FullName,
                            Data = new ExpandoObject()
                        };
                        // ExpandoObject implements IDictionary<string, object>, so the cast gives
                        // access to the same object. Add throws on a duplicate key, so each field
                        // may be added only once.
                        var updateRequestDataAsDictionary = updateReq.Data as IDictionary<string, object>;
                        // The record updated is the one identified by the detail row's Id, not by
                        // the screen folder id.
                        updateRequestDataAsDictionary.Add("Id", cityId);
                        updateRequestDataAsDictionary.Add("IsDisplayName", isDisplayName);
                        updateRequestDataAsDictionary.Add("IsDefault", isDefault);
                        updateRequestDataAsDictionary.Add("Name", Name);
                        updateRequestDataAsDictionary.Add("DisplayName", DisplayName);
                        updateRequestDataAsDictionary.Add("Code", Code);
                        updateRequestDataAsDictionary.Add("ShortCode", ShortCode);
                        // The ScreenFolder field receives the folder id read from
                        // "ScreenFolder.Id", not the bool ScreenFolder flag.
                        updateRequestDataAsDictionary.Add("ScreenFolder", screenFolderId);
                        updateRequestDataAsDictionary.Add("CreatedBy", createdBy);
                        updateRequestDataAsDictionary.Add("CreatedOn", createdOn);
                        // The org connection is set again for the identity from the Country
                        // lookup, which is also the one the update runs under.
                        Network.Sets.OrgConnection = dbContext.GetCurrentOrgConnection(appIdentity);
                        var r1 = await platformManager.EventHelper.UpdateAsync(updateReq, appIdentity);
                        var actionResq = request as ActionRequest;
                        // One card is built per updated tenant. With three tenants of which two
                        // take the fallback path, the response carries two cards.
                        var actionresultresponse = new ActionResultResponse
                        {
                            Title = "City From Details Sample Data Successfully Saved",
                            Node = "tenantOrgAdmin",
                            Type = "card",
                            Icon = "okr",
                            Message = "City Lead Detailed screen folder data saved sucessfully",
                        };
                        response.ActionResultResponses.Add(actionresultresponse);
                    }
                }
                #endregion
            } 
            // The response is wrapped as a success whatever the number of cards; with no tenants,
            // or none updated, it holds an empty card list.
            return Result.SuccessAction(response);
        }
        #endregion
        /// <summary>
        /// Entry point required by IFormActionProvider. It passes the provider object's IdValue,
        /// RequestObject, DocParametersList and DefaultPKValue straight through.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await this.ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }
        #region AppliedApps
        /// <summary>
        /// Each read returns a new list with the single key Actions.CityActionprovider, so changes
        /// a caller makes to it are not kept.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get {
                return new List<UniqueKey> { Actions.CityActionprovider };
            }
        }
        #endregion
    }
}
