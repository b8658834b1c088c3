/*
 * Gathers file and device helpers. FileManage returns a downloaded file's local path by Guid from
 * a local table. If no usable copy is found, it queues a download that a single background thread
 * works off one request at a time, saving the file, recording its path and reporting through the
 * success or fail callback. The same class also resolves Android content and document URIs to file
 * paths. Helper adds dictionary extensions, an image recompression helper, and device id and MAC
 * readers; iWebViewClient keeps every link inside its WebView.
 */
using Android.Webkit;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Java.IO;
using Android.Widget;
using System.Net.Http;
using Android.Locations;
using Android.Content;
using System.Text;
using Android;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Telephony;
using Android.Content.PM;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Net.Wifi;
using Java.Lang;
using Android.Provider;
using Android.Database;

namespace TalreVio
{
	public class FileManage
	{
        public Handler Handler;
        public Action<string> Success;
        public Action Fail;
        public string Guid;
        public FileSqlTable SqlTable;
        /// <summary>
        /// The single worker running Down. It is null when no download is in progress; it is set
        /// and cleared only under the _Waitting lock.
        /// </summary>
        static Java.Lang.Thread _Thread;
        /// <summary>
        /// Pending download requests in arrival order. The head item is the one being downloaded.
        /// </summary>
        static List<FileManage> _Waitting = new List<FileManage>();

        /// <summary>
        /// Returns true only when a recorded file still exists on disk; success then runs at once
        /// on the calling thread. Otherwise it returns false and any result arrives later through
        /// the callbacks. If the device is offline, no callback is made at all.
        /// </summary>
        public static bool Download(string guid,Action<string> success=null,Action fail=null,Handler handler=null,FileSqlTable table = FileSqlTable.UploadFile)
        {
            if (string.IsNullOrWhiteSpace(guid))
                return false;
            string tableName = table.ToString();            
            if(tableName.IndexOf(".") != -1)            
                tableName = tableName.Split('.').Last();            
            // The local table keeps one Path per Guid. A missing row and a row whose file was
            // deleted both lead to a fresh download.
            var row = DBHelper.GetDataRowLite("select Path from {1} where Guid='{0}'", guid, tableName);
            if (row == null)
            {
                DownLoadFromService(handler, guid, table, success, fail);                
                return false;
            }
            var path = row["Path"].ToString();
            if (System.IO.File.Exists(path))
            {
                if (success != null)
                    success(path);
                return true;
            }
            else
            {                
                DownLoadFromService(handler, guid, table, success, fail);                                
                return false;
            }
        }

        public static bool DownloadThumbnail(string guid, Action<string> success = null, Action fail = null, Handler handler = null)
        {            
            return Download(guid, success, fail, handler, FileSqlTable.Thumbnail);            
        }        

        static void DownLoadFromService(Handler handler,string guid,FileSqlTable fqt, Action<string> success, Action fail)
        {
            // Offline requests are dropped without calling fail.
            if (!Common.IsOnline) return;
            lock (_Waitting)
            {
                _Waitting.Add(new FileManage()
                {
                    Handler = handler,
                    Guid = guid,
                    SqlTable = fqt,
                    Success = success,
                    Fail = fail
                });
                // A new worker starts only when none is running. Because Down clears _Thread under
                // this same lock, a request added after the queue empties is never left without a
                // worker. Repeated requests for the same Guid are queued and downloaded
                // separately.
                if (_Thread == null)
                    _Thread = Common.Thread(Down);
            }
        }

