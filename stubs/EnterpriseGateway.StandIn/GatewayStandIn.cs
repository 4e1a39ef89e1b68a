// Stand-in for the enterprise gateway server (not available): an in-memory HTTP server on
// 127.0.0.1 that keeps labels, their files, locks, history and user profiles for the enterprise
// clients. Requests need a bearer token; searches understand "Field eq 'v'", "search.in(Field,
// 'a,b', ',')" joined by "and", and "/.*term.*/" wildcard queries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Syranex.Enterprise.Gateway.Contracts;
using Syranex.Printing.Gateway.Contracts;

namespace EnterpriseGateway.StandIn
{
    public sealed class GatewayStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _sync = new object();
        private readonly Dictionary<string, LabelData> _labels = new Dictionary<string, LabelData>();
        private readonly HashSet<string> _deleted = new HashSet<string>();
        private readonly Dictionary<string, byte[]> _contents = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, LabelLock> _locks = new Dictionary<string, LabelLock>();
        private readonly List<LabelDataHistoryRecord> _history = new List<LabelDataHistoryRecord>();
        private readonly Dictionary<string, UserAccessProfile> _users = new Dictionary<string, UserAccessProfile>();
        private Thread _thread;

        /// <summary>Starts listening on http://127.0.0.1:port/.</summary>
        public GatewayStandIn(int port)
        {
            Url = string.Format("http://127.0.0.1:{0}/", port);
            _listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "Gateway stand-in" };
            _thread.Start();
        }

        public void Dispose()
        {
            try { _listener.Stop(); } catch (ObjectDisposedException) { }
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (InvalidOperationException) { return; }

                try { Handle(context); }
                catch (Exception ex) { Answer(context, 500, ex.Message); }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var auth = request.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Bearer ", StringComparison.Ordinal)) { Answer(context, 401, "Unauthorized"); return; }

            var segments = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            var query = request.QueryString;
            var device = request.Headers["X-Device-Id"];
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();

            lock (_sync)
            {
                if (segments.Length == 2 && segments[1] == "ping") { Json(context, true); return; }
                if (segments.Length >= 2 && segments[1] == "labels") { HandleLabels(context, request.HttpMethod, segments.Skip(2).ToArray(), query, body, device); return; }
                if (segments.Length >= 2 && segments[1] == "users") { HandleUsers(context, request.HttpMethod, segments.Skip(2).ToArray(), query, body); return; }
            }

            Answer(context, 404, "Not found");
        }

        private void HandleLabels(HttpListenerContext context, string method, string[] path, System.Collections.Specialized.NameValueCollection query, string body, string device)
        {
            var live = _labels.Values.Where(l => !_deleted.Contains(l.Id));
            if (path.Length == 0 && method == "GET")
            {
                int page = int.TryParse(query["page"], out var p) ? p : 0, size = int.TryParse(query["size"], out var s) ? s : 50;
                Json(context, live.OrderBy(l => l.FullName).Skip(page * size).Take(size).ToArray());
            }
            else if (path.Length == 0 && method == "PUT")
            {
                var upload = JsonConvert.DeserializeAnonymousType(body, new { Label = new LabelData(), Content = new byte[0] });
                var label = upload.Label;
                var isNew = string.IsNullOrEmpty(label.Id) || !_labels.ContainsKey(label.Id);
                if (string.IsNullOrEmpty(label.Id)) label.Id = Guid.NewGuid().ToString();
                if (!isNew && _locks.TryGetValue(label.Id, out var existing) && existing.DeviceId != device) { Answer(context, 409, "Label is locked"); return; }
                label.InternalLabelId = label.InternalLabelId ?? Guid.NewGuid().ToString();
                label.ModifiedUtc = DateTime.UtcNow;
                label.LabelFileLengthInBytes = upload.Content?.LongLength ?? 0;
                _labels[label.Id] = label;
                _contents[label.Id] = upload.Content ?? new byte[0];
                _deleted.Remove(label.Id);
                Record(isNew ? LabelAction.Insert : LabelAction.Update, label);
                if (query["lock"] == "True") Lock(label.Id, query["userId"], device);
                Json(context, label);
            }
            else if (path.Length == 1 && path[0] == "count") Json(context, live.LongCount());
            else if (path.Length == 1 && path[0] == "search") Json(context, Search(live, query["query"], query["filter"], query["page"], query["size"]));
            else if (path.Length == 1 && path[0] == "byids") { var ids = JsonConvert.DeserializeObject<string[]>(body); Json(context, live.Where(l => ids.Contains(l.Id)).ToArray()); }
            else if (path.Length == 1 && path[0] == "locks") { var ids = JsonConvert.DeserializeObject<string[]>(body); Json(context, _locks.Values.Where(l => ids.Contains(l.LabelId)).ToArray()); }
            else if (path.Length == 1 && path[0] == "history") Json(context, _history.Where(h => h.Action.ToString() == query["action"]).ToArray());
            else if (path.Length >= 1 && _labels.TryGetValue(path[0], out var label))
            {
                var action = path.Length > 1 ? path[1] : null;
                if (action == null && method == "GET" && !_deleted.Contains(label.Id)) Json(context, label);
                else if (action == null && method == "DELETE") { if (!MayChange(label.Id, query, device)) { Answer(context, 409, "Label is locked"); return; } _deleted.Add(label.Id); Record(LabelAction.SoftDelete, label); Answer(context, 204, null); }
                else if (action == "hard" && method == "DELETE") { if (!MayChange(label.Id, query, device)) { Answer(context, 409, "Label is locked"); return; } _labels.Remove(label.Id); _contents.Remove(label.Id); _locks.Remove(label.Id); Record(LabelAction.HardDelete, label); Answer(context, 204, null); }
                else if (action == "recover" && method == "POST") { _deleted.Remove(label.Id); Record(LabelAction.Recover, label); Json(context, label); }
                else if (action == "prints" && method == "POST") { Record(LabelAction.Print, label); Answer(context, 204, null); }
                else if (action == "history") Json(context, _history.Where(h => h.LabelData.Id == label.Id).ToArray());
                else if (action == "content" && !_deleted.Contains(label.Id))
                {
                    if (query["lock"] == "True" && !Lock(label.Id, query["userId"], device)) { Answer(context, 409, "Label is locked"); return; }
                    Bytes(context, _contents[label.Id]);
                }
                else if (action == "lock" && method == "POST") { if (Lock(label.Id, query["userId"], device)) Json(context, _locks[label.Id]); else Answer(context, 409, "Label is locked"); }
                else if (action == "lock" && method == "GET") { if (_locks.TryGetValue(label.Id, out var labelLock)) Json(context, labelLock); else Answer(context, 404, "Not locked"); }
                else if (action == "lock" && method == "DELETE") { if (_locks.TryGetValue(label.Id, out var labelLock) && labelLock.DeviceId == device) _locks.Remove(label.Id); Answer(context, 204, null); }
                else Answer(context, 404, "Not found");
            }
            else Answer(context, 404, "Not found");
        }

        private void HandleUsers(HttpListenerContext context, string method, string[] path, System.Collections.Specialized.NameValueCollection query, string body)
        {
            if (path.Length == 0 && method == "PUT")
            {
                var user = JsonConvert.DeserializeObject<UserAccessProfile>(body);
                if (string.IsNullOrEmpty(user.Id)) user.Id = Guid.NewGuid().ToString();
                _users[user.Id] = user;
                Answer(context, 204, null);
                return;
            }

            var email = query["email"];
            var found = path.Length > 0
                ? (_users.TryGetValue(path[0], out var byId) ? byId : null)
                : _users.Values.FirstOrDefault(u => string.Equals(u.EmailAddress, email, StringComparison.OrdinalIgnoreCase));
            if (found == null) { Answer(context, 404, "No such user"); return; }

            var rights = found.AccessRights ?? new List<AccessRight>();
            if (method == "DELETE") { _users.Remove(found.Id); Answer(context, 204, null); }
            else if (path.Length <= 1) Json(context, found);
            else if (path[1] == "companies") Json(context, rights.Where(r => r.Application?.Id == query["applicationId"] && r.Company != null).Select(r => r.Company).GroupBy(c => c.Id).Select(g => g.First()).ToArray());
            else if (path[1] == "access") Json(context, rights.Where(r => r.Application?.Id == query["applicationId"] && r.Company?.Id == query["companyId"]).ToArray());
            else Answer(context, 404, "Not found");
        }

        private bool MayChange(string labelId, System.Collections.Specialized.NameValueCollection query, string device)
        {
            var hasLock = _locks.TryGetValue(labelId, out var labelLock);
            if (query["requireLock"] == "True") return hasLock && labelLock.DeviceId == device;
            return !hasLock || labelLock.DeviceId == device;
        }

        private bool Lock(string labelId, string userId, string device)
        {
            if (_locks.TryGetValue(labelId, out var existing) && existing.DeviceId != device) return false;
            _locks[labelId] = new LabelLock { LabelId = labelId, DeviceId = device, LockedBy = userId, LockedTimeUtc = DateTime.UtcNow };
            return true;
        }

        private void Record(LabelAction action, LabelData label)
        {
            _history.Add(new LabelDataHistoryRecord { Version = _history.Count(h => h.LabelData.Id == label.Id) + 1, Action = action, LabelData = label });
        }

        private static SearchResult<LabelData> Search(IEnumerable<LabelData> labels, string query, string filter, string page, string size)
        {
            var matches = labels.Where(l => MatchesFilter(l, filter) && MatchesQuery(l, query)).OrderBy(l => l.FullName).ToList();
            int pageIndex = int.TryParse(page, out var p) ? p : 0, pageSize = int.TryParse(size, out var s) ? s : 50;
            return new SearchResult<LabelData> { TotalCount = matches.Count, Result = matches.Skip(pageIndex * pageSize).Take(pageSize).ToList() };
        }

        private static bool MatchesFilter(LabelData label, string filter)
        {
            if (string.IsNullOrWhiteSpace(filter)) return true;

            foreach (var condition in Regex.Split(filter, " and "))
            {
                var eq = Regex.Match(condition, @"^\s*(\w+) eq '(.*)'\s*$");
                var any = Regex.Match(condition, @"^\s*search\.in\((\w+), '(.*)', ','\)\s*$");
                if (eq.Success && !string.Equals(Field(label, eq.Groups[1].Value), eq.Groups[2].Value.Replace("''", "'"), StringComparison.OrdinalIgnoreCase)) return false;
                if (any.Success && !any.Groups[2].Value.Split(',').Contains(Field(label, any.Groups[1].Value), StringComparer.OrdinalIgnoreCase)) return false;
                if (!eq.Success && !any.Success) throw new ArgumentException("Unsupported filter: " + condition);
            }

            return true;
        }

        private static bool MatchesQuery(LabelData label, string query)
        {
            if (string.IsNullOrWhiteSpace(query) || query.Trim() == "*") return true;

            foreach (var term in Regex.Split(query, " AND "))
            {
                var match = Regex.Match(term.Trim(), @"^(?:(\w+):)?/\.\*(.*)\.\*/$");
                if (!match.Success) return false;
                var fields = match.Groups[1].Success ? new[] { match.Groups[1].Value } : new[] { "Name", "Category", "Classification", "Keywords", "Site", "Area", "Equipment", "Author" };
                if (!fields.Any(f => (Field(label, f) ?? string.Empty).IndexOf(match.Groups[2].Value, StringComparison.OrdinalIgnoreCase) >= 0)) return false;
            }

            return true;
        }

        private static string Field(LabelData label, string name)
        {
            switch (name)
            {
                case "FileType": return Path.GetExtension(label.FullName ?? string.Empty).TrimStart('.').ToUpperInvariant();
                case "Name": return Path.GetFileNameWithoutExtension(label.FullName ?? string.Empty);
                default: return typeof(LabelData).GetProperty(name)?.GetValue(label) as string;
            }
        }

        private static void Json(HttpListenerContext context, object value)
        {
            Bytes(context, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)), "application/json");
        }

        private static void Bytes(HttpListenerContext context, byte[] bytes, string contentType = "application/octet-stream")
        {
            context.Response.StatusCode = 200;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static void Answer(HttpListenerContext context, int status, string text)
        {
            context.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            context.Response.ContentLength64 = bytes.Length;
            if (bytes.Length > 0) context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
