using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: conference booking. POST /conference books the conference the body describes
    /// (its id, name, times, participants) with a join address of its own; GET /conference/{id} reads
    /// it back.</summary>
    public static class Conferences
    {
        public static (int Status, JToken Body) Book(JObject conference, string address)
        {
            var id = Json.Text(conference, "ConferenceId");
            var participants = Json.Get(conference, "Participants") as JArray ?? new JArray();
            if (string.IsNullOrEmpty(id) || id == "0")
                return (400, new JObject { ["message"] = "ConferenceId is required" });
            if (participants.Count == 0)
                return (400, new JObject { ["message"] = "A conference needs a participant" });
            if (DateTime.TryParse(Json.Text(conference, "StartDateTime"), out var start) && DateTime.TryParse(Json.Text(conference, "EndDateTime"), out var end) && end < start)
                return (400, new JObject { ["message"] = "The conference ends before it starts" });
            var booked = (JObject)conference.DeepClone();
            booked["JoinUrl"] = address + "/conference/" + id + "/join";
            booked["Status"] = "Booked";
            booked["BookedAt"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            booked["HostName"] = participants.Where(p => Json.Text(p, "ParticipantType") == "1" || Json.Text(p, "ParticipantType") == "Host").Select(p => Json.Text(p, "ParticipantName")).FirstOrDefault();
            Store.Keep("conference", id, booked);
            return (200, booked);
        }

        public static JToken Read(string id)
        {
            return Store.Find("conference", id);
        }
    }
}
