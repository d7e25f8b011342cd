using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): books conferences with the conference service the setting
    /// GALMELIO_CONFERENCE names (default http://127.0.0.1:5090/conference, the replacement in
    /// stubs/OutsideServices): posts the conference as JSON and answers the booking it gives back
    /// (its join address among it); a refusal or no answer is an error response.</summary>
    public static class ConferenceHelper
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static string Url => Environment.GetEnvironmentVariable("GALMELIO_CONFERENCE") ?? "http://127.0.0.1:5090/conference";

        public static async Task<ActionResponse> CreateAsync(Conference.Requests.Conference conference)
        {
            try
            {
                using var reply = await Http.PostAsync(Url, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(conference), Encoding.UTF8, "application/json"));
                var text = await reply.Content.ReadAsStringAsync();
                if (!reply.IsSuccessStatusCode)
                    return ActionResponse.CreateErrorResponse(((int)reply.StatusCode).ToString(), text);
                return ActionResponse.CreateSuccessResponse("Booked", Newtonsoft.Json.Linq.JObject.Parse(text));
            }
            catch (HttpRequestException ex)
            {
                return ActionResponse.CreateErrorResponse("503", "Conference " + conference.ConferenceId + ": " + ex.Message);
            }
        }
    }
}
