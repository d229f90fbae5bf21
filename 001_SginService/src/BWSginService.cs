/*
 * Runs as a Windows service that listens for JSON POSTs on a local HTTP port, forwards the
 * outbound request each one describes, and answers with a serialized Result. OnStart reads the log
 * switch and queues Excute on the thread pool. Excute turns each body into a JsonDateModel and
 * calls ApiMain, which first replaces base64Arr entries with their decoded text and then
 * dispatches on action to HandleSign, Handle, HandleJX, HandleJXTest or GetSignAllJson. Those
 * handlers build a signed or plain POST, may embed a local file or save and unzip a returned
 * archive under the file folder, and log each step through SaveLog. The static listener, isExcute
 * flag and Open_Log value are shared between the service callbacks and the worker thread.
 */
using APIGATEWAY_SDK;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Security.Cryptography;   
namespace SginService
{
   /// <summary>
   /// Nearly every member is static, so the listener, the loop flag and the log switch exist once
   /// per process, whatever the number of service instances.
   /// </summary>
   public class BWSginService : ServiceBase
    {
        /// <summary>
        /// Loop flag read by Excute on the worker thread and cleared by OnStop. OnStop clears it
        /// before stopping the listener, so when the blocked GetContext then fails, the loop sees
        /// false and ends instead of waiting again.
        /// </summary>
        private static bool isExcute = true;
        /// <summary>
        /// Process-wide listener that Excute starts and reads from and OnStop stops.
        /// </summary>
        private static HttpListener listener = new HttpListener();
        /// <summary>
        /// Copied from the Open_Log app setting at start. SaveLog writes only when it equals "1",
        /// so any other value, or a missing setting that yields null, turns logging off.
        /// </summary>
        public static string Open_Log = string.Empty;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only sets the service name through InitializeComponent. All request handling is started
        /// later from OnStart.
        /// </summary>
        public BWSginService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Standard disposal pattern: the designer container is released only on explicit disposal,
        /// then ServiceBase does its own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the name under which the service control manager knows this service.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "BWSginService";
        }

