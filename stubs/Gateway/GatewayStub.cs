// Stand-in for the medical-insurance gateway that BWSginService forwards to, which can't be had
// here. It listens on 127.0.0.1 only and answers each POST from what it received: an upload
// (input.fsUploadIn) is stored, a download (input.fsDownloadIn) answers a zip of a stored file,
// and any other body is echoed back with the request's headers.
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Gateway
{
    public class GatewayStub
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string store;

        public GatewayStub(int port, string store)
        {
            this.store = store;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            GatewayStub gateway = new GatewayStub(int.Parse(args[0]), args[1]);
            gateway.Start();
            Console.WriteLine("Gateway stand-in on 127.0.0.1:" + args[0] + ", store " + Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext());
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JToken input = JObject.Parse(body)["input"];
                JToken upload = input?["fsUploadIn"];
                JToken download = input?["fsDownloadIn"];
                if (upload != null && upload.Type != JTokenType.Null)
                {
                    string number = "fsi/plc/" + Guid.NewGuid().ToString("N");
                    string path = Path.Combine(store, number);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, Convert.FromBase64String((string)upload["in"]));
                    Write(response, 200, new JObject(new JProperty("infcode", 0),
                        new JProperty("output", new JObject(new JProperty("file_qury_no", number), new JProperty("filename", upload["filename"])))));
                }
                else if (download != null && download.Type != JTokenType.Null)
                {
                    string path = Path.Combine(store, (string)download["file_qury_no"]);
                    if (!File.Exists(path))
                    {
                        Write(response, 404, new JObject(new JProperty("infcode", -1), new JProperty("err_msg", "file_qury_no not found: " + download["file_qury_no"])));
                        return;
                    }
                    string filename = (string)download["filename"];
                    MemoryStream zip = new MemoryStream();
                    using (ZipOutputStream zipStream = new ZipOutputStream(zip))
                    {
                        zipStream.PutNextEntry(new ZipEntry(filename.EndsWith(".zip") ? filename.Substring(0, filename.Length - 4) : filename));
                        byte[] content = File.ReadAllBytes(path);
                        zipStream.Write(content, 0, content.Length);
                    }
                    Write(response, 200, zip.ToArray(), "application/zip");
                }
                else
                {
                    JObject headers = new JObject();
                    foreach (string name in context.Request.Headers.AllKeys)
                    {
                        headers[name] = context.Request.Headers[name];
                    }
                    Write(response, 200, new JObject(new JProperty("infcode", 0), new JProperty("output", input), new JProperty("headers", headers)));
                }
            }
            catch (Exception ex)
            {
                Write(response, 500, new JObject(new JProperty("infcode", -1), new JProperty("err_msg", ex.Message)));
            }
        }

        private static void Write(HttpListenerResponse response, int status, JObject json)
        {
            Write(response, status, Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None)), "application/json;charset=utf-8");
        }

        private static void Write(HttpListenerResponse response, int status, byte[] content, string contentType)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = content.Length;
            using (Stream output = response.OutputStream)
            {
                output.Write(content, 0, content.Length);
            }
        }
    }
}
