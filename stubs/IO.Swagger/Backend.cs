// Stand-in for the backend server the IO.Swagger client talks to: its data lives in memory,
// loaded at first use from seed.json (or a seed a test gives). Login issues bearer tokens; every
// other call checks the Authorization header against them. Writes change the stored data. It is
// reached through the device's network: not at all while the device has none, and its stored
// files (profile pictures) at their addresses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;
using Newtonsoft.Json.Linq;

namespace IO.Swagger
{
    public class Backend
    {
        /// <summary>The largest profile picture (base64 characters) the server takes.</summary>
        public const int MaxPictureLength = 2_000_000;
        const string DateFormat = "yyyy-MM-ddTHH:mm:ss";
        /// <summary>
        /// Every call waits this fixed time after the network check, whatever its size, in place of
        /// a real round trip.
        /// </summary>
        static readonly TimeSpan NetworkDelay = TimeSpan.FromMilliseconds(30);

        static readonly object gate = new object();
        static Backend current;

        readonly JObject db;
        readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        readonly List<string> mails = new List<string>();

        /// <summary>
        /// Addresses of stored pictures are answered from memory by this callback through the
        /// device's network rather than by an HTTP file server; the callback reads Current each
        /// time it runs, so after a reload it serves the new data.
        /// </summary>
        static Backend() => Xamarin.Essentials.Network.Serve(uri => Current.StoredFile(uri));

        Backend(string seed)
        {
            db = JObject.Parse(seed);
            // Seed objects carry an age in days instead of dates: ageDays 3 becomes a Created_Date
            // and Updated_Date three days before the load time, so seeded data has the same age
            // whenever the server starts.
            foreach (var dated in db.Descendants().OfType<JObject>().Where(o => o["ageDays"] != null).ToList())
            {
                var date = Stamp(DateTime.UtcNow.AddDays(-(double)dated["ageDays"]));
                dated["Created_Date"] = date;
                dated["Updated_Date"] = date;
                dated.Remove("ageDays");
            }
        }

        /// <summary>The server now running; started from seed.json at first use.</summary>
        public static Backend Current
        {
            get
            {
                lock (gate)
                {
                    if (current == null)
                        using (var seed = new StreamReader(typeof(Backend).Assembly.GetManifestResourceStream("IO.Swagger.seed.json")))
                            current = new Backend(seed.ReadToEnd());
                    return current;
                }
            }
        }

        /// <summary>Starts the server again from a seed (null: seed.json).</summary>
        public static void Load(string seedJson)
        {
            // All stored data lives only in this object: replacing or dropping it loses every
            // write, and after null the next read of Current loads seed.json again.
            lock (gate)
                current = seedJson == null ? null : new Backend(seedJson);
        }

        /// <summary>The stored data, as the server holds it.</summary>
        public JObject Data => db;

        /// <summary>The mails the server sent (forgot password).</summary>
        public IList<string> Mails { get { lock (this) return mails.ToList(); } }

        /// <summary>The server forgets every token it issued.</summary>
        public void ForgetTokens() { lock (this) tokens.Clear(); }

        internal static Task<ResponseModel> Call(bool authenticated, Func<Backend, JObject, JToken> work)
        {
            var backend = Current;
            return Task.Run(async () =>
            {
                // As the generated client fails when it cannot reach the server.
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
                    throw new ApiException(0, "Error calling the server: the network is unreachable.");
                // The round trip to the server takes a moment.
                await Task.Delay(NetworkDelay);
                JObject user = null;
                lock (backend)
                {
                    if (authenticated)
                    {
                        // The bearer token is read from the client's shared Configuration rather
                        // than from a request, since no request is sent; it is accepted only if
                        // this server issued it since its last Load or ForgetTokens.
                        Configuration.Default.DefaultHeader.TryGetValue("Authorization", out var header);
                        var token = header != null && header.StartsWith("Bearer ") ? header.Substring(7) : null;
                        if (token == null || !backend.tokens.TryGetValue(token, out var userId))
                            user = null;
                        else
                            user = backend.Find("users", "UID_User", userId);
                    }
                    if (!authenticated || user != null)
                    {
                        try
                        {
                            return new ResponseModel { Data = work(backend, user), IsSuccess = true };
                        }
                        catch (Refused e)
                        {
                            return new ResponseModel { IsSuccess = false, Error = new ErrorModel { Error = e.Code, ErrorDescription = e.Message } };
                        }
                    }
                }
                // On a 401 the server calls into the client's ApiClient itself before throwing,
                // which a remote server cannot do; this is reached when authentication is needed
                // and no user matched the token.
                Configuration.Default.ApiClient.TokenExpired();
                throw new ApiException(401, "Unauthorized");
            });
        }

