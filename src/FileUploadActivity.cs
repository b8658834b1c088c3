/*
 * Lets a user attach files to a field whose value is held in the inherited Value as upload GUIDs.
 * FileUploadActivity handles one file. With an empty Value it opens the system picker, resolves
 * the chosen URI to a path, and uploads the bytes (or stores them offline) under a new GUID. It
 * records GUID→path in the local UploadFile table and puts the GUID in Value; with a GUID already
 * set it finds or downloads the local copy and shows it. FileUploadActivity2 handles a
 * '|'-separated list of GUIDs, with upload and download queues that one background Java thread
 * each drains, posting every UI change through a Handler. OpenFile and GetMIMEType are static
 * helpers used by both activities to open a local file in another app.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Net;
using Android.Content;
using Android.Util;
using System;
using System.IO;
using System.Linq;
using Java.IO;
using Android.Database;
using Android.Provider;
using Android.Webkit;
using System.Collections.Generic;
using Android.Content.PM;
using LayoutParams = Android.Views.ViewGroup.LayoutParams;

namespace TalreVio
{
    #region FileUploadActivity
    /// <summary>
    /// Single-file screen: Value is either empty, which starts the picker, or one GUID, which is
    /// resolved to a local file and shown by name.
    /// </summary>
    [Activity(LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
    public class FileUploadActivity : ControlActivity
    {
        /// <summary>
        /// Created with the activity, so it is bound to the UI thread's looper; background work
        /// posts through it to touch dialogs, views and Value.
        /// </summary>
        Handler handler = new Handler();

        /// <summary>
        /// Set by ShowFile and read later by the file-name click handler, so a tap opens whichever
        /// file was shown most recently.
        /// </summary>
        Java.IO.File _File;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.UploadLayout);

            var btn_Cancel = FindViewById<Button>(Resource.Id.btnCancel);
            btn_Cancel.Click += delegate
            {
                this.Finish();
            };

            var btn_Close = this.FindViewById<Button>(Resource.Id.btnClose);
            btn_Close.Click += delegate { this.Finish(); };

            // Delete removes the server copy and the local UploadFile row for the current GUID,
            // then empties Value before finishing, so the activity ends with no attached GUID.
            var btn_Delete = FindViewById<Button>(Resource.Id.btnDelete);
            btn_Delete.Click += delegate
            {
                MessageBox.Confirm(this, GetString(Resource.String.ask), GetString(Resource.String.AreyousureDelete), delegate
                {
                    HttpRequest.DeleteFile(Value);
                    DBHelper.ExecuteSqlLite("DELETE FROM UploadFile WHERE Guid='{0}'", Value);
                    Value = String.Empty;
                    this.Finish();
                });
            };

            // Without permission only the delete button is hidden and nothing is picked; with
            // permission and an empty Value the picker starts at once with request code 0, and the
            // choice arrives in OnActivityResult.
            if (!HasPermission)
                btn_Delete.Visibility = Android.Views.ViewStates.Gone;
            else if (String.IsNullOrEmpty(Value))
            {
                var intent = new Intent(Intent.ActionGetContent);
                intent.SetType("*/*");
                intent.AddCategory(Intent.CategoryOpenable);
                StartActivityForResult(Intent.CreateChooser(intent, GetString(Resource.String.upload)), 0);
            }

            // A set Value is looked up locally first; with no row the file is fetched, otherwise
            // ShowFile checks that the recorded path still exists and downloads again if it does
            // not.
            if (!String.IsNullOrEmpty(Value))
            {
                var obj = DBHelper.GetDataRowLite("SELECT Path FROM UploadFile WHERE Guid='{0}'", Value);
                if (obj == null)
                    DownLoad();
                else
                    ShowFile(obj[0].ToString());
            }
        }


        /// <summary>
        /// Shows a progress dialog and hands Value, the result callback, the handler and the table
        /// name to FileManage.Download; the callback shows the file at the returned path and then
        /// closes the dialog, and ShowFile calls DownLoad again if that path does not exist.
        /// </summary>
        void DownLoad()
        {
            MessageBox.OpenProgress(this, String.Empty, GetString(Resource.String.Loading));
            FileManage.Download(Value, (path) =>
            {
                ShowFile(path);
                MessageBox.CloseProgress();
            }, null, handler, FileSqlTable.UploadFile);
        }

        void ShowFile(string path)
        {
            _File = new Java.IO.File(path);
            if (!_File.Exists())
                DownLoad();
            else
            {
                var fileName = FindViewById<TextView>(Resource.Id.filename);
                fileName.Text = _File.Name;

                fileName.Click += (s, e) =>
                {
                    var intent = FileUploadActivity.OpenFile(this, _File.Path);
                    if (intent != null)
                        this.StartActivity(intent);
                };
            }
        }


        /// <summary>
        /// Queries the content resolver for the media Data column of the given URI and returns that
        /// column from the first row as the file-system path.
        /// </summary>
        public string GetRealPathFromURI(Android.Net.Uri contentUri)
        {
            string[] proj = { MediaStore.Images.Media.InterfaceConsts.Data };

            var c = this.ContentResolver.Query(contentUri, proj, null, null, null);
            int colum_index = c.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
            c.MoveToFirst();

            return c.GetString(colum_index);
        }

        /// <summary>
        /// Handles the picker result: any result other than Ok, such as a cancelled picker, just
        /// finishes the activity.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode != Result.Ok)
                this.Finish();
            else
            {
                // URIs whose path contains /external/images/media are resolved through the media
                // store query; every other URI goes through FileManage.GetPath.
                String path = data.Data.Path;
                if (path.IndexOf("/external/images/media") != -1)
                    path = GetRealPathFromURI(data.Data);
                else
                {
                    path = FileManage.GetPath(this, data.Data);
                }

                // If the resolved path does not name an existing file, a message shows the path
                // and the activity finishes when it is dismissed, with Value unchanged.
                if (!new Java.IO.File(path).Exists())
                {
                    MessageBox.Show(this, GetString(Resource.String.ask), GetString(Resource.String.choose) + path, (s, e) =>
                    {
                        this.Finish();
                    });
                }
                else
                {
                    MessageBox.OpenProgress(this, GetString(Resource.String.ask), GetString(Resource.String.uploadingfile));
                    // The GUID is made before the work starts so the offline save or the upload,
                    // the local row and Value all use the same key.
                    var guid = Guid.NewGuid().ToString();
                    Common.Thread(() =>
                    {
                        try
                        {
                            // In offline mode the file is handed to OffLine.SaveFile with "ins";
                            // otherwise the whole file is read into one byte array and uploaded
                            // with its bare file name. Either way the local row is written
                            // afterwards.
                            if (OffLine.Check)
                            {
                                OffLine.SaveFile(guid, path, "ins");

                            }
                            else
                            {
                                Stream sw = new FileStream(path, FileMode.Open);
                                byte[] bytes = new byte[sw.Length];
                                sw.Read(bytes, 0, bytes.Length);
                                sw.Flush();
                                sw.Close();

                                HttpRequest.Upload(Path.GetFileName(path), bytes, guid);
                            }

                            // Single quotes in the path are doubled because the values are
                            // formatted straight into the SQL text; a GUID string holds only hex
                            // digits and hyphens.
                            DBHelper.ExecuteSqlLite("INSERT INTO UploadFile(Guid,Path) VALUES('{0}','{1}')", guid, path.Replace("'", "''"));
                            // Panorama mode also writes a server row. The format arguments map
                            // {0}=guid, {1}=NO_COMP, {2}=Field.Name, so for guid g the row is (g,
                            // Field.Name, g, g, NO_COMP).
                            if (Field.Mode == "Panorama")
                            {
                                DBHelper.ExecuteSql("INSERT SY0_Panorama(guid ,title ,[file] ,origin ,NO_COMP) VALUES  ('{0}','{2}','{0}','{0}','{1}')",
                                    guid, Common.UD.NO_COMP, Field.Name);
                            }

                            // Value and the dialog are changed only inside handler.Post so these
                            // run on the handler's thread. Value is set to the new GUID just
                            // before Finish.
                            handler.Post(() =>
                            {
                                MessageBox.CloseProgress();
                                Value = guid;
                                this.Finish();
                            });
                        }
                        catch (Exception e)
                        {
                            // On any failure the failure message and the exception details are
                            // shown, the progress dialog is closed and the activity finishes with
                            // Value unchanged.
                            handler.Post(() =>
                            {
                                MessageBox.Show(this, default(int?), Resource.String.UploadFile_Fail);

                                MessageBox.ShowError(this, e);
                                MessageBox.CloseProgress();
                                this.Finish();
                            });
                        }
                    });
                }
            }
        }


        #region 根據路徑打開文件
        //打開文件
        public static Intent OpenFile(Context context, String filePath)
        {
            // Returns null only when the file does not exist; if an exception happens later it is
            // logged and the partly built intent is still returned. FileUploadActivity checks for
            // null, while FileUploadActivity2.AddFile wraps StartActivity in try/catch.
            Intent intent = new Intent();
            try
            {
                Java.IO.File file = new Java.IO.File(filePath);
                if (!file.Exists()) { return null; }

                /* 取得檔案的Uri */
                intent.AddCategory(Intent.CategoryDefault);
                // The grant flags let the receiving app read and write the content URI, and
                // NewTask allows starting it from a context that is not an activity.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission | ActivityFlags.NewTask);  /* 設置intent的file與MimeType */
                intent.SetAction(Intent.ActionView);

                Android.Net.Uri uri;
                // From API 24 a content URI from FileProvider is used, with authority packageName
                // + ".fileprovider", which has to match a provider declared for this package;
                // older versions get a plain file URI.
                if ((int)Build.VERSION.SdkInt >= 24)
                    uri = Android.Support.V4.Content.FileProvider.GetUriForFile(context.ApplicationContext, context.PackageName + ".fileprovider", file);
                else
                    uri = Android.Net.Uri.FromFile(file);

                intent.SetDataAndType(uri, GetMIMEType(file));

                IList<ResolveInfo> appList = context.PackageManager.QueryIntentActivities(intent, 0);

                if (appList == null || appList.Count == 0)
                    intent.SetDataAndType(uri, "*/*");
            }
            catch (Exception e)
            {
                Log.Error("OpenFile", e.ToString());
            }
            return intent;
        }
        #endregion


        #region GetMIMEType 根據文件返回MIME類型
        /// <summary> 根據文件返回MIME類型 </summary>
        private static String GetMIMEType(Java.IO.File file)
        {
            String type = "*/*";
            String fName = file.Name;
            if (fName.LastIndexOf(".") < 0)
                return type;

            // Only the last extension counts: "Report.PDF" gives ".pdf" → application/pdf, and
            // "a.tar.gz" gives ".gz" → application/x-gzip.
            String end = System.IO.Path.GetExtension(fName).ToLower();

            if (end == null || "".Equals(end))
                return type;

            for (int i = 0; i < MIME_MapTable.Length; i++)
                if (end.Equals(MIME_MapTable[i][0]))
                    type = MIME_MapTable[i][1];

            return type;
        }
        #endregion

        //MIME類型定義表
        private static String[][] MIME_MapTable = new String[][]{
            new String[]{ ".3gp",  "video/3gpp"  },
            new String[]{ ".apk",  "application/vnd.android.package-archive"  },
            new String[]{ ".asf",  "video/x-ms-asf"  },
            new String[]{ ".avi",  "video/x-msvideo"  },
            new String[]{ ".bin",  "application/octet-stream"  },
            new String[]{ ".bmp",  "image/bmp"  },
            new String[]{ ".c",  "text/plain"  },
            new String[]{ ".class",  "application/octet-stream"  },
            new String[]{ ".conf",  "text/plain"  },
            new String[]{ ".cpp",  "text/plain"  },
            new String[]{ ".doc",  "application/msword"  },
            new String[]{ ".exe",  "application/octet-stream"  },
            new String[]{ ".gif",  "image/gif"  },
            new String[]{ ".gtar",  "application/x-gtar"  },
            new String[]{ ".gz",  "application/x-gzip"  },
            new String[]{ ".h",  "text/plain"  },
            new String[]{ ".htm",  "text/html"  },
            new String[]{ ".html",  "text/html"  },
            new String[]{ ".jar",  "application/java-archive"  },
            new String[]{ ".java",  "text/plain"  },
            new String[]{ ".jpeg",  "image/jpeg"  },
            new String[]{ ".jpg",  "image/jpeg"  },
            new String[]{ ".js",  "application/x-javascript"  },
            new String[]{ ".log",  "text/plain"  },
            new String[]{ ".m3u",  "audio/x-mpegurl"  },
            new String[]{ ".m4a",  "audio/mp4a-latm"  },
            new String[]{ ".m4b",  "audio/mp4a-latm"  },
            new String[]{ ".m4p",  "audio/mp4a-latm"  },
            new String[]{ ".m4u",  "video/vnd.mpegurl"  },
            new String[]{ ".m4v",  "video/x-m4v"  },
            new String[]{ ".mov",  "video/quicktime"  },
            new String[]{ ".mp2",  "audio/x-mpeg"  },
            new String[]{ ".mp3",  "audio/x-mpeg"  },
            new String[]{ ".mp4",  "video/mp4"  },
            new String[]{ ".mpc",  "application/vnd.mpohun.certificate"},
            new String[]{ ".mpe",  "video/mpeg"  },
            new String[]{ ".mpeg",  "video/mpeg"  },
            new String[]{ ".mpg",  "video/mpeg"  },
            new String[]{ ".mpg4",  "video/mp4"  },
            new String[]{ ".mpga",  "audio/mpeg"  },
            new String[]{ ".msg",  "application/vnd.ms-outlook"  },
            new String[]{ ".ogg",  "audio/ogg"  },
            new String[]{ ".pdf",  "application/pdf"  },
            new String[]{ ".png",  "image/png"  },
            new String[]{ ".pps",  "application/vnd.ms-powerpoint"  },
            new String[]{ ".ppt",  "application/vnd.ms-powerpoint"  },
            new String[]{ ".prop",  "text/plain"  },
            new String[]{ ".rar",  "application/x-rar-compressed"},
            new String[]{ ".rc",  "text/plain"  },
            new String[]{ ".rmvb",  "audio/x-pn-realaudio"  },
            new String[]{ ".rtf",  "application/rtf"  },
            new String[]{ ".sh",  "text/plain"  },
            new String[]{ ".tar",  "application/x-tar"  },
            new String[]{ ".tgz",  "application/x-compressed"  },
            new String[]{ ".txt",  "text/plain"  },
            new String[]{ ".wav",  "audio/x-wav"  },
            new String[]{ ".wma",  "audio/x-ms-wma"  },
            new String[]{ ".wmv",  "audio/x-ms-wmv"  },
            new String[]{ ".wps",  "application/vnd.ms-works"  },
            new String[]{ ".xml",  "text/plain" },
            new String[]{ ".z",  "application/x-compress"  },
            new String[]{ ".zip",  "application/zip"  },
            new String[]{ "",  "*/*" }
        };
    }
    #endregion
    #region FileUploadActivity2
    /// <summary>
    /// Multi-file screen: Value holds GUIDs joined by '|' (a ',' list is also read). Each GUID
    /// becomes a row, either ready or waiting for a transfer, and checked rows can be deleted
    /// together.
    /// </summary>
    [Activity(LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
    public class FileUploadActivity2 : ControlActivity
    {

        /// <summary>
        /// Holds one row per file: waiting rows are inserted at the top (index 0), and finished
        /// rows from AddFile are appended at the bottom.
        /// </summary>
        LinearLayout listL;

        /// <summary>
        /// Upload worker; Upload starts a new one only when this is null or no longer alive, so at
        /// most one upload thread drains the queue at a time.
        /// </summary>
        Java.Lang.Thread _uth;

        /// <summary>
        /// Download worker, started under the same one-at-a-time rule by Download.
        /// </summary>
        Java.Lang.Thread _dth;

        /// <summary>
        /// True while the upload loop runs; Cancel and Back ask for confirmation while it or
        /// _IsDownloading is set. It is reset only when the loop ends normally, so after an
        /// exception it stays true.
        /// </summary>
        bool _IsUploading;

        bool _IsDownloading;

        Handler handler = new Handler();

        /// <summary>
        /// GUID → row for every checked row, kept in step by each checkbox's CheckedChange handler
        /// and emptied per GUID as rows are deleted.
        /// </summary>
        Dictionary<string, RelativeLayout> _SelectedList = new Dictionary<string, RelativeLayout>();

        /// <summary>
        /// Pending uploads keyed by local path; adding a path that is already waiting throws from
        /// Dictionary.Add.
        /// </summary>
        Dictionary<string, RelativeLayout> _WaitingUploadList = new Dictionary<string, RelativeLayout>();
        /// <summary>
        /// Pending downloads keyed by GUID, with _WaitingDownloadName giving the server file name
        /// used for the saved file.
        /// </summary>
        Dictionary<string, RelativeLayout> _WaitingDownloadList = new Dictionary<string, RelativeLayout>();
        Dictionary<string, string> _WaitingDownloadName = new Dictionary<string, string>();
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.UploadLayout2);

            listL = FindViewById<LinearLayout>(Resource.Id.listL);

            var btnCancel = FindViewById<Button>(Resource.Id.btnCancel);
            // While a transfer runs, Cancel asks before finishing; Close below finishes without
            // asking.
            btnCancel.Click += (s, e) =>
            {
                if (_IsUploading || _IsDownloading)
                {
                    MessageBox.Confirm(this, GetString(Resource.String.ask), GetString(Resource.String.Filken), (s2, e2) =>
                    {
                        this.Finish();
                    }, null);
                }
                else
                    this.Finish();
            };

            var btnClose = this.FindViewById<Button>(Resource.Id.btnClose);
            btnClose.Click += (s, e) => { this.Finish(); };


            var btnUpload = FindViewById<Button>(Resource.Id.btnUpload);
            btnUpload.Click += (s, e) =>
            {
                ShowDialog();

            };

            var btnDelete = FindViewById<Button>(Resource.Id.btnDelete);

            btnDelete.Click += btnDelete_Click;

            // Without permission the upload and delete buttons are hidden, leaving the list
            // view-only except for the opening dialog below.
            if (!HasPermission)
                btnUpload.Visibility = btnDelete.Visibility = Android.Views.ViewStates.Gone;

            int count = 0;
            if (Value != null)
            {
                // The separator is ',' when Value contains one, otherwise '|': "a|b" gives [a, b],
                // but "a,b|c" gives [a, "b|c"].
                foreach (string guid in Value.IndexOf(",") == -1 ? Value.Split('|') : Value.Split(','))
                {
                    var row = DBHelper.GetDataRowLite("SELECT * FROM UploadFile WHERE Guid='{0}'", guid);
                    // A GUID is shown at once only if it has a local row whose file still exists;
                    // otherwise it is queued for download, which may skip it when the server has
                    // no name.
                    if (row == null || !new Java.IO.File(row["Path"].ToString()).Exists())
                    {
                        AddDownloadFile(guid);
                    }
                    else
                        AddFile(row["Guid"].ToString(), row["Path"].ToString());
                    count++;
                }

                // The toast appears right after the loop has queued the downloads, while those
                // downloads may still be running on _dth.
                MessageBox.Toast(this, Resource.String.CompletedDownload, ToastLength.Long);
            }

            // Split always yields at least one element, so count is 0 only when Value is null;
            // only then does the picker dialog open automatically.
            if (count == 0)
                ShowDialog();

        }
        /// <summary>
        /// Deletes the checked files after confirmation; with nothing checked it returns
        /// immediately.
        /// </summary>
        void btnDelete_Click(object sender, EventArgs e)
        {
            if (_SelectedList.Count == 0) return;
            MessageBox.Confirm(this, GetString(Resource.String.ask), GetString(Resource.String.deletesAfile), (s2, e2) =>
            {
                Common.ThreadPool(() =>
                {
                    // The current GUID list is rebuilt with the same separator rule as OnCreate
                    // and later rejoined with '|', so deleting b from "a,b,c" leaves Value as
                    // "a|c".
                    var values = new List<string>(Value.IndexOf(",") == -1 ? Value.Split('|') : Value.Split(','));
                    // Iterates over a copy of the keys because the posted callbacks remove entries
                    // from _SelectedList.
                    foreach (var guid in _SelectedList.Keys.ToList())
                    {
                        // Each selected GUID is deleted on the server and from the local table on
                        // the pool thread; only the row removal and the dictionary update are
                        // posted to the UI thread.
                        HttpRequest.DeleteFile(guid);

                        var row = DBHelper.GetDataRowLite("SELECT * FROM UploadFile WHERE Guid='{0}'", guid);

                        DBHelper.ExecuteSqlLite("DELETE FROM UploadFile WHERE Guid='{0}'", guid);

                        handler.Post(() =>
                        {
                            RelativeLayout frame = null;
                            if (_SelectedList.TryGetValue(guid, out frame))
                            {
                                listL.RemoveView(frame);
                                _SelectedList.Remove(guid);
                            }
                        });

                        if (values.Contains(guid)) values.Remove(guid);
                    }
                    handler.Post(() => { Value = string.Join("|", values); });

                });

            }, null);
        }

        /// <summary>
        /// Adds a waiting row, queues the path and starts the upload worker if it is idle; the
        /// running worker otherwise picks the path up in its loop.
        /// </summary>
        void AddUploadFile(string path)
        {
            var fl = AddWaiting(path);
            _WaitingUploadList.Add(path, fl);
            Upload();
        }

        /// <summary>
        /// Looks up the server file name by GUID; a GUID with no name is dropped silently, with no
        /// row and no download, though OnCreate still counts it.
        /// </summary>
        void AddDownloadFile(string guid)
        {
            var name = DBHelper.ExecuteScalar("SELECT FileName FROM dbo.SY0_UploadFile WHERE GUID='{0}'",
                guid);
            if (String.IsNullOrEmpty(name)) return;
            var fl = AddWaiting(name);
            _WaitingDownloadList.Add(guid, fl);
            _WaitingDownloadName.Add(guid, name);
            Download();
        }

        /// <summary>
        /// Download worker: it repeatedly takes Keys.Last(), fetches the bytes, writes them to the
        /// "download" folder, replaces the local row and swaps the waiting row for a finished one.
        /// </summary>
        void Download()
        {
            if (_dth != null && _dth.IsAlive)
                return;

            _dth = new Java.Lang.Thread(() =>
            {
                try
                {
                    _IsDownloading = true;
                    while (_WaitingDownloadList.Count > 0)
                    {
                        var guid = _WaitingDownloadList.Keys.Last();
                        var w = _WaitingDownloadList[guid];
                        ProgressBarControl(w);

                        Java.IO.File file = TalreVio.Settings.File(this, "download");

                        var bytes = HttpRequest.DownLoad(guid, HttpRequestMode.DownLoad);

                        // Only the final path segment of the server name is kept, so
                        // "../x/report.pdf" becomes "report.pdf", and empty, "." or ".." names are
                        // rejected, keeping the write inside the download folder.
                        var fileName = System.IO.Path.GetFileName(_WaitingDownloadName[guid]);
                        if (String.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                            throw new InvalidDataException("Invalid file name: " + _WaitingDownloadName[guid]);

                        var path = file.AbsolutePath + "/" + fileName;

                        Java.IO.File b = new Java.IO.File(path);
                        // The old file is deleted first because FileMode.CreateNew throws if the
                        // file already exists.
                        if (b.Exists())
                        {
                            b.Delete();
                        }

                        Stream sr = new FileStream(path, FileMode.CreateNew);
                        sr.Write(bytes, 0, bytes.Length);
                        sr.Close();

                        // Delete-then-insert replaces any earlier local row for this GUID instead
                        // of adding a second one.
                        DBHelper.ExecuteSqlLite("DELETE FROM UploadFile WHERE Guid='{0}'", guid);
                        DBHelper.ExecuteSqlLite("INSERT INTO UploadFile(Guid,Path) VALUES('{0}','{1}')", guid, path.Replace("'", "''"));

                        handler.Post(() =>
                        {
                            listL.RemoveView(w);
                            AddFile(guid, path);
                        });

                        // The entry is removed only after the UI swap is posted; if an exception
                        // is thrown first, the GUID stays queued and the loop stops until Download
                        // is called again.
                        _WaitingDownloadList.Remove(guid);

                    }
                    _IsDownloading = false;
                }
                catch (Exception e)
                {
                    handler.Post(() =>
                    {
                        MessageBox.ShowError(this, e);
                    });
                }

            });

            _dth.Start();
        }

        /// <summary>
        /// Uses child positions fixed by AddWaiting: the row's child 0 is the content layout, whose
        /// child 1 is the ProgressBar, and the row's child 1 is the "waiting" label. It shows the
        /// bar and hides the label.
        /// </summary>
        void ProgressBarControl(RelativeLayout r)
        {
            LinearLayout l = (LinearLayout)r.GetChildAt(0);
            var pb = (ProgressBar)l.GetChildAt(1);
            var tv = (TextView)r.GetChildAt(1);
            handler.Post(() =>
            {
                pb.Visibility = Android.Views.ViewStates.Visible;
                tv.Visibility = Android.Views.ViewStates.Gone;
            });

            // The progress is time-based, not tied to the transfer: one step per second until Max,
            // so with Max 100 the bar fills in about 100 seconds.
            new Java.Lang.Thread(() =>
            {
                while (pb.Progress != pb.Max)
                {
                    Java.Lang.Thread.Sleep(1000);
                    handler.Post(() =>
                    {
                        pb.Progress = pb.Progress + 1;
                    });
                }
            }).Start();
        }

        /// <summary>
        /// Builds a waiting row. The order of the AddView calls sets the child indexes that
        /// ProgressBarControl reads, so changing it breaks that method.
        /// </summary>
        RelativeLayout AddWaiting(string path)
        {
            RelativeLayout rl = new RelativeLayout(this);
            // 50 is in dp and is converted to pixels for the current screen density.
            rl.SetMinimumHeight(Common.Dip2px(this, 50));
            rl.SetBackgroundResource(Resource.Drawable.background_selector);

            RelativeLayout.LayoutParams p = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            p.AddRule(LayoutRules.CenterVertical);

            LinearLayout content = new LinearLayout(this)
            {
                Orientation = Android.Widget.Orientation.Vertical,
                LayoutParameters = p
            };

            // The label shows only the last path segment; for downloads the argument is the server
            // file name, not a local path.
            TextView name = new TextView(this)
            {
                Text = System.IO.Path.GetFileName(path),
                TextSize = 20,
                Id = 770003,
                LayoutParameters = p
            };
            name.SetTextColor(Android.Graphics.Color.Black);
            content.AddView(name);

            p = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            ProgressBar pb = new ProgressBar(this, null, Android.Resource.Attribute.ProgressBarStyleHorizontal)
            {
                Max = 100,
                Visibility = Android.Views.ViewStates.Gone,
                LayoutParameters = p
            };
            content.AddView(pb);
            rl.AddView(content);

            p = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            p.AddRule(LayoutRules.AlignParentRight);
            p.AddRule(LayoutRules.CenterVertical);
            name = new TextView(this)
            {
                Text = Resources.GetString(Resource.String.waiting),
                TextSize = 20,
                LayoutParameters = p
            };
            name.SetTextColor(Android.Graphics.Color.Black);
            rl.AddView(name);

            // Inserted at index 0 so the newest waiting item appears at the top of the list.
            listL.AddView(rl, 0);

            return rl;
        }

        /// <summary>
        /// Upload worker: each queued path gets a new GUID, is saved offline or read whole and
        /// uploaded, is recorded locally, and then replaces its waiting row.
        /// </summary>
        void Upload()
        {
            if (_uth != null && _uth.IsAlive)
                return;

            _uth = new Java.Lang.Thread(() =>
            {
                try
                {
                    _IsUploading = true;
                    while (_WaitingUploadList.Count > 0)
                    {
                        var path = _WaitingUploadList.Keys.Last();

                        var w = _WaitingUploadList[path];

                        ProgressBarControl(w);

                        var guid = Guid.NewGuid().ToString();

                        if (OffLine.Check)
                        {
                            OffLine.SaveFile(guid, path, "ins");
                        }
                        else
                        {
                            Stream sw = new FileStream(path, FileMode.Open);
                            byte[] bytes = new byte[sw.Length];
                            sw.Read(bytes, 0, bytes.Length);
                            sw.Flush();
                            sw.Close();

                            HttpRequest.Upload(Path.GetFileName(path), bytes, guid, null, null);

                        }
                        DBHelper.ExecuteSqlLite("INSERT INTO UploadFile(Guid,Path) VALUES('{0}','{1}')", guid, path.Replace("'", "''"));

                        handler.Post(() =>
                        {
                            // The new GUID is appended with '|', so Value "a" plus GUID g becomes
                            // "a|g"; an empty Value becomes just g.
                            if (String.IsNullOrEmpty(Value))
                                Value = guid;
                            else
                                Value += "|" + guid;

                            listL.RemoveView(w);
                            AddFile(guid, path);
                        });

                        _WaitingUploadList.Remove(path);

                    }
                    _IsUploading = false;
                }
                catch (Exception e)
                {
                    handler.Post(() =>
                    {
                        MessageBox.ShowError(this, e);
                    });
                }

            });

            _uth.Start();
        }

        /// <summary>
        /// Builds a finished row. The checkbox gets a fixed id so the name can be laid out RightOf
        /// it, and tapping anywhere on the row toggles the checkbox, which keeps _SelectedList in
        /// step.
        /// </summary>
        void AddFile(string guid, string path)
        {
            RelativeLayout rl = new RelativeLayout(this);
            rl.SetBackgroundResource(Resource.Drawable.background_selector);

            CheckBox cb = new CheckBox(this);
            cb.Id = 770001;
            cb.CheckedChange += (s, e) =>
            {
                if (e.IsChecked)
                    _SelectedList.Add(guid, rl);
                else
                    _SelectedList.Remove(guid);
            };
            rl.AddView(cb);

            rl.Click += (s, e) =>
            {
                cb.Checked = !cb.Checked;

            };

            // A long press opens the file in another app; any exception from building or starting
            // the intent ends in the catch, which shows a failure message.
            rl.LongClick += (s, e) =>
            {
                try
                {
                    var intent = FileUploadActivity.OpenFile(this, path);
                    this.StartActivity(intent);
                }
                catch (Exception error)
                {
                    System.Console.WriteLine(error.ToString());
                    MessageBox.Show(this, string.Empty, "打開文件失敗");
                }
            };

            RelativeLayout.LayoutParams p = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            p.AddRule(LayoutRules.RightOf, cb.Id);
            p.AddRule(LayoutRules.CenterVertical);
            p.LeftMargin = 5;
            TextView name = new TextView(this)
            {
                Text = System.IO.Path.GetFileName(path),
                LayoutParameters = p,
                TextSize = 20
            };
            name.SetTextColor(Android.Graphics.Color.Black);
            rl.AddView(name);

            listL.AddView(rl);
        }

        /// <summary>
        /// The Submit handler is attached after Show and queues every selected path for upload; a
        /// path that is already waiting makes AddUploadFile throw.
        /// </summary>
        void ShowDialog()
        {
            FileUploadDialog fud = new FileUploadDialog(this);
            fud.Show();
            fud.Submit += (s, e) =>
            {
                foreach (var d in fud.SelectedPaths)
                {
                    AddUploadFile(d);
                }
            };
        }

        /// <summary>
        /// While a transfer runs, Back only asks for confirmation and returns false without calling
        /// base, so the activity stays open unless the user confirms; otherwise the default
        /// handling applies.
        /// </summary>
        public override bool OnKeyDown(Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
        {
            if (keyCode == Android.Views.Keycode.Back)
            {
                if (_IsUploading || _IsDownloading)
                {
                    MessageBox.Confirm(this, GetString(Resource.String.ask), GetString(Resource.String.Filken), (s, e2) =>
                    {
                        this.Finish();
                    }, null);
                    return false;
                }
                return base.OnKeyDown(keyCode, e);
            }
            return base.OnKeyDown(keyCode, e);
        }
    }
    #endregion
}
