/*
 * Wraps the app's HTTP traffic to its server in static methods and settings shared by the whole
 * process. Most calls name an HttpRequestMode and key/value pairs. Request(mode, ...) serializes
 * these to JSON, passes the text through Common.Encrypt and posts it as one form field to
 * HttpRequestUrl through the byte-array POST overload, which does the network I/O. The database,
 * auto-ID, file, flow, login and error helpers are thin wrappers over that path. Upload,
 * UploadImage, DownLoad and ServiceCheck open their own connections. A static retry counter is
 * shared by all callers and cleared after a successful byte-array POST.
 */
using Android.Content;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Linq;

namespace TalreVio
{
    public class HttpRequest
    {
        /// <summary>
        /// Base endpoint for mode requests, uploads, downloads and the service check. The
        /// TALREVIO_SERVER environment variable overrides the built-in default when it is set.
        /// UrlLocal derives the paths of sibling handlers from this value.
        /// </summary>
        static string HttpRequestUrl = System.Environment.GetEnvironmentVariable("TALREVIO_SERVER") ?? "https://www.app-server.example/login/Handler/Mobile2.ashx";
        public static bool IsHtml = false;
        public static bool IsShowHomepage = false;
        public static string Default_COMP = "NC";
        /// <summary>
        /// Joined with Common.UD.NO_COMP as "NO_COMP|DataBaseID" for the dbid field in Paging and
        /// UpdateDatas. While it stays empty, the value sent ends with the bar, e.g. "01|".
        /// </summary>
        public static string DataBaseID = string.Empty;
        public static bool IsRoadFlow = false;
        public static bool IsOffLine = true;

        /// <summary>
        /// Turns alternating key, value arguments into a dictionary: ("sql", "select 1") becomes {
        /// sql: "select 1" }. An odd count reads past the end of the array and throws. A repeated
        /// key makes Dictionary.Add throw. Neither exception is caught here.
        /// </summary>
        public static string Request(HttpRequestMode mode, params string[] param)
        {
            Dictionary<string, string> datas = new Dictionary<string, string>();
            for (int i = 0; i < param.Length; i += 2)
            {
                datas.Add(param[i], param[i + 1]);
            }
            return Request(mode, datas);
        }

        /// <summary>
        /// Counts consecutive failures for Request(mode, datas). It is static, so every caller
        /// shares it, and the byte-array POST resets it to 0 on success.
        /// </summary>
        static int Retry = 0;

        /// <summary>
        /// Builds the encrypted form body for a mode request and posts it. The mode is written into
        /// the caller's dictionary under RequestMode, so the dictionary passed in comes back
        /// changed. Returns the response text, or null once the retries run out.
        /// </summary>
        public static string Request(HttpRequestMode mode, Dictionary<string, string> datas)
        {
            string json = string.Empty;
            string value = string.Empty;
            try
            {
                datas["RequestMode"] = mode.ToString(); //方法

                json = JsonConvert.SerializeObject(datas);
                json = Common.Encrypt(json, "<encryption-key>");

                // UrlEncode keeps characters that form decoding treats specially, such as '+', '&'
                // and '=', intact inside the json field.
                value = System.Web.HttpUtility.UrlEncode(json);
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes("json=" + value); //轉化

                return Request(HttpRequestUrl, byteArray);

            }
            catch (Exception ex)
            {
                // Retry++ compares the old value, so a failure with Retry at 0, 1, 2 or 3 each
                // triggers a retry: five attempts in all. On the fifth failure Retry is 4, so the
                // request is logged, the counter goes back to 0 and null is returned. The
                // recursive call reuses the same dictionary, so RequestMode is simply overwritten.
                if (Retry++ <= 3)
                {
                    return Request(mode, datas);
                }
                else
                {
                    Console.WriteLine(mode.ToString());
                    Console.WriteLine(json);
                    Console.WriteLine(ex);
                    // For flow requests the log also shows the endpoint with the encoded body
                    // appended as a query string.
                    if (mode == HttpRequestMode.Flow)
                    {
                        Console.WriteLine(HttpRequestUrl + "?json=" + value);
                    }
                    Retry = 0;
                    return null;
                }

            }
        }
        