        class Refused : Exception
        {
            public Refused(string code, string description) : base(description) { Code = code; }
            public string Code { get; }
        }

        static string Stamp(DateTime utc) => utc.ToString(DateFormat);
        static string Now => Stamp(DateTime.UtcNow);
        static JObject Message(string text) => new JObject { ["Message"] = text };

        IEnumerable<JObject> Table(string name) => ((JArray)db[name] ?? (JArray)(db[name] = new JArray())).Cast<JObject>();

        JObject Find(string table, string key, string value) =>
            Table(table).FirstOrDefault(o => string.Equals((string)o[key], value, StringComparison.OrdinalIgnoreCase));

        JObject UserView(JObject user)
        {
            var view = (JObject)user.DeepClone();
            view.Remove("password");
            view.Remove("pushTokens");
            return view;
        }

        JToken SignIn(JObject user)
        {
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = (string)user["UID_User"];
            return new JObject { ["token"] = token, ["refreshToken"] = Guid.NewGuid().ToString("N"), ["user"] = UserView(user) };
        }

        internal JToken Login(string email, string password)
        {
            var user = Find("users", "Email_User", email);
            if (user == null || (string)user["password"] != password)
                throw new Refused("invalid_grant", "The email or password is incorrect.");
            return SignIn(user);
        }

        internal JToken SsoLogin(string email)
        {
            var user = Find("users", "Email_User", email);
            if (user == null)
                throw new Refused("invalid_user", "No account is linked to this Microsoft user.");
            return SignIn(user);
        }

        internal JToken ForgotPassword(string email)
        {
            var user = Find("users", "Email_User", email);
            if (user == null)
                throw new Refused("not_found", "No account uses this email.");
            var password = Guid.NewGuid().ToString("N").Substring(0, 10);
            user["password"] = password;
            user["isTempPassword"] = true;
            mails.Add(email + ": your temporary password is " + password);
            return Message("A temporary password has been sent to your email.");
        }

        internal JToken UpdatePassword(JObject user, string currentPassword, string newPassword)
        {
            if ((string)user["password"] != currentPassword)
                throw new Refused("invalid_password", "The current password is incorrect.");
            user["password"] = newPassword;
            user["isTempPassword"] = false;
            return Message("Your password has been changed.");
        }

        internal JToken NotifyMe(JObject user, bool notify)
        {
            user["isNotifyMe"] = notify;
            return Message(notify ? "Notifications are on." : "Notifications are off.");
        }

        internal JToken PostPicture(JObject user, string image)
        {
            if (image == null || image.Length > MaxPictureLength)
                throw new Refused("Payload Too Large", "The picture is larger than the server takes.");
            var pictures = (JObject)(db["pictures"] ?? (db["pictures"] = new JObject()));
            // The address is built from the client's configured BasePath, so it matches the
            // addresses the static constructor's callback is asked for; the number counts all
            // stored pictures, so with two already stored the next one ends in -3.jpg.
            var path = $"{Configuration.Default.BasePath}/files/profile/{user["UID_User"]}-{pictures.Count + 1}.jpg";
            pictures[path] = image;
            user["Profile_Image"] = path;
            return Message("Your profile picture has been saved.");
        }

        /// <summary>The stored file at this address, or null.</summary>
        Stream StoredFile(Uri uri)
        {
            lock (this)
            {
                var image = (string)db["pictures"]?[uri.ToString()];
                // A data-URI prefix up to the first comma is dropped before decoding; with no
                // comma, IndexOf gives -1 and the whole string is decoded.
                return image == null ? null : new MemoryStream(Convert.FromBase64String(image.Substring(image.IndexOf(',') + 1)));
            }
        }

        internal JToken GetPicture(JObject user)
        {
            if (string.IsNullOrEmpty((string)user["Profile_Image"]))
                throw new Refused("not_found", "There is no profile picture.");
            return new JObject { ["Path"] = user["Profile_Image"] };
        }

        internal JToken RemovePicture(JObject user)
        {
            if (string.IsNullOrEmpty((string)user["Profile_Image"]))
                throw new Refused("not_found", "There is no profile picture.");
            user["Profile_Image"] = null;
            return Message("Your profile picture has been removed.");
        }

        IEnumerable<string> UsersOf(string instanceId) =>
            (db["instanceUsers"]?[instanceId] as JArray)?.Select(u => (string)u) ?? Enumerable.Empty<string>();

        IEnumerable<JObject> Instances() =>
            Table("customers").SelectMany(c => ((JArray)c["Instances"]).Cast<JObject>());

