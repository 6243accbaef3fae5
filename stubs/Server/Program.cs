// Stand-in for the cloud PBX service the softphone talks to, which cannot be had here: a small
// HTTP server on 127.0.0.1 answering from its own store (data.json beside it). It serves log-in,
// token refresh, status changes, SSO domain lookup, speed dials, statistics, the queue header and
// a realtime event feed. On the lines' SIP port (store's SipPort) it is also the registrar and
// router of the lines in its own plain protocol over HTTP (/sip/...), with no real SIP: it checks
// registrations, rings extensions (a caller's speed-dial key rings its number), has an outside
// party answer other numbers, transfers calls, has a line take a waiting queue caller or the call
// ringing at a team member's extension (pickup code), rings an extension or a queue from an outside
// caller (/ring) and publishes the calls' events. It also serves the accounts' call popup service
// (/popup), which answers the caller's page address (/caller).
// Start: mono DradaTraServer.exe [port] (default 8765).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DradaTraServer
{
    public class Program
    {
        private readonly JObject _store;
        private readonly List<JObject> _events = new List<JObject>();
        // Each token with its user and the expiry it was issued with.
        private readonly Dictionary<string, (JObject User, DateTime Expiry)> _tokens = new Dictionary<string, (JObject, DateTime)>();
        private readonly Dictionary<string, (JObject User, DateTime Expiry)> _refreshTokens = new Dictionary<string, (JObject, DateTime)>();
        private readonly Dictionary<int, List<(DateTime Start, int Status)>> _statusLog = new Dictionary<int, List<(DateTime, int)>>();
        private readonly object _lock = new object();
        // Registered extensions, each with the signalling waiting for its line.
        private readonly Dictionary<string, List<JObject>> _lines = new Dictionary<string, List<JObject>>();
        private readonly Dictionary<string, JObject> _calls = new Dictionary<string, JObject>();
        private int _lastCall;
        private string _address;

        public Program(JObject store)
        {
            _store = store;
            // The stored waiting callers joined when the service started.
            foreach (var call in _store["Queues"].SelectMany(q => q["Calls"]).Where(c => (int)c["JoinTimeStamp"] == 0))
                call["JoinTimeStamp"] = Now();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            var store = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
            new Program(store).Run(port);
        }

        public void Run(int port)
        {
            _address = "http://127.0.0.1:" + port;
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://127.0.0.1:" + _store["SipPort"] + "/");
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            int status = 200;
            JToken answer;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                bool json = body.TrimStart().StartsWith("{");
                var request = json ? JObject.Parse(body) : new JObject();
                // A form body (the popup service's) is read into the same shape.
                if (!json)
                    foreach (var pair in body.Split('&').Select(p => p.Split('=')).Where(p => p.Length == 2))
                        request[Uri.UnescapeDataString(pair[0])] = Uri.UnescapeDataString(pair[1].Replace('+', ' '));
                var auth = context.Request.Headers["Authorization"] ?? "";
                string bearer = auth.StartsWith("Bearer ") ? auth.Substring(7) : null;
                lock (_lock)
                    answer = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString, request, bearer, ref status);
            }
            catch (Exception ex)
            {
                status = 500;
                answer = new JObject { ["ErrorCode"] = 1, ["ErrorDesc"] = ex.Message };
            }
            var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.KeepAlive = false;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JToken Answer(string path, System.Collections.Specialized.NameValueCollection query, JObject request, string bearer, ref int status)
        {
            JObject user;
            switch (path)
            {
                case "/login":
                    user = FindUser(request);
                    if (user == null) { status = 401; return Error("wrong user or password"); }
                    return Session(user);
                case "/relogin":
                    if ((user = Valid(_tokens, bearer)) == null) { status = 401; return Error("token refused"); }
                    return Session(user, bearer);
                case "/refresh":
                    if ((user = Valid(_refreshTokens, bearer)) == null) { status = 401; return Error("refresh token refused"); }
                    _refreshTokens.Remove(bearer);
                    return NewTokens(user);
                case "/status":
                    if ((user = Valid(_tokens, bearer)) == null) { status = 401; return Error("token refused"); }
                    SetStatus(user, (int)request["LoginStatusId"]);
                    return Error(null);
                case "/saml":
                    var domain = _store["SsoDomains"].FirstOrDefault(d => string.Equals((string)d["Domain"], query["domain"], StringComparison.OrdinalIgnoreCase));
                    return domain ?? new JObject { ["ID"] = -1 };
                case "/speeddials":
                    return Data(new JArray(UserSpeedDials(query["Code"])));
                case "/speeddials/free":
                    return Data(new JArray(FreeKeys(query["code"])));
                case "/speeddials/upsert":
                    return Upsert(query["authorizationCode"], request);
                case "/statistics":
                    return Data(Statistics(query["code"]));
                case "/queues/header":
                    // ExitCounts: billing_cdr_queue_type 1 counts the answered callers, 2 the abandoned.
                    return Data(new JArray(_store["Queues"].Select(q => new JObject(((JObject)q).Properties()
                        .Where(p => p.Name != "Calls" && p.Name != "QueueName" && p.Name != "QueueID"))
                    {
                        ["queue_id"] = q["QueueID"],
                        ["ExitCounts"] = new JArray(new JObject { ["billing_cdr_queue_type"] = 1, ["ExitTypeCount"] = q["Answered"] },
                                                    new JObject { ["billing_cdr_queue_type"] = 2, ["ExitTypeCount"] = q["Abandoned"] })
                    })));
                case "/record":
                    // Only a live call that is being recorded can have its recording muted.
                    var recorded = _calls.Values.FirstOrDefault(c => (string)c["ivrid"] == query["ivrid"] && (string)c["state"] == "answered" && (string)c["recording"] != "");
                    if (recorded == null) { status = 404; return Error("no recorded call " + query["ivrid"]); }
                    recorded["muted"] = query["state"] == "1";
                    return Error(null);
                case "/sip/register":
                    user = _store["Users"].OfType<JObject>().FirstOrDefault(u => (string)u["Extension"]["Username"] == (string)request["user"]);
                    if (user == null || (string)user["Extension"]["Password"] != (string)request["password"]) { status = 401; return Error("unauthorized"); }
                    if (!_lines.ContainsKey((string)request["user"])) _lines[(string)request["user"]] = new List<JObject>();
                    return Error(null);
                case "/sip/unregister":
                    _lines.Remove((string)request["user"] ?? "");
                    return Error(null);
                case "/sip/events":
                    List<JObject> pending;
                    if (!_lines.TryGetValue((string)request["user"] ?? "", out pending)) { status = 401; return Error("not registered"); }
                    var signalling = new JArray(pending);
                    pending.Clear();
                    return new JObject { ["events"] = signalling };
                case "/sip/invite":
                    user = LineUser((string)request["from"]);
                    string to = (string)request["to"];
                    // A waiting queue caller (qp_<IvrUniqueID>) or a team member's pickup code takes that ringing call.
                    var pickup = _store["TeamCodes"].FirstOrDefault(c => (string)c["pickup"] == to);
                    if (to.StartsWith("qp_") || pickup != null)
                        return Take(pickup == null ? Waiting(to.Substring(3))
                            : _calls.Values.FirstOrDefault(c => (string)c["state"] == "ringing" && c["ringing"].Any(l => (string)l == (string)pickup["extension_user"])),
                            (string)request["from"], ref status);
                    // A caller's speed-dial key is dialled as the key's number.
                    var key = user == null ? null : UserSpeedDials((string)user["UserCode"]).FirstOrDefault(s => (string)s["SpeedDialKey"] == to);
                    return Invite((string)request["from"], user?["UserName"]?.ToString(), (string)key?["SpeedDialNumber"] ?? to, false, ref status);
                case "/sip/refer":
                    return Refer(Call((string)request["callId"], ref status), (string)request["side"], (string)request["to"], ref status);
                case "/sip/attended":
                    return Attended(Call((string)request["callId"], ref status), (string)request["side"], Call((string)request["callId2"], ref status), (string)request["side2"], ref status);
                case "/ring":
                    if (request["queue"] != null)
                        return RingQueue((int)request["queue"], (string)request["from"], (string)request["name"], ref status);
                    return Invite((string)request["from"], (string)request["name"], (string)request["to"], (bool?)request["autoAnswer"] ?? false, ref status);
                case "/sip/answer":
                    return Answered(Call((string)request["callId"], ref status), (string)request["user"]);
                case "/sip/bye":
                    return Bye(Call((string)request["callId"], ref status), (string)request["user"], (string)request["side"] != "callee");
                case "/realtime":
                    int after = int.Parse(query["after"] ?? "-1");
                    // A feed that has started is an open connection: it keeps the token it began with.
                    if ((user = Valid(_tokens, query["token"], after >= 0)) == null) { status = 401; return Error("token refused"); }
                    // An event addressed to one user (To) reaches only that user's feed.
                    var events = after < 0 ? Snapshots() : _events.Skip(after).Where(e => e["To"] == null || (int)e["To"] == (int)user["UserID"]);
                    return new JObject { ["position"] = _events.Count, ["events"] = new JArray(events) };
                case "/popup":
                    // The call popup service: the address of the caller's page.
                    return new JObject { ["URL"] = _address + "/caller?number=" + Uri.EscapeDataString((string)request["number"] ?? "") };
                case "/caller":
                    // The caller's page: the calls the service has from that number.
                    return Data(new JArray(_calls.Values.Where(c => (string)c["from"] == query["number"])));
                default:
                    status = 404;
                    return Error("no such service");
            }
        }

        private JObject LineUser(string extension)
        {
            return _store["Users"].OfType<JObject>().FirstOrDefault(u => (string)u["ExtenUser"] == extension);
        }

        private JObject Call(string callId, ref int status)
        {
            JObject call;
            if (_calls.TryGetValue(callId ?? "", out call) && (string)call["state"] != "ended") return call;
            status = 404;
            return null;
        }

        private JObject NewCall(string from, string fromName, string to)
        {
            var id = (++_lastCall).ToString();
            var call = new JObject
            {
                ["callId"] = id, ["ivrid"] = "ivr-" + id, ["from"] = from, ["fromName"] = fromName ?? from, ["to"] = to,
                ["state"] = "ringing", ["started"] = Now(), ["ringing"] = new JArray(), ["recording"] = "", ["muted"] = false, ["queue"] = null
            };
            _calls[id] = call;
            return call;
        }

        /// <summary>
        /// Rings a registered extension's line; a number that is no extension is answered by an
        /// outside party after it has rung for a second. An extension that is not registered
        /// cannot be reached (480).
        /// </summary>
        private JObject Invite(string from, string fromName, string to, bool autoAnswer, ref int status)
        {
            if (!_lines.ContainsKey(to ?? "") && LineUser(to) != null) { status = 480; return Error("extension " + to + " is not registered"); }
            var call = NewCall(from, fromName, to);
            if (_lines.ContainsKey(to))
                RingLine(call, to, autoAnswer);
            else
                System.Threading.Tasks.Task.Delay(1000).ContinueWith(_ => { lock (_lock) if ((string)call["state"] == "ringing") Answered(call, null); });
            return new JObject { ["ErrorCode"] = 0, ["callId"] = call["callId"] };
        }

        /// <summary>
        /// Sends the INVITE to a line: with the auto-answer header when asked, and the account's
        /// popup address when its user has one.
        /// </summary>
        private void RingLine(JObject call, string extension, bool autoAnswer)
        {
            var popup = (string)LineUser(extension)["PopupUrl"];
            var headers = (autoAnswer ? "Call-Info: <sip:" + extension + ">;answer-after=0;delay=0\r\n" : "")
                + (popup != null ? "X-VC-JSON-URL: " + popup.Replace("{service}", _address).Replace("{caller}", (string)call["from"]) + "\r\n" : "");
            ((JArray)call["ringing"]).Add(extension);
            _lines[extension].Add(new JObject { ["type"] = "invite", ["side"] = "callee", ["callId"] = call["callId"], ["from"] = call["from"], ["fromName"] = call["fromName"], ["headers"] = headers });
        }

        /// <summary>
        /// The call of a caller waiting in a queue; a stored caller, which has no call yet, gets one.
        /// </summary>
        private JObject Waiting(string ivrid)
        {
            var queue = _store["Queues"].FirstOrDefault(q => q["Calls"].Any(c => (string)c["IvrUniqueID"] == ivrid));
            if (queue == null) return null;
            var call = _calls.Values.FirstOrDefault(c => (string)c["ivrid"] == ivrid && (string)c["state"] == "ringing");
            if (call != null) return call;
            var waiting = queue["Calls"].First(c => (string)c["IvrUniqueID"] == ivrid);
            call = NewCall((string)waiting["CallerID"], (string)waiting["CallerName"], null);
            call["ivrid"] = ivrid;
            call["queue"] = queue["QueueID"];
            return call;
        }

        /// <summary>
        /// A line takes a ringing call (none: refused) on its callee side: it rings with it, and after
        /// a second answers it as a rung line would, so the other lines ringing with it are closed; a
        /// call that has been answered or ended by then closes the line's side.
        /// </summary>
        private JObject Take(JObject call, string extension, ref int status)
        {
            if (call == null) { status = 404; return Error("no such ringing call"); }
            ((JArray)call["ringing"]).Add(extension);
            System.Threading.Tasks.Task.Delay(1000).ContinueWith(_ =>
            {
                lock (_lock)
                {
                    if ((string)call["state"] != "ringing") { Signal(extension, "closed", call, "callee"); return; }
                    Answered(call, extension);
                    Signal(extension, "answered", call, "callee");
                }
            });
            return new JObject { ["ErrorCode"] = 0, ["callId"] = call["callId"], ["side"] = "callee" };
        }

        /// <summary>
        /// An outside caller joins a queue, which rings every registered agent who is Available;
        /// with none the caller leaves the queue again.
        /// </summary>
        private JObject RingQueue(int queueId, string from, string name, ref int status)
        {
            var queue = _store["Queues"].FirstOrDefault(q => (int)q["QueueID"] == queueId);
            if (queue == null) { status = 404; return Error("no queue " + queueId); }
            var call = NewCall(from, name, null);
            call["queue"] = queueId;
            ((JArray)queue["Calls"]).Add(new JObject { ["CallerID"] = from, ["CallerName"] = name, ["JoinTimeStamp"] = Now(), ["IvrUniqueID"] = call["ivrid"] });
            QueueEvent(queue, "JOIN");
            foreach (var agent in _store["Users"].Where(u => (int)u["Status"] == 1 && _lines.ContainsKey((string)u["ExtenUser"])))
                RingLine(call, (string)agent["ExtenUser"], false);
            if (!((JArray)call["ringing"]).Any())
                LeaveQueue(call, "EXIT");
            return new JObject { ["ErrorCode"] = 0, ["callId"] = call["callId"] };
        }

        private void QueueEvent(JToken queue, string reason)
        {
            var data = new JObject { ["QueueID"] = queue["QueueID"], ["QueueName"] = queue["QueueName"], ["Calls"] = queue["Calls"].DeepClone() };
            _events.Add(new JObject { ["Name"] = "QUEUE", ["Data"] = new JObject { ["reason"] = reason, ["servertime"] = Now(), ["data"] = data } });
        }

        /// <summary>
        /// The caller leaves its queue: ANSWER, ABANDONED (hung up while waiting) or EXIT (no agent
        /// took the call); answered and abandoned callers are counted in the queue header.
        /// </summary>
        private void LeaveQueue(JObject call, string reason)
        {
            var queue = _store["Queues"].First(q => (int)q["QueueID"] == (int)call["queue"]);
            queue["Calls"].First(c => (string)c["IvrUniqueID"] == (string)call["ivrid"]).Remove();
            if (reason == "ANSWER") queue["Answered"] = (int)queue["Answered"] + 1;
            if (reason == "ABANDONED") queue["Abandoned"] = (int)queue["Abandoned"] + 1;
            QueueEvent(queue, reason);
            call["queue"] = null;
        }

        private static bool InQueue(JObject call)
        {
            return call["queue"].Type != JTokenType.Null;
        }

        /// <summary>
        /// Signalling for one side of a call on a line: "callee" is the side that was rung,
        /// "caller" the side that dialled (both are on one line when it dialled itself).
        /// </summary>
        private void Signal(string line, string type, JObject call, string side)
        {
            if (line != null && _lines.ContainsKey(line))
                _lines[line].Add(new JObject { ["type"] = type, ["callId"] = call["callId"], ["side"] = side });
        }

        /// <summary>
        /// The call is answered by a line (null: the outside party): the other lines that rang stop
        /// ringing, a calling line hears the answer, and the service publishes the call.
        /// </summary>
        private JObject Answered(JObject call, string extension)
        {
            if (call == null || (string)call["state"] != "ringing") return Error("no ringing call");
            call["state"] = "answered";
            call["answered"] = Now();
            call["answeredBy"] = extension;
            foreach (var line in call["ringing"].Select(l => (string)l).Where(l => l != extension))
                Signal(line, "closed", call, "callee");
            Signal((string)call["from"], "answered", call, "caller");
            if (InQueue(call))
                LeaveQueue(call, "ANSWER");
            var recordingUser = new[] { extension, (string)call["from"] }.Select(LineUser).FirstOrDefault(u => u != null && (bool)u["RecordCalls"]);
            call["recording"] = recordingUser != null ? call["ivrid"] + ".wav" : "";
            CallEvents(call, "ANSWER");
            return Error(null);
        }

        /// <summary>
        /// A side hangs up (user null: the outside caller) and the other side is closed. A queue
        /// caller that hangs up is ABANDONED; when every agent declines it leaves with EXIT.
        /// </summary>
        private JObject Bye(JObject call, string extension, bool callerSide)
        {
            if (call == null) return Error("no such call");
            var ringing = (JArray)call["ringing"];
            if (!callerSide && (string)call["state"] == "ringing")
            {
                // One ringing line declines; the call goes on while another still rings.
                ringing.Where(l => (string)l == extension).ToList().ForEach(l => l.Remove());
                if (ringing.Any()) return Error(null);
                if (InQueue(call)) LeaveQueue(call, "EXIT");
            }
            else if (InQueue(call))
                LeaveQueue(call, "ABANDONED");
            if (callerSide)
                foreach (var line in ringing.Select(l => (string)l))
                    Signal(line, "closed", call, "callee");
            else
                Signal((string)call["from"], "closed", call, "caller");
            bool wasAnswered = (string)call["state"] == "answered";
            call["state"] = "ended";
            if (wasAnswered)
                CallEvents(call, "HANGUP");
            return Error(null);
        }

        /// <summary>
        /// The number on one side of a call: the caller, or the line that answered (else the
        /// number dialled).
        /// </summary>
        private static string Party(JObject call, string side)
        {
            return side == "caller" ? (string)call["from"] : (string)call["answeredBy"] ?? (string)call["to"];
        }

        private static string OtherSide(string side)
        {
            return side == "caller" ? "callee" : "caller";
        }

        /// <summary>
        /// A party's line (when it is one) goes on in another call, on the given side of it, with the
        /// party on its other side.
        /// </summary>
        private void Move(JObject call, string side, JObject newCall, string newSide)
        {
            List<JObject> line;
            if (_lines.TryGetValue(Party(call, side) ?? "", out line))
                line.Add(new JObject { ["type"] = "moved", ["callId"] = call["callId"], ["side"] = side, ["newCallId"] = newCall["callId"], ["newSide"] = newSide, ["party"] = Party(newCall, OtherSide(newSide)) });
        }

        /// <summary>
        /// The agent's side leaves an answered call that goes on elsewhere.
        /// </summary>
        private void Leave(JObject call, string side)
        {
            Signal(Party(call, side), "closed", call, side);
            call["state"] = "ended";
            CallEvents(call, "HANGUP");
        }

        /// <summary>
        /// Blind transfer: the other party calls the target (a line rings with it as the caller,
        /// another number is answered by an outside party) and the agent's side leaves.
        /// </summary>
        private JObject Refer(JObject call, string side, string to, ref int status)
        {
            if (call == null || (string)call["state"] != "answered") { status = 404; return Error("no answered call"); }
            string other = OtherSide(side), number = Party(call, other);
            var moved = Invite(number, other == "caller" ? (string)call["fromName"] : number, to, false, ref status);
            if (status != 200) return moved;
            Move(call, other, _calls[(string)moved["callId"]], "caller");
            Leave(call, side);
            return Error(null);
        }

        /// <summary>
        /// Attended transfer: the other parties of the agent's two calls are connected with each
        /// other, and the agent leaves both calls.
        /// </summary>
        private JObject Attended(JObject call, string side, JObject call2, string side2, ref int status)
        {
            if ((string)call?["state"] != "answered" || (string)call2?["state"] != "answered") { status = 404; return Error("no answered calls"); }
            string other = OtherSide(side), other2 = OtherSide(side2);
            var joined = NewCall(Party(call, other), other == "caller" ? (string)call["fromName"] : Party(call, other), Party(call2, other2));
            joined["state"] = "answered";
            joined["answered"] = Now();
            if (_lines.ContainsKey((string)joined["to"]))
            {
                joined["answeredBy"] = joined["to"];
                ((JArray)joined["ringing"]).Add(joined["to"]);
            }
            Move(call, other, joined, "caller");
            Move(call2, other2, joined, "callee");
            Leave(call, side);
            Leave(call2, side2);
            CallEvents(joined, "ANSWER");
            return Error(null);
        }

        /// <summary>
        /// For each agent in the call: its own event (CALL, read as StartRecButton) and the team's
        /// EXTENSION event; a finished call is counted in the agent's statistics.
        /// </summary>
        private void CallEvents(JObject call, string reason)
        {
            foreach (var extension in new[] { (string)call["from"], (string)call["answeredBy"] }.Where(e => e != null).Distinct())
            {
                var user = LineUser(extension);
                if (user == null) continue;
                bool outgoing = extension == (string)call["from"];
                var other = outgoing ? (string)call["to"] : (string)call["from"];
                _events.Add(new JObject
                {
                    ["Name"] = "CALL", ["To"] = user["UserID"],
                    ["Data"] = new JObject
                    {
                        ["reason"] = reason, ["servertime"] = Now(),
                        ["calls"] = new JArray(new JObject { ["data"] = new JObject { ["ivrid"] = call["ivrid"], ["recording"] = new JObject { ["Filename"] = call["recording"] } } })
                    }
                });
                var team = Extension(user);
                if (reason == "ANSWER")
                    ((JArray)team["calls"]).Add(new JObject
                    {
                        ["ivrid"] = call["ivrid"], ["callername"] = outgoing ? other : call["fromName"], ["callerphone"] = other,
                        ["callstatus"] = "talking", ["direction"] = outgoing ? "out" : "in", ["callStarted"] = call["started"],
                        ["callAnswered"] = call["answered"], ["answered"] = 1, ["recording"] = new JObject { ["Filename"] = call["recording"] },
                        ["channel"] = "SIP/" + Party(call, "caller") + "-" + call["callId"], ["channel2"] = "SIP/" + Party(call, "callee") + "-" + call["callId"]
                    });
                else
                    ((JArray)_store["Calls"]).Add(new JObject { ["UserCode"] = user["UserCode"], ["Direction"] = outgoing ? "out" : "in", ["Answered"] = true, ["Duration"] = Now() - (int)call["answered"] });
                _events.Add(new JObject { ["Name"] = "EXTENSION", ["Data"] = new JObject { ["eventName"] = "EXTENSION", ["reason"] = reason, ["servertime"] = Now(), ["data"] = team } });
            }
        }

        private static JObject Valid(Dictionary<string, (JObject User, DateTime Expiry)> tokens, string token, bool evenExpired = false)
        {
            (JObject User, DateTime Expiry) entry;
            return tokens.TryGetValue(token ?? "", out entry) && (evenExpired || entry.Expiry > DateTime.Now) ? entry.User : null;
        }

        private JObject FindUser(JObject request)
        {
            var name = (string)request["UserName"] ?? "";
            if (name == "" && (int?)request["ProviderId"] > 0)
                name = EmailClaim((string)request["AuthResult"]) ?? "";
            var user = _store["Users"].OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["UserName"], name, StringComparison.OrdinalIgnoreCase));
            if (user == null) return null;
            if ((int?)request["ProviderId"] > 0)
            {
                // An SSO log-in carries the provider's token, which this stand-in cannot check;
                // it accepts one for a user of a domain that signs in through that provider.
                var domain = name.Substring(name.IndexOf('@') + 1);
                bool sso = _store["SsoDomains"].Any(d => (string)d["Domain"] == domain && (int)d["ID"] == (int)request["ProviderId"]);
                return sso && !string.IsNullOrEmpty((string)request["AuthResult"]) ? user : null;
            }
            return (string)user["Password"] == (string)request["Password"] ? user : null;
        }

        /// <summary>
        /// The e-mail claim of a JWT's payload, read without checking its signature (which this
        /// stand-in cannot do); null for a token that is not a JWT.
        /// </summary>
        private static string EmailClaim(string token)
        {
            var parts = (token ?? "").Split('.');
            if (parts.Length != 3) return null;
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            return (string)(claims["email"] ?? claims["preferred_username"] ?? claims["upn"]);
        }

        private JObject Session(JObject user, string token = null)
        {
            var session = token == null ? NewTokens(user) : new JObject { ["Token"] = token };
            session["UserID"] = user["UserID"];
            session["UserName"] = user["UserName"];
            session["UserCode"] = user["UserCode"];
            session["Extension"] = user["Extension"];
            foreach (var name in new[] { "SoftphonePopupButton", "SoftphoneMuteRecording", "SoftphoneEndCallStatusEnabled", "SoftphoneHideSSO", "SoftphoneDisableDND" })
                session[name] = user[name];
            session["SpeedDialsTeamExtensions"] = _store["TeamCodes"];
            session["Statuses"] = _store["Statuses"];
            return session;
        }

        private JObject NewTokens(JObject user)
        {
            string token = Guid.NewGuid().ToString("N"), refresh = Guid.NewGuid().ToString("N");
            DateTime expiry = DateTime.Now.AddSeconds((int)_store["TokenSeconds"]), refreshExpiry = DateTime.Now.AddSeconds((int)_store["RefreshTokenSeconds"]);
            _tokens[token] = (user, expiry);
            _refreshTokens[refresh] = (user, refreshExpiry);
            return new JObject
            {
                ["Token"] = token,
                ["TokenExpiry"] = expiry.ToString("s"),
                ["RefreshToken"] = refresh,
                ["RefreshTokenExpiry"] = refreshExpiry.ToString("s")
            };
        }

        private void SetStatus(JObject user, int statusId)
        {
            user["Status"] = statusId;
            int userId = (int)user["UserID"];
            if (!_statusLog.ContainsKey(userId)) _statusLog[userId] = new List<(DateTime, int)>();
            _statusLog[userId].Add((DateTime.Now, statusId));
            _events.Add(new JObject
            {
                ["Name"] = "EXTENSION",
                ["Data"] = new JObject
                {
                    ["eventName"] = "EXTENSION",
                    ["reason"] = "userStatusUpdate",
                    ["servertime"] = Now(),
                    ["data"] = Extension(user)
                }
            });
        }

        private static JObject Extension(JObject user)
        {
            return new JObject
            {
                ["userID"] = user["UserID"],
                // The team view shows the extension's number and finds its speed dial by it.
                ["userName"] = user["ExtenUser"],
                ["extenUser"] = user["ExtenUser"],
                ["representativeStatus"] = user["Status"],
                ["representativeUpdated"] = (long)Now() * 1000,
                ["calls"] = new JArray()
            };
        }

        private IEnumerable<JObject> Snapshots()
        {
            yield return new JObject
            {
                ["Name"] = "ALL_QUEUES",
                ["Data"] = new JObject { ["queues"] = _store["Queues"], ["servertime"] = Now() }
            };
            yield return new JObject
            {
                ["Name"] = "ALL_EXTENSIONS",
                ["Data"] = new JObject { ["extensions"] = new JArray(_store["Users"].Select(u => Extension((JObject)u))), ["servertime"] = Now() }
            };
        }

        private IEnumerable<JToken> UserSpeedDials(string userCode)
        {
            return _store["SpeedDials"].Where(s => (string)s["UserCode"] == userCode);
        }

        private IEnumerable<int> FreeKeys(string userCode)
        {
            var used = UserSpeedDials(userCode).Select(s => (int)s["SpeedDialKey"]).ToList();
            return Enumerable.Range(1, (int)_store["SpeedDialKeys"]).Where(k => !used.Contains(k));
        }

        private JObject Upsert(string userCode, JObject request)
        {
            int key = (int)request["myHotKey"];
            int id = (int?)request["ident"] ?? -1;
            var dials = (JArray)_store["SpeedDials"];
            if (UserSpeedDials(userCode).Any(s => (int)s["SpeedDialKey"] == key && (int)s["ID"] != id))
                return Error("key " + key + " is taken");
            var dial = (JObject)dials.FirstOrDefault(s => (int)s["ID"] == id);
            if (dial == null)
            {
                dial = new JObject { ["ID"] = dials.Max(s => (int)s["ID"]) + 1, ["UserCode"] = userCode, ["Type"] = "Personal", ["DestType"] = "0" };
                dials.Add(dial);
            }
            dial["Name"] = request["displayName"];
            dial["SpeedDialKey"] = key.ToString();
            dial["SpeedDialNumber"] = request["phoneNumber"];
            return Error(null);
        }

        /// <summary>
        /// The agent's calls from the store, and the time spent in each status since the server
        /// started, from the status changes it has seen.
        /// </summary>
        private JObject Statistics(string userCode)
        {
            var calls = _store["Calls"].Where(c => (string)c["UserCode"] == userCode).ToList();
            var user = _store["Users"].First(u => (string)u["UserCode"] == userCode);
            List<(DateTime Start, int Status)> log;
            _statusLog.TryGetValue((int)user["UserID"], out log);
            log = log ?? new List<(DateTime, int)>();
            var spans = log.Select((entry, i) => new
            {
                entry.Start,
                Name = (string)_store["Statuses"].First(s => (int)s["LoginStatusId"] == entry.Status)["LoginStatusName"],
                Seconds = (int)((i + 1 < log.Count ? log[i + 1].Start : DateTime.Now) - entry.Start).TotalSeconds
            }).ToList();
            int answered = calls.Count(c => (bool)c["Answered"]);
            int talk = calls.Sum(c => (int)c["Duration"]);
            return JObject.FromObject(new
            {
                Breaks = spans.Select(s => new { Date = s.Start, ActionName = s.Name }),
                BreaksStatistics = spans.GroupBy(s => s.Name).Select(g => new { ActionName = g.Key, Duration = g.Sum(s => s.Seconds) }),
                CallStatistics = new
                {
                    TotalCalls = calls.Count,
                    ShiftDuration = spans.Sum(s => s.Seconds),
                    AvgCallsDuration = answered == 0 ? 0 : talk / answered,
                    WorkDuration = spans.Where(s => s.Name == "Administrative").Sum(s => s.Seconds),
                    TotalCallsDuration = talk,
                    PersonalBreaksDuration = spans.Where(s => s.Name == "Break").Sum(s => s.Seconds)
                },
                AdditinalStatistics = new
                {
                    TotalcallsIncomming = calls.Count(c => (string)c["Direction"] == "in"),
                    CallsOutgoing = calls.Count(c => (string)c["Direction"] == "out"),
                    UniqueAnswerdCallsOutgoing = calls.Count(c => (string)c["Direction"] == "out" && (bool)c["Answered"]),
                    AnswerdCallsOutgoing = calls.Count(c => (string)c["Direction"] == "out" && (bool)c["Answered"]),
                    AnswerdCallsIncomming = calls.Count(c => (string)c["Direction"] == "in" && (bool)c["Answered"])
                }
            });
        }

        private static int Now()
        {
            return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        private static JObject Data(JToken data)
        {
            return new JObject { ["ErrorCode"] = 0, ["Data"] = data };
        }

        private static JObject Error(string description)
        {
            return new JObject { ["ErrorCode"] = description == null ? 0 : 1, ["ErrorDesc"] = description };
        }
    }
}