        /// <summary>
        /// Plain GET that returns the UTF-8 response body. timeout is in seconds, so 60 becomes
        /// 60000 ms. Any failure is logged, shown to the user through MessageBox with the OMG
        /// string resource, and turned into null. This includes a non-success status, which
        /// GetResponse raises as a WebException.
        /// </summary>
        public static string Request(string url, int timeout = 60)
        {
            try
            {
                // These ServicePointManager settings are process-wide and are set again before
                // each request. The validation line appends another lambda to the existing
                // delegate. A multicast delegate returns the result of its last handler, so right
                // after this line a certificate is accepted only when sslPolicyErrors is None.
                ServicePointManager.CheckCertificateRevocationList = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = ServicePointManager.ServerCertificateValidationCallback + new System.Net.Security.RemoteCertificateValidationCallback((senderj, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);

                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "GET";
                request.Timeout = timeout * 1000;

                HttpWebResponse response = request.GetResponse() as HttpWebResponse;

                StreamReader myStreamReader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);
                string retString = myStreamReader.ReadToEnd();
                myStreamReader.Close();
                myStreamReader.Dispose();

                response.Close();
                response.Dispose();

                request.Abort();

                return retString;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                MessageBox.Show(Common.CurrentActivity, null, Resource.String.OMG);
                return null;
            }
        }
        
