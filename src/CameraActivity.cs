/*
 * Lets a form field take a photo with the camera or pick an existing image, preview it and submit
 * it. OnCreate either shows the image the field's Value already points to, or starts a capture or
 * the image picker. OnActivityResult records the chosen file and enables submit. Submitting writes
 * a new guid into the field, its program data and the current camera control, and registers the
 * file locally. It then queues the file for offline sync, or compresses and uploads it on a
 * background thread. Guid, path, URI and the pending-capture flag are static, so every instance of
 * this activity shares them.
 */
using System;
using System.IO;

using Android;
using Android.App;
using Android.Content;
using System.Threading;
using Android.Widget;
using Android.OS;
using Android.Net;
using Android.Support.V4.Content;
using Android.Support.V4.App;

using Android.Text;
using Android.Graphics;
using Android.Database;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Runtime;
using Java.IO;
using TalreVio.Control;
using Android.Provider;
using Android.Media;
using Uri = Android.Net.Uri;

namespace TalreVio
{
    [Activity]
    public class CameraActivity : ControlActivity
    {
        /// <summary>
        /// True once a capture or pick has come back Ok; while it is false, submit just closes the
        /// screen.
        /// </summary>
        private bool _ispa = false;
        private static string _guid;
        private static string _fileName;
        private static string _path;
        private static Uri _Uri;
        private Java.IO.File _picFile;

