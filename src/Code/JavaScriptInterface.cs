/*
 * Exposes native app actions to JavaScript running in a WebView. Pages call the exported methods,
 * and Commoncs routes on a type string to open activities, run field buttons, return user data or
 * hold a hand-off value. Results go back either as the method's return string or later through
 * CallJs, which posts a "javascript:" URL to the View field. View must therefore be assigned
 * before any path that posts to it. The static TempData is shared by every instance:
 * Commoncs("TempData") writes it, and Parameter("TempData") reads it once and clears it. Most
 * program and user state is read from Common.CurrentPro and Common.UD.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Webkit;
using Android.Util;
using Android.Graphics;
using Android.Media;

using Java.Interop;

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

using System.Net.Http;

using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;

using System.Data;
using TalreVio.Control;


namespace TalreVio.Code
{
    public class JavaScriptInterface : Java.Lang.Object
    {
        /// <summary>
        /// Hosting activity, used to start intents, show dialogs and finish the screen.
        /// </summary>
        Activity Context;
        /// <summary>
        /// Set by the host after construction; CallJs, Confirm, OpenFile, Signature, QRCode and
        /// ShowUrlCurrent all post through it and need it to be non-null.
        /// </summary>
        public WebView View;
        /// <summary>
        /// Static, so a value stored from one page is still there for a later instance until it is
        /// read through Parameter("TempData").
        /// </summary>
        static string TempData;
        /// <summary>
        /// Computed once when the instance is created and returned unchanged by Commoncs("Token").
        /// </summary>
        public string Token = Common.Token(false);
        /// <summary>
        /// Filled by the host and returned as JSON by Parameter("Parameters").
        /// </summary>
        public Dictionary<string, string> Parameters = new Dictionary<string, string>();

        public JavaScriptInterface(Activity context)
        {
            Context = context;
        }

        [Export]
        [JavascriptInterface]
        public string Commoncs(string type, string value)
        {
            // Each case either returns a string to the page or breaks, which returns null at the
            // end; an unknown type does nothing and returns null.
            switch (type)
            {
                case "ProID":
                    // Replaces the current program with a new ProgramSettings that carries only
                    // the ProID.
                    Common.CurrentPro = new ProgramSettings() { ProID = value };
                    break;
                case "ImageBase":
                    {
                        // Single quotes are doubled so the Guid stays inside the SQL literal, and
                        // a null value becomes an empty string.
                        var dr = DBHelper.GetDataRowLite("select Path from UploadFile where Guid='{0}'", (value ?? "").Replace("'", "''"));
                        // When no local row matches the Guid, the method returns null.
                        if (dr == null) { break; }
                        string path = dr["Path"].ToString();
                        // InSampleSize 4 decodes at a quarter of the width and height, so a
                        // 4000x3000 photo becomes about 1000x750, a sixteenth of the pixels,
                        // before it is Base64-encoded.
                        var options = new BitmapFactory.Options { InSampleSize = 4, InPurgeable = true };
                        Bitmap temp = BitmapFactory.DecodeFile(path, options);
                        // If decoding fails the bitmap is null and BitmapToBase returns null.
                        return BitmapToBase(temp);
                    }
                case "Button":
                    {
                        // Expects JSON with "pageid", "field" and "data", where "data" is an
                        // object of string values; a missing key throws KeyNotFoundException.
                        var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(value);
                        var temp = JsonConvert.DeserializeObject<Dictionary<string, string>>(data["data"].ToString());
                        // Builds a fresh ProgramSettings from the current ProID and looks up the
                        // field by page, then by field name.
                        ProgramSettings db = new ProgramSettings(Common.CurrentPro.ProID);
                        FieldSettings fs = db.Fields[data["pageid"].ToString()][data["field"].ToString()];
                        // Control types other than these three are ignored.
                        switch (fs.ControlType)
                        {
                            case ControlType.UrlButton:
                                iUrlButton.ShowUrl(Context, fs, temp);
                                break;
                            case ControlType.SqlButton:
                                // Field placeholders in the SQL script are filled from the page's
                                // data before it runs; the scalar result is discarded.
                                DBHelper.ExecuteScalar(ProgramSettings.FormatFieldSign(fs.SqlScript, temp));
                                break;
                            case ControlType.FlowButton:
                                iFlowButton fb = new iFlowButton(Context, fs);
                                fb.iFlowButton_Click(null, null);
                                break;
                        }
                        break;
                    }
                case "UserData":
                    return JsonConvert.SerializeObject(Common.UD.Datas);
                case "Phone":
                    {
                        // ActionCall places the call with no dialer confirmation step, which
                        // Android allows only when the call-phone permission has been granted.
                        var intent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse("tel:" + value));
                        Context.StartActivity(intent);
                        break;
                    }
                case "Logout":
                    {
                        // Clears the stored user data, then starts Activity1 and finishes this
                        // screen so Back does not return to it.
                        UserDatas.Delete();
                        Context.StartActivity(new Intent(Context, typeof(Activity1)));
                        Context.Finish();
                        break;
                    }
                case "ChangeComp":
                    {
                        // Passes the current user id and password so the company selector can sign
                        // in again and restart the app under the chosen company.
                        var intent = new Intent(Context, typeof(CommonActivity));
                        intent.PutExtra("Type", "CompSelector");
                        intent.PutExtra("Userid", Common.UD.NO_USER);
                        intent.PutExtra("Password", Common.UD.Password);
                        intent.PutExtra("Mode", "ChangeComp");
                        intent.PutExtra("Restart", true);
                        Context.StartActivity(intent);
                        break;
                    }
                case "Token":
                    return Token;
                case "ShowSimpleReport":
                    {
                        // The value must be JSON with a "name" key, which becomes the report
                        // screen's title.
                        var temp = JsonConvert.DeserializeObject<Dictionary<string, string>>(value);
                        var intent = new Intent(Context, typeof(CommonActivity));
                        intent.PutExtra("Type", "SimpleReport");
                        intent.PutExtra("Url", HttpRequest.GetUrl() + "Mobile/SimpleReport.html");
                        intent.PutExtra("Title", temp["name"]);
                        Context.StartActivity(intent);
                        break;
                    }
                case "TempData":
                    {
                        // Overwrites any value that has not been read yet.
                        TempData = value;
                        break;
                    }
                case "OpenProgress":
                    {
                        MessageBox.OpenProgress(Context, "", "Loading");
                        break;
                    }
                case "CloseProgress":
                    {
                        MessageBox.CloseProgress();
                        break;
                    }
                case "SimpleReport":
                    {
                        // Here the value is a ProID, and its full settings are loaded before
                        // ReportActivity opens.
                        Common.CurrentPro = new ProgramSettings(value);
                        var intent = new Intent(Context, typeof(ReportActivity));
                        Context.StartActivity(intent);
                        break;
                    }
                case "QRCode":
                    {
                        new iQRCodeText(Context, new FieldSettings())
                        {
                            Result = new Action<string>(c =>
                            {
                                string cc = c.ToLower();
                                if (cc.StartsWith("http://") || cc.StartsWith("https://"))
                                {
                                    View.Post(() => { MessageBox.Confirm(Context, "", Context.GetString(Resource.String.AlertOpenUrl), (o, b) => { iUrlButton.ShowUrl(Context, c); }); });
                                }
                                else
                                {
                                    // JsString turns the scanned text into a quoted JS string
                                    // literal, so quotes and backslashes in the code cannot break
                                    // the call.
                                    CallJs(string.Format("app_result('QRCode',{0})", JsString(c)));
                                }
                            })
                        }.ShowQRCode();
                        break;
                    }
                case "PayCode":
                    {
                        var intent = new Intent(Context, typeof(CommonActivity));
                        var temp = JsonConvert.DeserializeObject<Dictionary<string, string>>(value);
                        // The field is looked up on the current program and handed over through
                        // Common.Temp. The raw JSON goes along as the "datas" extra.
                        FieldSettings fs = Common.CurrentPro.Fields[temp["PageID"]][temp["Field"]];
                        intent.PutExtra("Type", "PayCode");
                        intent.PutExtra("datas", value);
                        Common.Temp = fs;
                        Context.StartActivity(intent);
                        break;
                    }
                case "Sound":
                    {
                        // Downloads the file named by the value, then plays it once. A new
                        // SoundPool is built on every call.
                        FileManage.Download(value, p =>
                        {
                            SoundPool.Builder sB = new SoundPool.Builder();
                            sB.SetMaxStreams(10); // 最大聲音數值
                            sB.SetAudioAttributes(new AudioAttributes.Builder().SetUsage(AudioUsageKind.Media).Build());
                            SoundPool soundPool = sB.Build();
                            // Load is asynchronous, so playback waits for LoadComplete: left and
                            // right volume 1, priority 0, no loop, normal rate.
                            soundPool.LoadComplete += (s, e) => { soundPool.Play(e.SampleId, 1, 1, 0, 0, 1); };
                            soundPool.Load(p, 1);
                        }, null, null, FileSqlTable.UploadFile);
                        break;
                    }
                case "MobileHtml":
                    {
                        var intent = new Intent(Context, typeof(CommonActivity));
                        intent.PutExtra("Type", "MobileHtml");
                        // A value that does not start with "{" is taken as a plain URL; otherwise
                        // each JSON key and value becomes a string extra of the same name.
                        if (!value.StartsWith("{"))
                        {
                            intent.PutExtra("Url", value);
                        }
                        else
                        {
                            var temp = JsonConvert.DeserializeObject<Dictionary<string, string>>(value);
                            foreach (var k in temp.Keys)
                            {
                                intent.PutExtra(k, temp[k]);
                            }
                        }
                        Context.StartActivity(intent);
                        break;
                    }
                case "Params":
                    // Only "DefaultCOMP" is recognised; any other name returns null.
                    if (value == "DefaultCOMP") { return HttpRequest.Default_COMP; }
                    break;
                case "ShowUrl":
                    {
                        iUrlButton.ShowUrl(Context, value);
                        break;
                    }
                case "ShowUrlCurrent":
                    {
                        // Unlike ShowUrl, this is posted to the WebView's thread before opening.
                        View.Post(() =>
                        {
                            iUrlButton.ShowUrlCurrent(Context, value);
                        });
                        break;
                    }
                case "OpenProgram":
                    {
                        var temp = JsonConvert.DeserializeObject<Dictionary<string, string>>(value);
                        // "params" is a JSON string nested inside the JSON value, for example
                        // {"proid":"P1","params":"{\"k\":\"v\"}"}, so it is deserialized a second
                        // time.
                        var prms = JsonConvert.DeserializeObject<Dictionary<string, string>>(temp["params"]);
                        Common.OpenProgram(Context, temp["proid"], prms);
                        break;
                    }
                case "OpenVideo":
                    {
                        CommonActivity.StartVideoActivity(Context, value);
                        break;
                    }
                case "GetFormDatas":
                    return JsonConvert.SerializeObject(Common.CurrentPro.GetFormDatas());
                case "Event":
                    {
                        var temp = JsonConvert.DeserializeObject<Dictionary<string, string>>(value);
                        // Finds the field on the current program by page and field name, then runs
                        // its configured event.
                        FieldSettings fs = Common.CurrentPro.Fields[temp["pageid"]][temp["field"]];
                        Command.Event(fs, Context);
                        break;
                    }
            }
            return null;
        }

        [Export]
        [JavascriptInterface]
        public void Message(string msg)
        {
            MessageBox.Show(Context, "", msg);
        }

        [JavascriptInterface]
        public void CallJs(string js)
        {
            // Posting makes LoadUrl run on the WebView's thread. The script is appended after
            // "javascript:" as given, so callers must quote any data they embed.
            View.Post(() => { View.LoadUrl("javascript:" + js); });
        }

        private static string JsString(string s)
        {
            return JsonConvert.SerializeObject(s ?? "").Replace("%", "\\u0025");
        }

        [Export]
        [JavascriptInterface]
        public string GetUrl()
        {
            // Only company, user and build numbers are sent; they are serialized and encrypted
            // into the "ud" query value.
            Dictionary<string, string> UD = new Dictionary<string, string>();
            UD.Add("NO_COMP", Common.UD.NO_COMP);
            UD.Add("NO_USER", Common.UD.NO_USER);
            UD.Add("NO_BUILD", Common.UD.NO_BUILD);

            string url = Common.CurrentPro.Path;
            // The case-insensitive "http" check also matches https. Any other path is treated as
            // relative to the server base URL.
            if (!url.ToLower().StartsWith("http"))
            {
                url = HttpRequest.GetUrl() + url;
            }
            // Uses "&" when the path already has a query string, so "Mobile/a.html?x=1" becomes
            // "Mobile/a.html?x=1&ProID=P1&ud=...".
            url += (url.IndexOf("?") == -1) ? "?" : "&";
            url += "ProID=" + Common.CurrentPro.ProID;
            url += "&ud=" + Common.Encrypt(JsonConvert.SerializeObject(UD), "YOUR_ENCRYPTION_KEY");

            return url;
        }

        [Export]
        [JavascriptInterface]
        public void OpenFile(string guid)
        {
            // Downloads the file by Guid and opens it with the intent from
            // FileUploadActivity.OpenFile. A failure to start it shows the path.
            FileManage.Download(guid, path =>
            {
                try
                {
                    Context.StartActivity(FileUploadActivity.OpenFile(Context, path));
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e.ToString());
                    MessageBox.Show(Context, "", Context.GetString(Resource.String.AlertPathNotFound) + "ㄩ" + path);
                }
                // The success and not-found callbacks both hide the jQuery Mobile loading
                // indicator, so the page is not left spinning.
                View.Post(() => { View.LoadUrl("javascript:$.mobile.loading('hide');"); });
            }, () =>
            {
                MessageBox.Show(Context, null, Resource.String.AlertNotFound);
                View.Post(() => { View.LoadUrl("javascript:$.mobile.loading('hide');"); });
            }, new Handler(), FileSqlTable.UploadFile);
        }

        [Export]
        [JavascriptInterface]
        public void Return()
        {
            // Finishes the host activity without touching HttpRequest.IsShowHomepage, unlike
            // Finish.
            Context.Finish();
        }

        [Export]
        [JavascriptInterface]
        public void Confirm(string msg, string fn)
        {
            MessageBox.Confirm(Context, "", msg, (s, e) =>
            {
                // Runs only when the user confirms. fn is the name of a global page function,
                // called with no arguments and inserted into the script as given.
                View.Post(() => { View.LoadUrl(string.Format("javascript:{0}();", fn)); });
            });
        }

        [Export]
        [JavascriptInterface]
        public void Camere(string guid)
        {
            var intent = new Intent(Context, typeof(CameraActivity));
            intent.PutExtra("Guid", guid);
            Context.StartActivity(intent);
        }

        [Export]
        [JavascriptInterface]
        public string Parameter(string name)
        {
            // Each name returns its value synchronously except "Location", which returns null and
            // reports later through app_result.
            switch (name)
            {
                case "DeviceHeight":
                    var display = new DisplayMetrics();
                    Context.WindowManager.DefaultDisplay.GetMetrics(display);
                    // Physical pixel height of the default display, returned as a string.
                    return display.HeightPixels.ToString();
                case "QueryValues":
                    var dic = new Dictionary<string, string>();
                    // ProID goes in first, so a query field named "ProID" would overwrite it
                    // through the indexer.
                    dic.Add("ProID", Common.CurrentPro.ProID);
                    foreach (var f in Common.CurrentPro.QueryFields.Values)
                    {
                        if (f.Control != null)
                        {
                            // The live control value is used when the query panel has built the
                            // control; otherwise the field's default is used.
                            dic[f.Field] = f.Control.Value;
                        }
                        else
                        {
                            dic[f.Field] = f.DefaultValue;
                        }
                    }
                    return JsonConvert.SerializeObject(dic);
                case "Parameters":
                    return JsonConvert.SerializeObject(Parameters);
                case "TempData":
                    string temp = TempData;
                    // Read-once: a second call returns null until Commoncs("TempData") stores a
                    // new value.
                    TempData = null;
                    return temp;
                case "Location":
                    Position ps = new Position();
                    ps.Result += (Latitude, Longitude) =>
                    {
                        // The position arrives asynchronously and reaches the page as
                        // app_result('Location','lat,lng').
                        CallJs(string.Format("app_result('Location','{0},{1}')", Latitude, Longitude));
                    };
                    ps.OpenProvider(Context);
                    break;
            }
            return null;
        }


        [Export]
        [JavascriptInterface]
        public void Signature(string guid)
        {
            // Declared before assignment so the save callback can refer to the dialog and cancel
            // it on error.
            WritePadDialog dialog = null;
            dialog = new WritePadDialog(Context, (s2, e2) =>
            {
                try
                {
                    // The drawn bitmap arrives as the sender and is rotated 90 degrees before
                    // saving under a new Guid.
                    Bitmap mBitmap = iSignature.AdjustPhotoRotation((Bitmap)s2, 90);
                    string nguid = System.Guid.NewGuid().ToString();
                    string fileName = nguid + ".png";
                    string filePath = Settings.FilePath(Context, "signature", fileName);
                    FileStream fileStream = new FileStream(filePath, FileMode.Create);
                    mBitmap.Compress(Bitmap.CompressFormat.Png, 100, fileStream);
                    // Compress leaves the stream at its end, so the code seeks back to the start
                    // to read the PNG bytes for upload.
                    byte[] bytes = new byte[fileStream.Length];
                    fileStream.Seek(0, SeekOrigin.Begin);
                    fileStream.Read(bytes, 0, bytes.Length);

                    fileStream.Flush();
                    fileStream.Close();
                    // When offline, the file is queued for a later insert; when online, it is
                    // uploaded on a background thread with the bytes read above.
                    if (OffLine.Check)
                    {
                        OffLine.SaveFile(nguid, filePath, "ins");
                    }
                    else
                    {
                        Common.Thread(() =>
                        {
                            HttpRequest.Upload(fileName, bytes, nguid, Common.CurrentPro.ProID);
                        });
                    }

                    // When replacing an existing signature, the old server file and local row are
                    // removed before the new row is inserted.
                    if (!string.IsNullOrEmpty(guid))
                    {
                        HttpRequest.DeleteFile(guid);
                        DBHelper.ExecuteSqlLite("DELETE FROM UploadFile WHERE Guid='{0}'", guid);
                    }
                    DBHelper.ExecuteSqlLite("INSERT INTO UploadFile(Guid,Path) VALUES('{0}','{1}')", nguid, filePath);

                    // The page receives the new Guid, which replaces the old one in its field.
                    View.Post(() => { View.LoadUrl(string.Format("javascript:app_result('Signature','{0}')", nguid)); });
                }
                catch (System.Exception e)
                {
                    HttpRequest.WriteError(e.ToString());
                    dialog.Cancel();
                    MessageBox.Show(Context, "", e.ToString());
                }
            });


            dialog.Show();
            // The dialog is shown first. Any existing signature is then downloaded and set as its
            // image when the download completes.
            if (!string.IsNullOrWhiteSpace(guid))
            {
                FileManage.Download(guid, p => { dialog.ImagePath = p; }, () =>
                {
                    MessageBox.Show(Context, null, Resource.String.UploadFileNotTimeout);
                }, new Handler(), FileSqlTable.UploadFile);
            }
        }

        string BitmapToBase(Bitmap bitmap)
        {
            string base64 = null;
            MemoryStream baos = null;
            try
            {
                if (bitmap != null)
                {
                    baos = new MemoryStream();
                    // PNG is lossless, so the quality value of 100 has no effect.
                    bitmap.Compress(Bitmap.CompressFormat.Png, 100, baos);
                    baos.Flush();
                    baos.Close();
                    // MemoryStream.ToArray still works after Close, so reading the bytes after
                    // closing is valid.
                    byte[] barray = baos.ToArray();
                    // Default flags wrap the Base64 output with line breaks. The method returns
                    // null for a null bitmap or on any exception.
                    base64 = Base64.EncodeToString(barray, Base64Flags.Default);
                }
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }
            finally
            {
                try
                {
                    if (baos != null)
                    {
                        baos.Flush();
                        baos.Close();
                    }
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e.ToString());
                }
            }
            return base64;
        }

        [Export]
        [JavascriptInterface]
        public void FileUpload(string guid, bool isMultiple)
        {
            try
            {
                Intent intent;
                // Multiple selection opens FileUploadActivity2; a single file opens
                // FileUploadActivity. Both receive the Guid.
                if (isMultiple)
                {
                    intent = new Intent(Context, typeof(FileUploadActivity2));
                }
                else
                {
                    intent = new Intent(Context, typeof(FileUploadActivity));
                }
                intent.PutExtra("Guid", guid);
                Context.StartActivity(intent);
            }
            catch (System.Exception e)
            {
                MessageBox.Show(Context, "", "Error");
                HttpRequest.WriteError(e.ToString());
            }
        }

        [Export]
        [JavascriptInterface]
        public void Finish()
        {
            // Clears IsShowHomepage before closing, which Return does not do.
            HttpRequest.IsShowHomepage = false;
            Context.Finish();
        }

        [Export]
        [JavascriptInterface]
        public string GetUserData()
        {
            return JsonConvert.SerializeObject(Common.UD.Datas);
        }

        [Export]
        [JavascriptInterface]
        public string GetParameter(string name)
        {
            // Reads a string extra from the host activity's intent; returns null when the extra is
            // absent.
            return Context.Intent.GetStringExtra(name);
        }
        [Export]
        [JavascriptInterface]
        public void SendReceiver(string actionName, string code)
        {
            // A local broadcast stays inside this app. Any instance that registered the same
            // action through SetReceiver runs "Code" as JavaScript in its own WebView.
            Android.Content.Intent intent = new Android.Content.Intent();
            intent.SetAction(actionName);
            intent.PutExtra("Code", code);
            Android.Support.V4.Content.LocalBroadcastManager.GetInstance(Context).SendBroadcast(intent);
        }
        public void SetReceiver(string actionName)
        {
            var sr = new SimpleReceiver();
            IntentFilter filter = new IntentFilter();
            filter.AddAction(actionName);
            // Whatever arrives in "Code" is executed as page script through CallJs, so senders
            // pass complete JS statements.
            sr.Act = (i) =>
            {
                CallJs(i.GetStringExtra("Code"));
            };
            Android.Support.V4.Content.LocalBroadcastManager.GetInstance(Context).RegisterReceiver(sr, filter);
        }
    }
}