        /// <summary>
        /// Posts the dictionary as JSON in the form field json, without the Common.Encrypt step
        /// that mode requests use. Serialization and network failures are logged and yield null,
        /// with no retry.
        /// </summary>
        public static string Request(string url, Dictionary<string, string> datas)
        {
            string json = string.Empty;
            string value = string.Empty;
            try
            {
                json = JsonConvert.SerializeObject(datas);
                value = System.Web.HttpUtility.UrlEncode(json);
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes("json=" + value); //轉化
                
                return Request(url, byteArray);

            }
            catch (Exception ex)
            {
                Console.WriteLine(json);
                Console.WriteLine(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Posts a standard form body built from alternating key, value arguments: ("a", "x y",
        /// "b", "1") becomes "a=x+y&amp;b=1". Values are URL-encoded, but keys are written as
        /// given. An odd count throws inside the try and yields null.
        /// </summary>
        public static string Request(string url, params string[] pars)
        {
            try
            {
                List<string> list = new List<string>();

                for (int i = 0; i < pars.Length; i += 2)
                {
                    list.Add(pars[i] + "=" + System.Web.HttpUtility.UrlEncode(pars[i + 1]));
                }

                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(string.Join("&", list));

                return Request(url, byteArray);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// POST
        /// </summary>
        /// <param name="url"></param>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        public static string Request(string url, byte[] byteArray)
        {
            // Shared POST used by Request(mode, datas), Request(url, datas) and Request(url,
            // pars), with a 30 s timeout, a form content type and a UTF-8 response. It has no
            // try/catch, so network and HTTP errors propagate to the caller. That is what drives
            // the retry in Request(mode, datas) and the null returns in the other overloads.
            ServicePointManager.CheckCertificateRevocationList = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = ServicePointManager.ServerCertificateValidationCallback + new System.Net.Security.RemoteCertificateValidationCallback((senderj, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);

            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "POST";
            request.Timeout = 30000;
            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must match exactly the number of bytes written to the request stream
            // below.
            request.ContentLength = byteArray.Length;

            Stream newStream = request.GetRequestStream();
            newStream.Write(byteArray, 0, byteArray.Length);
            newStream.Close();
            newStream.Dispose();

            HttpWebResponse response = request.GetResponse() as HttpWebResponse;

            StreamReader myStreamReader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);
            string retString = myStreamReader.ReadToEnd();
            myStreamReader.Close();
            myStreamReader.Dispose();

            response.Close();
            response.Dispose();

            request.Abort();

            // Reached only after a full response, so a success that follows earlier failures
            // clears the shared counter for the next request.
            Retry = 0;
            return retString;
        }

        #region Mobile2.ashx

        public static string UrlLocal //url
        {
            get
            {
                string html = HttpRequestUrl.Split('/')[4];
                return HttpRequestUrl.Substring(0, HttpRequestUrl.IndexOf(html));
            }
        }

        /// <summary>
        /// method
        /// </summary>
        /// <param name="method"></param>
        /// <param name="pars"></param>
        /// <returns></returns>
        public static string RequestMobileAspx(string method, params string[] pars)
        {
            // Inserting method and then "method" at index 0 leaves the pair in the right order.
            // RequestMobileAspx("X", "a", "1") sends method=X&a=1, unencrypted, through the plain
            // form-encoded overload.
            List<string> list = new List<string>(pars);
            list.Insert(0, method);
            list.Insert(0, "method");

            return Request(UrlLocal + "/handler/mobile.aspx", list.ToArray());
        }

        #endregion

        #region DB
        /// <summary>
        /// 查資料
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static string GetDataTable(string sql)
        {
            // Returns the server's response text for the query, or null once Request(mode) runs
            // out of retries.
            return Request(HttpRequestMode.GetDataTable, "sql", sql);
        }

        public static string Paging(string sql, int pageSize, int pageIndex)
        {
            // pageSize and pageIndex are sent as decimal strings. dbid joins the company number
            // and DataBaseID with a bar.
            return Request(HttpRequestMode.Paging, "sql", sql, "pageSize", pageSize.ToString(),
                "pageIndex", pageIndex.ToString(), "dbid", Common.UD.NO_COMP + "|" + DataBaseID);
        }

        public static int ExecuteSql(string sql)
        {
            // Convert.ToInt32 turns a null response (retries exhausted) into 0 and throws
            // FormatException on non-numeric text.
            return Convert.ToInt32(Request(HttpRequestMode.ExecuteSql, "sql", sql));
        }

        public static object ExecuteCommand(string sql, string[] pars)
        {
            // The parameters travel as one bar-joined string, so ["a", "b"] is sent as "a|b". A
            // null array makes string.Join throw.
            return Request(HttpRequestMode.ExecuteCommand, "sql", sql, "pars", string.Join("|", pars));
        }

        public static string QuerySqlBuilder(string proid, string pageid, string json)
        {
            // userdata carries the serialized Common.UD.Datas next to the page's values JSON.
            // ListControl.Init uses the returned text as its query SQL.
            return Request(HttpRequestMode.QuerySqlBuilder, "proid", proid, "pageid", pageid,
                "values", json, "userdata", JsonConvert.SerializeObject(Common.UD.Datas));
        }

        /// <summary>
        /// SQL
        /// </summary>
        /// <param name="proid"></param>
        /// <param name="pageid"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static string UpdateDatas(string proid, string pageid, Dictionary<string, string> datas)
        {
            // Wrapping the single row in a list makes json a one-element array, e.g. [{"id":"1"}].
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            list.Add(datas);
            string json = JsonConvert.SerializeObject(list);

            return Request(HttpRequestMode.UpdateDatas, "proid", proid, "pageid", pageid, "json", json, "dbid", Common.UD.NO_COMP + "|" + DataBaseID);
        }
        #endregion

        #region AutoID
        public static string GetAutoID(string field, string tableName, string[] sign, DateTime? date = null)
        {
            // Offline, a new GUID is returned as the ID without contacting the server.
            if (OffLine.Check)
            {
                return Guid.NewGuid().ToString();
            }

            Dictionary<string, string> datas = new Dictionary<string, string>();
            datas.Add("field", field);
            datas.Add("tableName", tableName);
            // Without a date, Now is used, which online costs a server query for GETDATE. In this
            // custom format, '/' is replaced by the current culture's date separator.
            datas.Add("date", (date ?? Now).ToString("yyyy/MM/dd"));
            // sign must have at least one element, or this index throws. Its third element is sent
            // as sign2 only when the array has one.
            datas.Add("sign", sign[0]);
            if (sign.Length > 2)
            {
                datas.Add("sign2", sign[2]);
            }

            return Request(HttpRequestMode.GetAutoID, datas);
        }
        #endregion

        #region 附件
        /// <summary>
        /// 檔案上傳
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="bytes"></param>
        /// <param name="guid"></param>
        /// <param name="proid"></param>
        /// <returns></returns>
        public static bool Upload(string fileName, byte[] bytes, string guid = null, string proid = null, Control.iControl con=null)
        {
            try
            {
                // A missing guid gets a fresh one. The same value goes to the server in the json
                // part and, once a response is read, to con.
                if (guid == null)
                {
                    guid = Guid.NewGuid().ToString();
                }
                Dictionary<string, string> datas = new Dictionary<string, string>();
                datas.Add("RequestMode", HttpRequestMode.Upload.ToString());
                datas.Add("guid", guid);
                // proid falls back to the current program's ID, or to the literal text "null" when
                // no program is open.
                if (proid == null)
                {
                    if (Common.CurrentPro != null)
                    {
                        proid = Common.CurrentPro.ProID;
                    }
                    else
                    {
                        proid = "null";
                    }
                }
                datas.Add("proid", proid);
                datas.Add("no_comp", Common.UD.NO_COMP);
                datas.Add("fileName", fileName);
                
                // The boundary is the clock's tick count in hex, so it changes on each call. It
                // must not occur inside the file bytes, which are written unescaped.
                string boundary = "---------------" + DateTime.Now.Ticks.ToString("x");
                byte[] beginBoundary = System.Text.Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
                byte[] endBoundary = System.Text.Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");

                string fileheaderTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n"
                    + "Content-Type: application/octet-stream\r\n\r\n";

                byte[] fileheader = Encoding.UTF8.GetBytes(string.Format(fileheaderTemplate, "file", fileName));

                // Body layout: opening boundary, file part headers, raw file bytes, then a new
                // boundary that closes the file part and opens a json part holding the unencrypted
                // request fields, then the closing boundary.
                Stream stream = new MemoryStream();
                stream.Write(beginBoundary, 0, beginBoundary.Length);
                stream.Write(fileheader, 0, fileheader.Length);
                stream.Write(bytes, 0, bytes.Length);

                // The leading \r\n is what ends the file content before the next boundary line.
                string headerTemplate = "\r\n--" + boundary + "\r\n" +
                    "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n" +
                    "{1}\r\n";
                byte[] headerbytes = Encoding.UTF8.GetBytes(string.Format(headerTemplate, "json", JsonConvert.SerializeObject(datas)));
                stream.Write(headerbytes, 0, headerbytes.Length);
                stream.Write(endBoundary, 0, endBoundary.Length);

                // The stream has to be rewound before it is copied into the array; otherwise Read
                // starts at the end and returns nothing.
                stream.Position = 0;

                byte[] byteArray = new byte[stream.Length];
                stream.Read(byteArray, 0, byteArray.Length);
                stream.Close();

                ServicePointManager.CheckCertificateRevocationList = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = ServicePointManager.ServerCertificateValidationCallback + new System.Net.Security.RemoteCertificateValidationCallback((senderj, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(HttpRequestUrl);
                request.Method = "POST";
                // 100 s timeout, longer than the 30 s used for form posts.
                request.Timeout = 100000;
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                request.ContentLength = byteArray.Length;

                Stream requestStream = request.GetRequestStream();
                requestStream.Write(byteArray, 0, byteArray.Length);
                requestStream.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                string responseText;
                using (var sr = new System.IO.StreamReader(response.GetResponseStream(), System.Text.Encoding.GetEncoding("utf-8")))
                {
                    responseText = sr.ReadToEnd();
                }

                response.Close();
                request.Abort();

                // con receives the guid as soon as any response has been read, before the result
                // is parsed and whatever that result is.
                if (con != null)
                {
                    con.Value = guid;
                }
                // Convert.ToBoolean accepts "True" or "False" in any case. Other text throws
                // FormatException, which the catch turns into false.
                return Convert.ToBoolean(responseText);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same multipart upload as Upload, but the json part names UploadImage as the mode. When
        /// fs is given, it also carries the field settings' program ID, field and mode; otherwise
        /// proid is the text "null". Indexer assignment here means a key set twice cannot throw.
        /// Every failure, a non-boolean response included, returns false without logging, and no
        /// control is updated.
        /// </summary>
        public static bool UploadImage(string fileName, byte[] bytes, string guid = null, FieldSettings fs = null)
        {
            try
            {
                if (guid == null)
                {
                    guid = Guid.NewGuid().ToString();
                }

                Dictionary<string, string> datas = new Dictionary<string, string>();
                datas["RequestMode"] = HttpRequestMode.UploadImage.ToString();
                datas["guid"] = guid;
                datas["no_comp"] = Common.UD.NO_COMP;
                datas["fileName"] = fileName;
                if (fs != null)
                {
                    datas["proid"] = fs.Parent.ProID;
                    datas["field"] = fs.Field;
                    datas["mode"] = fs.Mode;
                }
                else
                {
                    datas["proid"] = "null";
                }
                
                string boundary = "---------------" + DateTime.Now.Ticks.ToString("x");
                byte[] beginBoundary = Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
                byte[] endBoundary = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");

                string fileheaderTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n"
                    + "Content-Type: application/octet-stream\r\n\r\n";

                byte[] fileheader = Encoding.UTF8.GetBytes(string.Format(fileheaderTemplate, "file", fileName));

                Stream stream = new MemoryStream();
                stream.Write(beginBoundary, 0, beginBoundary.Length);
                stream.Write(fileheader, 0, fileheader.Length);
                stream.Write(bytes, 0, bytes.Length);

                string headerTemplate = "\r\n--" + boundary + "\r\n" +
                    "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n" +
                    "{1}\r\n";
                byte[] headerbytes = Encoding.UTF8.GetBytes(string.Format(headerTemplate, "json", JsonConvert.SerializeObject(datas)));
                stream.Write(headerbytes, 0, headerbytes.Length);
                stream.Write(endBoundary, 0, endBoundary.Length);

                stream.Position = 0;

                byte[] byteArray = new byte[stream.Length];
                stream.Read(byteArray, 0, byteArray.Length);
                stream.Close();

                ServicePointManager.CheckCertificateRevocationList = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = ServicePointManager.ServerCertificateValidationCallback + new System.Net.Security.RemoteCertificateValidationCallback((senderj, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(HttpRequestUrl);
                request.Method = "POST";
                request.Timeout = 100000;
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                request.ContentLength = byteArray.Length;

                Stream requestStream = request.GetRequestStream();
                requestStream.Write(byteArray, 0, byteArray.Length);
                requestStream.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                string responseText;
                using (var sr = new System.IO.StreamReader(response.GetResponseStream(), System.Text.Encoding.GetEncoding("utf-8")))
                {
                    responseText = sr.ReadToEnd();
                }

                response.Close();
                request.Abort();

                return Convert.ToBoolean(responseText);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 下載
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static byte[] DownLoad(string guid, HttpRequestMode mode = HttpRequestMode.DownLoad)
        {
            // Uses the same encrypted json form field as Request(mode, datas), but returns the
            // binary response as bytes. There is no try/catch or retry, so failures propagate to
            // the caller and the shared Retry counter is untouched.
            Dictionary<string, string> datas = new Dictionary<string, string>();
            datas.Add("RequestMode", mode.ToString());
            datas.Add("guid", guid);

            string json = JsonConvert.SerializeObject(datas);
            json = Common.Encrypt(json, "<encryption-key>");

            json = System.Web.HttpUtility.UrlEncode(json);
            byte[] byteArray = System.Text.Encoding.UTF8.GetBytes("json=" + json); //轉化

            ServicePointManager.CheckCertificateRevocationList = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = ServicePointManager.ServerCertificateValidationCallback + new System.Net.Security.RemoteCertificateValidationCallback((senderj, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);

            HttpWebRequest request = WebRequest.Create(HttpRequestUrl) as HttpWebRequest;
            request.Method = "POST";
            request.Timeout = 30000;
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = byteArray.Length;

            Stream newStream = request.GetRequestStream();
            newStream.Write(byteArray, 0, byteArray.Length);
            newStream.Close();
            newStream.Dispose();

            HttpWebResponse response = request.GetResponse() as HttpWebResponse;
            Stream stream = response.GetResponseStream();

            MemoryStream send = new MemoryStream();

            // Copies the response until Read returns 0. Each Read yields at most 2048 bytes, so a
            // 5000-byte body takes at least three reads.
            byte[] buffer = new byte[2048];
            int length = stream.Read(buffer, 0, buffer.Length);
            while (length > 0)
            {
                send.Write(buffer, 0, length);
                length = stream.Read(buffer, 0, buffer.Length);
            }

            buffer = send.ToArray();
            send.Close();
            send.Dispose();

            response.Close();
            response.Dispose();

            request.Abort();

            return buffer;
        }

        public static byte[] DownLoadThumbnail(string guid)
        {
            // Reuses DownLoad with the thumbnail mode; everything else is identical.
            return DownLoad(guid, HttpRequestMode.DownLoadThumbnail);
        }

        /// <summary>
        /// 刪除
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public static bool DeleteFile(string guid)
        {
            // Offline, the file is removed through OffLine.DeleteFile and success is reported
            // without a server call. Online, a null response after failed retries converts to
            // false, and text other than a boolean throws.
            if (OffLine.Check)
            {
                OffLine.DeleteFile(guid);
                return true;
            }
            return Convert.ToBoolean(Request(HttpRequestMode.DeleteFile, "guid", guid));
        }
        #endregion

        #region 流程

        /// <summary>
        /// 未簽核表單
        /// </summary>
        /// <param name="type"></param>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static string Flow(string type, Dictionary<string, string> datas)
        {
            // type is written into the caller's dictionary, and Request then adds RequestMode, so
            // the dictionary comes back changed.
            datas["type"] = type;
            return Request(HttpRequestMode.Flow, datas);
        }
        #endregion

        #region 單一登入
        public static bool SingleLogin(Context context, string userid, bool replace)
        {
            // devicekey is sent empty and replace as "True" or "False". A null response after the
            // retries run out converts to false.
            return Convert.ToBoolean(Request(HttpRequestMode.SingleLogin,
                 "userid", userid, "devicekey", string.Empty, "replace", replace.ToString()));
        }
        #endregion

        #region 版控
        public static string GetUrl(string type="")
        {
            // type defaults to an empty string, which is still sent as a field.
            return Request(HttpRequestMode.GetUrl, "type", type);
        }
        #endregion

        #region error

        public static void WriteError(string msg)
        {
            // pid is the literal text "null" when no program is open. The response is discarded,
            // as is the null returned after failed retries.
            Request(HttpRequestMode.WriteError,
                "uid", Common.UD.NO_USER,
                "cid", Common.UD.NO_COMP,
                "pid", Common.CurrentPro==null?"null":Common.CurrentPro.ProID,
                "msg", msg);
        }

        #endregion

        #region 遠端Data
        /// <summary>
        /// Offline, this is the device clock. Online, it is the database server's GETDATE, fetched
        /// by a query on every read from the date column of the first returned row, so each access
        /// costs a network round trip.
        /// </summary>
        public static DateTime Now
        {
            get
            {
                if (OffLine.Check)
                {
                    return DateTime.Now;
                }
                else
                {
                    return Convert.ToDateTime(DBHelper.JsonToList(GetDataTable("SELECT GETDATE() AS date"))[0]["date"]);
                }
            }
        }
        #endregion

        #region 測試服器訊號
        /// <summary>
        /// True only when a GET to HttpRequestUrl returns 200 within 10 s. Any other status makes
        /// GetResponse throw a WebException. That exception, like timeouts and other errors, is
        /// logged and leaves the result false.
        /// </summary>
        public static bool ServiceCheck
        {
            get
            {
                bool flag = false;
                try
                {

                    ServicePointManager.CheckCertificateRevocationList = false;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    ServicePointManager.ServerCertificateValidationCallback = ServicePointManager.ServerCertificateValidationCallback + new System.Net.Security.RemoteCertificateValidationCallback((senderj, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);

                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(HttpRequestUrl);
                    // A browser-style user agent string is sent with this probe only.
                    request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko";
                    request.Method = "GET";
                    request.Timeout = 10000;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                    if (response.StatusCode == HttpStatusCode.OK) { flag = true; }
                    response.Close();
                }
                catch (WebException webEx)
                {
                    Console.WriteLine("\r\nWebException Raised. The following error occured : {0}", webEx.Status);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("\nThe following Exception was raised : {0}", ex.Message);
                }
                return flag;
            }
        }

        #endregion

        #region 欄位驗證

        /// <summary>
        /// Asks the Verify handler, located through UrlLocal, to check one field. It sends the
        /// program ID, page, field name and all of the parent's form values as JSON, posted
        /// unencrypted through Request(url, datas). Returns the response text, or null on failure.
        /// </summary>
        public static string Verify(FieldSettings fs)
        {
            Dictionary<string, string> datas = new Dictionary<string, string>();
            datas["proid"] = fs.Parent.ProID;
            datas["pageid"] = fs.PageID;
            datas["field"] = fs.Field;
            datas["data"] = JsonConvert.SerializeObject(fs.Parent.GetFormDatas());

            return Request(UrlLocal + "Handler/Verify.aspx", datas);
        }
        #endregion
    }
}
