// Stand-in for the company's back-office server: its data, held in memory (loaded from seed.json,
// with the served files in the files/ folder beside it), what the program posts, and the
// JWT-shaped tokens signed with HMAC-SHA256 under a key made at start.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>A file the program uploaded (error screenshot or support log).</summary>
    public record Upload(string Id, string Kind, string OwnerId, string FileName, string ContentType, byte[] Bytes);

    public class BackOfficeState
    {
        public static readonly TimeSpan AccessTokenLifetime = TimeSpan.FromMinutes(30);
        public static readonly TimeSpan RefreshTokenLifetime = TimeSpan.FromDays(15);

        /// <summary>Taken around every read or change of the data below.</summary>
        public readonly object Sync = new object();
        public JObject Seed { get; }
        public string FilesFolder { get; }

        // What the program posted: each kept record is {id, receivedAt, userId, body}.
        public List<JObject> Reports { get; } = new List<JObject>();
        public List<JObject> TransferReports { get; } = new List<JObject>();
        public List<JObject> Events { get; } = new List<JObject>();
        public List<JObject> Errors { get; } = new List<JObject>();
        public List<JObject> PlayerStats { get; } = new List<JObject>();
        /// <summary>Support tickets opened from the chat page; the body is {message}.</summary>
        public List<JObject> Tickets { get; } = new List<JObject>();
        public List<Upload> Uploads { get; } = new List<Upload>();
        /// <summary>Recovery mails "sent": {to, sentAt, subject, text}.</summary>
        public List<JObject> Mails { get; } = new List<JObject>();
        /// <summary>Scans of QR targets: offer redirects and the geo-activity page (their query).</summary>
        public List<JObject> Visits { get; } = new List<JObject>();
        /// <summary>Google access tokens given at /token for the seed's googleClients, with when each expires.</summary>
        public Dictionary<string, DateTime> GoogleAccessTokens { get; } = new Dictionary<string, DateTime>();

        private readonly byte[] key = RandomNumberGenerator.GetBytes(32);
        private long lastId = 100000;

        public BackOfficeState(string seedPath)
        {
            Seed = JObject.Parse(File.ReadAllText(seedPath));
            FilesFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(seedPath)), "files");
        }

        public IEnumerable<JObject> Items(string name) => (Seed[name] as JArray ?? new JArray()).OfType<JObject>();

        public JObject Find(string name, string key, string value) =>
            value == null ? null : Items(name).FirstOrDefault(o => (string)o[key] == value);

        public string NewId() => Interlocked.Increment(ref lastId).ToString();

        public string FilePath(JToken fileName) =>
            string.IsNullOrEmpty((string)fileName) ? null : Path.Combine(FilesFolder, Path.GetFileName((string)fileName));

        public JObject Keep(List<JObject> into, JToken body, JObject user)
        {
            var record = new JObject { ["id"] = NewId(), ["receivedAt"] = DateTime.UtcNow, ["userId"] = user?["id"], ["body"] = body };
            into.Add(record);
            return record;
        }

        /// <summary>The user whose login or email (any case) is given.</summary>
        public JObject FindUser(string loginOrEmail) => loginOrEmail == null ? null : Items("users").FirstOrDefault(u =>
            string.Equals((string)u["email"], loginOrEmail, StringComparison.OrdinalIgnoreCase) || (string)u["login"] == loginOrEmail);

        public JObject IssueTokens(JObject user) => new JObject
        {
            ["accessToken"] = Token(user, "access", AccessTokenLifetime),
            ["refreshToken"] = Token(user, "refresh", RefreshTokenLifetime),
            ["tokenType"] = "Bearer"
        };

        /// <summary>The user a well-signed, unexpired token of the given type ("access" or "refresh") names, else null.</summary>
        public JObject ReadToken(string token, string type)
        {
            var parts = token?.Split('.');
            if (parts == null || parts.Length != 3)
                return null;
            JObject claims;
            try
            {
                if (!CryptographicOperations.FixedTimeEquals(Base64Url.DecodeFromChars(parts[2]), Sign(parts[0] + "." + parts[1])))
                    return null;
                claims = JObject.Parse(Encoding.UTF8.GetString(Base64Url.DecodeFromChars(parts[1])));
            }
            catch (Exception ex) when (ex is FormatException || ex is JsonException)
            {
                return null;
            }
            if ((string)claims["typ"] != type || ((long?)claims["exp"] ?? 0) <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                return null;
            lock (Sync)
                return Find("users", "id", (string)claims["sub"]);
        }

        private string Token(JObject user, string type, TimeSpan lifetime)
        {
            var now = DateTimeOffset.UtcNow;
            var claims = new JObject
            {
                ["sub"] = user["id"],
                ["email"] = user["email"],
                ["defaultPassword"] = (bool?)user["defaultPassword"] ?? false,
                ["userStatus"] = user["status"],
                ["typ"] = type,
                ["iat"] = now.ToUnixTimeSeconds(),
                ["exp"] = (now + lifetime).ToUnixTimeSeconds(),
                ["jti"] = Guid.NewGuid().ToString("N")
            };
            var signed = Encode("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + Encode(claims.ToString(Formatting.None));
            return signed + "." + Base64Url.EncodeToString(Sign(signed));
        }

        private static string Encode(string text) => Base64Url.EncodeToString(Encoding.UTF8.GetBytes(text));

        private byte[] Sign(string text) => HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(text));

        /// <summary>CRC-32 (IEEE, as zip uses) of the bytes.</summary>
        public static long Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
            }
            return ~crc;
        }
    }
}
