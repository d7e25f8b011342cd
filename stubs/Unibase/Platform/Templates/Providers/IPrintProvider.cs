using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Enums;

namespace Unibase.Platform.Templates.Providers
{
    /// <summary>Stand-in (Unibase platform): a print of a record or list: gives the filled HTML for the print request.
    /// A provider gives its HTML either way (at once or as a task); the other form is served from it.
    /// A CSV print is given only by a provider that writes one.</summary>
    public interface IPrintProvider
    {
        string ProviderName { get; }
        UniqueKey UniqueKey { get; }
        PrintProviderType ProviderType => PrintProviderType.Record;
        Task<SelectResponse<Infos.PrintTemplate>> GetHtmlAsync(SelectRequest sRequest, Requests.PrintTemplate obj) => Task.FromResult(GetHtml(sRequest, obj));
        SelectResponse<Infos.PrintTemplate> GetHtml(SelectRequest sRequest, Requests.PrintTemplate obj) => GetHtmlAsync(sRequest, obj).GetAwaiter().GetResult();
        Task<SelectResponse<Infos.PrintTemplate>> GetCsvAsync(SelectRequest sRequest, Requests.PrintTemplate obj) =>
            Task.FromResult(SelectResponse<Infos.PrintTemplate>.CreateErrorResponse("501", ProviderName + " gives no CSV print."));
    }
}
