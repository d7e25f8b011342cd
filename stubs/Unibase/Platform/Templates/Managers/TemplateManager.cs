using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Infos;

namespace Unibase.Platform.Templates.Managers
{
    /// <summary>Stand-in (Unibase platform): reads unibase_templates of the request's tenant.</summary>
    public class TemplateManager : BaseManager, ITemplateManager
    {
        public Task<SelectResponse<List<Template>>> GetTemplatesAsync(SelectRequest request, string providerName)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("providername", providerName) & Exp.Eq("tenantid", request.Identity.TenantId));
            return GetListAsync<Template>(srequest);
        }

        /// <summary>The tenant's templates of an installed app.</summary>
        public Task<SelectResponse<List<Template>>> GetTemplatesByAppAsync(SelectRequest request, long installedAppId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("installedappid", installedAppId) & Exp.Eq("tenantid", request.Identity.TenantId));
            return GetListAsync<Template>(srequest);
        }

        public Task<SelectResponse<Template>> GetTemplateAsync(SelectRequest request, long templateId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("templateid", templateId));
            return GetSingleAsync<Template>(srequest);
        }

        public Task<SelectResponse<List<CopyItem>>> GetCopiesAsync(SelectRequest request, long templateId) => GetCopyItemsAsync(request, templateId);

        public Task<SelectResponse<List<CopyItem>>> GetCopyItemsAsync(SelectRequest request, long templateId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("templateid", templateId));
            return GetListAsync<CopyItem>(srequest);
        }

        public Task<SelectResponse<PrintProvider>> GetPrintProviderAsync(SelectRequest request, long printProviderId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("printproviderid", printProviderId));
            return GetSingleAsync<PrintProvider>(srequest);
        }

        /// <summary>Stand-in: fills the print provider's template with the record (its table's row of
        /// that key) and writes it as a PDF under the temp folder.</summary>
        public async Task<ActionResponse<PrintTemplate>> GenerateTemplatePDFAsync(ActionRequest request, long printProviderId, long pkId)
        {
            var (provider, row) = await ReadPrintAsync(request, printProviderId, pkId);
            if (provider == null || row == null) return new ActionResponse<PrintTemplate> { Status = ResponseStatus.Error, Message = "Print not found" };
            var html = new Helpers.TemplateHelper().GetTemplatedText(SelectRequest.FromRequest(request), provider.TemplateText, null, row);
            var fileName = provider.PrintProviderName + "_" + pkId + ".pdf";
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + "_" + fileName);
            await Unibase.Core.Helpers.PdfHelper.CreateFromFileAsync(path, html);
            return ActionResponse<PrintTemplate>.CreateSuccessResponse("Generated", new PrintTemplate { FileName = fileName, FilePath = path, PrintHTML = html, PkId = pkId });
        }

        /// <summary>Stand-in: writes the record's row as a CSV file (a header line of the columns, then the values).</summary>
        public async Task<ActionResponse<PrintTemplate>> GenerateTemplateCsvAsync(ActionRequest request, long printProviderId, long pkId)
        {
            var (provider, row) = await ReadPrintAsync(request, printProviderId, pkId);
            if (provider == null || row == null) return new ActionResponse<PrintTemplate> { Status = ResponseStatus.Error, Message = "Print not found" };
            string Csv(object v) => "\"" + (v == null || v is System.DBNull ? "" : v.ToString()).Replace("\"", "\"\"") + "\"";
            var names = new List<string>(); var values = new List<string>();
            foreach (System.Data.DataColumn c in row.Table.Columns) { names.Add(Csv(c.ColumnName)); values.Add(Csv(row[c])); }
            var fileName = provider.PrintProviderName + "_" + pkId + ".csv";
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + "_" + fileName);
            await System.IO.File.WriteAllTextAsync(path, string.Join(",", names) + "\n" + string.Join(",", values) + "\n");
            return ActionResponse<PrintTemplate>.CreateSuccessResponse("Generated", new PrintTemplate { FileName = fileName, FilePath = path, PkId = pkId });
        }

        private async Task<(PrintProvider, System.Data.DataRow)> ReadPrintAsync(ActionRequest request, long printProviderId, long pkId)
        {
            var provider = (await GetPrintProviderAsync(SelectRequest.FromRequest(request), printProviderId)).Result;
            if (provider == null || string.IsNullOrEmpty(provider.TableName) || string.IsNullOrEmpty(provider.PkColumn)) return (provider, null);
            var dt = await Unibase.Data.Db.TableAsync(request.Connection,
                "SELECT * FROM \"" + provider.TableName.Replace("\"", "") + "\" WHERE \"" + provider.PkColumn.Replace("\"", "") + "\" = @pkid",
                new List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("@pkid", pkId) });
            return (provider, dt.Rows.Count == 0 ? null : dt.Rows[0]);
        }

        public Task<SelectResponse<TemplateSetting>> GetTemplateSettingAsync(SelectRequest request, long objectTypeId, long addtionalId, long installedAppId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq("objecttypeid", objectTypeId) & Exp.Eq("additionalid", addtionalId) & Exp.Eq("installedappid", installedAppId)
                & Exp.Eq("statusid", 1) & Exp.Eq("tenantid", request.Identity.TenantId));
            return GetSingleAsync<TemplateSetting>(srequest);
        }
    
        public Task<ActionResponse<Unibase.Platform.Forms.Providers.FormActionResponse>> ExceuteActionAsync(ActionRequest request, System.Dynamic.ExpandoObject obj, System.Reflection.MethodInfo method) =>
            new Unibase.Platform.Forms.Providers.FormActionProvider().CreateAsync(request, obj);
    }
}
