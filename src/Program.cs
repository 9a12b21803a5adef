/*
 * Sends two HTTP GET requests to a web service whose base URL comes from a local config file. Main
 * reads reqconfig.txt, builds a create.json query from four command-line arguments, and turns the
 * JSON reply into a ServiceResult with DataContractJsonSerializer. The id from that reply is then
 * passed to exec.json, so the create call must finish first. The second reply's body is never
 * read.
 */
namespace FortuneReqSender
{
    using System;
    using System.IO;
    using System.Text;
    using System.Net;
    using System.Runtime.Serialization.Json;
    using System.Runtime.Serialization;
    using System.Collections;
    using System.Diagnostics;

    class Program
    {
        static void Main(string[] args)
        {
            // Four arguments are needed, used in order as family name, name, year and month; with
            // fewer it prints a message and exits before touching the config file.
            if (args.Length < 4)
            {
                Console.WriteLine("write arguments");
                return;
            }

            string requestUrl = "";
            // This "0" stays in use when the config has no Client line.
            string clientNumber = "0";
            string requestPath = "";
            string confContent = "";

            ArrayList confLines = new ArrayList();

            WebRequest req;
            WebResponse res;
            ServiceResult resultService;

            // 設定ファイル読み込み
            using (var reader = new StreamReader("reqconfig.txt", Encoding.GetEncoding("UTF-8")))
            {
                // All lines are collected first; a missing reqconfig.txt makes the StreamReader
                // constructor throw.
                while ((confContent = reader.ReadLine()) != null)
                {
                    confLines.Add(confContent);
                }
            }

            for (int i = 0; i < confLines.Count; i++)
            {
                string confValue = confLines[i].ToString();

                if (confValue.StartsWith("URL"))
                {
                    requestUrl = confValue.Substring(confValue.IndexOf(":") + 1).Trim();
                    Console.WriteLine("URL Setting:" + requestUrl);
                }
                if (confValue.StartsWith("Client"))
                {
                    clientNumber = confValue.Substring(confValue.IndexOf(":") + 1).Trim();
                    Console.WriteLine("Client Setting:" + clientNumber);
                }
            }

            // create.json 占い結果作成
            requestPath = "create.json?family_name=" + args[0] + "&name=" + args[1] + "&year=" + args[2] + "&month=" + args[3] + "&date=" +
                clientNumber + "&extra=&animal=0&bakuretsu=0&color=0&enneagram=0&fortune2010=0&omikuzi=0&pi=0&taroto2011=0&占い=0&pinball=1";

            // The path is appended directly, so the configured URL must already end where
            // "create.json" can follow, such as with a slash.
            req = WebRequest.Create(requestUrl + requestPath);
            res = req.GetResponse();
            using (res)
            {
                using (Stream resStream = res.GetResponseStream())
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ServiceResult));
                    // JSON keys must match the member names exactly; keys that are absent leave
                    // their members at default values, so data stays null if the reply has no data
                    // object.
                    resultService = (ServiceResult)serializer.ReadObject(resStream);
                }
            }

            Debug.WriteLine("status: " + resultService.status);
            Debug.WriteLine("id: " + resultService.data.id);

            // The id returned by create ties the exec call to that result.
            requestPath = "exec.json?id=" + resultService.data.id;

            req = WebRequest.Create(requestUrl + requestPath);
            res = req.GetResponse();
            // GetResponse throws a WebException for error statuses.
            res.Close();
        }
    }

    /// <summary>
    /// Mirrors the reply: a status string plus data echoing the request fields.
    /// </summary>
    [DataContract]
    public class ServiceResult
    {
        [DataMember]
        public string status { get; set; }
        [DataMember]
        public ReqData data { get; set; }

        [DataContract]
        public class ReqData
        {
            [DataMember]
            public string family_name { get; set; }
            [DataMember]
            public string name { get; set; }
            [DataMember]
            public uint year { get; set; }
            [DataMember]
            public uint month { get; set; }
            [DataMember]
            public uint date { get; set; }
            [DataMember]
            public string extra { get; set; }
            [DataMember]
            public Queries queries { get; set; }
            [DataMember]
            public uint id { get; set; }
            [DataMember]
            public string update_time { get; set; }

            /// <summary>
            /// Holds the per-item numbers echoed back in data.
            /// </summary>
            [DataContract]
            public class Queries
            {
                [DataMember]
                public uint animal { get; set; }
                [DataMember]
                public uint bakuretsu { get; set; }
                [DataMember]
                public uint color { get; set; }
                [DataMember]
                public uint enneagram { get; set; }
                [DataMember]
                public uint fotune2010 { get; set; }
                [DataMember]
                public uint omikuzi { get; set; }
                [DataMember]
                public uint pi { get; set; }
                [DataMember]
                public uint taroto2011 { get; set; }
                [DataMember]
                public uint uranai { get; set; }
                [DataMember]
                public uint pinball { get; set; }
            }
        }
    }
}
