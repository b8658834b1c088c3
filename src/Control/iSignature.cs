/*
 * Shows a signature field as a full-width button while it has no value, or as an ImageView of the
 * signed picture. Tapping either one opens a WritePadDialog, and once the current signature has
 * been downloaded it is painted onto the pad. OK calls Save, which writes the pad as a PNG under a
 * new guid, records it in the local UploadFile table, and then either queues it offline or uploads
 * it on a worker thread. Setting Value to a guid fetches its file through FileManage.Download, and
 * ShowImage replaces the button with the picture.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace TalreVio.Control
{
    /// <summary>
    /// Handwritten signature field: a button while empty, the signature picture once signed. Signing
    /// opens a WritePadDialog; the pad is saved as a PNG under "signature", uploaded (or queued offline)
    /// and its guid becomes the value.
    /// </summary>
    class iSignature : LinearLayout, iControl
    {
        /// <summary>
        /// The signature file's guid; null or empty means unsigned.
        /// </summary>
        string _Value;
        iButton Btn;
        ImageView img;

        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
                // An empty value returns the field to its unsigned look: picture hidden, button
                // shown.
                if (string.IsNullOrEmpty(_Value))
                {
                    img.Visibility = ViewStates.Gone;
                    Btn.Visibility = ViewStates.Visible;
                }
                else
                {
                    // The view changes only when the download calls back with a path that decodes;
                    // until then, or if it never does, the previous button or picture stays
                    // visible.
                    FileManage.Download(_Value, ShowImage, null, new Handler(), FileSqlTable.UploadFile);
                }
            }
        }

        public FieldSettings Field
        {
            get;
            private set;
        }

        public iSignature(Context context, FieldSettings fs) : base(context)
        {
            Field = fs;
            Orientation = Orientation.Vertical;
            LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            Btn = new iButton(context) { Text = fs.Name };
            Btn.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            AddView(Btn);
            img = new ImageView(context) { Visibility = ViewStates.Gone };
            // Field.Height is used only when it is 200 or more, otherwise 300; for example, a
            // Height of 150 gives a 300-pixel-tall image.
            img.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Field.Height >= 200 ? Field.Height : 300);
            AddView(img);
            Btn.Click += iSignature_Click;
            img.Click += iSignature_Click;
        }

        private void iSignature_Click(object sender, EventArgs e)
        {
            // A disabled field ignores taps on both the button and the image.
            if (!Enabled)
            {
                return;
            }
            // Created here on the UI thread, so Save can post the upload result back to it from
            // the worker thread.
            var handler = new Handler();
            // WritePadDialog hands its pad bitmap over as the sender.
            var dialog = new WritePadDialog(Context, (s, e2) => Save((Bitmap)s, handler));
            dialog.Show();
            if (!string.IsNullOrEmpty(Value))
            {
                // The dialog is shown first, and the existing signature is painted onto the pad
                // whenever its download reports a local path.
                FileManage.Download(Value, p => { dialog.ImagePath = p; }, null, handler, FileSqlTable.UploadFile);
            }
        }

        void Save(Bitmap bitmap, Handler handler)
        {
            // Every save uses a new guid, so re-signing makes a new file and a new value instead
            // of overwriting the old one.
            string guid = Guid.NewGuid().ToString();
            string fileName = guid + ".png";
            string filePath = Settings.FilePath(Context, "signature", fileName);
            byte[] bytes;
            using (var stream = new MemoryStream())
            {
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                // The same bytes are written to disk and, when online, uploaded, so the PNG is
                // encoded only once.
                bytes = stream.ToArray();
            }
            File.WriteAllBytes(filePath, bytes);
            // Single quotes in the path are doubled so it stays inside the SQL string literal.
            DBHelper.ExecuteSqlLite("INSERT INTO UploadFile(Guid,Path) VALUES('{0}','{1}')", guid, filePath.Replace("'", "''"));
            // Offline, the file is queued as an insert and the value is set at once without
            // uploading.
            if (OffLine.Check)
            {
                OffLine.SaveFile(guid, filePath, "ins");
                Value = guid;
                return;
            }
            MessageBox.OpenProgress(Context);
            Common.Thread(() =>
            {
                // Runs on the worker thread; ProID is null when the field has no parent program.
                bool uploaded = HttpRequest.Upload(fileName, bytes, guid, Field.Parent != null ? Field.Parent.ProID : null);
                handler.Post(() =>
                {
                    MessageBox.CloseProgress();
                    if (uploaded)
                    {
                        // The value changes only after a successful upload; on failure the old
                        // signature stays and a message is shown.
                        Value = guid;
                    }
                    else
                    {
                        MessageBox.Show(Context, null, Resource.String.UploadFile_Fail);
                    }
                });
            }, () => handler.Post(() => MessageBox.CloseProgress()));
        }

        void ShowImage(string path)
        {
            var bitmap = BitmapFactory.DecodeFile(path);
            if (bitmap == null)
            {
                return;
            }
            img.SetImageBitmap(bitmap);
            Btn.Visibility = ViewStates.Gone;
            img.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The bitmap turned by degrees (clockwise).
        /// </summary>
        public static Bitmap AdjustPhotoRotation(Bitmap bitmap, int degrees)
        {
            // Positive degrees turn clockwise on screen, and CreateBitmap with the matrix returns
            // a new bitmap; for example, 400 x 300 turned by 90 comes back as 300 x 400.
            var matrix = new Matrix();
            matrix.PostRotate(degrees);
            return Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
        }

        public void ChangeBy() { }
        public void SetChangeBy(bool enable = true) { }
    }
}
