using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: face recognition. facerecognization_register keeps the image under the name
    /// given (FileName); facerecognization_detect finds that name again when the same image comes back.</summary>
    public static class FaceRecognition
    {
        public static JToken Register(JObject payload)
        {
            var image = Json.Text(payload, "FileData");
            if (string.IsNullOrEmpty(image))
                return new JObject { ["success"] = false, ["message"] = "No image" };
            Store.Keep("face", Key(image), new JObject { ["name"] = Json.Text(payload, "FileName") });
            return new JObject { ["success"] = true, ["message"] = "Face registered", ["name"] = Json.Text(payload, "FileName") };
        }

        public static JToken Detect(JObject payload)
        {
            var face = Store.Find("face", Key(Json.Text(payload, "FileData") ?? ""));
            return face == null
                ? new JObject { ["success"] = false, ["matched"] = false, ["message"] = "No registered face matches" }
                : new JObject { ["success"] = true, ["matched"] = true, ["name"] = face["name"], ["sameperson"] = (string)face["name"] == Json.Text(payload, "FileName") };
        }

        /// <summary>
        /// Only identical image text gives this SHA-256 key, so a match needs the very same image,
        /// whereas real face recognition matches one face across different photos.
        /// </summary>
        private static string Key(string image)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(image)));
        }
    }
}