        /// <summary>
        /// OnStart must return promptly to the service control manager, so the blocking accept loop
        /// runs on a thread-pool thread. Open_Log is read first so that the start message itself
        /// obeys the switch.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Open_Log = ConfigurationManager.AppSettings["Open_Log"];
            SaveLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ",服务启动！");
            ThreadPool.QueueUserWorkItem(w => Excute());         
        }

       

        /// <summary>
        /// The stop message is logged before the flag is cleared, so it is written while Open_Log
        /// still holds the value read at start.
        /// </summary>
        protected override void OnStop()
        {
            SaveLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ",服务停止！");
            isExcute = false;
            if (listener.IsListening)
                listener.Stop();
        }

        /// <summary>
        /// Serves one request at a time: it reads the whole body, converts it to JsonDateModel,
        /// runs ApiMain and writes the Result back as UTF-8 JSON. Each request finishes before the
        /// next GetContext, so a slow outbound call delays every later caller.
        /// </summary>
        private static void Excute()
        {
            if (HttpListener.IsSupported)
            {
                if (!listener.IsListening)
                {
                    string listener_port = ConfigurationManager.AppSettings["listener_port"];
                    listener.Prefixes.Add("http://localhost:" + listener_port + "/");
                    listener.Start();
                }
                while (isExcute)
                {
                    HttpListenerResponse response = null;
                    try
                    {
                        // Blocks until a request arrives. After OnStop calls listener.Stop this
                        // throws; the catch below logs that, and the loop then re-checks isExcute.
                        HttpListenerContext context = listener.GetContext();
                        HttpListenerRequest request = context.Request;
                        response = context.Response;

                        // StreamReader decodes the body as UTF-8 by default (a byte-order mark can
                        // change that), whatever charset the request declares.
                        StreamReader reader = new StreamReader(request.InputStream);
                        string json = reader.ReadToEnd();
                        SaveLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ",监听到请求！");
                        // HideSecret masks a top-level Secret value, so the credential in the body
                        // does not reach the log in clear text.
                        SaveLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ",获取到的参数！："+ HideSecret(json));

                        string resConte = String.Empty;
                        // An empty body deserializes to null; ApiMain then throws on its first
                        // property access inside its own try and returns code 5004. Malformed JSON
                        // throws here instead and ends in the catch below.
                        JsonDateModel obj1 = JsonToObject<JsonDateModel>(json);
                        //设定结果集
                        Result result1 = BWSginService.ApiMain(obj1);
                        // Result is serialized under its property names oResult, bResult, errMsg
                        // and sErrCode, which are the keys the caller reads.
                        resConte = JsonConvert.SerializeObject(result1);

                        //构建响应内容
                        byte[] buffer = System.Text.Encoding.UTF8.GetBytes(resConte);
                        // The length is the encoded byte count, not the string length; for
                        // example, each Chinese character in errMsg takes three UTF-8 bytes.
                        response.ContentLength64 = buffer.Length;
                        // Disposing the output stream completes the response for this request.
                        using (System.IO.Stream output = response.OutputStream)
                        {
                            output.Write(buffer, 0, buffer.Length);
                        }
                    }
                    catch (Exception ex)
                    {
                        SaveLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +",处理消息异常！"+ ex.Message);
                        // response is still null when GetContext itself failed. Otherwise Abort
                        // drops the connection without a body, so a request that fails here gets
                        // no Result JSON at all.
                        if (response != null)
                        {
                            response.Abort();
                        }
                    }
                }
            }
            else
            {
                // Without HttpListener support the worker logs this and returns. The service
                // itself stays running but serves nothing.
                SaveLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ",系统不支持HttpListener！");
            }
        }
        
        /// <summary>
        /// 输出结果model
        /// </summary>
        public class res_model
        {
            /// <summary>
            /// auth and time are filled from the Authorization and X-Sdk-Date headers on the
            /// request signed in GetSignAllJson.
            /// </summary>
            public string auth { get; set; }
            public string time { get; set; }
        }

        /// <summary>
        /// 用于取得传递的参数
        /// </summary>
        public class Result
        {
            /// <summary>
            /// 返回结果集
            /// </summary>
            public virtual object oResult { get; set; }
            /// <summary>
            /// 业务处理成功返回为True,else 为False;
            /// </summary>
            public virtual bool bResult { get; set; }
            /// <summary>
            /// 错误信息
            /// </summary>
            public virtual string errMsg { get; set; }
            /// <summary>
            /// 业务处理完毕后返回的错误信息
            /// </summary>
            public virtual string sErrCode { get; set; }
        }

        #region api服务
        /// <summary>
        /// json消息格式
        /// </summary>
        public class JsonDateModel
        {
            /// <summary>
            /// ApiMain trims and lower-cases action before matching it to a handler.
            /// </summary>
            public string action { get; set; }
            /// <summary>
            /// Key and Secret are read only by the signing paths, HandleSign and GetSignAllJson.
            /// HideSecret masks Secret in the logged JSON.
            /// </summary>
            public string Key { get; set; }
            public string Secret { get; set; }
            /// <summary>
            /// Read only by HandleJX. It must be a JSON object of string values, and each pair is
            /// added as an outbound request header.
            /// </summary>
            public string Headers { get; set; }
            public string host { get; set; }
            public string Method { get; set; }
            /// <summary>
            /// Target of the outbound POST. HandleJXTest ignores it and uses the jx_test_url
            /// setting.
            /// </summary>
            public string Url { get; set; }
            /// <summary>
            /// Raw text posted to Url. On the upload path it is parsed as dataInfo and rewritten
            /// with the file bytes.
            /// </summary>
            public string Body { get; set; }
            /// <summary>
            /// 是否为文件下载
            /// </summary>
            public string IsUPFile { get; set; }
            /// <summary>
            /// 是否为上传文件
            /// </summary>
            public string IsONFile { get; set; }
            /// <summary>
            /// 上传文件的物理路径
            /// </summary>
            public string fileurl { get; set; }
            /// <summary>
            /// 下载时压缩包的文件名
            /// </summary>
            public string filename { get; set; }

            /// <summary>
            /// base64数据
            /// </summary>
            public List<base64Arr> base64Arr { get; set; }

}
        /// <summary>
        /// body参数解析
        /// </summary>
        public class JsonDateModelAll
        {
            public string Key { get; set; }
            public string Secret { get; set; }

            public string host { get; set; }
            public string Method { get; set; }
            public string Url { get; set; }
            /// <summary>
            /// Here Body is a typed dataInfo, whereas JsonDateModel carries it as a raw string.
            /// </summary>
            public dataInfo Body { get; set; }
        }

        /// <summary>
        /// Shape the upload path expects the Body to have. Handle and HandleJX deserialize the Body
        /// into it and serialize it back, so any Body field not declared here is dropped from the
        /// request sent.
        /// </summary>
        public class dataInfo
        {
            public string infno { get; set; }
            public string msgid { get; set; }
            public string insuplc_admdvs { get; set; }
            public string mdtrtarea_admvs { get; set; }
            public string recer_sys_code { get; set; }
            public string dev_no { get; set; }
            public string dev_safe_info { get; set; }
            public string cainfo { get; set; }
            public string signtype { get; set; }
            public string infver { get; set; }
            public string opter_type { get; set; }
            public string opter { get; set; }
            public string opter_name { get; set; }
            public string inf_time { get; set; }
            public string fixmedins_code { get; set; }
            public string fixmedins_name { get; set; }
            public string sign_no { get; set; }

            /// <summary>
            /// For uploads, input and input.fsUploadIn must both be present in the Body, or
            /// assigning in_ throws NullReferenceException.
            /// </summary>
            public inputdata input { get; set; }
        }

        /// <summary>
        /// 3205登录接口
        /// </summary>
        public class input
        {
           public signIn signIn { get; set; }
        }

        /// <summary>
        /// base64数据解析
        /// </summary>
        public class base64Arr
        {
            /// <summary>
            /// Must be valid base64; otherwise Convert.FromBase64String throws in ApiMain and the
            /// request returns 5004.
            /// </summary>
            public string base64Str { get; set; }

        }

        

        public class signIn
        {
            /// <summary>
            /// 经办人编号
            /// </summary>
            public string opter_no { get; set; }
            /// <summary>
            /// Mac地址
            /// </summary>
            public string mac { get; set; }
            /// <summary>
            /// ip 信息
            /// </summary>
            public string ip { get; set; }

        }

        public class inputdata
        {
            /// <summary>
            /// After the handlers rewrite the text, the serialized key in_ inside this object
            /// becomes in.
            /// </summary>
            public fsUploadIn fsUploadIn { get; set; }
        }

        public class fsUploadIn
        {
            /// <summary>
            /// Json.NET writes a byte[] as a base64 string, so the file travels as base64 text. in
            /// is a C# keyword, so the property is named in_ and the key is renamed in the JSON
            /// text afterwards.
            /// </summary>
            public byte[] in_ { get; set; }
            public string filename { get; set; }
            public string fixmedins_code { get; set; }
        }


        /// <summary>
        /// 跳转的逻辑
        /// </summary>
        /// <param name="jsonDateModel"></param>
        /// <returns></returns>
        public static Result ApiMain(JsonDateModel jsonDateModel)
        {
            // Every path returns this Result or one from a handler; exceptions are turned into
            // data, so Excute always gets an object to serialize.
            Result result = new Result();
            try
            {
                // A missing or blank action is rejected with 4001 before any base64 work is done.
                if (string.IsNullOrWhiteSpace(jsonDateModel.action))
                {
                    result.bResult = false;
                    result.errMsg = "非法请求！";
                    result.sErrCode = "4001";
                    return result;
                }


                // Each entry's decoded text is spliced into the model in place of its base64 text.
                // If Body holds base64 text B that decodes to UTF-8 text T, every occurrence of B
                // in the serialized model is replaced by T escaped as the content of a JSON
                // string.
                if (jsonDateModel.base64Arr!=null && jsonDateModel.base64Arr.Count>0)
                {
                    foreach (var item in jsonDateModel.base64Arr)
                    {
                        byte[] outputb = Convert.FromBase64String(item.base64Str);
                        string orgStr = Encoding.GetEncoding("utf-8").GetString(outputb);
                        int bindex = JsonConvert.SerializeObject(jsonDateModel).IndexOf(item.base64Str);
                        if (bindex >= 0)
                        {
                            // JsonConvert.ToString returns a quoted and escaped JSON string
                            // literal. Dropping its first and last characters leaves only the
                            // escaped content, so quotes or line breaks in the decoded text cannot
                            // break the JSON rebuilt on the next line; for example, a"b becomes
                            // a\"b.
                            string jsonStr = JsonConvert.ToString(orgStr);
                            // Replace swaps every occurrence, including the copy inside base64Arr
                            // itself, and the text is then parsed into a new model. Later entries
                            // are searched in this updated model.
                            jsonDateModel = JsonToObject<JsonDateModel>(JsonConvert.SerializeObject(jsonDateModel).Replace(item.base64Str, jsonStr.Substring(1, jsonStr.Length - 2)));
                        }
                        else
                        {
                            result.bResult = false;
                            result.errMsg = "处理异常 找不到对应的base64字符串！\r\n base64密文：" + item.base64Str+" \r\n base64原文："+orgStr+" \r\n";
                            result.sErrCode = "4003";
                            return result;
                        }
                        
                    }
                }

            

                // Trimming and lower-casing make the match ignore case and surrounding spaces; for
                // example, " Server/HandleSign " selects HandleSign.
                switch (jsonDateModel.action.ToLower().Trim())
                {
                    case "server/handlesign"://需加签
                        result= HandleSign(jsonDateModel);
                        break;
                    case "server/handlenosign":
                        result = Handle(jsonDateModel);
                        break;
                    case "server/handlejiangxinosign":
                        result = HandleJX(jsonDateModel);
                        break;
                    case "server/handlejiangxinosigntest":
                        // Takes no model, so everything in the request except action is ignored on
                        // this path.
                        result = HandleJXTest();
                        break;
                    case "server/getsignalljson":
                        result = GetSignAllJson(jsonDateModel);
                        break;
                    // Unknown actions return 4002, which keeps them apart from the 4001 returned
                    // for a blank action.
                    default:
                        result.bResult = false;
                        result.errMsg = "非法请求！";
                        result.sErrCode = "4002";
                        break;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Base64 decode errors, an empty model and any exception a handler lets escape all
                // end here as 5004, with the exception message.
                result.bResult = false;
                result.errMsg = "异常！" + ex.Message;
                result.sErrCode = "5004";
                return result;
            }
        }

        /// <summary>
        /// 带有签名的请求方法
        /// </summary>
        /// <param name="jsonDateModel"></param>
        /// <returns></returns>
        public static Result HandleSign(JsonDateModel jsonDateModel)
        {
            Result result = new Result();
            string logStr;
            try
            {
                logStr = "";

                // Key and Secret come from the request itself, so each call can sign with
                // different credentials.
                APIGATEWAY_SDK.Signer signer = new APIGATEWAY_SDK.Signer();
                signer.Key = jsonDateModel.Key;        // 认证用的AppKey，API网关管理界面生成
                signer.Secret = jsonDateModel.Secret;   // 认证用的AppSecret，API网关管理界面生成
                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("1.进入方法！\r\n");
                SaveLog(logStr);

                // The outbound method is fixed to POST. new Uri throws on a missing or malformed
                // Url, and the outer catch reports it.
                HttpRequest request = new HttpRequest("POST", new Uri(jsonDateModel.Url));
                // These headers are set on the SDK request before Sign turns it into the
                // HttpWebRequest that is actually sent.
                request.headers.Add("x-stage", "RELEASE");
                request.headers.Add("x-hw-id", signer.Key);
                request.body = jsonDateModel.Body;
                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("2.生成HttpRequest对象！r.headers=" + request.headers + "\r\n" + "r.body=" + request.body + "\r\n");
                SaveLog(logStr);

                // Sign returns a ready HttpWebRequest; only the body still has to be written, from
                // request.body.
                HttpWebRequest httpRequest = signer.Sign(request);

                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("3.生成HttpWebRequest对象！\r\n" + "r.headers=" + request.headers + "\r\n" + "r.body=" + request.body + "\r\n");
                SaveLog(logStr);
                
                HttpWebResponse res;
                try
                {

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("4.开始创建远程连接！\r\n" );
                    SaveLog(logStr);
                    //发送请求 开始
                    StreamWriter requestWriter = new StreamWriter(httpRequest.GetRequestStream());

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("5.获取远程连接！\r\n");
                    SaveLog(logStr);

                    // StreamWriter encodes as UTF-8 by default. Closing it sends the body before
                    // GetResponse is called.
                    requestWriter.Write(request.body);

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("6.写入数据！\r\n");
                    SaveLog(logStr);

                    requestWriter.Flush();
                    requestWriter.Close();

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("7.开始获取返回数据！\r\n");
                    SaveLog(logStr);

                    // A non-success HTTP status makes GetResponse throw a WebException; the catch
                    // below reads the error body from it.
                    res = (HttpWebResponse)httpRequest.GetResponse();
                    Stream smRecv = res.GetResponseStream();
                    string reader = "";
                    // With IsUPFile "1" and a filename, the reply is treated as a zip archive: it
                    // is saved under the file folder and extracted there, and oResult gets a fixed
                    // message instead of the body. If saving fails, reader stays empty but bResult
                    // still ends true.
                    if (jsonDateModel.IsUPFile == "1" && !string.IsNullOrWhiteSpace(jsonDateModel.filename))
                    {
                        reader = "";
                        if(DownloadFile(smRecv, jsonDateModel.filename))
                        {
                            reader = "文件保存成功！";
                            //解压文件
                            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "file");
                            ZipDeCompress(Path.Combine(path, jsonDateModel.filename), path);
                        }


                    }
                    else
                    {
                        StreamReader sr = new StreamReader(smRecv);
                        reader = sr.ReadToEnd();
                    }
                    res.Close();
                    //发送请求 结束


                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("8.返回数据 reader="+ reader + "\r\n" );
                    SaveLog(logStr);
                    // oResult returns the raw response text, or the save message, to the listener
                    // caller.
                    result.oResult = reader;

                    
                }
                catch (WebException ex)
                {
                    // ex.Response is set when the server answered with an error status. It is null
                    // for DNS, connection or timeout failures, which go to the else branch.
                    res = (HttpWebResponse)ex.Response;
                    if (res != null)
                    {
                        Console.WriteLine((int)res.StatusCode + " " + res.StatusDescription);
                        StreamReader resStream = new StreamReader(res.GetResponseStream());

                        logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                        logStr += ("01.异常 远程服务返回详情：" + resStream.ReadToEnd() + "\r\n");
                        res.Close();
                        SaveLog(logStr);
                    }
                    else
                    {
                        logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                        logStr += ("00.异常 详情：" + ex.Message + "\r\n");
                        SaveLog(logStr);
                    }
                    result.bResult = false;
                    // errMsg receives the whole log string, timestamp included, so the caller sees
                    // the remote error body. sErrCode stays unset on this path.
                    result.errMsg = logStr ;
                    return result;
                }

                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("000.退出----------------------------\r\n");
                SaveLog(logStr);
                // bResult is true whenever a response was read, whatever the remote body says.
                result.bResult = true;
                return result;
            }
            catch (Exception ex)
            {
                // Failures outside the HTTP exchange end here, for example a bad Url, a signer
                // error, or an invalid archive thrown from ZipDeCompress.
                result.bResult = false;
                result.errMsg = ex.Message;
                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("01.异常 详情：" + ex.Message + "\r\n");
                SaveLog(logStr);
                return result;
            }

        }

        /// <summary>
        /// 只生成签名、不发送请求的方法，返回 res_model
        /// </summary>
        /// <param name="jsonDateModel"></param>
        /// <returns></returns>
        public static Result GetSignAllJson(JsonDateModel jsonDateModel)
        {
            Result result = new Result();
            string logStr;
            try
            {
                // Builds the same SDK request as HandleSign but never sends it, so the caller
                // receives only the signature values to attach to its own request.
                APIGATEWAY_SDK.Signer signer = new APIGATEWAY_SDK.Signer();
                signer.Key = jsonDateModel.Key;
                signer.Secret = jsonDateModel.Secret;
                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("1.进入方法（只取签名）！\r\n");
                SaveLog(logStr);

                HttpRequest request = new HttpRequest("POST", new Uri(jsonDateModel.Url));
                request.headers.Add("x-stage", "RELEASE");
                request.headers.Add("x-hw-id", signer.Key);
                request.body = jsonDateModel.Body;
                HttpWebRequest httpRequest = signer.Sign(request);

                res_model model = new res_model();
                // Both headers are read by name from the signed request. If Sign did not set one,
                // the indexer returns null and that field stays null.
                model.auth = httpRequest.Headers["Authorization"];
                model.time = httpRequest.Headers["X-Sdk-Date"];
                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("2.生成签名 auth=" + model.auth + " time=" + model.time + "\r\n");
                SaveLog(logStr);
                result.oResult = model;
                result.bResult = true;
                return result;
            }
            catch (Exception ex)
            {
                result.bResult = false;
                result.errMsg = ex.Message;
                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("01.异常 详情：" + ex.Message + "\r\n");
                SaveLog(logStr);
                return result;
            }
        }

        /// <summary>
        /// 不带有签名的请求方法
        /// </summary>
        /// <param name="jsonDateModel"></param>
        /// <returns></returns>
        public static Result Handle(JsonDateModel jsonDateModel)
        {
            Result result = new Result();
            string logStr;
            try
            {
                logStr = "";
                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                // Secret is masked before the incoming model is logged.
                logStr += ("1.进入方法（无签名）！\r\n" +"接收到的json："+ HideSecret(JsonConvert.SerializeObject(jsonDateModel))+"\r\n");
                SaveLog(logStr);

                // WebRequest.Create throws on a null or malformed Url, and a URL with a non-HTTP
                // scheme fails the cast. The outer catch reports both.
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(jsonDateModel.Url);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json;charset=utf-8";

                // Upload path: the Body is parsed as dataInfo, the file at fileurl is read into
                // fsUploadIn.in_, and the model is serialized back with the key in_ renamed to in.
                if(jsonDateModel.IsONFile =="1")
                {
                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("1.1.进入上传文件处理\r\n");
                    SaveLog(logStr);
                    if (string.IsNullOrWhiteSpace(jsonDateModel.fileurl))
                    {
                        throw new Exception("异常 若为上传文件方法 文件路径不能为空!");
                    }
                    // The Body must deserialize to dataInfo with input.fsUploadIn present, or the
                    // next line throws and the outer catch returns the message.
                    var dataModel = JsonToObject<dataInfo>(jsonDateModel.Body);
                    dataModel.input.fsUploadIn.in_ = GetFileByte(jsonDateModel.fileurl);
                    // Serializing and re-reading input replaces it with a copy that holds the same
                    // values, including the file bytes.
                    dataModel.input = JsonToObject<inputdata>(JsonConvert.SerializeObject(dataModel.input));
                    // A plain text replacement renames the key, for example {"in_":"..."} to
                    // {"in":"..."}. It also renames any other key spelled in_ anywhere in the
                    // Body.
                    jsonDateModel.Body = JsonConvert.SerializeObject(dataModel).Replace("\"in_\":", "\"in\":");
                }
                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                // On uploads this log line contains the whole file as base64, so log size grows
                // with the file size.
                logStr += ("1.9 完整的json为：" + HideSecret(JsonConvert.SerializeObject(jsonDateModel)) + "\r\n"); 
                SaveLog(logStr);

                string paraUrlCoded = jsonDateModel.Body;
                byte[] payload;
                // ContentLength must equal the UTF-8 byte count written below; HttpWebRequest
                // fails the request if a different number of bytes is written.
                payload = System.Text.Encoding.UTF8.GetBytes(paraUrlCoded);
                httpRequest.ContentLength = payload.Length;  //设置POST的数据的长度        

                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("2.生成HttpWebRequest对象！\r\n");
                SaveLog(logStr);

                HttpWebResponse res;
                try
                {

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("3.开始创建远程连接！\r\n");
                    SaveLog(logStr);
                    Stream writer;
                    try
                    {
                         writer = httpRequest.GetRequestStream();
                        logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                        logStr += ("4.获取远程连接！\r\n");
                        SaveLog(logStr);
                    }
                    catch (Exception)
                    {
                        // The exception is rethrown unchanged, so a WebException from
                        // GetRequestStream still reaches the WebException handler below.
                        writer = null;
                        Console.Write("连接服务器失败!");
                        throw;
                    }


                    // Closing the request stream completes the body before GetResponse is called.
                    writer.Write(payload, 0, payload.Length);
                    writer.Close();

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("5.写入数据！\r\n");
                    SaveLog(logStr);

                    writer.Flush();

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("6.开始获取返回数据！\r\n");
                    SaveLog(logStr);

                    // From here on the steps match HandleSign: an error status throws a
                    // WebException, and a download request saves and extracts the archive instead
                    // of reading the text.
                    res = (HttpWebResponse)httpRequest.GetResponse();
                    Stream smRecv = res.GetResponseStream();
                    string reader = "";
                    // If saving fails, reader stays empty and the call still reports bResult true.
                    if (jsonDateModel.IsUPFile == "1" && !string.IsNullOrWhiteSpace(jsonDateModel.filename))
                    {
                        reader = "";
                        if (DownloadFile(smRecv, jsonDateModel.filename))
                        {
                            reader = "文件保存成功！";
                            //解压文件
                            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "file");
                            ZipDeCompress(Path.Combine(path, jsonDateModel.filename), path);
                       }


                    }
                    else
                    {
                        StreamReader sr = new StreamReader(smRecv);
                         reader = sr.ReadToEnd();
                    }
                    res.Close();
                    //发送请求 结束

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("7.返回数据 reader=" + reader + "\r\n");
                    SaveLog(logStr);
                    result.oResult = reader;

                   
                }
                catch (WebException ex)
                {
                    // A null ex.Response means the server sent no HTTP reply at all, for example
                    // on a timeout or a refused connection.
                    res = (HttpWebResponse)ex.Response;
                    if (res != null)
                    {
                        Console.WriteLine((int)res.StatusCode + " " + res.StatusDescription);
                        StreamReader resStream = new StreamReader(res.GetResponseStream());
                        logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                        logStr += ("01.异常 远程服务返回详情：" + resStream.ReadToEnd() + "\r\n");
                        res.Close();
                        SaveLog(logStr);
                    }
                    else
                    {
                        logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                        logStr += ("00.异常 详情：" + ex.Message + "\r\n");
                        SaveLog(logStr);
                    }
                    result.bResult = false;
                    // The caller receives the timestamped log text, which includes the remote
                    // error body when there was one.
                    result.errMsg = logStr;
                    return result;
                }


                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("000.退出----------------------------\r\n");
                SaveLog(logStr);
                result.bResult = true;
                return result;
            }
            catch (Exception ex)
            {
                result.bResult = false;
                result.errMsg = ex.Message;
                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("01.异常 详情：" + ex.Message + "\r\n");
                SaveLog(logStr);
                return result;
            }

        }

        /// <summary>
        /// 带自定义请求头、不带有签名的请求方法
        /// </summary>
        /// <param name="jsonDateModel"></param>
        /// <returns></returns>
        public static Result HandleJX(JsonDateModel jsonDateModel)
        {
            Result result = new Result();
            string logStr;
            try
            {
                logStr = "";
                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("1.进入方法（无签名）！\r\n" + "接收到的json：" + HideSecret(JsonConvert.SerializeObject(jsonDateModel)) + "\r\n");
                SaveLog(logStr);

                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(jsonDateModel.Url);
                // Turning off Expect100Continue sends the body together with the headers instead
                // of first waiting for a 100 Continue reply.
                httpRequest.ServicePoint.Expect100Continue = false;
                // Headers must be a JSON object of string values, for example {"a":"1"}. A null
                // Headers makes DeserializeObject throw, and an empty string yields null, which
                // makes the loop throw; both end in the outer catch.
                Dictionary<string, string> dicHeadears = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonDateModel.Headers);
                foreach (KeyValuePair<string,string> kp in dicHeadears)
                {
                    // WebHeaderCollection on HttpWebRequest rejects restricted headers such as
                    // Content-Type or Content-Length with ArgumentException; those are set through
                    // properties instead.
                    httpRequest.Headers.Add(kp.Key, kp.Value);
                }
                httpRequest.Method = "POST";
                // Set after the custom headers, with no charset parameter, unlike Handle.
                httpRequest.ContentType = "application/json";

                if (jsonDateModel.IsONFile == "1")
                {
                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("1.1.进入上传文件处理\r\n");
                    SaveLog(logStr);
                    if (string.IsNullOrWhiteSpace(jsonDateModel.fileurl))
                    {
                        throw new Exception("异常 若为上传文件方法 文件路径不能为空!");
                    }
                    var dataModel = JsonToObject<dataInfo>(jsonDateModel.Body);
                    // Same upload rewrite as in Handle: fileurl is read into in_, and the key is
                    // later renamed to in.
                    dataModel.input.fsUploadIn.in_ = GetFileByte(jsonDateModel.fileurl);
                    dataModel.input = JsonToObject<inputdata>(JsonConvert.SerializeObject(dataModel.input));
                    jsonDateModel.Body = JsonConvert.SerializeObject(dataModel).Replace("\"in_\":", "\"in\":");
                }
                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("1.9 完整的json为：" + HideSecret(JsonConvert.SerializeObject(jsonDateModel)) + "\r\n");
                SaveLog(logStr);

                string paraUrlCoded = jsonDateModel.Body;
                byte[] payload;
                payload = System.Text.Encoding.UTF8.GetBytes(paraUrlCoded);
                // Byte count of the UTF-8 payload, which must match the number of bytes written
                // below.
                httpRequest.ContentLength = payload.Length;  //设置POST的数据的长度        

                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("2.生成HttpWebRequest对象！\r\n");
                SaveLog(logStr);

                HttpWebResponse res;
                try
                {

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("3.开始创建远程连接！\r\n");
                    SaveLog(logStr);
                    Stream writer;
                    try
                    {
                        writer = httpRequest.GetRequestStream();
                        logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                        logStr += ("4.获取远程连接！\r\n");
                        SaveLog(logStr);
                    }
                    catch (Exception)
                    {
                        writer = null;
                        Console.Write("连接服务器失败!");
                        throw;
                    }


                    writer.Write(payload, 0, payload.Length);
                    writer.Close();

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("5.写入数据！\r\n");
                    SaveLog(logStr);

                    writer.Flush();

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("6.开始获取返回数据！\r\n");
                    SaveLog(logStr);

                    // An error status throws a WebException here and goes to the catch below.
                    res = (HttpWebResponse)httpRequest.GetResponse();
                    Stream smRecv = res.GetResponseStream();
                    string reader = "";
                    // Download handling matches Handle: the reply is saved and extracted under the
                    // file folder, and oResult gets a fixed message.
                    if (jsonDateModel.IsUPFile == "1" && !string.IsNullOrWhiteSpace(jsonDateModel.filename))
                    {
                        reader = "";
                        if (DownloadFile(smRecv, jsonDateModel.filename))
                        {
                            reader = "文件保存成功！";
                            //解压文件
                            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "file");
                            ZipDeCompress(Path.Combine(path, jsonDateModel.filename), path);
                        }


                    }
                    else
                    {
                        StreamReader sr = new StreamReader(smRecv);
                        reader = sr.ReadToEnd();
                    }
                    res.Close();
                    //发送请求 结束

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("7.返回数据 reader=" + reader + "\r\n");
                    SaveLog(logStr);
                    result.oResult = reader;


                }
                catch (WebException ex)
                {
                    res = (HttpWebResponse)ex.Response;
                    
                    if (res != null)
                    {
                        Console.WriteLine((int)res.StatusCode + " " + res.StatusDescription);
                        StreamReader resStream = new StreamReader(res.GetResponseStream());
                        logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                        // Unlike the other handlers, this error log also appends the exception
                        // message after the remote body.
                        logStr += ("01.异常 远程服务返回详情：" + resStream.ReadToEnd() + "\r\n"+ "捕获到的异常：" + ex.Message + "\r\n");
                        res.Close();
                        SaveLog(logStr);
                    }
                    else
                    {
                        logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                        logStr += ("00.异常 详情：" + ex.Message + "\r\n");
                        SaveLog(logStr);
                    }
                    result.bResult = false;
                    result.errMsg = logStr;
                    return result;
                }


                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("000.退出----------------------------\r\n");
                SaveLog(logStr);
                result.bResult = true;
                return result;
            }
            catch (Exception ex)
            {
                result.bResult = false;
                result.errMsg = ex.Message;
                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("01.异常 详情：" + ex.Message + "\r\n");
                SaveLog(logStr);
                return result;
            }

        }
        /// <summary>
        /// 不带有签名的请求方法---test
        /// </summary>
        /// <returns></returns>
        public static Result HandleJXTest()
        {
            Result result = new Result();
            string logStr;
            try
            {
                logStr = "";
                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("1.进入方法（无签名）test！\r\n");
                SaveLog(logStr);
                // The target comes from the jx_test_url setting; nothing from the incoming request
                // is used.
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["jx_test_url"]);
                // Seconds since the Unix epoch; Convert.ToInt64 rounds to the nearest whole
                // second, so 100.7 seconds gives "101".
                string timestamp = Convert.ToInt64((DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
                // Fixed gateway headers; only _api_timestamp changes from call to call.
                httpRequest.Headers.Add("_api_timestamp", timestamp);
                httpRequest.Headers.Add("_api_name", "hsa-fsi-9102");
                httpRequest.Headers.Add("_api_signature", "YOUR_API_SIGNATURE");
                httpRequest.Headers.Add("_api_version", "1.0.0");
                httpRequest.Headers.Add("_api_access_key", "YOUR_API_ACCESS_KEY");
                httpRequest.Headers.Add("Accept-Encoding", "gzip, deflate, br");
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json";
                httpRequest.Accept = "*/*";
                // A fixed JSON body. The archive name in it is the same literal that is used for
                // saving and extracting below.
                string paraUrlCoded = @"{""infno"":""9102"",""msgid"":""H4404030007120210802104501"",""mdtrtarea_admvs"":""360399"",""insuplc_admdvs"":""360399"",""recer_sys_code"":""360399"",""dev_no"":"""",""dev_safe_info"":"""",""cainfo"":"""",""signtype"":""SM3"",""infver"":""V1.0"",""opter_type"":""1"",""opter"":""00001"",""opter_name"":""系统管理员"",""inf_time"":""2021-08-02 10:49:25"",""fixmedins_code"":""H36030200054"",""fixmedins_name"":""测试医院"",""sign_no"":"""",""input"":{""fsDownloadIn"":{""file_qury_no"":""fsi/plc/fd05525664224c299b4d12f097f425"",""filename"":""202110225924319534772761199.txt.zip"",""fixmedins_code"":""H36030200054""}}}";



                byte[] payload;
                payload = System.Text.Encoding.UTF8.GetBytes(paraUrlCoded);
                // Byte length of the fixed body after UTF-8 encoding, which counts the Chinese
                // text at three bytes per character.
                httpRequest.ContentLength = payload.Length;  //设置POST的数据的长度        

                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("2.生成HttpWebRequest对象！\r\n");
                SaveLog(logStr);

                HttpWebResponse res;
                try
                {

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("3.开始创建远程连接！\r\n");
                    SaveLog(logStr);
                    Stream writer;
                    try
                    {
                        writer = httpRequest.GetRequestStream();
                        logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                        logStr += ("4.获取远程连接！\r\n");
                        SaveLog(logStr);
                    }
                    catch (Exception)
                    {
                        writer = null;
                        Console.Write("连接服务器失败!");
                        throw;
                    }


                    writer.Write(payload, 0, payload.Length);
                    writer.Close();

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("5.写入数据！\r\n");
                    SaveLog(logStr);

                    writer.Flush();

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("6.开始获取返回数据！\r\n");
                    SaveLog(logStr);

                    res = (HttpWebResponse)httpRequest.GetResponse();
                    Stream smRecv = res.GetResponseStream();
                    string reader = "";
                    reader = "";
                    // The reply is always treated as an archive under the fixed name. If saving
                    // fails, reader stays empty and bResult still ends true.
                    if (DownloadFile(smRecv, "202110225924319534772761199.txt.zip"))
                    {
                        reader = "文件保存成功！";
                        //解压文件
                        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "file");
                        ZipDeCompress(Path.Combine(path, "202110225924319534772761199.txt.zip"), path);
                    }
                    res.Close();
                    //发送请求 结束

                    logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                    logStr += ("7.返回数据 reader=" + reader + "\r\n");
                    SaveLog(logStr);
                    result.oResult = reader;


                }
                catch (WebException ex)
                {
                    // Error handling here matches Handle: a remote error body is logged when one
                    // exists.
                    res = (HttpWebResponse)ex.Response;

                    if (res != null)
                    {
                        Console.WriteLine((int)res.StatusCode + " " + res.StatusDescription);
                        StreamReader resStream = new StreamReader(res.GetResponseStream());
                        logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                        logStr += ("01.异常 远程服务返回详情：" + resStream.ReadToEnd() + "\r\n");
                        res.Close();
                        SaveLog(logStr);
                    }
                    else
                    {
                        logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                        logStr += ("00.异常 详情：" + ex.Message + "\r\n");
                        SaveLog(logStr);
                    }
                    result.bResult = false;
                    result.errMsg = logStr;
                    return result;
                }


                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("000.退出----------------------------\r\n");
                SaveLog(logStr);
                result.bResult = true;
                return result;
            }
            catch (Exception ex)
            {
                result.bResult = false;
                result.errMsg = ex.Message;
                logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("01.异常 详情：" + ex.Message + "\r\n");
                SaveLog(logStr);
                return result;
            }

        }


        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="responseStream"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool DownloadFile(System.IO.Stream responseStream, string filename)
        {

            // Declared outside the try so that the catch can close a partly written file.
            FileStream TagStream = null;
            try
            {
                string fileName = filename;
                // The name is combined under the file folder and checked with IsUnderFolder, so
                // names such as ..\x or an absolute path are rejected with ArgumentException,
                // which the catch turns into false.
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "file", fileName);
                if (!IsUnderFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "file"), path))
                {
                    throw new System.ArgumentException("文件名不合法：" + fileName);
                }
                // Any existing file with this name is deleted first, so Append mode below starts
                // from an empty file.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                // Creates the file folder if it is missing. The check above compares path text
                // only, so it does not need the folder to exist.
                Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "file"));
                TagStream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                byte[] buffer = new byte[1024];
                int totalDownloadedByte = 0;
                // Copies in 1024-byte chunks until Read returns 0; for example, 2500 bytes may
                // arrive as 1024, 1024 and 452, although a network stream can also return shorter
                // reads.
                int length = responseStream.Read(buffer, 0, buffer.Length);
                while (length > 0)
                {
                    totalDownloadedByte = length + totalDownloadedByte;
                    TagStream.Write(buffer, 0, length);
                    length = responseStream.Read(buffer, 0, buffer.Length);
                }
                TagStream.Close();
                // On success the response stream is closed here; the callers still close the
                // response object itself.
                responseStream.Close();
            }
            catch (Exception ex)
            {
                if (TagStream != null)
                {
                    TagStream.Close();
                }
                // Every failure, including a rejected name, is logged and reported as false rather
                // than thrown.
                string logStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ms") + "\r\n";
                logStr += ("012.异常 详情：" + ex.Message + "\r\n");
                SaveLog(logStr);
                return false;
            }

            return true;
        }
        /// <summary>  
        /// 默认解压到当前目录  
        /// </summary>  
        /// <param name="sourceFile"></param>  
        /// <param name="path"></param>  
        public static void ZipDeCompress(string sourceFile, string path)
        {
            // Both the archive and the target folder must already exist; the handlers pass the
            // file folder that DownloadFile has created.
            if (!File.Exists(sourceFile))
            {
                throw new System.ArgumentException("要解压的文件不存在。");
            }
            if (!Directory.Exists(path))
            {
                throw new System.ArgumentException("要解压到的目录不存在！");
            }
            // Entries are read one after another, and each entry's data is read from s right after
            // GetNextEntry returns it.
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(sourceFile)))
            {
                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    // Entries whose name has no file part, such as directory entries that end in a
                    // separator, are skipped; the folders are created from the file entries' paths
                    // instead.
                    string directoryName = Path.GetFileName(theEntry.Name);
                    if (directoryName != string.Empty)
                    {
                        string entryPath = Path.Combine(path, theEntry.Name);
                        // An entry that would land outside the target, such as ../x, throws and
                        // stops extraction; files written before it stay on disk.
                        if (!IsUnderFolder(path, entryPath))
                        {
                            throw new System.ArgumentException("压缩包内的文件路径不合法：" + theEntry.Name);
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                        // File.Create replaces an existing file of the same name.
                        using (FileStream streamWriter = File.Create(entryPath))
                        {
                            int size = 2048;
                            byte[] data = new byte[2048];
                            // Copies in 2048-byte blocks until Read returns 0 at the end of the
                            // current entry.
                            while (true)
                            {
                                size = s.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares full normalized paths after appending a separator to the root, so a sibling
        /// such as file2\x is not accepted as lying under file. The comparison ignores case, as
        /// Windows paths do.
        /// </summary>
        private static bool IsUnderFolder(string folder, string filePath)
        {
            string root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Opens the file read-only. A missing or locked file throws from the FileStream
        /// constructor, before the try, and the handler's outer catch reports it.
        /// </summary>
        public static byte[] GetFileByte(string fileUrl)
        {
            //定一个文件流把文件读入流中
            FileStream fileStream = new FileStream(fileUrl, FileMode.Open, FileAccess.Read);

            try
            {
                //生成byte[]数组
                byte[] fileByte = new byte[fileStream.Length];
                //把文件流读入这个字节数组
                fileStream.Read(fileByte, 0, (int)fileStream.Length);
                // The array is sized from the file length, so the whole file is held in memory and
                // is base64-encoded later.
                return fileByte;
            }
            catch (Exception ex)
            {
                // The new exception keeps only the message text of the original.
                throw new Exception(ex.Message);
            }
            finally
            {
                //关闭文件流
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

        }
        #endregion


        #region 日志记录
        /// <summary>
        /// Appends to one file per hour under the Logs folder, named RunLog_ followed by the year,
        /// month, day and 24-hour hour, so a new file starts each hour.
        /// </summary>
        public static void SaveLog(string jsonData)
        {

            if (Open_Log != "1")
            {
                return;
            }

            string filputh = string.Empty;
            string fileName = string.Empty;

            // The catch below swallows every logging failure, so a failed log write does not
            // interrupt request handling.
            try
            {
                string baseUrl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                fileName = string.Format("RunLog_{0}.txt", DateTime.Now.ToString("yyyyMMddHH"));
                filputh = Path.Combine(baseUrl, fileName);
                // Both branches append through CreateFile. The folder is created only when the
                // file for this hour does not exist yet.
                if (File.Exists(filputh))
                {

                    CreateFile(filputh, jsonData);
                    return;
                }
                Directory.CreateDirectory(baseUrl);
                CreateFile(filputh, jsonData);
            }
            catch
            {

            }
        }

        /// <summary>
        /// 日志内容写入文本文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileContent"></param>
        /// <returns></returns>
        public static bool CreateFile(string filePath, string fileContent)
        {
            // Opens the file in append mode with UTF-8, creating it if absent, and writes one line
            // per call.
            bool retValue = false;
            try
            {

                using (StreamWriter sw = new StreamWriter(filePath, true, System.Text.Encoding.UTF8))
                {
                    sw.WriteLine(fileContent);
                }

                retValue = true;

            }
            catch (Exception ex)
            {

                retValue = false;
                // The failure is rethrown rather than returned as false; SaveLog's catch absorbs
                // it.
                throw ex;
            }
            return retValue;
        }

        /// <summary>
        /// 日志输出前隐藏Secret的值
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private static string HideSecret(string json)
        {
            try
            {
                // Only top-level properties are checked, and the name match ignores case. For
                // example, {"secret":"x","a":{"Secret":"y"}} becomes
                // {"secret":"***","a":{"Secret":"y"}}, and a null Secret stays null.
                JObject jo = JObject.Parse(json);
                foreach (JProperty p in jo.Properties())
                {
                    if (string.Equals(p.Name, "Secret", StringComparison.OrdinalIgnoreCase) && p.Value.Type != JTokenType.Null)
                    {
                        p.Value = "***";
                    }
                }
                // The JSON is written again without indentation, so the logged text may differ in
                // spacing from the input.
                return jo.ToString(Formatting.None);
            }
            catch
            {
                // Text that is not a JSON object, such as empty, malformed or array text, is
                // returned unchanged.
                return json;
            }
        }


        #endregion
        /// <summary>
        /// Thin wrapper over Json.NET: null input throws ArgumentNullException, and empty text
        /// returns null for the model classes used here.
        /// </summary>
        public static T JsonToObject<T>(string str)
        {
            T t = JsonConvert.DeserializeObject<T>(str);
            return t;
        }
    }
}
