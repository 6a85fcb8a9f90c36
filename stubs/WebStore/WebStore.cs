// Stand-in for the vendor's web store, a small HTTP server on localhost. It serves a folder (the catalogue
// appstore.json, installers, icons) and answers:
//   GET  maintenance?codes[]=...  the maintenance end dates of those licence codes, from maintenance.json in the folder
//   POST support                  a support e-mail (form fields Email, Product, Message): success, or what is missing
//   POST register                 a free tool registration (JSON): recorded, answered with what it named
//   POST trial                    a trial request: the licence server's part, which always refuses
// Answers are JSON {success, message} or {success, error}. Nothing is sold here: the store answers unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebStore
{
    public class WebStore : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        public WebStore(string baseUrl, string folder)
        {
            _folder = folder;
            _listener.Prefixes.Add(baseUrl.TrimEnd('/') + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>The free tool registrations received, as JSON.</summary>
        public List<string> Registrations { get; } = new List<string>();

        /// <summary>The support e-mails received, as their form fields.</summary>
        public List<Dictionary<string, string>> SupportRequests { get; } = new List<Dictionary<string, string>>();

        public static void Main(string[] args)
        {
            var baseUrl = args.Length > 0 ? args[0] : "http://localhost:8717/";
            using (new WebStore(baseUrl, args.Length > 1 ? args[1] : Directory.GetCurrentDirectory()))
            {
                Console.WriteLine("Web store stand-in at " + baseUrl + "; Ctrl+C ends it.");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Send(context, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath.TrimStart('/'));
            if (request.HttpMethod == "POST")
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                switch (path)
                {
                    case "support": SendJson(context, Support(body)); return;
                    case "register": SendJson(context, Register(body)); return;
                    case "trial": SendJson(context, new { success = 0, error = "The licence server refused the trial request." }); return;
                }
            }
            else if (path == "maintenance")
            {
                var codes = request.QueryString.GetValues("codes[]") ?? new string[0];
                var dates = JArray.Parse(File.ReadAllText(Path.Combine(_folder, "maintenance.json")));
                SendJson(context, dates.Where(d => codes.Contains((string)d["Code"])));
                return;
            }
            else
            {
                var file = Path.Combine(_folder, path);
                if (File.Exists(file))
                {
                    Send(context, 200, MimeMapping.GetMimeMapping(file), File.ReadAllBytes(file));
                    return;
                }
            }
            Send(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found: " + path));
        }

        private object Support(string body)
        {
            var fields = body.Split('&').Select(f => f.Split(new[] { '=' }, 2)).Where(f => f.Length == 2)
                .ToDictionary(f => f[0], f => Uri.UnescapeDataString(f[1]));
            var missing = new[] { "Email", "Message" }.FirstOrDefault(f => !fields.ContainsKey(f) || fields[f].Length == 0);
            if (missing != null)
                return new { success = 0, error = missing + " is missing." };
            lock (SupportRequests) SupportRequests.Add(fields);
            fields.TryGetValue("Product", out var product);
            return new { success = 1, message = $"Thank you, {fields["Email"]}. Your message about {product} was received." };
        }

        private object Register(string body)
        {
            var registration = JObject.Parse(body);
            lock (Registrations) Registrations.Add(body);
            File.AppendAllText(Path.Combine(_folder, "registrations.log"), registration.ToString(Formatting.None) + Environment.NewLine);
            var apps = registration["AppShortNames"]?.Values<string>().ToList() ?? new List<string>();
            return new { success = 1, message = $"{registration["License"]?["ProductName"]} is registered for {registration["ClientInfo"]?["ComputerID"]} with {string.Join(", ", apps)}." };
        }

        private static void SendJson(HttpListenerContext context, object answer)
        {
            Send(context, 200, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)));
        }

        private static void Send(HttpListenerContext context, int status, string contentType, byte[] content)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
