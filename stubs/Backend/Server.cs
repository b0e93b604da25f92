// Stand-in for the scanner's server: answers the POSTs that the scripts send, on HttpListener at
// 127.0.0.1, computing each answer from the data file (apps with their settings, tickets and
// orders) and the scans it records in memory. Run as `Backend.exe PORT [DATAFILE]`.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public class Server : IDisposable
    {
        class Scan
        {
            public string AppID;
            public DateTime at;
            public JObject stat;
        }

        readonly HttpListener listener = new HttpListener();
        readonly string dataFile;
        readonly JArray apps;
        readonly List<Scan> scans = new List<Scan>();
        readonly HashSet<string> admitted = new HashSet<string>();
        volatile bool available = true;

        public Server(int port, string dataFile)
        {
            this.dataFile = dataFile;
            apps = Load();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Backend.exe PORT [DATAFILE]");
                Environment.Exit(2);
            }
            string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            using (new Server(int.Parse(args[0]), file))
            {
                Console.WriteLine("scanner server stand-in on http://127.0.0.1:" + args[0] + "/ with " + file);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        JArray Load()
        {
            return (JArray)JObject.Parse(File.ReadAllText(dataFile))["apps"];
        }

        void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                int status = 200;
                string body;
                try
                {
                    string request = new StreamReader(context.Request.InputStream).ReadToEnd();
                    lock (apps)
                        body = Answer(context.Request.Url.AbsolutePath, Form(request));
                    if (body == null)
                    {
                        status = 404;
                        body = "not found";
                    }
                }
                catch (Exception e)
                {
                    status = 400;
                    body = e.Message;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static Dictionary<string, string> Form(string body)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Replace('+', ' ').Split(new[] { '=' }, 2);
                form[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            }
            return form;
        }

        /// <summary>The answer's body, or null for a 404 (an unknown app, path or value).</summary>
        string Answer(string path, Dictionary<string, string> form)
        {
            string appId, fieldId, value, returnValue;
            form.TryGetValue("AppID", out appId);
            form.TryGetValue("FieldID", out fieldId);
            form.TryGetValue("Value", out value);
            JObject app = apps.Children<JObject>().FirstOrDefault(a => (string)a["AppID"] == appId);
            if (app == null)
                return null;
            JObject[] tickets = app["tickets"].Children<JObject>().ToArray();
            JObject[] matching = tickets.Where(t => fieldId != null && (string)t[fieldId] == value).ToArray();
            switch (path)
            {
                case "/api/scanner":
                    JObject settings = (JObject)app.DeepClone();
                    foreach (string name in new[] { "AppID", "tickets", "orders" })
                        settings.Remove(name);
                    return settings.ToString(Formatting.None);
                case "/api/scanner/data":
                    return Json(new { codes = Codes(app).Select(c => new { code = c }) });
                case "/api/scanner/track":
                    return Track(app, form["barcode"]);
                case "/api/scanner/stats":
                    return Json(new
                    {
                        today = DateTime.Now.ToString("yyyy-MM-dd"),
                        stats = scans.Where(s => s.AppID == appId && s.at.Date == DateTime.Today).Select(s => s.stat)
                    });
                case "/api/scanner/odata/schedule":
                    available = false;
                    Task.Run(() => Reload());
                    return Json(new { scheduled = true });
                case "/api/scanner/odata/status":
                    return Json(new { available });
                case "/api/scanner/fields":
                    return Json(new { fields = Fields(app, false) });
                case "/api/scanner/field-data":
                    if (!Fields(app, false).Contains(fieldId))
                        return null;
                    return Json(new { data = tickets.Select(t => (string)t[fieldId]).Distinct().Select((v, i) => new { index = i, value = v }) });
                case "/api/scanner/field-map":
                    string map = Fields(app, false).FirstOrDefault(f => tickets.Any(t => (string)t[f] == form["RawValue"]));
                    return map == null ? null : Json(new { FieldID = map });
                case "/api/scanner/order":
                    if (!form.TryGetValue("ReturnValue", out returnValue))
                        returnValue = fieldId;
                    return matching.Length == 0 ? null : Json(new { codes = matching.Select(t => (string)t[returnValue]).Distinct().Select(c => new { code = c }) });
                case "/api/scanner/order/complete":
                    if (matching.Length == 0)
                        return null;
                    string number = (string)matching[0]["ORDERNUMBER"];
                    return Json(new
                    {
                        order = app["orders"].FirstOrDefault(o => (string)o["ORDERNUMBER"] == number),
                        tickets = tickets.Where(t => (string)t["ORDERNUMBER"] == number)
                    });
                case "/api/scanner/validate":
                    return tickets.Any(t => (string)t[form["key"]] == form["index"]) ? "true" : "false";
            }
            return null;
        }

        static string Json(object answer)
        {
            return JsonConvert.SerializeObject(answer);
        }

        /// <summary>The ids of the app's fields in order; with activeOnly, those whose active is "true".</summary>
        static string[] Fields(JObject app, bool activeOnly)
        {
            return app["fields"].Where(f => !activeOnly || (string)f["active"] == "true").Select(f => (string)f["id"]).ToArray();
        }

        static IEnumerable<string> Codes(JObject app)
        {
            string[] active = Fields(app, true);
            return app["tickets"].SelectMany(t => active.Select(f => (string)t[f]));
        }

        /// <summary>Records the scan; valid when the part before "~" is a code of a ticket not admitted before.</summary>
        string Track(JObject app, string barcode)
        {
            string code = barcode.Split('~')[0];
            string[] active = Fields(app, true);
            JToken ticket = app["tickets"].FirstOrDefault(t => active.Any(f => (string)t[f] == code));
            bool valid = ticket != null && admitted.Add(app["AppID"] + "/" + ticket["ID"]);
            DateTime now = DateTime.Now;
            scans.Add(new Scan
            {
                AppID = (string)app["AppID"],
                at = now,
                stat = JObject.FromObject(new
                {
                    created = (int)new DateTimeOffset(now).ToUnixTimeSeconds(),
                    type = "scan",
                    valid,
                    value = barcode,
                    date = now.ToString("yyyy-MM-dd HH:mm:ss")
                })
            });
            return Json(new { valid = valid ? "true" : "false" });
        }

        /// <summary>Reloads every app's tickets and orders from the data file; status is available after.</summary>
        void Reload()
        {
            JArray fresh = Load();
            lock (apps)
                foreach (JObject app in apps.Children<JObject>())
                {
                    JToken source = fresh.FirstOrDefault(a => (string)a["AppID"] == (string)app["AppID"]);
                    if (source != null)
                    {
                        app["tickets"] = source["tickets"];
                        app["orders"] = source["orders"];
                    }
                }
            available = true;
        }
    }
}