        /// <summary>
        /// 1 while a camera capture is pending, null otherwise; ShowCamera will not start another
        /// capture until OnActivityResult clears it.
        /// </summary>
        public static int? ResultCode;
        /// <summary>
        /// When this is P, an empty field opens the image selector instead of the camera.
        /// </summary>
        public static string SType;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            try
            {
                SetContentView(Resource.Layout.Camera);
                FindViewById<Button>(Resource.Id.btnSubmit).Click += new EventHandler(btnSubmit_Click);
                FindViewById<Button>(Resource.Id.btnNo).Click += (s, e) =>
                {
                    Finish();
                };
                FindViewById<Button>(Resource.Id.btnCamera).Click += (s, e) => { CheckPermission();  };
                // Delete asks first, then removes the stored file, empties the field's value and
                // closes.
                FindViewById<Button>(Resource.Id.btnDelete).Click += (s, e) =>
                {
                    MessageBox.Confirm(this, GetString(Resource.String.λnetworkNotAvailable), GetString(Resource.String.confirmClearCamera), (s2, e2) =>
                    {
                         DeleteFile();
                         Value = string.Empty;
                         Finish();
                    });
                   
                };

                var iv = FindViewById<ImageView>(Resource.Id.Image);
                // An empty Value means no image is stored yet, so the user goes straight to
                // picking or capturing; otherwise the existing image is downloaded.
                if (string.IsNullOrEmpty(Value))
                {
                    if (CameraActivity.SType == "P")
                    {
                        var intent = new Intent(this, typeof(CommonActivity));
                        intent.PutExtra("Type", "ImageSelector");
                        StartActivityForResult(intent, 5);
                    }
                    else
                    {
                        CheckPermission();
                    }
                }
                else
                {
                    Handler handler = new Handler();
                    // _picFile is set only here, which is what lets DeleteFile act. The preview is
                    // posted to the UI thread through the handler created above and scaled to fit
                    // 800 by 1000.
                    FileManage.Download(Value, (p) =>
                    {
                        _picFile = new Java.IO.File(p);
                        handler.Post(() =>
                        {
                            iv.SetImageBitmap(Common.ReadBitmapAutoSize(p, 800, 1000));
                        });
                    }, null,null, FileSqlTable.UploadFile);
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError(this, ex);
            }
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {

            if (!_ispa)
            {
                Finish();
                return;
            }
            // Before the new guid replaces Value, DeleteFile removes the file the field pointed to
            // until now.
            DeleteFile();
            // The new file is listed in both local tables under its guid.
            DBHelper.ExecuteSqlLite("INSERT INTO UploadFile(Guid,Path) VALUES('{0}','{1}')", _guid, EscapeSql(_path));
            DBHelper.ExecuteSqlLite("INSERT INTO Thumbnail(Guid,Path) VALUES('{0}','{1}')", _guid, EscapeSql(_path));
            // The guid goes to the field, to the current program's temp data when that data has
            // this field, and to the camera control held in Common.Temp.
            this.Value = _guid;
            if (Common.CurrentPro != null && Common.CurrentPro.TempData != null && Common.CurrentPro.TempData.ContainsKey(Field.Field))
            {
                Common.CurrentPro.TempData[Field.Field] = _guid;
            }
            if (Common.Temp != null && Common.Temp is Control.iCamera)
            {
                (Common.Temp as Control.iCamera).Value = _guid;
            }
            Handler handler = new Handler();
            // Offline, the file is queued with an ins action. Online, the server check and upload
            // run on a separate thread while this screen closes at once.
            if (OffLine.Check)
            {
                OffLine.SaveFile(_guid, _path, "ins");
            }
            else
            {
                // Copies the static guid and path into locals, so the background work keeps this
                // submit's values even if a later capture overwrites the statics.
                string guid = _guid, path = _path;
                Common.Thread(() =>
                {
                    // If the server table already has a row with this guid, a message is posted to
                    // the UI thread and the camera control's value is cleared.
                    if (DBHelper.ExecuteScalar("select count(*) from sy0_uploadfile where guid='{0}'", guid) != "0")
                    {
                        handler.Post(() =>
                        {
                            MessageBox.Show("不能正常上傳照片, 請重新拍照");
                            if (Common.Temp != null && Common.Temp is Control.iCamera)
                            {
                                (Common.Temp as Control.iCamera).Value = string.Empty;
                            }
                        });
                    }
                    //壓縮的參數
                    int q = 100;
                    int w = 1280;
                    int h = 720;
                    // Format looks like 1280X720,80: the size comes before the comma and the JPEG
                    // quality after. That example gives w 1280, h 720 and q 80. Quality above 100
                    // is cut to 100, and the size splits on x in either case. A parse error keeps
                    // whatever was already read, plus the defaults for the rest.
                    if (!string.IsNullOrWhiteSpace(Field.Format))
                    {
                        //1280X720,80
                        var strs = Field.Format.Split(',');
                        try
                        {
                            if (strs.Length > 1)
                            {
                                q = Convert.ToInt32(strs[1]);
                                if (q > 100)
                                    q = 100;
                            }
                            var ss = strs[0].ToUpper().Split('X');
                            w = Convert.ToInt32(ss[0]);
                            h = Convert.ToInt32(ss[1]);
                        }
                        catch
                        {
                        }
                    }
                    // The scaled bitmap is compressed to JPEG in memory and uploaded as guid.jpg
                    // under the same guid; the stream is then released and the bitmap recycled.
                    var bit = Common.ScaleBitmap(path, w, h);
                    var stream = new MemoryStream();
                    bit.Compress(Bitmap.CompressFormat.Jpeg, q, stream);

                    HttpRequest.UploadImage(guid + ".jpg", stream.ToArray(), guid,Field);
                    stream.Close();
                    stream.Dispose();
                    bit.Recycle();
                    
                });
            }
            Finish();
        }

        /// <summary>
        /// Builds a new file path under the dcim folder, named by a fresh guid, and asks a camera
        /// app to write the photo there.
        /// </summary>
        private void ShowCamera()
        {
            if (ResultCode == 1)
                return;

            try
            {
                Java.IO.File file = TalreVio.Settings.File(this, "dcim");
                _guid = Guid.NewGuid().ToString();
                
                _fileName = _guid + ".jpg";
                _path = System.IO.Path.Combine(file.AbsolutePath, _fileName);
                var picSrc = new Java.IO.File(_path);

                // From API 24 the camera app gets a content URI from the app's FileProvider, whose
                // authority is the package name plus .fileprovider; older versions get a plain
                // file URI.
                if (Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) >= 24)
                {
                    StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
                    StrictMode.SetVmPolicy(builder.Build());
                    _Uri = FileProvider.GetUriForFile(this.ApplicationContext, this.PackageName+".fileprovider", picSrc);
                }
                else
                {
                    _Uri = Uri.FromFile(picSrc);
                }

                //申請調用照相機權限
                Common.CheckPermission(this, Manifest.Permission.Camera);


                Intent it = new Intent("android.media.action.IMAGE_CAPTURE");
                it.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                it.PutExtra(MediaStore.ExtraOutput, _Uri);

                it.PutExtra("android.intent.extra.screenOrientation", false);

                // The pending flag is set and the camera started with request code 1 only when
                // some app handles the capture intent; if none does, nothing happens.
                if (it.ResolveActivity(PackageManager) != null)
                {
                    ResultCode = 1;
                    StartActivityForResult(it, 1);
                }

            }
            catch (Exception ex)
            {
                // Any failure is logged and shown, and the activity finishes when the message is
                // closed.
                Android.Util.Log.Error("ShowCamera", ex.ToString());
                MessageBox.Show(this, GetString(Resource.String.λnetworkNotAvailable), GetString(Resource.String.λcannotOpenCamera), (s, e) => { Finish(); });
            }
        }