        JObject Expand(JObject alert)
        {
            var view = (JObject)alert.DeepClone();
            view["Rule"] = Find("rules", "UID_Rule", (string)alert["UID_Rule"])?.DeepClone();
            var instance = (JObject)Instances().First(i => (string)i["UID_Instance"] == (string)alert["UID_Instance"]).DeepClone();
            var customer = (JObject)Find("customers", "UID_Customer", (string)instance["UID_Customer"]).DeepClone();
            customer.Remove("Instances");
            instance["Customer"] = customer;
            view["Instance"] = instance;
            var assignee = Find("users", "UID_User", (string)alert["Assigned_To"]);
            view["User"] = assignee == null ? null : UserView(assignee);
            view["AlertComments"] = new JArray(Table("comments")
                .Where(c => (string)c["UID_Alert"] == (string)alert["UID_Alert"])
                .Select(c =>
                {
                    var comment = (JObject)c.DeepClone();
                    var author = Find("users", "UID_User", (string)c["UID_User"]);
                    comment["User"] = author == null ? null : UserView(author);
                    return comment;
                }));
            return view;
        }

        internal JToken GetAlerts(JObject user, string type, string id, int? lastDays)
        {
            IEnumerable<string> instances;
            if (type == "customer")
                instances = Instances().Where(i => (string)i["UID_Customer"] == id).Select(i => (string)i["UID_Instance"]);
            else if (type == "perspective")
                instances = Table("perspectives").Where(p => (string)p["UID_Perspective"] == id)
                    .SelectMany(p => ((JArray)p["PerspectiveFilters"]).Select(f => (string)f["UID_Instance"]));
            else
                instances = Instances().Select(i => (string)i["UID_Instance"]).Where(i => UsersOf(i).Contains(id));
            var set = new HashSet<string>(instances);
            var since = lastDays.HasValue ? Stamp(DateTime.UtcNow.AddDays(-lastDays.Value)) : null;
            return new JObject
            {
                ["task"] = new JArray(Table("alerts")
                    .Where(a => set.Contains((string)a["UID_Instance"]) && (since == null || string.CompareOrdinal((string)a["Created_Date"], since) >= 0))
                    .Select(a => Expand(a)))
            };
        }

        internal JToken GetAlertDetails(string alertId)
        {
            var alert = Find("alerts", "UID_Alert", alertId);
            if (alert == null)
                throw new Refused("not_found", "The alert does not exist.");
            return new JObject { ["task"] = Expand(alert) };
        }

        internal JToken GetUserList(string instanceId) =>
            new JObject { ["userList"] = new JArray(UsersOf(instanceId).Select(u => Find("users", "UID_User", u)).Where(u => u != null).Select(UserView)) };

        internal JToken Assign(string alertId, string userId)
        {
            var alert = Find("alerts", "UID_Alert", alertId);
            if (alert == null)
                throw new Refused("not_found", "The alert does not exist.");
            if (userId != null && !UsersOf((string)alert["UID_Instance"]).Contains(userId))
                throw new Refused("forbidden", "This user may not be assigned to the alert.");
            alert["Assigned_To"] = userId;
            alert["Status"] = userId == null ? 0 : 1;
            alert["Updated_Date"] = Now;
            return Message(userId == null ? "The alert has been unassigned." : "The alert has been assigned.");
        }

        internal JToken PostComment(JObject user, string alertId, string text)
        {
            if (Find("alerts", "UID_Alert", alertId) == null)
                throw new Refused("not_found", "The alert does not exist.");
            ((JArray)db["comments"]).Add(new JObject
            {
                ["UID_AlertComment"] = Guid.NewGuid().ToString(),
                ["UID_Alert"] = alertId,
                ["UID_User"] = user["UID_User"],
                ["Comment_Data"] = text,
                ["Created_Date"] = Now,
                ["Updated_Date"] = Now,
                ["isEdited"] = false
            });
            return Message("Your comment has been added.");
        }

        /// <summary>Edits the user's own comment, or deletes it when the text is null.</summary>
        internal JToken UpdateComment(JObject user, string commentId, string text)
        {
            var comment = Find("comments", "UID_AlertComment", commentId);
            if (comment == null || (string)comment["UID_User"] != (string)user["UID_User"])
                throw new Refused("forbidden", "Only your own comments can be changed.");
            if (text == null)
            {
                comment.Remove();
                return Message("Your comment has been deleted.");
            }
            comment["Comment_Data"] = text;
            comment["isEdited"] = true;
            comment["Updated_Date"] = Now;
            return Message("Your comment has been updated.");
        }

