/*
 * Drives BWSginService end to end against a GatewayStub on port 18902, which the static
 * constructor starts once for the whole class. Most tests build a JsonDateModel with Request, call
 * the static ApiMain directly, and read the gateway's echoed reply through Answer. One test
 * instead starts the service through OnStart and posts to its HTTP listener on port 18901. Files
 * pass through Store, where the stub keeps uploads and where tests plant files for download, and
 * through FileFolder, where the service saves downloaded files. The assembly attribute turns off
 * parallel runs, so tests that share these ports, folders and the static Open_Log setting never
 * overlap.
 */
using Gateway;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using SginService;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;
using static SginService.BWSginService;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SginService.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// The stub listens on the prefix "/", so it answers this path and any other path on the
        /// port.
        /// </summary>
        const string GatewayUrl = "http://127.0.0.1:18902/fsi/api/";
        /// <summary>
        /// This is the same folder the stub is given, so a file_qury_no joined to it is the stored
        /// file's path.
        /// </summary>
        static readonly string Store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gateway-store");
        static readonly string FileFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "file");

        /// <summary>
        /// A static constructor runs once, before the class is first used. The stub's listener
        /// thread is a background thread that is never stopped, so it serves every test in the run.
        /// </summary>
        static ServiceTests()
        {
            new GatewayStub(18902, Store).Start();
        }

        /// <summary>
        /// ServiceBase keeps OnStart and OnStop protected; this subclass exposes them so a test can
        /// start and stop the service as the service control manager would.
        /// </summary>
        class StartedService : BWSginService
        {
            public void StartAsServiceManager() { OnStart(new string[0]); }
            public void StopAsServiceManager() { OnStop(); }
        }

        /// <summary>
        /// Every request carries key "app-key" and secret "app-secret-123"; the log check later
        /// looks for that secret.
        /// </summary>
        static JsonDateModel Request(string action, string body)
        {
            return new JsonDateModel { action = action, Key = "app-key", Secret = "app-secret-123", Url = GatewayUrl, Body = body };
        }

        /// <summary>
        /// Fails the test with the service's errMsg when bResult is false; otherwise parses oResult
        /// as the gateway's JSON text.
        /// </summary>
        static JObject Answer(Result result)
        {
            Assert.True(result.bResult, result.errMsg);
            return JObject.Parse((string)result.oResult);
        }

        /// <summary>
        /// Catches a WebException and retries while i is 0 to 49, sleeping 100 ms each time, which
        /// gives the listener started by OnStart about 5 s to accept connections. A 51st failure is
        /// not caught, so it ends the test.
        /// </summary>
        static string Post(string url, string json)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        return Encoding.UTF8.GetString(client.UploadData(url, Encoding.UTF8.GetBytes(json)));
                    }
                }
                catch (WebException) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        [Fact]
        public void ServiceStartedByOnStartAnswersOverHttp()
        {
            StartedService service = new StartedService();
            service.StartAsServiceManager();
            try
            {
                // An empty action is answered with sErrCode "4001".
                Assert.Equal("4001", (string)JObject.Parse(Post("http://localhost:18901/", "{\"action\":\"\"}"))["sErrCode"]);
                HttpWebRequest invalid = (HttpWebRequest)WebRequest.Create("http://localhost:18901/");
                invalid.Method = "POST";
                invalid.Timeout = 5000;
                // The body is cut off after the colon, so it is not valid JSON.
                byte[] invalidJson = Encoding.UTF8.GetBytes("{\"action\":");
                using (Stream stream = invalid.GetRequestStream())
                {
                    stream.Write(invalidJson, 0, invalidJson.Length);
                }
                // An error status or a closed connection both pass; only a timeout after 5 s
                // fails, which shows the service answers bad JSON instead of leaving the request
                // hanging.
                try
                {
                    invalid.GetResponse().Close();
                }
                catch (WebException ex)
                {
                    Assert.NotEqual(WebExceptionStatus.Timeout, ex.Status);
                }
                // The listener still answers after the bad request, and an unknown action gives
                // "4002".
                Assert.Equal("4002", (string)JObject.Parse(Post("http://localhost:18901/", "{\"action\":\"server/unknown\"}"))["sErrCode"]);
            }
            finally
            {
                // Runs even when an assert fails, so OnStop always follows OnStart.
                service.StopAsServiceManager();
            }
        }

        [Fact]
        public void HandleNoSignForwardsUploadsDownloadsAndHidesSecret()
        {
            // Turns logging on so that the Logs folder read at the end has content.
            BWSginService.Open_Log = "1";
            // The stub echoes input under output, so psn_no comes back unchanged.
            JObject plain = Answer(ApiMain(Request("server/handlenosign", "{\"infno\":\"1101\",\"input\":{\"data\":{\"psn_no\":\"42\"}}}")));
            Assert.Equal("42", (string)plain["output"]["data"]["psn_no"]);

            // Zero, high bytes, CR and LF would change in a text round trip, so equal bytes in the
            // store show the content crossed intact.
            byte[] content = { 0, 1, 2, 250, 255, 10, 13 };
            string local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "upload.bin");
            File.WriteAllBytes(local, content);
            // The body has no "in" field. With IsONFile "1", the service must read fileurl and add
            // the file's base64 as fsUploadIn.in, which the stub decodes and stores under a new
            // file_qury_no.
            JsonDateModel upload = Request("server/handlenosign", "{\"infno\":\"9101\",\"input\":{\"fsUploadIn\":{\"filename\":\"plugin_upload.bin\",\"fixmedins_code\":\"H1\"}}}");
            upload.IsONFile = "1";
            upload.fileurl = local;
            JObject uploaded = Answer(ApiMain(upload));
            Assert.Equal("plugin_upload.bin", (string)uploaded["output"]["filename"]);
            string number = (string)uploaded["output"]["file_qury_no"];
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(Store, number)));

            // The stub zips the stored file under the entry name "upload.bin", with ".zip"
            // stripped. With IsUPFile "1", the service saves and unpacks it into FileFolder and
            // returns its own success text instead of the gateway body.
            JsonDateModel download = Request("server/handlenosign", "{\"infno\":\"9102\",\"input\":{\"fsDownloadIn\":{\"file_qury_no\":\"" + number + "\",\"filename\":\"upload.bin.zip\"}}}");
            download.IsUPFile = "1";
            download.filename = "upload.bin.zip";
            Result saved = ApiMain(download);
            Assert.True(saved.bResult, saved.errMsg);
            Assert.Equal("文件保存成功！", saved.oResult);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(FileFolder, "upload.bin")));

            // Clearing fileurl on the same upload request must fail with the path message checked
            // below.
            upload.fileurl = null;
            Result missing = ApiMain(upload);
            Assert.False(missing.bResult);
            Assert.Equal("异常 若为上传文件方法 文件路径不能为空!", missing.errMsg);

            // Joins the text of every file in Logs. Directory.GetFiles throws if the folder is
            // absent, which makes this depend on Open_Log above. The log must show the "***" mask
            // and never the raw secret.
            string log = string.Concat(Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs")).Select(File.ReadAllText));
            Assert.Contains("***", log);
            Assert.DoesNotContain("app-secret-123", log);
        }

        [Fact]
        public void HandleJiangxiNoSignSendsGivenHeaders()
        {
            // The Headers JSON string is sent as HTTP headers, and the stub echoes the headers it
            // received.
            JsonDateModel request = Request("server/handlejiangxinosign", "{\"input\":{}}");
            request.Headers = "{\"x-tif-paasid\":\"paas-1\"}";
            Assert.Equal("paas-1", (string)Answer(ApiMain(request))["headers"]["x-tif-paasid"]);
        }

        [Fact]
        public void HandleSignSendsSignatureHeaders()
        {
            // The date must match eight digits, T, six digits, Z. The SignedHeaders list must be
            // exactly host, x-hw-id, x-sdk-date and x-stage, so the service adds x-stage "RELEASE"
            // and x-hw-id set to the key.
            JObject headers = (JObject)Answer(ApiMain(Request("server/handlesign", "{\"input\":{}}")))["headers"];
            Assert.Equal("RELEASE", (string)headers["x-stage"]);
            Assert.Equal("app-key", (string)headers["x-hw-id"]);
            Assert.Matches(@"^\d{8}T\d{6}Z$", (string)headers["X-Sdk-Date"]);
            Assert.Matches(@"^SDK-HMAC-SHA256 Access=app-key, SignedHeaders=host;x-hw-id;x-sdk-date;x-stage, Signature=[0-9a-f]{64}$", (string)headers["Authorization"]);
        }

        [Fact]
        public void HandleJiangxiNoSignTestSavesAndUnpacksTheFile()
        {
            // The action has no body in this test, so the file must already sit at this store path
            // for the download to find it. The name of the unpacked file asserted below comes from
            // the service, not from the test.
            string stored = Path.Combine(Store, "fsi", "plc", "fd05525664224c299b4d12f097f425");
            Directory.CreateDirectory(Path.GetDirectoryName(stored));
            File.WriteAllText(stored, "对账明细");
            Result result = ApiMain(new JsonDateModel { action = "server/handlejiangxinosigntest" });
            Assert.True(result.bResult, result.errMsg);
            Assert.Equal("对账明细", File.ReadAllText(Path.Combine(FileFolder, "202110225924319534772761199.txt")));
        }

        [Fact]
        public void ArchiveEntriesInSubfoldersAreUnpacked()
        {
            // ZipDeCompress is reached through the using static of BWSginService. The entry
            // "sub/a.txt" checks that the missing subfolder is created on extraction.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "unpack");
            Directory.CreateDirectory(folder);
            string archive = Path.Combine(folder, "nested.zip");
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(archive)))
            {
                zip.PutNextEntry(new ZipEntry("sub/a.txt"));
                zip.Write(new byte[] { 65 }, 0, 1);
            }
            ZipDeCompress(archive, folder);
            Assert.Equal("A", File.ReadAllText(Path.Combine(folder, "sub", "a.txt")));
        }

        [Fact]
        public void Base64ValuesAreDecodedBeforeForwarding()
        {
            // Base64 is decoded before forwarding in two cases: first a single string value inside
            // the body, then the whole body encoded. Both must reach the stub as plain text.
            string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes("系统管理员"));
            JsonDateModel request = Request("server/handlenosign", "{\"input\":{\"opter_name\":\"" + encoded + "\"}}");
            request.base64Arr = new System.Collections.Generic.List<base64Arr> { new base64Arr { base64Str = encoded } };
            Assert.Equal("系统管理员", (string)Answer(ApiMain(request))["output"]["opter_name"]);

            string body = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"input\":{\"opter_name\":\"系统管理员\"}}"));
            request = Request("server/handlenosign", body);
            request.base64Arr = new System.Collections.Generic.List<base64Arr> { new base64Arr { base64Str = body } };
            Assert.Equal("系统管理员", (string)Answer(ApiMain(request))["output"]["opter_name"]);
        }

        [Fact]
        public void GetSignAllJsonReturnsAuthorizationAndDate()
        {
            Result result = ApiMain(Request("server/getsignalljson", "{\"input\":{}}"));
            Assert.True(result.bResult, result.errMsg);
            // The action returns a res_model carrying the Authorization value and the date header
            // value rather than JSON text.
            res_model model = (res_model)result.oResult;
            Assert.StartsWith("SDK-HMAC-SHA256 Access=app-key", model.auth);
            Assert.Matches(@"^\d{8}T\d{6}Z$", model.time);

            JsonDateModel noUrl = Request("server/getsignalljson", "{}");
            // Without a Url the call must fail with some message.
            noUrl.Url = null;
            Result failed = ApiMain(noUrl);
            Assert.False(failed.bResult);
            Assert.False(string.IsNullOrEmpty(failed.errMsg));
        }

        [Fact]
        public void GatewayErrorsAndUnsafeFileNamesFail()
        {
            // The stub's 404 err_msg must surface in errMsg.
            Result notFound = ApiMain(Request("server/handlenosign", "{\"input\":{\"fsDownloadIn\":{\"file_qury_no\":\"fsi/plc/none\",\"filename\":\"none.zip\"}}}"));
            Assert.False(notFound.bResult);
            Assert.Contains("file_qury_no not found", notFound.errMsg);

            JsonDateModel unreachable = Request("server/handlenosign", "{}");
            // Nothing listens on port 18903, so the connection fails and the service reports its
            // own prefixed message.
            unreachable.Url = "http://127.0.0.1:18903/";
            Result refused = ApiMain(unreachable);
            Assert.False(refused.bResult);
            Assert.Contains("00.异常 详情：", refused.errMsg);

            // Plants a stored file so the download itself succeeds and only the file name decides
            // the outcome.
            string stored = Path.Combine(Store, "fsi", "plc", "escape");
            Directory.CreateDirectory(Path.GetDirectoryName(stored));
            File.WriteAllText(stored, "x");
            JsonDateModel escape = Request("server/handlenosign", "{\"input\":{\"fsDownloadIn\":{\"file_qury_no\":\"fsi/plc/escape\",\"filename\":\"escape.zip\"}}}");
            escape.IsUPFile = "1";
            // The file name climbs one level out of the save folder. The call must leave oResult
            // empty and write nothing into the base directory, which is FileFolder's parent.
            escape.filename = Path.Combine("..", "escape.zip");
            Result rejected = ApiMain(escape);
            Assert.Equal("", rejected.oResult);
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "escape.zip")));
        }
    }
}
