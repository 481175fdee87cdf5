using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BriraDor.Unity.Elements.Runtime.Auth;
using Newtonsoft.Json;

namespace BriraDor.Unity.Elements.Runtime.Core.Auth
{
    /// <summary>
    /// The signed-in session kept in "Jwt.json" in the editor's temp folder, so it lasts between
    /// editor runs.
    /// </summary>
    public static class JwtFile
    {
        public const string FILE_NAME = "Jwt.json";

        public static string FilePath { get; private set; }

        public static JwtToken JwtToken { get; private set; }

        /// <summary>
        /// Read from the token's payload; null when signed out.
        /// </summary>
        public static JwtClaims JwtClaims { get; private set; }

        /// <summary>
        /// Sets the folder of the token file and loads a session saved there.
        /// </summary>
        public static void Init(string folder)
        {
            FilePath = folder + "/" + FILE_NAME;
            Set(File.Exists(FilePath) ? Read(FilePath) : null);
        }

        public static JwtToken Read(string path)
        {
            try
            {
                return JsonConvert.DeserializeObject<JwtToken>(File.ReadAllText(path));
            }
            catch (Exception e)
            {
                Console.WriteLine("Unable to read " + path + ": " + e.Message);
                return null;
            }
        }

        public static void Save(JwtToken token)
        {
            Set(token);
            if (FilePath != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(token, Formatting.Indented));
            }
        }

        public static void Delete()
        {
            Set(null);
            if (FilePath != null && File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
        }

        private static void Set(JwtToken token)
        {
            JwtToken = token;
            JwtClaims = token == null ? null : JwtClaims.Decode(token.Token);
        }
    }

    /// <summary>
    /// What the sign-in service answers, plus the user's accounts once retrieved.
    /// </summary>
    [Serializable]
    public class JwtToken
    {
        public string Token;
        public string RefreshToken;
        public List<Account> Accounts;
    }

    /// <summary>
    /// The claims of a JWT payload the editor reads.
    /// </summary>
    [Serializable]
    public class JwtClaims
    {
        [JsonProperty("sub")] public int UserID;
        [JsonProperty("email")] public string Email;
        [JsonProperty("given_name")] public string FirstName;
        [JsonProperty("family_name")] public string LastName;
        [JsonProperty("org")] public int? LastOrganizationID;
        [JsonProperty("multiple_accounts")] public bool MultipleAccounts;
        [JsonProperty("feature_heatmap")] public bool? FeatureHeatmap;
        /// <summary>
        /// Expiry, in seconds since 1970 (UTC).
        /// </summary>
        [JsonProperty("exp")] public long Expires;

        [JsonIgnore]
        public bool IsExpired => DateTimeOffset.FromUnixTimeSeconds(Expires) <= DateTimeOffset.UtcNow;

        /// <summary>
        /// Reads the payload (the middle part) of a JWT; the signature is the server's business.
        /// </summary>
        public static JwtClaims Decode(string jwt)
        {
            var parts = jwt?.Split('.');
            if (parts == null || parts.Length != 3)
            {
                return null;
            }

            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            return JsonConvert.DeserializeObject<JwtClaims>(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
        }
    }
}