        /// <summary>
        /// Acts only after OnCreate has downloaded an existing image. Removes the server file and
        /// the local UploadFile row for the current Value, with quotes doubled by EscapeSql.
        /// </summary>
        private void DeleteFile()
        {
            if(_picFile == null)
            {
                return;
            }
            HttpRequest.DeleteFile(this.Value);
            DBHelper.ExecuteSqlLite("DELETE FROM UploadFile WHERE Guid='{0}'", EscapeSql(this.Value));
        }

        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // Cleared on every result, cancelled ones included, so a later capture can start.
                ResultCode = null;
                // A cancelled capture or pick leaves _ispa false, so submit just closes.
                if (resultCode != Result.Ok)
                {
                    return;
                }
                var iv = FindViewById<ImageView>(Resource.Id.Image);
                _ispa = true;
                switch (requestCode)
                {
                    case 1:
                        iv.SetImageURI(_Uri);
                        break;
                    // Request 5 is the image selector: under a fresh guid, the first returned path
                    // becomes _path directly and is previewed through its URI.
                    case 5:
                        var paths = data.GetStringArrayExtra("paths");
                        
                        _guid = Guid.NewGuid().ToString();
                        Java.IO.File picSrc = new Java.IO.File(paths[0]);
                        if (Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) >= 24)
                        {
                            _Uri = FileProvider.GetUriForFile(this.ApplicationContext, this.PackageName + ".fileprovider", picSrc);
                        }
                        else
                        {
                            _Uri = Uri.FromFile(picSrc);
                        }
                        _path =paths[0];
                        iv.SetImageURI(_Uri);
                        break;
                    // Any other request code previews the file at _path, scaled to fit 800 by
                    // 1000.
                    default:
                        iv.SetImageBitmap(Common.ReadBitmapAutoSize(_path, 800, 1000));
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError(this, ex);
            }
        }

        /// <summary>
        /// On API 23 and up, a missing camera permission is requested. When the rationale should be
        /// shown, a toast appears and the app's settings page opens instead. In both cases the
        /// method returns without opening the camera. With the permission granted, or on older
        /// versions, the capture starts.
        /// </summary>
        private void CheckPermission()
        {
            if (Convert.ToInt32(Android.OS.Build.VERSION.SdkInt) >= 23)
            {
                if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.Camera)
                    != Android.Content.PM.Permission.Granted)
                {
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.Camera))
                    {
                        MessageBox.Toast(this, Resource.String.gotoSettingToSetPermission, ToastLength.Long);
                        //启动权限设置
                        var mIntent = new Intent();
                        mIntent.SetAction("android.settings.APPLICATION_DETAILS_SETTINGS");
                        Uri uri = Uri.Parse("package:" + PackageName);
                        mIntent.SetData(uri);
                        StartActivity(mIntent);
                    }
                    else
                    {
                        ActivityCompat.RequestPermissions(this, new string[] { Manifest.Permission.Camera }, 100);
                    }
                    return;
                }
            }
            ShowCamera();
        }
    }
}
