/*
 * Displays a field's image inside an ImageView and opens it on tap. Setting Value picks a source.
 * An address starting with "http" is fetched as a bitmap on a worker thread. Anything else goes to
 * FileManage.DownloadThumbnail, whose callback hands a local file path to ShowImage. Both routes
 * end in the parameterless ShowImage, which sizes the view. A tap reopens the stored web address
 * through iUrlButton; otherwise it downloads Value and hands the file to an external image viewer.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Android.Net;
using Android.Provider;
using Android.Database;
using System.IO;
using Android.Content.PM;
using Android.Graphics;
using Newtonsoft.Json.Linq;
using Java.Util.Zip;

namespace TalreVio.Control
{
    class iImage : ImageView, iControl
    {
        private string _Value = null;

        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
                if (Value != null && Value.ToLower().StartsWith("http"))
                {
                    ShowImageUrl(Value);
                }
                else
                {
                    // Handler() binds to the looper of the thread running this setter; it is
                    // passed to the download together with the callback.
                    var _handle = new Handler();
                    FileManage.DownloadThumbnail(Value, (path) =>
                    {
                        ShowImage(path);
                    }, null, _handle);
                }
            }
        }

        private string _Url;
        private FieldSettings _fs;
        public FieldSettings Field
        {
            get { return _fs; }
        }

        public iImage(Android.Content.Context context, FieldSettings fs)
            : base(context)
        {
            _fs = fs;
            this.Click += iImage_Click;
        }

        void ShowImage(string uri)
        {
            Java.IO.File file = new Java.IO.File(uri);
            Android.Net.Uri fileuri;
            if ((int)Android.OS.Build.VERSION.SdkInt < 24)
            {
                fileuri = Android.Net.Uri.FromFile(file);
            }
            else
            {
                fileuri = Android.Support.V4.Content.FileProvider.GetUriForFile(this.Context.ApplicationContext, this.Context.PackageName + ".fileprovider", file);
            }
            MediaHelper.SetImageURI(this, fileuri);
            ShowImage();
        }

        void ShowImage()
        {
            // Height is clamped to at least 100: a field height of 60 gives 100, while 250 stays
            // 250. Width always matches the parent.
            int height = _fs.Height >= 100 ? _fs.Height : 100;
            this.LayoutParameters = new Android.Widget.LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, height);
        }

        void ShowImageUrl(string url)
        {
            // Remembering the address lets a later tap open the page instead of downloading a
            // file.
            _Url = url;
            var _handle = new Handler();
            Common.ThreadPool(() =>
            {
                // The bitmap is fetched off the calling thread, then posted back through the
                // Handler created there, so the view is only touched on that thread.
                Android.Graphics.Bitmap bmp = Common.GetImageBitmapFromUrl(url);
                _handle.Post(() =>
                {
                    MediaHelper.SetImageBitmap(this, bmp);
                    ShowImage();
                });
            });
        }

        void iImage_Click(object sender, EventArgs e)
        {
            // A stored web address wins: the tap opens it and no download starts.
            if (!string.IsNullOrEmpty(_Url))
            {
                iUrlButton.ShowUrl(this.Context, _Url);
                return;
            }
            Handler _handle = new Handler();
            FileManage.Download(Value, (path) =>
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.AddCategory(Intent.CategoryDefault);
                // The grant flags let the viewer app read the content URI handed to it on API
                // level 24 and later.
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                Java.IO.File file = new Java.IO.File(path);
                System.Console.WriteLine("file:" + file.Exists());
                Android.Net.Uri fileuri;
                if ((int)Android.OS.Build.VERSION.SdkInt < 24)
                {
                    fileuri = Android.Net.Uri.FromFile(file);
                }
                else
                {
                    fileuri = Android.Support.V4.Content.FileProvider.GetUriForFile(this.Context.ApplicationContext, this.Context.PackageName + ".fileprovider", file);
                }
                intent.SetDataAndType(fileuri, "image/*");
                // Starting the viewer is posted through the Handler created on the tapping thread,
                // so the activity launch happens there whatever thread runs the download callback.
                _handle.Post(() =>
                {
                    this.Context.StartActivity(intent);
                });
            }, null, _handle, FileSqlTable.UploadFile);
        }

        #region IControl 成員

        public void ChangeBy()
        {

        }

        public void SetChangeBy(bool enable = true)
        {
        }

        #endregion
    }
}
