/*
 * Wraps the agent's HTTP API for the app. Each method joins a path to the base address set by
 * Configure, calls one endpoint, and turns the reply into a contract object, a flag or an empty
 * result. Configure and SetDevice store the key and device identity as default headers on the
 * shared client, so they must run first for later requests to carry them. LoginAsync and
 * RegisterAsync take their own base address. Most methods catch errors and return null, false or
 * an empty list, but GetMetricsAsync, GetServicesAsync, GetProjectsAsync and ApplyActionAsync let
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Belbero.Contracts;

namespace Belbero.App.Services
{
    /// <summary>
    /// Its state is the base URL, the key and the shared client's default headers. Every request
    /// method reads them when it is called, so a later Configure or SetDevice changes the address
    /// and headers of later calls only.
    /// </summary>
    public sealed class BelberoClient
    {
        /// <summary>
        /// One client serves every call but the speed test, so default headers set here apply to
        /// all requests, and this 8-second timeout bounds every request that has no shorter token
        /// of its own.
        /// </summary>
        private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(8) };
        /// <summary>The speed test's client: only its own 60-second token bounds it.</summary>
        private readonly HttpClient _speedTestHttp = new() { Timeout = Timeout.InfiniteTimeSpan };
        /// <summary>
        /// Used until Configure replaces it. It has no trailing slash, like every value Configure
        /// stores, so paths starting with '/' are appended directly.
        /// </summary>
        private string _baseUrl = "http://127.0.0.1:5199";
        /// <summary>
        /// Returned with the WebSocket endpoints, because those connections are opened from a URI
        /// and don't get _http's default headers.
        /// </summary>
        private string _apiKey = "";

        public void Configure(string hostPort, string apiKey)
        {
            var url = hostPort.Trim();
            if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) url = "http://" + url;
            _baseUrl = url.TrimEnd('/');
            _apiKey = apiKey.Trim();
            // Add appends another value rather than replacing, so the old header is removed first.
            // Remove returns false if the header is absent; it does not throw.
            _http.DefaultRequestHeaders.Remove("X-Belbero-Key");
            // A blank key leaves the header off entirely, so requests after that carry no key.
            if (!string.IsNullOrWhiteSpace(_apiKey))
                _http.DefaultRequestHeaders.Add("X-Belbero-Key", _apiKey);
        }

        // Identifie l'appareil via les en-têtes X-Belbero-Device / X-Belbero-Device-Name.
        public void SetDevice(string deviceId, string deviceName)
        {
            // Both headers are cleared before anything is added. A blank id or name, or a rejected
            // value, therefore leaves the device anonymous instead of keeping an old identity.
            _http.DefaultRequestHeaders.Remove("X-Belbero-Device");
            _http.DefaultRequestHeaders.Remove("X-Belbero-Device-Name");
            // Add validates header values and can throw. The catch keeps that from reaching the
            // app, and the headers cleared above stay cleared.
            try
            {
                // Ascii maps each non-ASCII character to '?', so "Salon télé" is sent as "Salon
                // t?l?".
                var id = Ascii(deviceId);
                var nm = Ascii(deviceName);
                if (!string.IsNullOrWhiteSpace(id)) _http.DefaultRequestHeaders.Add("X-Belbero-Device", id);
                if (!string.IsNullOrWhiteSpace(nm)) _http.DefaultRequestHeaders.Add("X-Belbero-Device-Name", nm);
            }
            catch { /* en-têtes rejetés : appareil anonyme, l'app continue */ }
        }

        /// <summary>
        /// Null or empty becomes "". Encoding.ASCII's replacement fallback turns each non-ASCII
        /// char into '?'. Control characters are ASCII and pass through unchanged, which is one way
        /// Add can throw in SetDevice.
        /// </summary>
        private static string Ascii(string s) => string.IsNullOrEmpty(s) ? "" :
            Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(s));

        // URL + clé du terminal distant (WebSocket, même origine http(s) → ws(s)).
        public (Uri Uri, string ApiKey) TerminalEndpoint()
        {
            // new Uri throws on an address that doesn't parse. There is no try here, so the caller
            // sees that exception.
            var http = new Uri(_baseUrl);
            var ub = new UriBuilder(http)
            {
                Scheme = http.Scheme == "https" ? "wss" : "ws",
                Path = "/ws/terminal"
            };
            return (ub.Uri, _apiKey);
        }

        /// <summary>
        /// Failure and a null body both give an empty dictionary, so callers can't tell "no
        /// preferences" from "agent unreachable".
        /// </summary>
        public async Task<IReadOnlyDictionary<string, DevicePrefs>> GetPrefsAsync(CancellationToken ct = default)
        {
            try { return await _http.GetFromJsonAsync<Dictionary<string, DevicePrefs>>(_baseUrl + "/api/prefs", ct) ?? new Dictionary<string, DevicePrefs>(); }
            catch { return new Dictionary<string, DevicePrefs>(); }
        }

        public async Task PostPrefsAsync(string id, DevicePrefs prefs, CancellationToken ct = default)
        {
            // The id is escaped as one path segment. The reply status is ignored, and only
            // exceptions are swallowed, so a rejected save is silent.
            try { await _http.PostAsJsonAsync(_baseUrl + "/api/prefs/" + Uri.EscapeDataString(id), prefs, ct); } catch { }
        }

        // Endpoint WebSocket filtré sur un service ; l'apikey suit la même règle.
        public (Uri Uri, string ApiKey) LogsEndpoint(string service)
        {
            // Same scheme rule as TerminalEndpoint. A null service sends an empty filter value,
            // and "my api" becomes "?service=my%20api".
            var http = new Uri(_baseUrl);
            var ub = new UriBuilder(http)
            {
                Scheme = http.Scheme == "https" ? "wss" : "ws",
                Path = "/ws/logs",
                Query = "service=" + Uri.EscapeDataString(service ?? "")
            };
            return (ub.Uri, _apiKey);
        }

        /// <summary>
        /// Any non-2xx status gives false. So does any exception, including the client's 8-second
        /// timeout and cancellation through ct.
        /// </summary>
        public async Task<bool> PingAsync(CancellationToken ct = default)
        {
            try
            {
                var r = await _http.GetAsync(_baseUrl + "/api/health", ct);
                return r.IsSuccessStatusCode;
            }
            catch { return false; }
        }

        /// <summary>
        /// There is no try: network errors, timeouts and non-success statuses, which
        /// GetFromJsonAsync raises as exceptions, all reach the caller.
        /// </summary>
        public Task<SystemMetrics?> GetMetricsAsync(CancellationToken ct = default) =>
            _http.GetFromJsonAsync<SystemMetrics>(_baseUrl + "/api/system/metrics", ct);

        /// <summary>
        /// Exceptions propagate as in GetMetricsAsync. Only a null JSON body is turned into an
        /// empty list.
        /// </summary>
        public async Task<IReadOnlyList<ServiceStatus>> GetServicesAsync(CancellationToken ct = default)
        {
            return await _http.GetFromJsonAsync<List<ServiceStatus>>(_baseUrl + "/api/services", ct) ?? new();
        }

        // Détail d'un service (null si erreur).
        public async Task<ServiceStatus?> GetServiceAsync(string name, CancellationToken ct = default)
        {
            // A non-success reply, such as an unknown service name, makes GetFromJsonAsync throw,
            // and the catch turns that into null.
            try { return await _http.GetFromJsonAsync<ServiceStatus>(_baseUrl + "/api/services/" + name, ct); }
            catch { return null; }
        }

        /// <summary>
        /// Like GetServicesAsync: errors propagate and a null body becomes an empty list.
        /// </summary>
        public async Task<IReadOnlyList<ProjectDescriptor>> GetProjectsAsync(CancellationToken ct = default) =>
            await _http.GetFromJsonAsync<List<ProjectDescriptor>>(_baseUrl + "/api/projects", ct) ?? new();

        public async Task<ActionResult?> ApplyActionAsync(string service, ServiceAction action, CancellationToken ct = default)
        {
            // The enum value is formatted by ToString, so the path uses the member's name. The
            // request has no body.
            var resp = await _http.PostAsync($"{_baseUrl}/api/services/{service}/{action}", null, ct);
            // The body is parsed whatever the status, so an error reply with a JSON ActionResult
            // is returned like a success. A non-JSON body throws to the caller.
            return await resp.Content.ReadFromJsonAsync<ActionResult>(ct);
        }

        public async Task<ServiceLogs?> GetLogsAsync(string name, int lines = 120, CancellationToken ct = default)
        {
            // lines goes into the query string as a plain integer, 120 by default. Any failure,
            // including a non-success status, gives null.
            try { return await _http.GetFromJsonAsync<ServiceLogs>($"{_baseUrl}/api/services/{name}/logs?lines={lines}", ct); }
            catch { return null; }
        }

        // Hyperion Ambilight (best-effort)
        public async Task<HyperionInfo?> GetHyperionAsync(CancellationToken ct = default)
        {
            // Non-success and unreachable both give null; the caller can't tell them apart.
            try { return await _http.GetFromJsonAsync<HyperionInfo>(_baseUrl + "/api/hyperion", ct); }
            catch { return null; }
        }
        /// <summary>
        /// The reply status is ignored; only exceptions are swallowed.
        /// </summary>
        public async Task PostHyperionAsync(HyperionControl ctrl, CancellationToken ct = default)
        {
            try { await _http.PostAsJsonAsync(_baseUrl + "/api/hyperion", ctrl, ct); } catch { }
        }

        // Accessoires HomeKit (appareils Homebridge). Retourne (configured, devices) — configured=false ⇒ non configuré côté serveur.
        public async Task<(bool Configured, IReadOnlyList<HomebridgeDevice> Devices)> GetHomebridgeAsync(CancellationToken ct = default)
        {
            // Only a 501 reply marks the feature as not configured. An exception returns (true,
            // empty), so an unreachable agent looks configured with no devices.
            try
            {
                var resp = await _http.GetAsync(_baseUrl + "/api/homebridge", ct);
                // Checked before parsing, because a 501 body is not a device list.
                if (resp.StatusCode == System.Net.HttpStatusCode.NotImplemented) return (false, Array.Empty<HomebridgeDevice>());
                // Other non-2xx replies are parsed as a list too. A body that isn't such a list
                // throws and ends in the catch.
                var list = await resp.Content.ReadFromJsonAsync<List<HomebridgeDevice>>(ct) ?? new List<HomebridgeDevice>();
                return (true, list);
            }
            catch { return (true, Array.Empty<HomebridgeDevice>()); }
        }
        // Relaie un contrôle vers l'accessoire ciblé. Best-effort.
        public async Task PostHomebridgeAsync(string uniqueId, HomebridgeControl ctrl, CancellationToken ct = default)
        {
            // The status is ignored; any exception is swallowed.
            try { await _http.PostAsJsonAsync(_baseUrl + "/api/homebridge/" + uniqueId, ctrl, ct); } catch { }
        }

        // Lampes Govee. Vide ⇒ non configuré ou injoignable.
        public async Task<IReadOnlyList<GoveeDevice>> GetGoveeAsync(CancellationToken ct = default)
        {
            try
            {
                var resp = await _http.GetAsync(_baseUrl + "/api/govee", ct);
                // A 501 and any exception both give an empty list, so "not configured" and
                // "unreachable" look the same.
                if (resp.StatusCode == System.Net.HttpStatusCode.NotImplemented) return Array.Empty<GoveeDevice>();
                // Non-2xx statuses other than 501 are still parsed; a body that doesn't parse
                // throws and is caught.
                return await resp.Content.ReadFromJsonAsync<List<GoveeDevice>>(ct) ?? new List<GoveeDevice>();
            }
            catch { return Array.Empty<GoveeDevice>(); }
        }
        public async Task PostGoveeAsync(GoveeControl ctrl, CancellationToken ct = default)
        {
            // Reply status ignored; exceptions swallowed.
            try { await _http.PostAsJsonAsync(_baseUrl + "/api/govee/control", ctrl, ct); } catch { }
        }

        // Réseau
        public async Task<NetworkInfo?> GetNetworkAsync(CancellationToken ct = default)
        {
            // Any failure, including non-success, gives null.
            try { return await _http.GetFromJsonAsync<NetworkInfo>(_baseUrl + "/api/network", ct); }
            catch { return null; }
        }

        // Mon compte : identité + rôle de l'identifiant utilisé (null si refus ou erreur).
        public async Task<MeInfo?> GetMeAsync(CancellationToken ct = default)
        {
            // A rejected key and an unreachable agent both give null here. GetMeStatusAsync
            // separates them.
            try { return await _http.GetFromJsonAsync<MeInfo>(_baseUrl + "/api/me", ct); }
            catch { return null; }
        }

        // Sonde /api/me en distinguant les causes d'échec (401/403 = identifiant rejeté,
        // sinon injoignable)
        public async Task<(MeStatus Status, MeInfo? Identity)> GetMeStatusAsync(CancellationToken ct = default)
        {
            try
            {
                var resp = await _http.GetAsync(_baseUrl + "/api/me", ct);
                // This is checked before IsSuccessStatusCode, so a rejected identity isn't
                // reported as Unreachable.
                if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized || resp.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    return (MeStatus.Unauthorized, null);
                // Other non-2xx statuses, such as 500 or 404, count as Unreachable.
                if (!resp.IsSuccessStatusCode) return (MeStatus.Unreachable, null);
                var info = await resp.Content.ReadFromJsonAsync<MeInfo>(ct);
                // A null JSON body is also reported as Unreachable, so Ok always comes with an
                // identity.
                return info is null ? (MeStatus.Unreachable, null) : (MeStatus.Ok, info);
            }
            catch { return (MeStatus.Unreachable, null); }
        }

        // Crée un compte (identifiant + mot de passe). Retourne (ok, message d'erreur).
        public async Task<(bool Ok, string? Error)> RegisterAsync(string baseUrl, string username, string password, string email, CancellationToken ct = default)
        {
            try
            {
                // Same normalisation as Configure, applied only to this call; _baseUrl is not
                // changed.
                var url = baseUrl.Trim();
                if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) url = "http://" + url;
                url = url.TrimEnd('/');
                // The role is fixed to "invite" and the fourth field is null. The shared client
                // still adds any key and device headers set earlier.
                var resp = await _http.PostAsJsonAsync(url + "/api/register", new CreateAccount(username, password, "invite", null, email), ct);
                if (resp.IsSuccessStatusCode) return (true, null);
                // Every non-2xx status maps to this one message; the server's own reason is not
                // read.
                return (false, "Identifiant déjà pris ou invalide.");
            }
            catch { return (false, "Agent injoignable."); }
        }

        // Licences (clés d'invitation)
        public async Task<IReadOnlyList<LicenseInfo>> GetLicensesAsync(CancellationToken ct = default)
        {
            // A null body gives an empty List, an exception an empty array; both are empty to the
            // caller.
            try { return await _http.GetFromJsonAsync<List<LicenseInfo>>(_baseUrl + "/api/licenses", ct) ?? new(); }
            catch { return Array.Empty<LicenseInfo>(); }
        }
        public async Task<LicenseCreated?> CreateLicenseAsync(string name, string role, CancellationToken ct = default)
        {
            try
            {
                var resp = await _http.PostAsJsonAsync(_baseUrl + "/api/licenses", new CreateLicense(name, role), ct);
                // A non-success status gives null without reading the body.
                return resp.IsSuccessStatusCode ? await resp.Content.ReadFromJsonAsync<LicenseCreated>(ct) : null;
            }
            catch { return null; }
        }
        // Supprime une licence.
        public async Task<bool> RevokeLicenseAsync(string key, CancellationToken ct = default)
        {
            // The key is escaped, so characters such as '/' stay inside one path segment. Success
            // means a 2xx status only.
            try { return (await _http.DeleteAsync(_baseUrl + "/api/licenses/" + Uri.EscapeDataString(key), ct)).IsSuccessStatusCode; }
            catch { return false; }
        }

        // Gestion des comptes (Owner).
        public async Task<IReadOnlyList<AccountInfo>> GetAccountsAsync(CancellationToken ct = default)
        {
            // Same empty-on-failure rule as GetLicensesAsync.
            try { return await _http.GetFromJsonAsync<List<AccountInfo>>(_baseUrl + "/api/accounts", ct) ?? new(); }
            catch { return Array.Empty<AccountInfo>(); }
        }
        public async Task<bool> SetAccountRoleAsync(string username, string role, CancellationToken ct = default)
        {
            // Both parts are escaped separately. Example: "bob", "admin" gives
            // "/api/accounts/bob/role/admin".
            try { return (await _http.PostAsync($"{_baseUrl}/api/accounts/{Uri.EscapeDataString(username)}/role/{Uri.EscapeDataString(role)}", null, ct)).IsSuccessStatusCode; }
            catch { return false; }
        }
        public async Task<bool> DeleteAccountAsync(string username, CancellationToken ct = default)
        {
            // True only for a 2xx reply.
            try { return (await _http.DeleteAsync(_baseUrl + "/api/accounts/" + Uri.EscapeDataString(username), ct)).IsSuccessStatusCode; }
            catch { return false; }
        }

        // Streaming : registre des services + souscriptions (foyer, personnelles, accès par membre).
        public async Task<StreamingRegistry?> GetStreamingAsync(CancellationToken ct = default)
        {
            // Null on any failure.
            try { return await _http.GetFromJsonAsync<StreamingRegistry>(_baseUrl + "/api/streaming", ct); }
            catch { return null; }
        }
        public async Task<bool> SetHouseholdStreamingAsync(string action, StreamingService service, CancellationToken ct = default)
        {
            // The action string and service go in one StreamingRequest body. The result reflects
            // only the HTTP status.
            try { return (await _http.PostAsJsonAsync(_baseUrl + "/api/streaming/household", new StreamingRequest(action, service), ct)).IsSuccessStatusCode; }
            catch { return false; }
        }
        public async Task<bool> SetMineStreamingAsync(string action, StreamingService service, CancellationToken ct = default)
        {
            // Same body shape as the household call, sent to a different path.
            try { return (await _http.PostAsJsonAsync(_baseUrl + "/api/streaming/mine", new StreamingRequest(action, service), ct)).IsSuccessStatusCode; }
            catch { return false; }
        }
        public async Task<bool> SetStreamingAccessAsync(string username, string serviceId, bool allow, CancellationToken ct = default)
        {
            // The username, service id and allow flag are sent together. True only on a 2xx
            // status.
            try { return (await _http.PostAsJsonAsync(_baseUrl + "/api/streaming/access", new StreamingAccessRequest(username, serviceId, allow), ct)).IsSuccessStatusCode; }
            catch { return false; }
        }

        // Connexions : configuration des intégrations. POST reçoit des paires clé→valeur.
        public async Task<IntegrationStatus?> GetConfigAsync(CancellationToken ct = default)
        {
            // Null on any failure.
            try { return await _http.GetFromJsonAsync<IntegrationStatus>(_baseUrl + "/api/config", ct); }
            catch { return null; }
        }
        public async Task<bool> SetConfigAsync(Dictionary<string, string> values, CancellationToken ct = default)
        {
            // The dictionary is wrapped in ConfigUpdate, not posted bare.
            try { return (await _http.PostAsJsonAsync(_baseUrl + "/api/config", new ConfigUpdate(values), ct)).IsSuccessStatusCode; }
            catch { return false; }
        }

        // Mon compte : profil + changement de mot de passe
        public async Task<MyAccount?> GetMyAccountAsync(CancellationToken ct = default)
        {
            // Null on any failure.
            try { return await _http.GetFromJsonAsync<MyAccount>(_baseUrl + "/api/account/me", ct); }
            catch { return null; }
        }
        public async Task<bool> ChangePasswordAsync(string currentPassword, string newPassword, CancellationToken ct = default)
        {
            // True only on a 2xx status. A wrong current password and an unreachable agent both
            // give false.
            try { return (await _http.PostAsJsonAsync(_baseUrl + "/api/account/password", new ChangePasswordRequest(currentPassword, newPassword), ct)).IsSuccessStatusCode; }
            catch { return false; }
        }

        // Sentinelle réseau — lecture
        public async Task<NetGuardStatus?> GetNetGuardAsync(CancellationToken ct = default)
        {
            // Null on any failure.
            try { return await _http.GetFromJsonAsync<NetGuardStatus>(_baseUrl + "/api/netguard", ct); }
            catch { return null; }
        }

        // Sentinelle réseau — pilotage (VPN, bloqueur de pub)
        public async Task<bool> SetVpnAsync(string target, bool on, CancellationToken ct = default)
        {
            // target and on are sent together in one NetGuardVpnRequest.
            try { return (await _http.PostAsJsonAsync(_baseUrl + "/api/netguard/vpn", new NetGuardVpnRequest(target, on), ct)).IsSuccessStatusCode; }
            catch { return false; }
        }
        public async Task<bool> RefreshAdblockAsync(CancellationToken ct = default)
        {
            // The request has no body. The result is the status only.
            try { return (await _http.PostAsync(_baseUrl + "/api/netguard/adblock/refresh", null, ct)).IsSuccessStatusCode; }
            catch { return false; }
        }


        public async Task<BoxInfo?> GetBoxAsync(CancellationToken ct = default)
        {
            // Null on any failure.
            try { return await _http.GetFromJsonAsync<BoxInfo>(_baseUrl + "/api/box", ct); }
            catch { return null; }
        }

        public async Task<bool> PostBoxActionAsync(BoxActionRequest req, CancellationToken ct = default)
        {
            // The request object is posted unchanged. True only on a 2xx status.
            try { return (await _http.PostAsJsonAsync(_baseUrl + "/api/box/action", req, ct)).IsSuccessStatusCode; }
            catch { return false; }
        }

        // Lampes WLED
        public async Task<IReadOnlyList<WledDevice>> GetWledAsync(CancellationToken ct = default)
        {
            // A null body gives an empty List, an exception an empty array.
            try { return await _http.GetFromJsonAsync<List<WledDevice>>(_baseUrl + "/api/wled", ct) ?? new List<WledDevice>(); }
            catch { return Array.Empty<WledDevice>(); }
        }
        public async Task PostWledControlAsync(WledControl c, CancellationToken ct = default)
        {
            // Reply status ignored; exceptions swallowed.
            try { await _http.PostAsJsonAsync(_baseUrl + "/api/wled/control", c, ct); } catch { }
        }

        // Apple TV — état + commandes
        public async Task<AppleTvState?> GetAppleTvAsync(CancellationToken ct = default)
        {
            try
            {
                var resp = await _http.GetAsync(_baseUrl + "/api/appletv", ct);
                // The status is checked before reading, so an error body is never parsed as state.
                return resp.IsSuccessStatusCode ? await resp.Content.ReadFromJsonAsync<AppleTvState>(ct) : null;
            }
            catch { return null; }
        }
        public async Task PostAppleTvCommandAsync(AppleTvCommand c, CancellationToken ct = default)
        {
            // Reply status ignored; exceptions swallowed.
            try { await _http.PostAsJsonAsync(_baseUrl + "/api/appletv/command", c, ct); } catch { }
        }

        // Courant : marche/arrêt.
        public async Task<bool> SetPowerAsync(bool on, CancellationToken ct = default)
        {
            // PowerRequest carries only the on/off flag. The result is the HTTP status only.
            try { return (await _http.PostAsJsonAsync(_baseUrl + "/api/power", new PowerRequest(on), ct)).IsSuccessStatusCode; }
            catch { return false; }
        }

        // Imprimante 3D Bambu Lab
        public async Task<BambuStatus?> GetBambuAsync(CancellationToken ct = default)
        {
            // Null on any failure.
            try { return await _http.GetFromJsonAsync<BambuStatus>(_baseUrl + "/api/bambu", ct); }
            catch { return null; }
        }
        // Caméra : image de la caméra (null si erreur)
        public async Task<byte[]?> GetBambuCameraAsync(CancellationToken ct = default)
        {
            try
            {
                var r = await _http.GetAsync(_baseUrl + "/api/bambu/camera", ct);
                // The whole image is buffered in memory. The 8-second client timeout covers the
                // full download.
                return r.IsSuccessStatusCode ? await r.Content.ReadAsByteArrayAsync(ct) : null;
            }
            catch { return null; }
        }
        public async Task PostBambuCommandAsync(BambuCommand cmd, CancellationToken ct = default)
        {
            // Reply status ignored; exceptions swallowed.
            try { await _http.PostAsJsonAsync(_baseUrl + "/api/bambu/command", cmd, ct); }
            catch { }
        }

        public async Task<ExecResult?> ExecAsync(string command, CancellationToken ct = default)
        {
            try
            {
                // The command string is posted inside an ExecRequest.
                var resp = await _http.PostAsJsonAsync(_baseUrl + "/api/exec", new ExecRequest(command), ct);
                // The body is parsed whatever the status. Any exception, including timeout or
                // cancellation, becomes ExecResult(-1, message) instead of throwing. A null JSON
                // body still returns null.
                return await resp.Content.ReadFromJsonAsync<ExecResult>(ct);
            }
            catch (Exception e) { return new ExecResult(-1, e.Message); }
        }

        // Connexion : valide identifiant + mot de passe auprès de l'agent (POST /api/login).
        // Retourne le résultat du serveur, ou null en cas d'échec ou si l'agent est injoignable.
        public async Task<LoginResult?> LoginAsync(string baseUrl, string username, string password, string deviceId, CancellationToken ct = default)
        {
            try
            {
                // Same address normalisation as Configure, used only for this call.
                var url = baseUrl.Trim();
                if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) url = "http://" + url;
                url = url.TrimEnd('/');
                // The request message is disposed when the method leaves.
                using var req = new HttpRequestMessage(HttpMethod.Post, url + "/api/login")
                {
                    Content = JsonContent.Create(new LoginRequest(username, password))
                };
                // L'id d'appareil voyage en en-tête.
                if (!string.IsNullOrWhiteSpace(deviceId)) req.Headers.Add("X-Belbero-Device", deviceId);
                // Sent through the shared client, so its default headers and 8-second timeout
                // apply as well.
                var resp = await _http.SendAsync(req, ct);
                // Non-success gives null without reading the body; exceptions also give null.
                return resp.IsSuccessStatusCode ? await resp.Content.ReadFromJsonAsync<LoginResult>(ct) : null;
            }
            catch { return null; }
        }

        // Média : recherche puis lecture. Null seulement si l'agent est injoignable.
        public async Task<MediaSearchResult?> SearchMediaAsync(string query, CancellationToken ct = default)
        {
            // The query is escaped. A non-success status makes GetFromJsonAsync throw, and the
            // catch turns that into null too.
            try { return await _http.GetFromJsonAsync<MediaSearchResult>(_baseUrl + "/api/media/search?q=" + Uri.EscapeDataString(query), ct); }
            catch { return null; }
        }
        public async Task<MediaLaunchResult?> LaunchMediaAsync(MediaLaunchRequest req, CancellationToken ct = default)
        {
            try
            {
                var resp = await _http.PostAsJsonAsync(_baseUrl + "/api/media/launch", req, ct);
                // The body is parsed whatever the status. An exception becomes a failed
                // MediaLaunchResult carrying its message.
                return await resp.Content.ReadFromJsonAsync<MediaLaunchResult>(ct);
            }
            catch (Exception e) { return new MediaLaunchResult(false, e.Message, null, null, false, null); }
        }

        // Contrôle réseau ON/OFF
        public async Task<NetControlStatus?> GetNetControlAsync(CancellationToken ct = default)
        {
            // Null on any failure.
            try { return await _http.GetFromJsonAsync<NetControlStatus>(_baseUrl + "/api/network/control", ct); }
            catch { return null; }
        }
        public async Task<bool> PostNetControlAsync(NetControlRequest req, CancellationToken ct = default)
        {
            // The request object is posted unchanged; the result is the status only.
            try { return (await _http.PostAsJsonAsync(_baseUrl + "/api/network/control", req, ct)).IsSuccessStatusCode; }
            catch { return false; }
        }
        // Débit local du réseau
        public async Task<NetThroughput?> GetThroughputAsync(CancellationToken ct = default)
        {
            // Null on any failure.
            try { return await _http.GetFromJsonAsync<NetThroughput>(_baseUrl + "/api/network/throughput", ct); }
            catch { return null; }
        }

        // Test de débit Internet (délai maximal de 60 s).
        public async Task<SpeedTestResult?> RunSpeedTestAsync(CancellationToken ct = default)
        {
            try
            {
                // The linked source cancels when either the caller's token fires or 60 seconds
                // pass. It is used for both sending and reading the body. The request carries the
                // shared client's headers.
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                // CancelAfter adds the 60-second cap to the caller's token. Example: a token that
                // never fires stops at 60 s; a caller that cancels at 10 s stops at 10 s.
                cts.CancelAfter(TimeSpan.FromSeconds(60));
                // A new message is built because _speedTestHttp has no default headers of its own.
                using var req = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/api/network/speedtest");
                // The key and device headers are copied as they are at call time.
                // TryAddWithoutValidation skips re-validation, which Add already did when the
                // headers were set.
                foreach (var h in _http.DefaultRequestHeaders) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                // _speedTestHttp has an infinite timeout, so only cts limits this call, not
                // _http's 8 seconds.
                var resp = await _speedTestHttp.SendAsync(req, cts.Token);
                // Non-success gives null. The 60-second cancellation throws and the catch turns it
                // into null.
                return resp.IsSuccessStatusCode ? await resp.Content.ReadFromJsonAsync<SpeedTestResult>(cts.Token) : null;
            }
            catch { return null; }
        }

        // Projecteur XGIMI — télécommande
        public async Task<XgimiState?> GetXgimiAsync(CancellationToken ct = default)
        {
            // Null on any failure.
            try { return await _http.GetFromJsonAsync<XgimiState>(_baseUrl + "/api/xgimi", ct); }
            catch { return null; }
        }
        public async Task<bool> PostXgimiCommandAsync(string key, CancellationToken ct = default)
        {
            // The key name is wrapped in XgimiCommand. The result is the status only.
            try { return (await _http.PostAsJsonAsync(_baseUrl + "/api/xgimi/command", new XgimiCommand(key), ct)).IsSuccessStatusCode; }
            catch { return false; }
        }
        // Son — en repli sur les touches de volume de l'XGIMI (meilleur effort, n'élève jamais d'exception).
        public async Task<bool> SoundSetAsync(int level, CancellationToken ct = default)
        {
            // The anonymous object serialises as {"level":n}. Unlike SoundAsync, this call has no
            // fallback.
            try { return (await _http.PostAsJsonAsync(_baseUrl + "/api/sound/set", new { level }, ct)).IsSuccessStatusCode; }
            catch { return false; }
        }
        public async Task<bool> SoundAsync(string direction, CancellationToken ct = default) // "up" / "down" / "mute"
        {
            try
            {
                // The direction is appended to the path as given.
                var r = await _http.PostAsync(_baseUrl + "/api/sound/" + direction, null, ct);
                // Only 404 and 501 trigger the fallback; other non-2xx statuses return false.
                // Example: "up" answered with 404 posts the key "volup".
                if (r.StatusCode == System.Net.HttpStatusCode.NotFound || r.StatusCode == System.Net.HttpStatusCode.NotImplemented)
                    return await PostXgimiCommandAsync(SoundCommandFor(direction), ct); // repli : touche XGIMI directe
                // The catch also falls back. PostXgimiCommandAsync catches its own errors, so
                // SoundAsync doesn't throw from that path.
                return r.IsSuccessStatusCode;
            }
            catch { return await PostXgimiCommandAsync(SoundCommandFor(direction), ct); }
        }
        /// <summary>
        /// Only "up" and "down" map to their own keys. "mute" and any other value, such as "left",
        /// send "mute".
        /// </summary>
        internal static string SoundCommandFor(string d) => d switch { "up" => "volup", "down" => "voldown", _ => "mute" };
    }
}
