using System.Linq;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: the city directory behind the integrator's city_get. It knows the places of
    /// the parties on the documents the tax portal registered (their city, PIN and GST state code) and
    /// answers the cities whose name the request gives.</summary>
    public static class Places
    {
        private static readonly string[] States =
        {
            "", "Jammu and Kashmir", "Himachal Pradesh", "Punjab", "Chandigarh", "Uttarakhand", "Haryana", "Delhi", "Rajasthan", "Uttar Pradesh",
            "Bihar", "Sikkim", "Arunachal Pradesh", "Nagaland", "Manipur", "Mizoram", "Tripura", "Meghalaya", "Assam", "West Bengal",
            "Jharkhand", "Odisha", "Chhattisgarh", "Madhya Pradesh", "Gujarat", "Daman and Diu", "Dadra and Nagar Haveli and Daman and Diu", "Maharashtra", "Andhra Pradesh (Old)", "Karnataka",
            "Goa", "Lakshadweep", "Kerala", "Tamil Nadu", "Puducherry", "Andaman and Nicobar Islands", "Telangana", "Andhra Pradesh", "Ladakh"
        };

        public static void Learn(JToken party)
        {
            var city = Json.Text(party, "Loc");
            if (string.IsNullOrWhiteSpace(city) || !int.TryParse(Json.Text(party, "Stcd"), out var state) || state <= 0 || state >= States.Length)
                return;
            var pin = Json.Text(party, "Pin");
            Store.Keep("city", city.Trim().ToLowerInvariant(), new JObject
            {
                ["citycode"] = pin, ["cityname"] = city.Trim(), ["districtcode"] = pin?.Substring(0, System.Math.Min(3, pin.Length)), ["districtname"] = city.Trim(),
                ["statecode"] = state.ToString("00"), ["statename"] = States[state], ["countrycode"] = "IN", ["countryname"] = "India",
                ["nationality"] = "Indian", ["description"] = city.Trim() + ", " + States[state] + " " + pin
            });
        }

        public static JToken Get(JObject payload)
        {
            var name = (Json.Text(payload, "cityname") ?? "").Trim().ToLowerInvariant();
            return new JObject { ["success"] = true, ["result"] = new JArray(Store.All("city").Where(c => ((string)c["cityname"]).ToLowerInvariant() == name)) };
        }
    }
}
