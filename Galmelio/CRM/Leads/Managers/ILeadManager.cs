#nullable disable
namespace Galmelio.CRM.Leads.Managers;

using System.Threading.Tasks;
using Unibase.Platform.Data;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Platform.Managers;

/// <summary>
/// The Lead manager interface.
/// </summary>
public interface ILeadManager : IManager
{
    /// <summary>
    /// Gets the Lead by identifier asynchronous.
    /// </summary>
    /// <param name="srequest">The select request.</param>
    /// <param name="LeadId">The Lead identifier.</param>
    /// <returns>the lead.</returns>
    Task<SelectResponse<Lead>> GetLeadAsync(SelectRequest srequest, long LeadId);

    /// <summary>
    /// Gets the lead by code asynchronous.
    /// </summary>
    /// <param name="srequest">The select request.</param>
    /// <param name="code">The CIN Code.</param>
    /// <returns>the lead.</returns>
    Task<SelectResponse<Lead>> GetLeadByCodeAsync(SelectRequest srequest, string code);

    /// <summary>
    /// Updates the lead check list status asynchronous.
    /// </summary>
    /// <param name="request">The action request.</param>
    /// <param name="leadchecklistid">The lead checklist identifier.</param>
    /// <param name="leadid">The lead identifier.</param>
    /// <param name="checkliststatus">if set to <c>true</c> [check list status].</param>
    /// <returns> the json format action response.</returns>
    Task<ActionResponse> UpdateLeadCheckListStatusAsync(ActionRequest request, long leadchecklistid, long leadid, bool checkliststatus);

    /// <summary>
    /// Gets the lead check list asynchronous.
    /// </summary>
    /// <param name="request">The select request.</param>
    /// <param name="leadid">The lead identifier.</param>
    /// <returns>the lead check list.</returns>
    Task<SelectResponse> GetLeadCheckListAsync(SelectRequest request, long leadid);

    /// <summary>
    /// Updates the check list asynchronous.
    /// </summary>
    /// <param name="request">The action request.</param>
    /// <param name="workflowchecklistid">The work flow check identifier.</param>
    /// <param name="leadid">The lad identifier.</param>
    /// <param name="checkliststatus">If check list status is true.</param>
    /// <returns>the response in json format.</returns>
    Task<ActionResponse> UpdateCheckListAsync(ActionRequest request, long workflowchecklistid, long leadid, bool checkliststatus);

    /// <summary>
    /// Gets the lead by version unique identifier asynchronous.
    /// </summary>
    /// <param name="srequest">The select request.</param>
    /// <param name="VersionGuid">The version unique identifier.</param>
    /// <returns>the lead.</returns>
    Task<SelectResponse<Lead>> GetLeadByVersionGuidAsync(SelectRequest srequest, string VersionGuid);

    /// <summary>
    /// Gets the lead by email ID asynchronous.
    /// </summary>
    /// <param name="srequest">The select request.</param>
    /// <param name="email">The email.</param>
    /// <returns>the lead.</returns>
    Task<SelectResponse<Lead>> GetLeadAsync(SelectRequest srequest, string email);

    /// <summary>
    /// Gets the lead by Phone or email ID asynchronous.
    /// </summary>
    /// <param name="srequest">The select request.</param>
    /// <param name="Email">The email.</param>
    /// <param name="PhoneNumber">The phone.</param>
    /// <returns>the lead.</returns>
    Task<SelectResponse<Lead>> GetLeadPhoneandEmailAsync(SelectRequest srequest, string Email, string PhoneNumber);
}
