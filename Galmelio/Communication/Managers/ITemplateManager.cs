/*
 * Contract for managing templates and their parts: additional tokens, copy items, providers and
 * the templates themselves. Reads take a SelectRequest and return a SelectResponse, while writes
 * take an ActionRequest and return an ActionResponse. Save methods accept types from the Requests
 * namespace and return types from the Infos namespace, imported under the alias vw. InfoList is
 * simply a List of Infos.CopyItem, so GetCopyItems and GetCopies return the same shape.
 */
using System.Collections.Generic;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using vw = Galmelio.Communication.Infos;
using Galmelio.Communication.Requests;
using Unibase.Core.Helpers.AutoComplete;
using InfoList = System.Collections.Generic.List<Galmelio.Communication.Infos.CopyItem>;

namespace Galmelio.Communication.Managers
{
	public interface ITemplateManager : IManager
	{
		ActionResponse<vw.AdditionalToken> SaveToken(ActionRequest request, Galmelio.Communication.Requests.AdditionalToken obj);

		ActionResponse DeleteToken(ActionRequest request, int AdditionalTokenId);
		SelectResponse<vw.AdditionalToken> GetToken(SelectRequest request, long AdditionalTokenId);
		SelectResponse<List<vw.AdditionalToken>> GetTokens(SelectRequest request, int TemplateId);
		ActionResponse<vw.CopyItem> SaveCopy(ActionRequest request, Galmelio.Communication.Requests.CopyItem obj);
		/// <summary>
		/// Takes a list of copy items but returns a response typed for a single vw.CopyItem.
		/// </summary>
		ActionResponse<vw.CopyItem> SaveCopies(ActionRequest request, List<Galmelio.Communication.Requests.CopyItem> CopyItemList);
		ActionResponse<vw.CopyItem> DeleteCopy(ActionRequest request, long CopyItemId);
		SelectResponse<vw.CopyItem> GetCopy(SelectRequest request, long CopyItemId);
		SelectResponse<List<vw.CopyItem>> GetCopies(SelectRequest request, long TemplateId);
		ActionResponse RefreshCopyIndexes(ActionRequest request, List<Galmelio.Communication.Requests.CopyItem> obj);
		ActionResponse<vw.TemplateProvider> SaveProvider(ActionRequest request, Galmelio.Communication.Requests.TemplateProvider obj);
		/// <summary>
		/// Overloaded with the SystemName version below; an integer argument binds to this one, a
		/// string argument to the other.
		/// </summary>
		SelectResponse<vw.TemplateProvider> GetProvider(SelectRequest request, long TemplateProviderId);
		SelectResponse<vw.TemplateProvider> GetProvider(SelectRequest request, string SystemName);
		SelectResponse<List<vw.TemplateProvider>> GetProviders(SelectRequest request, string GroupName);
		SelectResponse<List<vw.Template>> GetTemplates(SelectRequest request);
		SelectResponse<List<vw.Template>> GetTemplates(SelectRequest request, string SysName);
		SelectResponse<List<vw.Template>> GetTemplatesByProvider(SelectRequest request, long TemplateProviderId);
		SelectResponse<List<vw.Template>> GetTemplatesByApp(SelectRequest request, long InstalledAppId);

		SelectResponse<List<vw.Template>> GetTemplatesByGroup(SelectRequest request, long GroupId);
		SelectResponse<vw.Template> GetTemplate(SelectRequest request, long TemplateId);
		/// <summary>
		/// Same overload pattern: a numeric argument selects the TemplateId version, a string
		/// selects the TemplateName version.
		/// </summary>
		SelectResponse<vw.Template> GetTemplate(SelectRequest request, string TemplateName);
		/// <summary>
		/// Takes an authtoken string in addition to the request, and returns autocomplete Option
		/// items.
		/// </summary>
		SelectResponse<List<Option>> TemplatesAutoComplate(SelectRequest srequest, string SystemName, string term, string authtoken);
		ActionResponse ChangeTemplateStatus(ActionRequest request, long TemplateId, long Status);
		ActionResponse<vw.Template> SaveTemplate(ActionRequest request, Galmelio.Communication.Requests.Template obj);
		ActionResponse DeleteTemplate(ActionRequest request, long TemplateId);
		SelectResponse<InfoList> GetCopyItems(SelectRequest request, long TemplateId);

		/// <summary>
		/// Unlike the other reads it returns an untyped SelectResponse, and it takes a TemplateId
		/// plus a separate Id.
		/// </summary>
		SelectResponse GenerateTemplatePdf(SelectRequest request,long TemplateId,long Id);

	}
}