        private static void Down()
        {
            while (true)
            {
                FileManage dl;
                lock (_Waitting)
                {
                    if (_Waitting.Count == 0)
                    {
                        _Thread = null;
                        return;
                    }
                    dl = _Waitting[0];
                }
                try
                {
                    // Full files go to the "download" folder and thumbnails to "thumbnail",
                    // created on first use.
                    string path = Settings.FilePath(dl.SqlTable == FileSqlTable.UploadFile ? "download" : "thumbnail");
                    if (!System.IO.Directory.Exists(path))
                        System.IO.Directory.CreateDirectory(path);
                    // The file name is looked up on the server by Guid. With no matching row, only
                    // fail is called.
                    var row = DBHelper.GetData("select FileName from SY0_UploadFile where GUID='{0}'", dl.Guid);                                    
                    if (row != null)
                    {
                        var fileData=(dl.SqlTable == FileSqlTable.UploadFile ? 
                            HttpRequest.DownLoad(dl.Guid) : HttpRequest.DownLoadThumbnail(dl.Guid));                                              
                        if (fileData != null && fileData.Length > 0)
                        {                            
                            string fileName = row["FileName"];
                            string filePath = System.IO.Path.Combine(path, fileName);
                            // The server-supplied name is joined to the folder and must stay
                            // inside it; otherwise the request fails through the catch below.
                            if (!IsInsideFolder(path, filePath))
                                throw new System.IO.IOException("File name leads outside the target folder: " + fileName);
                            // Any existing file of that name is deleted first, so the new data
                            // fully replaces it.
                            System.IO.File.Delete(filePath);
                            using (System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
                            {                                
                                fs.Write(fileData, 0, fileData.Length);
                                fs.Flush();
                                fs.Close();
                            }
                            // Deleting before inserting leaves exactly one local record per Guid,
                            // pointing at the file just written.
                            DBHelper.ExecuteSqlLite("delete from {0} where GUID='{1}'", dl.SqlTable.ToString(), dl.Guid);
                            DBHelper.ExecuteSqlLite("insert into {0}(Guid,Path) values('{1}','{2}')", dl.SqlTable.ToString(), dl.Guid, filePath);
                            if(dl.Success!=null)
                            {
                                // With a handler, success runs on that handler's thread. Without
                                // one, it runs on this worker thread.
                                if (dl.Handler != null)
                                {
                                    dl.Handler.Post(() =>
                                    {
                                        dl.Success(filePath);
                                    });
                                }
                                else dl.Success(filePath);
                            }
                        }
                        else throw new System.IO.IOException("No data for file " + dl.Guid);
                    }
                    else if (dl.Fail != null)
                    {
                        if (dl.Handler != null)
                        {
                            dl.Handler.Post(() =>
                            {
                                dl.Fail();
                            });
                        }
                        else dl.Fail();
                    }
                } catch (System.Exception er) {
                    System.Console.WriteLine(er.ToString());
                    if (dl.Fail != null)
                    {
                        if (dl.Handler != null)
                            dl.Handler.Post(() => dl.Fail());
                        else dl.Fail();
                    }
                }
                // The request is removed only after it is handled, whether it succeeded or failed,
                // so the queue is never seen as empty while a download is running.
                lock (_Waitting)
                    _Waitting.Remove(dl);
            }
        }

        private static bool IsInsideFolder(string folder, string filePath)
        {
            // The separator is appended so that a sibling such as "download2" does not pass as
            // inside "download". For example, "download/../a" resolves outside "download/" and is
            // rejected.
            string root = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            return System.IO.Path.GetFullPath(filePath).StartsWith(root, System.StringComparison.Ordinal);
        }

        public static string GetPath(Android.Content.Context context, Android.Net.Uri uri)
        {
            //is kitkat and after
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat && DocumentsContract.IsDocumentUri(context, uri))
            {
                // For external storage, the document id has the form "volume:relative path". Only
                // the primary volume is mapped to a path; other volumes fall through to null.
                if ("com.android.externalstorage.documents" == uri.Authority)
                {
                    string[] split = DocumentsContract.GetDocumentId(uri).Split(':');
                    string type = split[0];
                    if ("primary" == type.ToLower())
                        return Android.OS.Environment.ExternalStorageDirectory + "/" + split[1];
                }
                else if ("com.android.providers.downloads.documents" == uri.Authority)
                {
                    string id = DocumentsContract.GetDocumentId(uri);
                    // A "raw:" id already holds the file path after the 4-character prefix. Any
                    // other id must be numeric to build the downloads content URI.
                    if (id.StartsWith("raw:"))
                        return id.Substring(4);
                    Android.Net.Uri contentUri = ContentUris.WithAppendedId(Android.Net.Uri.Parse("content://downloads/public_downloads"), System.Convert.ToInt64(id));
                    return GetDataColumn(context, contentUri, null, null);
                }
                else if ("com.android.providers.media.documents" == uri.Authority)
                {
                    // Media ids look like "image:123". The type picks the collection and the
                    // number after the colon is matched against _id. An unknown type leaves the
                    // URI null.
                    string[] split = DocumentsContract.GetDocumentId(uri).Split(':');
                    string type = split[0];
                    Android.Net.Uri _uri = null;
                    switch (type)
                    {
                        case "image":
                            _uri = MediaStore.Images.Media.ExternalContentUri;
                            break;
                        case "video":
                            _uri = MediaStore.Video.Media.ExternalContentUri;
                            break;
                        case "audio":
                            _uri = MediaStore.Audio.Media.ExternalContentUri;
                            break;
                    }
                    string selection = "_id=?";
                    string[] selectionArgs = new string[] { split[1] };
                    return GetDataColumn(context, _uri, selection, selectionArgs);

                }
            }
            //as usual handle other uri's
            else
            {
                if ("content" == uri.Scheme.ToLower())
                {
                    // A Google Photos content URI carries the path as its last segment, so no
                    // query is made for it.
                    if ("com.google.android.apps.photos.content" == uri.Authority)
                        return uri.LastPathSegment;
                    return GetDataColumn(context, uri, null, null);
                }
                else if ("file" == uri.Scheme.ToLower())
                {
                    return uri.Path;
                }
            }
            return null;
        }

