/*
 * Stores and reads message templates and the records that hang off them: additional tokens, copy
 * items, template providers and template settings. It works through the repository and list/single
 * helpers inherited from BaseManager. Writes share one pattern: open or join a transaction on the
 * ActionRequest, create a new entity flagged __IsNewEntity when the incoming id is 0 or else load
 * the stored one, copy the request fields onto it, save, and commit only if this call opened the
 * transaction. Reads AND an equality or like condition onto any filter already on the
 * SelectRequest, then call GetSingle or GetList. Template and provider codes come from the series
 * manager, and GenerateTemplatePdf renders a template's text to a PDF file and returns it as
 * base64.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using Galmelio.Communication.Infos;
using Galmelio.Communication.Requests;
using Galmelio.Communication.Entities;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Dependency;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Data.Expressions;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Core.Helpers;
using System.IO;
using AdditionalToken = Galmelio.Communication.Infos.AdditionalToken;
using CopyItem = Galmelio.Communication.Infos.CopyItem;
using TemplateProvider = Galmelio.Communication.Infos.TemplateProvider;
using Template = Galmelio.Communication.Infos.Template;

#endregion
namespace Galmelio.Communication.Managers
{
    /// <summary>
    /// Implements ITemplateManager. SaveCopy is implemented explicitly, so it is reachable only
    /// through an ITemplateManager reference, not through a TemplateManager variable.
    /// </summary>
    public class TemplateManager : BaseManager, ITemplateManager
    {
        private readonly IReflectionHelper _reflectionHelper = null;
        /// <summary>
        /// Inserts an additional token when AdditionalTokenId is 0, and otherwise updates the
        /// stored token with that id. Only Token and TemplateId are written, so a token can be
        /// moved to another template by saving it with a new TemplateId.
        /// </summary>
        public ActionResponse<AdditionalToken> SaveToken(ActionRequest request, Requests.AdditionalToken obj)
        {
            try
            {
                AdditionalTokenEntity AdditionalToken = null;
                // The transaction is opened before the entity is read or created, so the lookup
                // and the save run inside one unit of work.
                using (var transaction = request.BeginTransaction())
                {
                    // A SelectRequest built from the action request, used for the repository read
                    // of an existing token.
                    var sr = SelectRequest.FromRequest(request);
                    if (obj.AdditionalTokenId == 0)
                    {
                        AdditionalToken = new AdditionalTokenEntity();
                        // The __IsNewEntity flag is what makes the repository save this entity as
                        // an insert rather than an update.
                        AdditionalToken.__IsNewEntity = true;
                    }
                    else
                    {
                        AdditionalToken = _repository.Get<AdditionalTokenEntity>(sr, obj.AdditionalTokenId);
                    }

                    AdditionalToken.Token = obj.token;
                    AdditionalToken.TemplateId = obj.TemplateId;
                    _repository.Save(request, AdditionalToken);
                    // The commit runs only when this call started the transaction. When an outer
                    // caller already holds one, that caller decides whether to commit.
                    if (transaction.StartedLocal)
                        request.CommitTransaction();
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Deletes a single token by id directly through the repository, without opening a
        /// transaction of its own.
        /// </summary>
        public ActionResponse DeleteToken(ActionRequest request, int Id)
        {
            try
            {
                _repository.Delete<AdditionalTokenEntity>(request, Id);
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Narrows any filter already on the request to the one token with this id, and returns it
        /// as an AdditionalToken info.
        /// </summary>
        public SelectResponse<AdditionalToken> GetToken(SelectRequest request, long AdditionalTokenId)
        {
            var Exp = request.Filter();
            Exp &= Exp.Eq(AdditionalToken.Property.AdditionalTokenId.ToString(), AdditionalTokenId);
            request.Filter(Exp);
            return base.GetSingle<AdditionalToken>(request);
        }
        /// <summary>
        /// Lists the tokens of one template. The TemplateId condition is ANDed onto the caller's
        /// existing filter, so paging or extra conditions on the request still apply.
        /// </summary>
        public SelectResponse<List<AdditionalToken>> GetTokens(SelectRequest request, int TemplateId)
        {
            try
            {
                var Exp = request.Filter();
                Exp &= Exp.Eq(AdditionalToken.Property.TemplateId.ToString(), TemplateId);
                request.Filter(Exp);
                return base.GetList<AdditionalToken>(request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Inserts or updates one copy item and returns the stored row as a CopyItem info, together
        /// with a message that says whether it was saved or updated.
        /// </summary>
        ActionResponse<CopyItem> ITemplateManager.SaveCopy(ActionRequest request, Requests.CopyItem obj)
        {
            try
            {
                CopyItemEntity CopyItem = null;
                using (var transaction = request.BeginTransaction())
                {
                    var sr = SelectRequest.FromRequest(request);
                    string msg = "";
                    if (obj.CopyItemId == 0)
                    {
                        CopyItem = new CopyItemEntity();
                        // TemplateId is set only for a new copy item. An existing item keeps its
                        // template, and updates change just its name and ItemIndex.
                        CopyItem.TemplateId = obj.TemplateId;
                        CopyItem.__IsNewEntity = true;
                        msg = "Copy item saved successfully";
                    }
                    else
                    {
                        CopyItem = _repository.Get<CopyItemEntity>(sr, obj.CopyItemId);
                        msg = "Copy item updated successfully";
                    }

                    CopyItem.CopyItemName = obj.CopyItemName;
                    CopyItem.ItemIndex = obj.ItemIndex;

                    // The save response carries the persisted entity. Its __Id is used below to
                    // re-read the row, which gives a new item its generated id.
                    var response = _repository.Save(request, CopyItem);
                    if (transaction.StartedLocal)
                        request.CommitTransaction();

                    CopyItem = response.Result;

                    // The re-read goes through GetCopy, so the caller receives the projected info
                    // object rather than the raw entity.
                    var val = GetCopy(sr, CopyItem.__Id).Result;
                    return ActionResponse<CopyItem>.CreateSuccessResponse(msg, val);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches one copy item by CopyItemId, ANDed onto any filter the request already has.
        /// </summary>
        public SelectResponse<CopyItem> GetCopy(SelectRequest request, long Id)
        {
            try
            {
                var Exp = request.Filter();
                Exp &= Exp.Eq(CopyItem.Property.CopyItemId.ToString(), Id);
                request.Filter(Exp);
                return base.GetSingle<CopyItem>(request);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Saves a list of copy items in order. Each item gets its own transaction scope, so an
        /// item that has already been committed stays saved if a later item throws. An empty list
        /// saves nothing but still returns the success message.
        /// </summary>
        public ActionResponse<CopyItem> SaveCopies(ActionRequest request, List<Requests.CopyItem> CopyItemList)
        {
            for (var i = 0; i < CopyItemList.Count; i++)
            {
                Requests.CopyItem Obj = CopyItemList[i];
                CopyItemEntity CopyItem = null;
                using (var transaction = request.BeginTransaction())
                {
                    if (Obj.CopyItemId == 0)
                    {
                        CopyItem = new CopyItemEntity();
                        CopyItem.__IsNewEntity = true;
                    }
                    else
                    {
                        var sr = SelectRequest.FromRequest(request);
                        CopyItem = _repository.Get<CopyItemEntity>(sr, Obj.CopyItemId);
                    }

                    CopyItem.CopyItemName = Obj.CopyItemName;
                    // Unlike SaveCopy, this path writes TemplateId on updates as well as inserts.
                    CopyItem.TemplateId = Obj.TemplateId;
                    CopyItem.ItemIndex = Obj.ItemIndex;
                    _repository.Save(request, CopyItem);

                    if (transaction.StartedLocal)
                        request.CommitTransaction();
                }
            }
            return ActionResponse<CopyItem>.CreateSuccessResponse("Copy items saved successfully", null);
        }
        /// <summary>
        /// Deletes a copy item and then closes the gap it leaves in the ItemIndex sequence of its
        /// template.
        /// </summary>
        [ActionMethod(ApiName = "delete copyitem", Description = "delete copyitem by copyitemid", UniqueName = "galmelio_communications_templates_deletecopyitem", PackageName = "galmelio", AppName = "communications", ModuleName = "templates", MethodName = "deletecopyitem", ParamName1 = "copyitemid")]
        public ActionResponse<CopyItem> DeleteCopy(ActionRequest request, long Id)
        {
            try
            {
                using (var transaction = request.BeginTransaction())
                {
                    var sr = SelectRequest.FromRequest(request);

                    // The item is read before it is deleted, because its ItemIndex and TemplateId
                    // are needed for the renumbering below.
                    var copyItem = GetCopy(sr, Id);
                    _repository.Delete<CopyItemEntity>(request, Id);
                    var index = copyItem.Result.ItemIndex;
                    var mloc = GetCopies(sr, copyItem.Result.TemplateId);
                    // index starts at the deleted slot and next at the slot after it. For example,
                    // if the item at index 2 is deleted and items sit at 3 and 4, the first pass
                    // moves 3 to 2, the second moves 4 to 3, and each pass then moves both
                    // counters up by one.
                    int next = index + 1;
                    // The outer loop runs once per item in the fetched list. Each pass uses the
                    // inner scan to find the item whose ItemIndex equals next, so the shift walks
                    // upward one slot per pass.
                    foreach (var copyitem in mloc.Result)
                    {
                        foreach (var item in mloc.Result)
                        {
                            if (next == item.ItemIndex)
                            {
                                var Id1 = item.CopyItemId;
                                var entity = _repository.Get<CopyItemEntity>(sr, Id1);
                                entity.ItemIndex = index;
                                // The row already exists, so __IsNewEntity is cleared to make the
                                // save an update.
                                entity.__IsNewEntity = false;
                                _repository.Save(request, entity);
                            }
                        }
                        index = next;
                        next++;
                    }

                    if (transaction.StartedLocal)
                        request.CommitTransaction();
                }
                return ActionResponse<CopyItem>.CreateSuccessResponse("Copy item deleted successfully.", null);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Lists the copy items of a template, combining the TemplateId condition with any filter
        /// the request already holds.
        /// </summary>
        public SelectResponse<List<CopyItem>> GetCopies(SelectRequest request, long TemplateId)
        {
            try
            {
                Exp exp = Exp.Eq(CopyItem.Property.TemplateId.ToString(), TemplateId);
                exp = request.Filter() == null ? exp : request.Filter() & exp;
                request.Filter(exp);
                return base.GetList<CopyItem>(request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Writes new ItemIndex values for the given copy items, for example after a reorder. Ids
        /// that match no stored item are skipped.
        /// </summary>
        public ActionResponse RefreshCopyIndexes(ActionRequest request, List<Requests.CopyItem> obj)
        {
            try
            {
                using (var transaction = request.BeginTransaction())
                {
                    // This inner try lets a failure be rolled back while the transaction scope is
                    // still open, and reported as an error response with code "1" and the
                    // exception message, instead of being thrown.
                    try
                    {
                        var sr = SelectRequest.FromRequest(request);
                        foreach (Requests.CopyItem item in obj)
                        {
                            CopyItemEntity CopyItem = _repository.Get<CopyItemEntity>(sr, item.CopyItemId);
                            if (CopyItem != null)
                            {
                                CopyItem.ItemIndex = item.ItemIndex;
                                CopyItem.__IsNewEntity = false;
                                _repository.Save(request, CopyItem);
                            }
                        }
                        if (transaction.StartedLocal)
                            request.CommitTransaction();

                        return ActionResponse.CreateSuccessResponse("CopyItem indexes changed successfully");
                    }
                    catch (Exception ex)
                    {
                        if (transaction.StartedLocal)
                            request.RollbackTransaction();
                        return ActionResponse.CreateErrorResponse("1", "Error in update." + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }
        /// <summary>
        /// Inserts or updates a template provider and returns the stored provider. When
        /// codeseriesId is set, a code is generated from that series first, and a generation
        /// failure returns an error before anything is saved.
        /// </summary>
        public ActionResponse<TemplateProvider> SaveProvider(ActionRequest request, Requests.TemplateProvider obj)
        {
            try
            {
                string Code = "";
                using (var transaction = request.BeginTransaction())
                {
                    TemplateProviderEntity provider = null;
                    var sr = SelectRequest.FromRequest(request);
                    // A codeseriesId of 0 skips code generation, so a new provider is stored with
                    // an empty Code.
                    if (obj.codeseriesId != 0)
                    {
                        var seriesmanager = DependencyConfig.Resolve<ISeriesManager>();
                        var response = seriesmanager.GetSeries(sr, obj.codeseriesId);
                        if (response.Result != null)
                        {
                            // GenerateSeriesCode is given the current time and the id of the
                            // series that was just looked up. Its Failure status is passed back to
                            // the caller as an error response carrying the series manager's
                            // message.
                            ActionResponse<Unibase.Platform.Series.Infos.Series> res = seriesmanager.GenerateSeriesCode(request, response.Result.SeriesId, DateTime.Now);
                            if (res.Status == ResponseStatus.Failure)
                            {
                                return ActionResponse<TemplateProvider>.CreateErrorResponse("error", res.Message);
                            }
                            Code = res.Result.SeriesCode;
                        }
                    }
                    if (obj.TemplateProviderId == 0)
                    {
                        provider = new TemplateProviderEntity();
                        provider.__IsNewEntity = true;
                        // The generated code is applied only to new providers. An update keeps the
                        // Code already stored.
                        provider.Code = Code;
                    }
                    else
                    {
                        provider = _repository.Get<TemplateProviderEntity>(sr, obj.TemplateProviderId);
                    }

                    provider.TemplateProviderName = obj.TemplateProviderName;
                    provider.SeriesId = obj.SeriesId;
                    provider.Notes = obj.Notes;
                    provider.GroupName = obj.GroupName;
                    var appManager = DependencyConfig.Resolve<IAppManager>();
                    var app = appManager.GetInstalledApp(sr, obj.InstalledAppId);
                    var res_prov = _repository.Save(request, provider);
                    // The provider is re-read through GetProvider before the commit, using the id
                    // the save returned.
                    var x_TempProvider = GetProvider(sr, res_prov.Result.__Id);

                    if (transaction.StartedLocal)
                        request.CommitTransaction();

                    var val = x_TempProvider.Result;
                    return ActionResponse<TemplateProvider>.CreateSuccessResponse("Template Provider Saved Successfully", val);
                }

            }
            catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Looks up one provider by TemplateProviderId. The condition is ANDed onto the request's
        /// filter only when that filter is not null.
        /// </summary>
        public SelectResponse<TemplateProvider> GetProvider(SelectRequest request, long Id)
        {
            try
            {
                Exp exp = Exp.Eq(TemplateProvider.Property.TemplateProviderId.ToString(), Id);

                exp = request.Filter() == null ? exp : request.Filter() & exp;

                request.Filter(exp);
                return base.GetSingle<TemplateProvider>(request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Looks up one provider by its SystemName, using the same filter combination as the id
        /// lookup.
        /// </summary>
        public SelectResponse<TemplateProvider> GetProvider(SelectRequest request, string SystemName)
        {
            try
            {
                Exp exp = Exp.Eq(TemplateProvider.Property.SystemName.ToString(), SystemName);

                exp = request.Filter() == null ? exp : request.Filter() & exp;

                request.Filter(exp);
                return base.GetSingle<TemplateProvider>(request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Lists the providers whose GroupName equals the given value.
        /// </summary>
        public SelectResponse<List<TemplateProvider>> GetProviders(SelectRequest request, string GroupName)
        {
            try
            {
                Exp exp = Exp.Eq(TemplateProvider.Property.GroupName.ToString(), GroupName);

                exp = request.Filter() == null ? exp : request.Filter() & exp;

                request.Filter(exp);
                return base.GetList<TemplateProvider>(request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Lists the templates of the caller's tenant, with the tenant taken from the request
        /// identity and not from a parameter.
        /// </summary>
        public SelectResponse<List<Template>> GetTemplates(SelectRequest request)
        {
            try
            {
                Exp exp = Exp.Eq(Template.Property.TenantId.ToString(), request.Identity.TenantId);
                exp = request.Filter() == null ? exp : request.Filter() & exp;
                request.Filter(exp);
                return base.GetList<Template>(request);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Lists templates by SystemName. Unlike the overload without a name, this one adds no
        /// tenant condition of its own.
        /// </summary>
        public SelectResponse<List<Template>> GetTemplates(SelectRequest request, string SysName)
        {
            try
            {
                Exp exp = Exp.Eq(Template.Property.SystemName.ToString(), SysName);
                exp = (request.Filter() == null ? exp : request.Filter() & exp);
                request.Filter(exp);
                return base.GetList<Template>(request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Returns only active templates (StatusId 1) of the caller's tenant whose AppProviderId
        /// matches the installed app id.
        /// </summary>
        [SelectMethod(ApiName = "get templates", AppName = "communications", Description = "get templates based on installedappid", UniqueName = "galmelio_communications_templates_gettemplatesbyapp", MethodName = "gettemplatesbyapp", ModuleName = "templates", PackageName = "galmelio", ParamName1 = "installedappid")]
        public SelectResponse<List<Template>> GetTemplatesByApp(SelectRequest request, long InstalledAppId)
        {
            try
            {
                // This is a Like comparison on the id rendered as text, not an equality.
                Exp exp = Exp.Like(Template.Property.AppProviderId.ToString(), InstalledAppId.ToString());
                exp = exp & Exp.Eq("StatusId", 1);
                exp = exp & Exp.Eq(Template.Property.TenantId.ToString(), request.Identity.TenantId);
                exp = request.Filter() == null ? exp : request.Filter() & exp;
                request.Filter(exp);
                return base.GetList<Template>(request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Lists the templates of the caller's tenant whose GroupName equals the given value.
        /// </summary>
        public SelectResponse<List<Template>> GetTemplatesByGroup(SelectRequest request, long GroupName)
        {
            try
            {
                Exp exp = Exp.Eq(Template.Property.GroupName.ToString(), GroupName)
                           &
                            Exp.Eq("TenantId", request.Identity.TenantId);
                exp = (request.Filter() == null ? exp : request.Filter() & exp);
                request.Filter(exp);
                return base.GetList<Template>(request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Lists the templates attached to one provider. No tenant condition is added here.
        /// </summary>
        public SelectResponse<List<Template>> GetTemplatesByProvider(SelectRequest request, long TemplateProviderId)
        {
            try
            {
                Exp exp = Exp.Eq(Template.Property.TemplateProviderId.ToString(), TemplateProviderId);
                exp = request.Filter() == null ? exp : request.Filter() & exp;
                request.Filter(exp);
                return base.GetList<Template>(request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Fetches one template by TemplateId. SaveTemplate and GenerateTemplatePdf both read
        /// through this method.
        /// </summary>
        [SelectMethod(ApiName = "get template", AppName = "communications", Description = "get template based on templateid", UniqueName = "galmelio_communications_templates_gettemplatebyid", MethodName = "gettemplate", ModuleName = "templates", PackageName = "galmelio", ParamName1 = "templateid")]
        public SelectResponse<Template> GetTemplate(SelectRequest request, long Id)
        {
            try
            {
                var exp = Exp.Eq(Template.Property.TemplateId.ToString(), Id);
                exp = request.Filter() == null ? exp : request.Filter() & exp;
                request.Filter(exp);
                return base.GetSingle<Template>(request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Fetches one template by exact TemplateName. Unlike the other readers it has no
        /// try/catch.
        /// </summary>
        public SelectResponse<Template> GetTemplate(SelectRequest request, string TemplateName)
        {
            var exp = Exp.Eq(Template.Property.TemplateName.ToString(), TemplateName);
            exp = request.Filter() == null ? exp : request.Filter() & exp;
            request.Filter(exp);
            return base.GetSingle<Template>(request);
        }
        /// <summary>
        /// Sets a template's status id and returns a message. Status 1 reads as activated and 2 as
        /// de-activated; any other value is still saved but gets an empty message.
        /// </summary>
        public ActionResponse ChangeTemplateStatus(ActionRequest request, long TemplateId, long Status)
        {
            try
            {
                using (var transaction = request.BeginTransaction())
                {
                    var sr = SelectRequest.FromRequest(request);

                    var template = _repository.Get<TemplateEntity>(sr, TemplateId);
                    // The long Status is cast to int when it is stored on the entity.
                    template.statusid = (int)Status;
                    template.__IsNewEntity = false;
                    _repository.Save(request, template);
                    if (transaction.StartedLocal)
                        request.CommitTransaction();
                }
                string msg = "";
                if (Status == 1)
                {
                    msg = "Template Activated successfully";
                }
                else if (Status == 2)
                    msg = "Template De-Activated successfully";
                return ActionResponse.CreateSuccessResponse(msg, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Writes a templateid value onto a row of another app's document table. The table name and
        /// primary key column come from the installed app record, and the row is picked by Id.
        /// </summary>
        [ActionMethod(ApiName = "update template", AppName = "communications", Description = "update template", UniqueName = "galmelio_communications_templates_updatetemplate", MethodName = "updatetemplate", ModuleName = "templates", PackageName = "galmelio", ParamName1 = "templateid", ParamName2 = "installedappid", ParamName3 = "id")]
        public ActionResponse UpdateTemplate(ActionRequest request, long TemplateId, long InstalledAppId, long Id)
        {
            using (var transaction = request.BeginTransaction())
            {
                try
                {
                    var sr = SelectRequest.FromRequest(request);
                    var app = DependencyConfig.Resolve<IAppManager>();
                    var res_InstalledApp = app.GetInstalledApp(sr, InstalledAppId);
                    var Data = new Dictionary<string, object>();
                    // EntityOptions describes the target row without a typed entity. IsNewEntity
                    // false makes the save an update of the row whose PkColumn equals Id.
                    EntityOptions entity = new EntityOptions();
                    entity.IsNewEntity = false;
                    entity.PkColumn = res_InstalledApp.Result.PrimaryKeyColumn;
                    entity.Id = Id;
                    entity.TableName = res_InstalledApp.Result.DocTypeTableName;
                    // Only the "templateid" column is put in the data dictionary, so that is the
                    // only column the save changes.
                    Data.Add("templateid", TemplateId);
                    var response = _repository.Save(request, entity, Data);

                    // A failed save and an exception both roll back a locally started transaction
                    // and return the same error text.
                    if (response.Status == ResponseStatus.Failure)
                    {
                        if (transaction.StartedLocal)
                            request.RollbackTransaction();
                        return ActionResponse.CreateErrorResponse("", "template updated failed.");
                    }

                    if (transaction.StartedLocal)
                        request.CommitTransaction();

                }
                catch (Exception)
                {
                    if (transaction.StartedLocal)
                        request.RollbackTransaction();
                    return ActionResponse.CreateErrorResponse("", "template updated failed.");
                }
            }
            // The success response is built only after the using block has ended, and is reached
            // only when no error path returned early.
            return ActionResponse.CreateSuccessResponse("Template updated successfully.", null);
        }
        /// <summary>
        /// Inserts or updates a template and returns the stored template. An expired series is
        /// rejected before anything is written.
        /// </summary>
        public ActionResponse<Template> SaveTemplate(ActionRequest request, Requests.Template obj)
        {
            try
            {
                string Code = "";
                using (var transaction = request.BeginTransaction())
                {
                    TemplateEntity template = null;
                    var sr = SelectRequest.FromRequest(request);

                    var seriesmanager = DependencyConfig.Resolve<ISeriesManager>();
                    var template_objext = seriesmanager.GetSeriesFormatBySeriesId(sr, obj.SeriesId);
                    // A series format whose ToDate is earlier than today counts as expired. With
                    // no format found, the check passes.
                    if (template_objext?.Result != null && template_objext.Result.ToDate < DateTime.Today)
                    {
                        return ActionResponse<Template>.CreateErrorResponse("1", "Series is Expired");
                    }
                    string msg = "";
                    // A series code is generated only for new templates that have a SeriesId. An
                    // update keeps its existing Code and SeriesId.
                    if (obj.TemplateId == 0)
                    {
                        if (obj.SeriesId != 0)
                        {
                            var response = seriesmanager.GetSeries(sr, obj.SeriesId);
                            if (response.Result != null)
                            {
                                ActionResponse<Unibase.Platform.Series.Infos.Series> res = seriesmanager.GenerateSeriesCode(request, response.Result.SeriesId, DateTime.Now);
                                if (res.Status == ResponseStatus.Failure)
                                {
                                    return ActionResponse<Template>.CreateErrorResponse("error", res.Message);
                                }
                                Code = res.Result.SeriesCode;
                            }
                        }

                        template = new TemplateEntity();
                        template.__IsNewEntity = true;
                        template.Code = Code;
                        template.SeriesId = obj.SeriesId;

                        msg = "Template saved successfully";
                    }
                    else
                    {
                        template = _repository.Get<TemplateEntity>(sr, obj.TemplateId);

                        msg = "Template updated successfully";
                    }
                    SelectResponse<InstalledApp> installedapp = null;
                    var installedProvider = GetProvider(sr, obj.TemplateProviderId);
                    var app = DependencyConfig.Resolve<IAppManager>();
                    template.TemplateProviderId = obj.TemplateProviderId;
                    template.TemplateName = obj.TemplateName;
                    template.TemplateText = obj.TemplateText;
                    template.IsSystemDefined = obj.IsSystemDefined;
                    // The tenant always comes from the request identity, so saving a template
                    // places it in the caller's tenant.
                    template.tenantid = request.Identity.TenantId;
                    template.IsSystemDefined = obj.IsSystemDefined;
                    template.RefGuid = installedapp?.Result?.VersionGuid == null ? "" : installedapp.Result.VersionGuid;
                    template.TemplateImageUrl = obj.TemplateImageUrl;
                    template.TemplateApplyType = obj.TemplateApplyType;
                    template.DataListId = obj.DataListId;
                    template.TemplateFileName = obj.TemplateFileName;

                    var res_template = _repository.Save(request, template);

                    if (transaction.StartedLocal)
                        request.CommitTransaction();


                    // The template is re-read by the id the save returned, so the caller gets the
                    // stored projection.
                    var val = GetTemplate(sr, res_template.Result.__Id).Result;
                    return ActionResponse<Template>.CreateSuccessResponse(msg, val);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Deletes a template inside a transaction. A failure is rolled back and returned as an
        /// error response with code "1" and the exception message, not thrown.
        /// </summary>
        [ActionMethod(ApiName = "delete template", Description = "delete template by templateid", UniqueName = "galmelio_communications_templates_deletetemplate", PackageName = "galmelio", AppName = "communications", ModuleName = "templates", MethodName = "deletetemplate", ParamName1 = "templateid")]
        public ActionResponse DeleteTemplate(ActionRequest request, long TemplateId)
        {
            using (var transaction = request.BeginTransaction())
            {
                try
                {
                    _repository.Delete<TemplateEntity>(request, TemplateId);

                    if (transaction.StartedLocal)
                        request.CommitTransaction();

                    return ActionResponse.CreateSuccessResponse("Template deleted successfully", null);
                }
                catch (Exception ex)
                {
                    if (transaction.StartedLocal)
                        request.RollbackTransaction();

                    return ActionResponse.CreateErrorResponse("1", "Error : " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Deletes a template provider with the same transaction and error handling as
        /// DeleteTemplate.
        /// </summary>
        [ActionMethod(ApiName = "delete templateprovider", Description = "delete templateprovider by templateproviderid", UniqueName = "galmelio_communications_templates_deletetemplateprovider", PackageName = "galmelio", AppName = "communications", ModuleName = "templates", MethodName = "deletetemplateprovider", ParamName1 = "templateproviderid")]
        public ActionResponse DeleteTemplateProvider(ActionRequest request, long TemplateProviderId)
        {
            using (var transaction = request.BeginTransaction())
            {
                try
                {
                    _repository.Delete<TemplateProviderEntity>(request, TemplateProviderId);

                    if (transaction.StartedLocal)
                        request.CommitTransaction();

                    return ActionResponse.CreateSuccessResponse("Template Provider deleted successfully", null);
                }
                catch (Exception ex)
                {
                    if (transaction.StartedLocal)
                        request.RollbackTransaction();

                    return ActionResponse.CreateErrorResponse("1", "Error : " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Lists a template's copy items with the same TemplateId filtering as GetCopies, but
        /// without its try/catch.
        /// </summary>
        public SelectResponse<List<CopyItem>> GetCopyItems(SelectRequest request, long TemplateId)
        {
            Exp exp = Exp.Eq(CopyItem.Property.TemplateId.ToString(), TemplateId);
            exp = request.Filter() == null ? exp : request.Filter() & exp;
            request.Filter(exp);
            return base.GetList<CopyItem>(request);
        }
        /// <summary>
        /// Builds autocomplete options from the templates that match a system name. Each option
        /// pairs TemplateName with the TemplateId rendered as text.
        /// </summary>
        [SelectMethod(ApiName = "Get Templates", AppName = "platform", Description = "To Get Templates", UniqueName = "unibase_platform_templates_gettemplatesautocomplete", MethodName = "gettemplatesautocomplate", ModuleName = "templates", PackageName = "unibase", ParamName1 = "systemname", ParamName2 = "term", ParamName3 = "authtoken")]
        public SelectResponse<List<Option>> TemplatesAutoComplate(SelectRequest srequest, string SystemName, string term, string authtoken)
        {
            SelectResponse<List<Template>> App_List = GetTemplates(srequest, SystemName);
            List<Option> options = new List<Option>();
            // When nothing matches, a single "No Data found" option with value "0" is returned, so
            // TotalRecords is 1 rather than 0.
            if (App_List.Result.Count > 0)
                options = App_List.Result.Select(obj => new Option(obj.TemplateName, obj.TemplateId.ToString())).ToList();
            else
                options.Add(new Option("No Data found", "0"));

            var response = new SelectResponse<List<Option>>()
            {
                Result = options,
                TotalRecords = options.Count
            };

            return response;
        }

        /// <summary>
        /// Finds the template setting for a line of business, branch and installed app. Both the
        /// setting and its parent must have status 1.
        /// </summary>
        public SelectResponse<TemplateSetting> GetTemplateSetting(SelectRequest request, long LobId, long BranchId, long InstalledAppId)
        {
            var Exp = (Exp)null;
            Exp = Unibase.Data.Expressions.Exp.Eq(TemplateSetting.Property.LobId.ToString(), LobId);
            Exp &= Unibase.Data.Expressions.Exp.Eq(TemplateSetting.Property.BranchId.ToString(), BranchId);
            Exp &= Unibase.Data.Expressions.Exp.Eq(TemplateSetting.Property.InstalledAppId.ToString(), InstalledAppId);
            Exp &= Unibase.Data.Expressions.Exp.Eq(TemplateSetting.Property.StatusId.ToString(), 1);
            Exp &= Unibase.Data.Expressions.Exp.Eq(TemplateSetting.Property.ParentStatusId.ToString(), 1);
            // Sorting on LastUpdatedDate descending puts the most recently updated matching
            // setting first before the single-row fetch.
            request.SortBy(new SortList() { new Sort("LastUpdatedDate", SortOrder.Descending) });
            request.Filter(Exp);
            return this.GetSingle<TemplateSetting>(request);
        }
        /// <summary>
        /// Renders a template's text to a PDF file under the tenant's folder and returns the file
        /// content as a base64 string. An unknown template gives an empty string.
        /// </summary>
        [SelectMethod(ApiName = "get template pdf", AppName = "communications", Description = "to get template pdf", UniqueName = "galmelio_communications_templates_generatepdf", MethodName = "generatepdf", ModuleName = "templates", PackageName = "galmelio", ParamName1 = "templateid", ParamName2 = "id")]
        public SelectResponse GenerateTemplatePdf(SelectRequest request, long TemplateId, long Id)
        {
            var sr = SelectRequest.FromRequest(request);
            var template = GetTemplate(sr, TemplateId);
            string content = "";
            if (template.Result != null)
            {
                content = template.Result.TemplateText;
            }

            string pdfBase64String = "";
            if (template.Result == null)
                return new SelectResponse() { Result = pdfBase64String };

            // The file is named after the template's VersionGuid. Generating again for the same
            // template overwrites the same path, which is why an existing file is deleted first.
            var path = "wwwroot/_files/" + request.Identity.TenantId + "/template/generatepdf/" + template.Result.VersionGuid + ".pdf";

            var directoryPhysicalPath = "wwwroot/_files/" + request.Identity.TenantId + "/template/generatepdf";
            var filePhysicalPath = directoryPhysicalPath + "/" + template.Result.VersionGuid + ".pdf";

            if (System.IO.File.Exists(filePhysicalPath)) //Remove Existing Copy of File to Create New
            {
                System.IO.File.Delete(filePhysicalPath);
            }

            var directoryExists = System.IO.Directory.Exists(directoryPhysicalPath);
            if (!directoryExists)
                System.IO.Directory.CreateDirectory(directoryPhysicalPath);

            // Both "<br>" and "<br style=\"\">" are turned into the self-closed "<br/>" form, and
            // then the text is URL-decoded before PdfHelper renders it.
            string normalisedContent = content.Replace(@"<br style="""">", @"<br/>").Replace(@"<br>", @"<br/>");
            normalisedContent = System.Web.HttpUtility.UrlDecode(normalisedContent);
            PdfHelper.CreateFromFile(filePhysicalPath, normalisedContent);
            var filenameWithVirtualPath = path;

            // The file is read back through a path rooted at the application base directory cut
            // before its first "bin\" segment. For example, a base of C:\app\bin\Debug\ gives
            // C:\app\ as the root for the relative path.
            var physicalPathRelativeToProject = System.AppDomain.CurrentDomain.BaseDirectory.Split(new string[] { @"bin\" }, StringSplitOptions.None)[0];
            var filenameWithPhysicalPath = System.IO.Path.Combine(physicalPathRelativeToProject, filenameWithVirtualPath);
            var finfo = new FileInfo(filenameWithPhysicalPath);
            // If no file exists at that combined path, the result stays an empty string.
            if (finfo.Exists)
            {
                FileStream fs = new FileStream(filenameWithPhysicalPath, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                long numBytes = finfo.Length;
                // The whole file is read in one call, with its length cast to int, and then
                // base64-encoded.
                byte[] bytes = br.ReadBytes((int)numBytes);
                pdfBase64String = Convert.ToBase64String(bytes);
                fs.Close();
            }

            return new SelectResponse() { Result = pdfBase64String };
        }
    }


}
