// Stand-in for the fortune web service that FortuneReqSender calls; the real service can't be had
// here. create.json stores a reading made from its query under a new id, exec.json runs it.
namespace FortuneServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;

    public class Server : IDisposable
    {
        static readonly string[] Flags = { "animal", "bakuretsu", "color", "enneagram", "fortune2010", "omikuzi", "pi", "taroto2011", "占い", "pinball" };
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public readonly List<Dictionary<string, object>> Readings = new List<Dictionary<string, object>>();
        readonly HttpListener listener = new HttpListener();

        // Default port: the one in src/reqconfig.txt.
        static void Main(string[] args)
        {
            using (new Server(args.Length > 0 ? int.Parse(args[0]) : 8080))
            {
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public Server(int port)
        {
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("listening on port " + port);
            Task.Run(() => { while (true) Handle(listener.GetContext()); });
        }

        void Handle(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            Dictionary<string, object> reading = null;
            lock (Readings)
            {
                uint?[] numbers = new[] { "year", "month", "date" }.Select(field => uint.TryParse(query[field], out uint number) ? number : (uint?)null).ToArray();
                if (context.Request.Url.AbsolutePath == "/create.json" && !numbers.Contains(null))
                {
                    // The client reads fortune2010 as fotune2010 and 占い as uranai.
                    reading = new Dictionary<string, object>
                    {
                        ["family_name"] = query["family_name"], ["name"] = query["name"],
                        ["year"] = numbers[0], ["month"] = numbers[1], ["date"] = numbers[2], ["extra"] = query["extra"],
                        ["queries"] = Flags.ToDictionary(flag => flag == "fortune2010" ? "fotune2010" : flag == "占い" ? "uranai" : flag,
                            flag => uint.TryParse(query[flag], out uint number) ? number : 0),
                        ["id"] = (uint)Readings.Count + 1, ["update_time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["executed"] = false,
                    };
                    Readings.Add(reading);
                }
                else if (context.Request.Url.AbsolutePath == "/exec.json" && uint.TryParse(query["id"], out uint id) && id >= 1 && id <= Readings.Count)
                {
                    reading = Readings[(int)id - 1];
                    reading["executed"] = true;
                }
            }
            string body = reading == null ? "" : JsonSerializer.Serialize(new { status = "ok", data = reading }, Json);
            Console.WriteLine(context.Request.Url.AbsolutePath + " " + (reading == null ? "refused " + context.Request.Url.Query : body));
            context.Response.StatusCode = reading == null ? 400 : 200;
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