        /// <summary>The customers with their instances; given a perspective, only the instances in it.</summary>
        internal JToken GetCustomers(string perspectiveId)
        {
            var selected = new HashSet<string>(Table("perspectives").Where(p => (string)p["UID_Perspective"] == perspectiveId)
                .SelectMany(p => ((JArray)p["PerspectiveFilters"]).Select(f => (string)f["UID_Instance"])));
            var customers = new JArray();
            foreach (var c in Table("customers"))
            {
                var customer = (JObject)c.DeepClone();
                if (perspectiveId != null)
                    customer["Instances"] = new JArray(((JArray)customer["Instances"]).Where(i => selected.Contains((string)i["UID_Instance"])));
                customers.Add(customer);
            }
            return new JObject { ["Customer"] = customers };
        }

        internal JToken GetNotifications(JObject user, string date)
        {
            var since = DateTime.TryParse(date, out var d) ? Stamp(d.ToUniversalTime()) : "";
            return new JObject
            {
                ["notificationList"] = new JArray(Table("notifications")
                    .Where(n => (string)n["UID_User"] == (string)user["UID_User"] && !(bool)n["isDeleted"]
                        && string.CompareOrdinal((string)n["Created_Date"], since) >= 0)
                    .Select(n => n.DeepClone()))
            };
        }

        /// <summary>Deletes one of the user's notifications, or all of them when the id is null.</summary>
        internal JToken DeleteNotifications(JObject user, string notificationId)
        {
            var mine = Table("notifications").Where(n => (string)n["UID_User"] == (string)user["UID_User"]
                && (notificationId == null || (string)n["UID_Notification"] == notificationId)).ToList();
            if (notificationId != null && !mine.Any())
                throw new Refused("not_found", "The notification does not exist.");
            foreach (var n in mine)
                n["isDeleted"] = true;
            return Message(notificationId == null ? "All notifications have been deleted." : "The notification has been deleted.");
        }

        internal JToken GetPerspectives(JObject user) =>
            new JObject { ["Perspective"] = new JArray(Table("perspectives").Where(p => (string)p["UID_User"] == (string)user["UID_User"]).Select(p => p.DeepClone())) };

        /// <summary>Creates the user's perspective, or replaces the one with this id.</summary>
        internal JToken SavePerspective(JObject user, string id, PerspectiveParamsCustomPerspective custom)
        {
            if (string.IsNullOrWhiteSpace(custom?.Name) || custom.PerspectiveData == null || !custom.PerspectiveData.Any())
                throw new Refused("invalid_perspective", "A perspective needs a name and at least one instance.");
            var perspective = id == null ? null : Table("perspectives").FirstOrDefault(p => (string)p["UID_Perspective"] == id && (string)p["UID_User"] == (string)user["UID_User"]);
            if (id != null && perspective == null)
                throw new Refused("not_found", "The perspective does not exist.");
            if (perspective == null)
            {
                perspective = new JObject { ["UID_Perspective"] = Guid.NewGuid().ToString(), ["UID_User"] = user["UID_User"], ["Created_Date"] = Now };
                ((JArray)db["perspectives"]).Add(perspective);
            }
            perspective["Name_Perspective"] = custom.Name;
            perspective["Type_Perspective"] = "customer";
            perspective["Updated_Date"] = Now;
            perspective["PerspectiveFilters"] = new JArray(custom.PerspectiveData.SelectMany(d => d.InstanceId.Select(i => new JObject
            {
                ["UID_PerspectiveFilter"] = Guid.NewGuid().ToString(),
                ["UID_Perspective"] = perspective["UID_Perspective"],
                ["UID_Customer"] = d.Id,
                ["UID_Instance"] = i
            })));
            return id == null
                ? new JObject { ["Perspective"] = new JObject { ["success"] = "The perspective has been created." } }
                : Message("The perspective has been updated.");
        }

        internal JToken DeletePerspective(JObject user, string perspectiveId)
        {
            var perspective = Table("perspectives").FirstOrDefault(p => (string)p["UID_Perspective"] == perspectiveId && (string)p["UID_User"] == (string)user["UID_User"]);
            if (perspective == null)
                throw new Refused("not_found", "The perspective does not exist.");
            perspective.Remove();
            return new JObject { ["isPerspectiveDeleted"] = true };
        }

        internal JToken PushToken(JObject user, string token, bool add)
        {
            var list = (JArray)(user["pushTokens"] ?? (user["pushTokens"] = new JArray()));
            foreach (var same in list.Where(t => (string)t == token).ToList())
                same.Remove();
            if (add)
                list.Add(token);
            return Message(add ? "The device is registered for notifications." : "The device is no longer registered.");
        }
    }
}