        public static string GetDataColumn(Android.Content.Context context, Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            ICursor cursor = null;
            // The query asks only for the "_data" column and returns the value from the first row,
            // or null when there are no rows. The cursor is always closed.
            string s = "_data";
            string[] projection = new string[] { s };

            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    int index = cursor.GetColumnIndexOrThrow(s);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                if (cursor != null)
                    cursor.Close();
            }
            return null;
        }

        public static string GetBasePath(Android.Content.Context c)
        {
            // Builds the path as the external storage root, then "/data/", the package name and a
            // trailing slash.
            return string.Format("{0}/data/{1}/", Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, c.PackageName);            
        }
    }  

	public static class Helper
	{
		/// <summary>
		/// An existing key keeps its value. The dictionary is returned so that calls can be
		/// chained.
		/// </summary>
		public static Dictionary<TKey,TValue> TryAdd<TKey,TValue>(this Dictionary<TKey,TValue> dict,TKey key,TValue value)
		{
			if (!dict.ContainsKey(key))
				dict.Add(key, value);
			return dict;
		}			
		public static Dictionary<TKey,TValue> AddOrReplace<TKey,TValue>(this Dictionary<TKey,TValue> dict,TKey key,TValue value)
		{
			// Overwrites any existing value. It also returns the dictionary for chaining.
			dict[key] = value;
			return dict;
		}

		public static Bitmap LosslessScale(string path,int quality)
		{
			var bitmap= BitmapFactory.DecodeFile (path);
			MemoryStream stream = new MemoryStream ();
			// JPEG-encodes the decoded file at the given quality into memory and decodes the bytes
			// back into a new Bitmap.
			bitmap.Compress (Bitmap.CompressFormat.Jpeg, quality, stream);
			bitmap.Compress (Bitmap.CompressFormat.Jpeg, quality, stream);
			return BitmapFactory.DecodeByteArray (stream.ToArray(), 0, (int)stream.Length);			
		}

        public static string GetMacAddress()
        {
            string macString = null;
            string line = string.Empty;
            try
            {
                var wifi = Android.App.Application.Context.GetSystemService(Context.WifiService) as WifiManager;
                // The Wi-Fi manager is asked first. If it gives nothing, the first line of wlan0's
                // address file is read through a shell command.
                macString = wifi?.ConnectionInfo.MacAddress;
                if (!string.IsNullOrWhiteSpace(macString)) return macString;
                Java.Lang.Process p = Java.Lang.Runtime.GetRuntime().Exec("cat /sys/class/net/wlan0/address");
                InputStreamReader isr = new InputStreamReader(p.InputStream);
                LineNumberReader lineNumberReader = new LineNumberReader(isr);

                while (line != null)
                {
                    line = lineNumberReader.ReadLine();
                    if (line != null)
                    {
                        macString = line.Trim();
                        break;
                    }
                }
            }
            catch (System.Exception er) { System.Console.WriteLine(er.ToString()); }
            return macString;
        }

        public static string GetDeviceId()
        {
            string deviceID = string.Empty;
            try
            {
                string _PERMISSION = Manifest.Permission.ReadPhoneState;
                Android.App.Activity activity = Common.CurrentActivity;                
                // From Android 6 on, a missing phone-state permission makes this return empty. The
                // permission is requested with code 100 unless a rationale should be shown first,
                // so a later call can succeed.
                if (activity != null && Build.VERSION.SdkInt >= BuildVersionCodes.M && ContextCompat.CheckSelfPermission(activity, _PERMISSION) != Android.Content.PM.Permission.Granted)
                {
                    if (!ActivityCompat.ShouldShowRequestPermissionRationale(activity, _PERMISSION))
                        ActivityCompat.RequestPermissions(activity, new[] { _PERMISSION }, 100);
                }
                else
                {
                    var telManager = (TelephonyManager)Android.App.Application.Context.GetSystemService(Context.TelephonyService);
                    // From Android 8 on, the identifier is read through Imei; older versions use
                    // DeviceId.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                        deviceID = telManager.Imei;
                    else
                        deviceID = telManager.DeviceId;
                }
            }
            catch (System.Exception er) { System.Console.WriteLine(er.ToString()); }
            return deviceID;
        }

        /// <summary>
        /// script.FormatFieldSign(values): the @@field#x@@ tokens of ProgramSettings.FormatFieldSign.
        /// </summary>
        public static string FormatFieldSign(this string signString, Dictionary<string, string> values = null)
        {
            return ProgramSettings.FormatFieldSign(signString, values);
        }

    }

	public class iWebViewClient:WebViewClient
	{			
		public override bool ShouldOverrideUrlLoading (WebView view, IWebResourceRequest request)
		{
			try 
			{
				// Every link is loaded in this same WebView. Returning true stops the system from
				// opening it elsewhere.
				view.LoadUrl (request.Url.ToString ());
			}
			catch(System.Exception er) { System.Console.WriteLine (er.ToString ()); }
			return true;
		}

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
        }


    }

}
