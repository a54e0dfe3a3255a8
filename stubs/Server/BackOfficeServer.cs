// Stand-in for the company's back-office server (the real one can't be had here): the endpoints
// that the program calls under Endpoints.MarketHost, each answered from BackOfficeState, and the
// Google APIs that it calls under the GoogleApisHost setting (MapGoogleApis).
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class BackOfficeServer
    {
        // Paths under /api/ that need no Bearer token; every other /api/ path needs a valid access token.
        private static readonly string[] Anonymous = { "/api/oauth2/", "/api/users/sendRecoverEmail", "/api/update/client", "/api/trade/call/redirect/" };
        // Seed keys that stay on the server (stored password, served file names, link lists).
        private static readonly HashSet<string> Hidden = new HashSet<string> { "password", "defaultPassword", "file", "icon", "logo", "salesPointIds", "marketItemIds" };
        private static readonly FileExtensionContentTypeProvider ContentTypes = new FileExtensionContentTypeProvider { Mappings = { [".apk"] = "application/vnd.android.package-archive" } };

        /// <summary>
        /// Builds the server on the given address (e.g. http://127.0.0.1:5080; port 0 picks a free
        /// port, read app.Urls after StartAsync). The seed defaults to seed.json beside the assembly;
        /// the served files are in the files/ folder beside the seed. The data is reached through
        /// app.Services.GetRequiredService&lt;BackOfficeState&gt;().
        /// </summary>
        public static WebApplication Create(string url, string seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(url);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var state = new BackOfficeState(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(state);
            var app = builder.Build();
            app.Use(async (c, next) =>
            {
                var path = c.Request.Path.Value ?? string.Empty;
                if (path.StartsWith("/api/") && !Anonymous.Any(a => path.StartsWith(a, StringComparison.OrdinalIgnoreCase)) && Authorize(c, state) is { } denied)
                {
                    await denied.ExecuteAsync(c);
                    return;
                }
                await next();
            });
            MapAuth(app, state);
            MapCompany(app, state);
            MapMarket(app, state);
            MapStatistics(app, state);
            MapTradeAndPlayer(app, state);
            MapPages(app, state);
            MapGoogleApis(app, state);
            return app;
        }

        private static void MapAuth(WebApplication app, BackOfficeState s)
        {
            app.MapPost("/api/oauth2/login", async (HttpRequest r) =>
            {
                var body = await Body(r) as JObject;
                lock (s.Sync)
                {
                    var user = s.FindUser((string)body?["username"]);
                    if (user == null || (string)user["password"] == null || (string)user["password"] != (string)body["password"])
                        return Error(401, "Unauthorized", "Bad credentials");
                    if ((string)user["status"] != "ACTIVE")
                        return Error(403, "Forbidden", "User is not active");
                    return Json(s.IssueTokens(user));
                }
            });
            // A refresh for a user who is no longer active still answers, with that status in the
            // userStatus claim: the program reads the claim and signs the user out.
            app.MapPost("/api/oauth2/refresh", async (HttpRequest r) =>
            {
                var user = s.ReadToken((string)(await Body(r) as JObject)?["refreshToken"], "refresh");
                if (user == null)
                    return Error(401, "Unauthorized", "Bad or expired refresh token");
                lock (s.Sync)
                    return Json(s.IssueTokens(user));
            });
            app.MapPost("/api/users/resetPassword", async (HttpContext c) =>
            {
                var body = await Body(c.Request) as JObject;
                var me = Me(c);
                var password = (string)body?["newPassword"];
                if (!string.Equals((string)body?["email"], (string)me["email"], StringComparison.OrdinalIgnoreCase))
                    return Error(403, "Forbidden", "A user can only change his own password");
                if (string.IsNullOrWhiteSpace(password))
                    return Error(400, "Bad Request", "The new password is empty");
                lock (s.Sync)
                {
                    me["password"] = password;
                    me["defaultPassword"] = false;
                }
                return Ok("Password changed");
            });
            app.MapGet("/api/users/sendRecoverEmail", (string email) =>
            {
                lock (s.Sync)
                {
                    var user = s.FindUser(email);
                    if (user == null || (string)user["email"] == null)
                        return Error(404, "Not Found", "No user with this email");
                    s.Mails.Add(new JObject
                    {
                        ["to"] = user["email"],
                        ["sentAt"] = DateTime.UtcNow,
                        ["subject"] = "Password recovery",
                        ["text"] = $"Hello {user["name"]}, a password recovery was asked for your account \"{user["login"]}\"."
                    });
                    return Ok($"Recovery mail sent to {user["email"]}");
                }
            });
        }

        private static void MapCompany(WebApplication app, BackOfficeState s)
        {
            app.MapGet("/api/company", (HttpContext c) =>
            {
                lock (s.Sync)
                    return List(new[] { s.Find("companies", "id", (string)Me(c)["companyId"]) }.Where(x => x != null).Select(Public));
            });
            app.MapGet("/api/company/attribute", (HttpContext c, string attributeId) =>
            {
                lock (s.Sync)
                    return List(Attributes(s.Find("companies", "id", (string)Me(c)["companyId"]))
                        .Where(a => (string)a["attribute"]?["id"] == attributeId).Select(Public));
            });
            app.MapGet("/api/company/logo", (HttpContext c) =>
            {
                lock (s.Sync)
                    return SendFile(c, s, s.Find("companies", "id", (string)Me(c)["companyId"])?["logo"]);
            });
            app.MapGet("/api/users", (HttpContext c) =>
            {
                lock (s.Sync)
                    return List(s.Items("users").Where(u => (string)u["companyId"] == (string)Me(c)["companyId"]).Select(u =>
                    {
                        var view = Public(u);
                        view["companyName"] = s.Find("companies", "id", (string)u["companyId"])?["name"];
                        return view;
                    }));
            });
            app.MapPut("/api/users/attributes", async (HttpRequest r) => SaveAttributes(s, await Body(r), Me(r.HttpContext)));
            app.MapGet("/api/retail/salesPoints", (HttpContext c, string companyId) =>
            {
                lock (s.Sync)
                    return List(s.Items("salesPoints").Where(p => (string)p["companyId"] == companyId && companyId == (string)Me(c)["companyId"]).Select(Public));
            });
            app.MapPut("/api/retail/salesPoints/attributes", async (HttpContext c) =>
            {
                var body = await Body(c.Request);
                JObject point;
                lock (s.Sync)
                    point = SalesPointOf(s, Me(c));
                return point == null ? Error(404, "Not Found", "The user is in no sales point") : SaveAttributes(s, body, point);
            });
        }

        private static void MapMarket(WebApplication app, BackOfficeState s)
        {
            app.MapGet("/api/retail/market", (HttpContext c, string companyId) =>
            {
                lock (s.Sync)
                    return List(s.Items("market").Where(i => (string)i["companyId"] == companyId && companyId == (string)Me(c)["companyId"])
                        .Select(i => MarketItem(s, i, true)));
            });
            // The bundles of the company (companyId may be left out), narrowed to the user's sales
            // point's bundleIds when he is in one.
            app.MapGet("/api/retail/bundles", (HttpContext c, string companyId) =>
            {
                lock (s.Sync)
                {
                    var me = Me(c);
                    var allowed = SalesPointOf(s, me)?["bundleIds"]?.Values<string>().ToList();
                    return List(s.Items("bundles")
                        .Where(b => (string)b["companyId"] == (companyId ?? (string)me["companyId"]) && (string)b["companyId"] == (string)me["companyId"])
                        .Where(b => allowed == null || allowed.Contains((string)b["id"]))
                        .Select(b => Bundle(s, b, true)));
                }
            });
            app.MapGet("/api/retail/market/{itemId}/downloadApk/{apkId}", (HttpContext c, string itemId, string apkId) =>
            {
                lock (s.Sync)
                {
                    var item = s.Find("market", "retailMarketItemId", itemId);
                    if (item == null)
                        return Error(404, "Not Found", "No such market item");
                    if ((string)item["companyId"] != (string)Me(c)["companyId"])
                        return Error(403, "Forbidden", "The market item is another company's");
                    var apk = (item["mobileApp"]?["apks"] as JArray)?.OfType<JObject>().FirstOrDefault(a => (string)a["id"] == apkId);
                    return SendFile(c, s, apk?["file"]);
                }
            });
            app.MapGet("/api/apps/mobileapps/download/icon", (HttpContext c, string packageName) =>
            {
                lock (s.Sync)
                    return SendFile(c, s, s.Items("market").Select(i => i["mobileApp"]).FirstOrDefault(m => (string)m?["packageName"] == packageName)?["icon"]);
            });
            app.MapGet("/api/apps/mobileapps/download/icon/{mobileAppId}", (HttpContext c, string mobileAppId) =>
            {
                lock (s.Sync)
                    return SendFile(c, s, s.Items("market").Select(i => i["mobileApp"]).FirstOrDefault(m => (string)m?["id"] == mobileAppId)?["icon"]);
            });
            // Store listing texts from the seed; the version and size come from the market's APKs.
            app.MapGet("/api/update/googlePlay/getInfo", (string packageName, string localizationCode) =>
            {
                lock (s.Sync)
                {
                    var texts = s.Items("appDescriptions").Where(d => (string)d["packageName"] == packageName).ToList();
                    var found = texts.FirstOrDefault(d => (string)d["localizationCode"] == localizationCode) ?? texts.FirstOrDefault();
                    if (found == null)
                        return Ok(null, "Not Found");
                    var info = Public(found);
                    var apks = s.Items("market").Select(i => i["mobileApp"]).Where(m => (string)m?["packageName"] == packageName)
                        .SelectMany(m => m["apks"] as JArray ?? new JArray()).OfType<JObject>().ToList();
                    var latest = apks.OrderByDescending(a => (long?)a["versionCode"] ?? 0).FirstOrDefault();
                    if (latest != null)
                    {
                        info["versionCode"] = latest["versionCode"];
                        info["versionString"] = Attributes(latest).FirstOrDefault(a => (string)a["attribute"]?["label"] == "versionName")?["value"];
                        info["filesSize"] = apks.Where(a => (long?)a["versionCode"] == (long?)latest["versionCode"])
                            .Select(a => s.FilePath(a["file"])).Where(File.Exists).Sum(p => new FileInfo(p).Length);
                        info["isApkBundle"] = apks.Count(a => (long?)a["versionCode"] == (long?)latest["versionCode"]) > 1;
                    }
                    return Ok(info, "Found");
                }
            });
            // The installer's url is served at this host; crc is the CRC-32 of that file.
            app.MapGet("/api/update/client", (HttpRequest r) =>
            {
                lock (s.Sync)
                {
                    var update = s.Seed["clientUpdate"] as JObject;
                    var path = s.FilePath(update?["file"]);
                    if (path == null || !File.Exists(path))
                        return Error(404, "Not Found", "No client update");
                    return Ok(new JObject
                    {
                        ["version"] = update["version"],
                        ["url"] = $"{r.Scheme}://{r.Host}/api/update/client/installer",
                        ["forced"] = (bool?)update["forced"] ?? false,
                        ["crc"] = BackOfficeState.Crc32(File.ReadAllBytes(path))
                    });
                }
            });
            app.MapGet("/api/update/client/installer", (HttpContext c) =>
            {
                lock (s.Sync)
                    return SendFile(c, s, s.Seed["clientUpdate"]?["file"]);
            });
        }

        private static void MapStatistics(WebApplication app, BackOfficeState s)
        {
            app.MapPost("/api/statistic/reports", (HttpRequest r) => Keep(r, s, s.Reports));
            app.MapPost("/api/statistic/transfer/reports", (HttpRequest r) => Keep(r, s, s.TransferReports));
            app.MapPost("/api/statistic/events", (HttpRequest r) => Keep(r, s, s.Events));
            app.MapPost("/api/statistic/errors", (HttpRequest r) => Keep(r, s, s.Errors));
            app.MapPost("/api/player/stats", (HttpRequest r) => Keep(r, s, s.PlayerStats));
            app.MapPost("/api/player/stats/batch", async (HttpContext c) =>
            {
                if (await Body(c.Request) is not JArray items || items.Any(i => i is not JObject))
                    return Error(400, "Bad Request", "A JSON array of objects is expected");
                lock (s.Sync)
                    return Ok(string.Join(",", items.Select(i => (string)s.Keep(s.PlayerStats, i, Me(c))["id"])), "Created", 201);
            });
            app.MapPost("/api/statistic/errors/screenShot/{reportId}", async (HttpContext c, string reportId) =>
            {
                lock (s.Sync)
                    if (!s.Errors.Any(e => (string)e["id"] == reportId))
                        return Error(404, "Not Found", "No such error report");
                return await Store(c, s, "screenshot", reportId);
            });
            // A message written in the support chat opens a ticket of the user.
            app.MapPost("/api/support/v1/acc/tickets", async (HttpContext c) =>
            {
                if (await Body(c.Request) is not JObject body || string.IsNullOrWhiteSpace((body["message"] as JValue)?.Value as string))
                    return Error(400, "Bad Request", "A JSON object with a message is expected");
                lock (s.Sync)
                    return Ok((string)s.Keep(s.Tickets, body, Me(c))["id"], "Created", 201);
            });
            app.MapPost("/api/support/v1/acc/tickets/{ticketId}/messages/resource", (HttpContext c, string ticketId) => Store(c, s, "ticket", ticketId));
            // Distinct phones (by serial, else Android id, else IMEI) in this month's install reports of the sales point.
            app.MapGet("/api/statistic/reports/salesPoint/numberOfConnectedPhones", (string companyId, string salesPointId) =>
            {
                var monthStart = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc);
                lock (s.Sync)
                    return Ok(s.Reports.Where(r => (DateTime)r["receivedAt"] >= monthStart)
                        .Select(r => r["body"])
                        .Where(b => (string)b["companyId"] == companyId && (string)b["salesPointId"] == salesPointId)
                        .Select(PhoneKey).Where(k => !string.IsNullOrEmpty(k)).Distinct().LongCount());
            });
        }

        private static void MapTradeAndPlayer(WebApplication app, BackOfficeState s)
        {
            app.MapGet("/api/trade/call", (HttpContext c, string retailerCompanyId, string status) =>
            {
                lock (s.Sync)
                    return List(s.Items("tradeCalls")
                        .Where(t => (string)t["retailerCompanyId"] == retailerCompanyId && retailerCompanyId == (string)Me(c)["companyId"])
                        .Where(t => status == null || (string)t["status"] == status)
                        .Select(t => new JObject
                        {
                            ["id"] = t["id"],
                            ["uniqueKey"] = t["uniqueKey"],
                            ["offer"] = Public(s.Find("offers", "id", (string)t["offerId"])),
                            ["employeeRewardPercent"] = t["employeeRewardPercent"]
                        }));
            });
            app.MapGet("/api/trade/offerPrefs/basic", () =>
            {
                lock (s.Sync)
                    return Ok(new JObject { ["currencies"] = new JArray(s.Items("currencies").Select(Public)) });
            });
            app.MapGet("/api/trade/offer/icon/{offerId}", (HttpContext c, string offerId) =>
            {
                lock (s.Sync)
                    return SendFile(c, s, s.Find("offers", "id", offerId)?["iconName"]);
            });
            app.MapGet("/api/player/folder", (string companyId, string salesPointId, bool shared) =>
            {
                lock (s.Sync)
                    return List(s.Items("playerFolders").Where(f => (string)f["companyId"] == companyId && (bool?)f["shared"] == shared)
                        .Where(f => f["salesPointIds"]?.Values<string>().Contains(salesPointId) ?? true).Select(Public));
            });
            app.MapGet("/api/player/media", (string companyId, string folderId, bool shared) =>
            {
                lock (s.Sync)
                {
                    var folder = s.Find("playerFolders", "id", folderId);
                    if (folder == null || (string)folder["companyId"] != companyId || (bool?)folder["shared"] != shared)
                        return Error(404, "Not Found", "No such player folder");
                    return List(s.Items("playerMedia").Where(m => (string)m["folderId"] == folderId).Select(m =>
                    {
                        var view = Public(m);
                        var path = s.FilePath(m["file"]);
                        view["sha256"] = path != null && File.Exists(path) ? Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(path))) : null;
                        return view;
                    }));
                }
            });
            // videoId is the media's id or its resourceAbacId; "shared" serves media of shared folders only.
            app.MapGet("/api/resource/{scope}/video/{videoId}", (HttpContext c, string scope, string videoId) =>
            {
                lock (s.Sync)
                {
                    var media = s.Items("playerMedia").FirstOrDefault(m => (string)m["id"] == videoId || (string)m["resourceAbacId"] == videoId);
                    var shared = (bool?)s.Find("playerFolders", "id", (string)media?["folderId"])?["shared"] ?? false;
                    return (scope == "shared") != shared || scope != "shared" && scope != "company"
                        ? Error(404, "Not Found", "No such video") : SendFile(c, s, media?["file"]);
                }
            });
        }

        private static void MapPages(WebApplication app, BackOfficeState s)
        {
            app.MapGet("/generate_204", () => Results.NoContent());
            // The message opens a ticket; the page then posts SEND_LOGS:<ticket id> to the program, which uploads its log to it.
            app.MapGet("/chat", (HttpContext c) => UserPage(c, s, "Support chat",
                "<form id=\"chat\"><textarea id=\"message\" rows=\"4\" cols=\"60\"></textarea><br><button>Send</button> <span id=\"note\"></span></form>",
                ChatScript, "No tickets yet.", me => s.Tickets.Where(t => (string)t["userId"] == (string)me["id"]).Select(t =>
                {
                    var files = s.Uploads.Where(u => u.Kind == "ticket" && u.OwnerId == (string)t["id"]).Select(u => $"{Html(u.FileName)} ({u.Bytes.Length} bytes)").ToList();
                    return $"Ticket {t["id"]}, {t["receivedAt"]:u}: {Html(t["body"]["message"])}<br>Files received: {(files.Count == 0 ? "none yet" : string.Join(", ", files))}";
                })));
            app.MapGet("/dashboard/statistics/general", () =>
            {
                lock (s.Sync)
                    return Page("General statistics",
                        $"<p>Install reports: {s.Reports.Count}</p><p>Phones: {s.Reports.Select(r => PhoneKey(r["body"])).Where(k => !string.IsNullOrEmpty(k)).Distinct().Count()}</p>" +
                        $"<p>Transfers: {s.TransferReports.Count}</p><p>Events: {s.Events.Count}</p><p>Player views: {s.PlayerStats.Count}</p>");
            });
            app.MapGet("/dashboard/statistics/geoActivity", () =>
            {
                lock (s.Sync)
                    return Page("Geo activity", "<ul>" + string.Concat(s.Visits.Where(v => (string)v["kind"] == "geoActivity")
                        .Select(v => $"<li>{v["at"]:u}: sales point {Html(v["salesPointId"])}, air alarm {Html(v["airAlarm"])}, {Html(v["comment"])}</li>")) + "</ul>");
            });
            app.MapGet("/dashboard/loan/orders", (HttpContext c) => UserPage(c, s, "Loan orders", "", "", "No loan orders.", me =>
                s.Items("loanOrders").Where(o => (string)o["salesPointId"] == (string)SalesPointOf(s, me)?["id"]).Select(o =>
                    $"{Html(o["createdAt"])}: order {Html(o["id"])}, {Html(o["client"])}, {Html(o["product"])}, {Html(o["amount"])} {Html(o["currency"])} over {Html(o["months"])} months, {Html(o["status"])}")));
            app.MapGet("/geoActivity.html", (HttpRequest r) =>
            {
                lock (s.Sync)
                {
                    var visit = Visit(s, r, "geoActivity");
                    var point = s.Find("salesPoints", "id", (string)visit["salesPointId"]);
                    return Page("Geo activity", point == null ? "<p>Unknown sales point.</p>" : $"<p>Thank you: your visit to {Html(point["name"])} is recorded.</p>");
                }
            });
            app.MapGet("/api/trade/call/redirect/{callKey}", (HttpRequest r, string callKey) =>
            {
                lock (s.Sync)
                {
                    var call = s.Find("tradeCalls", "uniqueKey", callKey) ?? s.Find("tradeCalls", "id", callKey);
                    var offer = s.Find("offers", "id", (string)call?["offerId"]);
                    if (offer == null)
                        return Page("Offer", "<p>This offer does not exist.</p>", 404);
                    Visit(s, r, "tradeCall")["callId"] = call["id"];
                    return Page(Html(offer["title"]), $"<p>{Html(offer["specialOffer"])}</p><p><a href=\"{Html(offer["redirectUrl"])}\">{Html(offer["appLabel"])}</a></p>");
                }
            });
        }

        /// <summary>Puts the user of the request's Bearer access token in c.Items["user"]; answers the refusal when there is none or he is not active.</summary>
        private static IResult Authorize(HttpContext c, BackOfficeState s)
        {
            var header = c.Request.Headers.Authorization.ToString();
            var user = header.StartsWith("Bearer ") ? s.ReadToken(header.Substring(7).Trim(), "access") : null;
            if (user == null)
                return Error(401, "Unauthorized", "Missing, bad or expired access token");
            if ((string)user["status"] != "ACTIVE")
                return Error(403, "Forbidden", "User is not active");
            c.Items["user"] = user;
            return null;
        }

        // Stand-in for the Google APIs that the install log is written with (setting GoogleApisHost): the
        // token refresh for the seed's googleClients, Drive files.list by name and Sheets values.append on
        // the seed's spreadsheets; this month's spreadsheet ("yyyy-MM", as the program names it) is made here.
        private static void MapGoogleApis(WebApplication app, BackOfficeState s)
        {
            var month = DateTime.Now.ToString("yyyy-MM");
            if (s.Find("spreadsheets", "name", month) == null)
                ((JArray)s.Seed["spreadsheets"]).Add(new JObject { ["id"] = s.NewId(), ["name"] = month, ["rows"] = new JArray() });
            IResult GoogleError(int code, string status, string message) =>
                Json(new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message, ["status"] = status } }, code);
            bool Authorized(HttpRequest r) => r.Headers.Authorization.ToString() is var h && h.StartsWith("Bearer ")
                && s.GoogleAccessTokens.TryGetValue(h.Substring(7).Trim(), out var expires) && expires > DateTime.UtcNow;
            app.MapPost("/token", async (HttpRequest r) =>
            {
                var form = r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;
                lock (s.Sync)
                {
                    var client = s.Find("googleClients", "clientId", form["client_id"]);
                    if (client == null || (string)client["clientSecret"] != form["client_secret"])
                        return Json(new JObject { ["error"] = "invalid_client", ["error_description"] = "Unknown client or wrong secret" }, 401);
                    if (form["grant_type"] != "refresh_token" || (string)client["refreshToken"] != form["refresh_token"])
                        return Json(new JObject { ["error"] = "invalid_grant", ["error_description"] = "Bad or unknown refresh token" }, 400);
                    var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));
                    s.GoogleAccessTokens[token] = DateTime.UtcNow.AddHours(1);
                    return Json(new JObject { ["access_token"] = token, ["expires_in"] = 3600, ["token_type"] = "Bearer" });
                }
            });
            app.MapGet("/drive/v3/files", (HttpRequest r, string q) =>
            {
                var name = q == null ? null : System.Text.RegularExpressions.Regex.Match(q, @"^name\s*=\s*'([^']*)'$");
                lock (s.Sync)
                {
                    if (!Authorized(r))
                        return GoogleError(401, "UNAUTHENTICATED", "Missing, unknown or expired access token");
                    if (name is { Success: false })
                        return GoogleError(400, "INVALID_ARGUMENT", "Only q=name = '...' is answered here");
                    return Json(new JObject { ["files"] = new JArray(s.Items("spreadsheets").Where(f => name == null || (string)f["name"] == name.Groups[1].Value)
                        .Select(f => new JObject { ["id"] = f["id"], ["name"] = f["name"], ["mimeType"] = "application/vnd.google-apps.spreadsheet" })) });
                }
            });
            app.MapPost("/v4/spreadsheets/{spreadsheetId}/values/{range}:append", async (HttpRequest r, string spreadsheetId, string range) =>
            {
                if (r.Headers.ContentEncoding == "gzip")
                    r.Body = new System.IO.Compression.GZipStream(r.Body, System.IO.Compression.CompressionMode.Decompress);
                var values = (await Body(r))?["values"] as JArray;
                lock (s.Sync)
                {
                    if (!Authorized(r))
                        return GoogleError(401, "UNAUTHENTICATED", "Missing, unknown or expired access token");
                    var sheet = s.Find("spreadsheets", "id", spreadsheetId);
                    if (sheet == null)
                        return GoogleError(404, "NOT_FOUND", "Requested entity was not found.");
                    if (values == null || values.Any(row => row is not JArray))
                        return GoogleError(400, "INVALID_ARGUMENT", "values must be a list of rows");
                    if (!new[] { "RAW", "USER_ENTERED" }.Contains((string)r.Query["valueInputOption"]) || !new[] { null, "OVERWRITE", "INSERT_ROWS" }.Contains((string)r.Query["insertDataOption"]))
                        return GoogleError(400, "INVALID_ARGUMENT", "Invalid valueInputOption or insertDataOption");
                    foreach (var row in values)
                        ((JArray)sheet["rows"]).Add(row.DeepClone());
                    return Json(new JObject { ["spreadsheetId"] = spreadsheetId, ["updates"] = new JObject
                    {
                        ["spreadsheetId"] = spreadsheetId, ["updatedRows"] = values.Count, ["updatedCells"] = values.Sum(row => row.Count())
                    } });
                }
            });
            app.MapGet("/spreadsheets", () =>
            {
                lock (s.Sync)
                    return Page("Spreadsheets", string.Concat(s.Items("spreadsheets").Select(f => $"<h2>{Html(f["name"])}</h2><table>" +
                        string.Concat(f["rows"].Select(row => "<tr>" + string.Concat(row.Select(v => $"<td>{Html(v)}</td>")) + "</tr>")) + "</table>")));
            });
        }

        private static JObject Me(HttpContext c) => (JObject)c.Items["user"];

        private static JObject SalesPointOf(BackOfficeState s, JObject user) =>
            s.Items("salesPoints").FirstOrDefault(p => p["userIds"]?.Values<string>().Contains((string)user["id"]) ?? false);

        private static IEnumerable<JObject> Attributes(JToken owner) => (owner?["attributes"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();

        private static string PhoneKey(JToken report) =>
            new[] { "phoneSerial", "androidId", "phoneImei" }.Select(k => (string)report[k]).FirstOrDefault(v => !string.IsNullOrEmpty(v));

        /// <summary>A MobileAppInfo: the seed's market item with its vendor and (optionally) the bundles holding it.</summary>
        private static JObject MarketItem(BackOfficeState s, JObject item, bool withBundles)
        {
            var view = Public(item);
            view["mobileAppId"] = item["mobileApp"]?["id"];
            view["vendor"] = new JObject { ["id"] = item["companyId"], ["companyId"] = item["companyId"] };
            if (withBundles)
                view["bundles"] = new JArray(s.Items("bundles")
                    .Where(b => b["marketItemIds"]?.Values<string>().Contains((string)item["retailMarketItemId"]) ?? false)
                    .Select(b => Bundle(s, b, false)));
            return view;
        }

        /// <summary>A BundleApiModel: the seed's bundle with its vendor and (optionally) its market items.</summary>
        private static JObject Bundle(BackOfficeState s, JObject bundle, bool withItems)
        {
            var view = Public(bundle);
            view["vendor"] = new JObject { ["id"] = bundle["companyId"], ["companyId"] = bundle["companyId"] };
            if (withItems)
                view["retailMarketItems"] = new JArray((bundle["marketItemIds"]?.Values<string>() ?? Enumerable.Empty<string>())
                    .Select(id => s.Find("market", "retailMarketItemId", id)).Where(i => i != null).Select(i => MarketItem(s, i, false)));
            return view;
        }

        /// <summary>
        /// Stores the posted attributes on the owner: matched by value id, else by attribute label,
        /// else added with a new id. Answers the stored attributes.
        /// </summary>
        private static IResult SaveAttributes(BackOfficeState s, JToken body, JObject owner)
        {
            if (body is not JArray posted || posted.Any(a => a is not JObject))
                return Error(400, "Bad Request", "A JSON array of attributes is expected");
            lock (s.Sync)
            {
                var stored = owner["attributes"] as JArray ?? (JArray)(owner["attributes"] = new JArray());
                var saved = new List<JObject>();
                foreach (JObject a in posted)
                {
                    var id = (string)a["id"];
                    var label = (string)a["attribute"]?["label"];
                    var match = stored.OfType<JObject>().FirstOrDefault(x => !string.IsNullOrEmpty(id) && (string)x["id"] == id)
                        ?? stored.OfType<JObject>().FirstOrDefault(x => label != null && (string)x["attribute"]?["label"] == label);
                    if (match == null)
                        stored.Add(match = new JObject { ["id"] = s.NewId(), ["attribute"] = a["attribute"]?.DeepClone() });
                    match["value"] = a["value"]?.DeepClone();
                    saved.Add(match);
                }
                return List(saved.Select(Public));
            }
        }

        private static async Task<IResult> Keep(HttpRequest r, BackOfficeState s, List<JObject> into)
        {
            if (await Body(r) is not JObject body)
                return Error(400, "Bad Request", "A JSON object is expected");
            lock (s.Sync)
                return Ok((string)s.Keep(into, body, Me(r.HttpContext))["id"], "Created", 201);
        }

        /// <summary>Keeps the multipart field "file" as an upload of the given kind.</summary>
        private static async Task<IResult> Store(HttpContext c, BackOfficeState s, string kind, string ownerId)
        {
            var file = c.Request.HasFormContentType ? (await c.Request.ReadFormAsync()).Files["file"] : null;
            if (file == null)
                return Error(400, "Bad Request", "A multipart field \"file\" is expected");
            using var bytes = new MemoryStream();
            await file.CopyToAsync(bytes);
            lock (s.Sync)
            {
                var upload = new Upload(s.NewId(), kind, ownerId, file.FileName, file.ContentType, bytes.ToArray());
                s.Uploads.Add(upload);
                return Ok(upload.Id, "Created", 201);
            }
        }

        private static JObject Visit(BackOfficeState s, HttpRequest r, string kind)
        {
            var visit = new JObject { ["kind"] = kind, ["at"] = DateTime.UtcNow };
            foreach (var q in r.Query)
                visit[q.Key] = q.Value.ToString();
            s.Visits.Add(visit);
            return visit;
        }

        /// <summary>Serves a file of the files folder with Content-Length, Md5-Hash and Range support.</summary>
        private static IResult SendFile(HttpContext c, BackOfficeState s, JToken fileName)
        {
            var path = s.FilePath(fileName);
            if (path == null || !File.Exists(path))
                return Error(404, "Not Found", "No such file");
            c.Response.Headers["Md5-Hash"] = Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(path)));
            return Results.File(path, ContentTypes.TryGetContentType(path, out var type) ? type : "application/octet-stream", enableRangeProcessing: true);
        }

        private static JObject Public(JObject item)
        {
            if (item == null)
                return null;
            var copy = (JObject)item.DeepClone();
            foreach (var p in copy.Descendants().OfType<JProperty>().Where(p => Hidden.Contains(p.Name)).ToList())
                p.Remove();
            return copy;
        }

        private static async Task<JToken> Body(HttpRequest r)
        {
            using var reader = new StreamReader(r.Body, Encoding.UTF8);
            try
            {
                return JToken.Parse(await reader.ReadToEndAsync());
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        private static IResult Json(JToken body, int code = 200) =>
            Results.Content(body.ToString(Formatting.None), "application/json", Encoding.UTF8, code);

        /// <summary>The envelope ApiResponse: {"status", "data"}.</summary>
        private static IResult Ok(object data, string status = "OK", int code = 200) =>
            Json(new JObject { ["status"] = status, ["data"] = data == null ? JValue.CreateNull() : data as JToken ?? JToken.FromObject(data) }, code);

        /// <summary>The envelope ApiEnumerableResponse: {"status", "data", "totalElements", "numberOfElements", "TotalPages"}.</summary>
        private static IResult List(IEnumerable<JObject> items)
        {
            var data = new JArray(items);
            return Json(new JObject { ["status"] = "OK", ["data"] = data, ["totalElements"] = data.Count, ["numberOfElements"] = data.Count, ["TotalPages"] = 1 });
        }

        private static IResult Error(int code, string status, string message) =>
            Json(new JObject { ["status"] = status, ["message"] = message }, code);

        private static string Html(JToken value) => WebUtility.HtmlEncode((string)value ?? string.Empty);

        /// <summary>A plain page; its script shows who is signed in from the tokens the program puts in localStorage.</summary>
        private static IResult Page(string title, string body, int code = 200, string script = "") => Results.Content(
            $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h1>{title}</h1><p id=\"user\"></p>{body}" +
            "<script>function who(){var e=document.getElementById('user');try{var p=localStorage.accessToken.split('.')[1].replace(/-/g,'+').replace(/_/g,'/');" +
            "e.textContent='Signed in as '+JSON.parse(atob(p)).email;}catch(x){e.textContent='Not signed in';}}who();" + script + "</script></body></html>",
            "text/html", Encoding.UTF8, code);

        /// <summary>
        /// A page listing what is the signed-in user's. The program only puts its tokens in the page's
        /// localStorage (GetChatScriptAsync), maybe after the page's script ran: so the script asks for
        /// the page again every few seconds with the access token as Bearer, and is answered the list alone.
        /// </summary>
        private static IResult UserPage(HttpContext c, BackOfficeState s, string title, string body, string script, string none, Func<JObject, IEnumerable<string>> items)
        {
            if (c.Request.Headers.Authorization.Count == 0)
                return Page(title, body + "<div id=\"list\"></div>", script: ListScript + script);
            if (Authorize(c, s) is { } denied)
                return denied;
            lock (s.Sync)
            {
                var list = items(Me(c)).ToList();
                return Results.Content(list.Count == 0 ? $"<p>{none}</p>" : "<ul>" + string.Concat(list.Select(i => $"<li>{i}</li>")) + "</ul>", "text/html", Encoding.UTF8);
            }
        }

        private const string ListScript =
            "async function load(){who();var t=localStorage.accessToken,l=document.getElementById('list');if(!t)return;" +
            "var r=await fetch(location.href,{headers:{Authorization:'Bearer '+t}});if(r.ok)l.innerHTML=await r.text();else l.textContent='The list can not be read: '+(await r.json()).message;}" +
            "load();setInterval(load,3000);";

        // An empty message is refused here; a sent one's ticket id goes to the program, inside its WebView2 only.
        private const string ChatScript =
            "document.getElementById('chat').onsubmit=async function(ev){ev.preventDefault();var m=document.getElementById('message'),n=document.getElementById('note');" +
            "if(!m.value.trim()){n.textContent='Write a message first.';return;}" +
            "var r=await fetch('/api/support/v1/acc/tickets',{method:'POST',headers:{Authorization:'Bearer '+localStorage.accessToken,'Content-Type':'application/json'},body:JSON.stringify({message:m.value})});" +
            "var j=await r.json();if(!r.ok){n.textContent=j.message;return;}m.value='';n.textContent='Sent as ticket '+j.data+'.';" +
            "if(window.chrome&&chrome.webview)chrome.webview.postMessage('SEND_LOGS:'+j.data);load();};";
    }
}
