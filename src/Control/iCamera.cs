/*
 * Provides a form field that holds a file reference and shows either a take-picture button or an
 * image thumbnail. Setting Value to empty shows the button; a non-empty value downloads a
 * thumbnail and swaps to the image. Clicking either view opens CameraActivity, after an optional
 * choice dialog, and stores this control in Common.Temp before starting it.
 */
using System;
using System.Text;


using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Renderscripts;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Graphics;
using Android.Media;
using Java.IO;

namespace TalreVio.Control
{
    class iCamera : LinearLayout, iControl
    {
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
                // Null or empty hides the image and shows the button.
                if(string.IsNullOrEmpty(_Value))
                {
                    img.Visibility = ViewStates.Gone;
                    Btn.Visibility = ViewStates.Visible;
                }
                else
                {
                    // The thumbnail arrives through the callback; new Handler() is created on the
                    // thread that sets Value.
                    FileManage.DownloadThumbnail(Value, (p) => {
                        ShowImage(p);
                    },null,new Handler());
                }  
                
            }
        }

        public FieldSettings Field
        {
            get;
            private set;
        }

        public iCamera(Context context, FieldSettings fs) : base(context)
        {
            Field = fs;
            LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            Btn = new iButton(context);
            Btn.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            Btn.SetBackgroundColor(Settings.BtnColor);
            AddView(Btn);
            img = new ImageView(Context);
            img.Visibility = ViewStates.Gone;
            // The image is at least 300 pixels tall; a field height of 120 gives 300, one of 450
            // gives 450.
            img.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Field.Height>= 300? Field.Height:300);
            AddView(img);
            Btn.Text = Context.GetString(Resource.String.Mobile123);
            Btn.TextAlignment = TextAlignment.Center;
            Btn.Click += iCamera_Click;
            img.Click += iCamera_Click;
        }
        /// <summary>
        /// 顯示對話框
        /// </summary>
        private void iCamera_Click(object sender, EventArgs e)
        {
            // The choice dialog appears only when no picture is set and Mode is not "CamereOnly";
            // otherwise CameraActivity opens straight away.
            if (string.IsNullOrEmpty(Value) && Field.Mode != "CamereOnly")
            {
                iDialog dialog = new iDialog(Context, Resource.Layout.Dialog);
                dialog.FindViewById<LinearLayout>(Resource.Id.layout3).Visibility = ViewStates.Gone;
                dialog.Window.SetGravity(GravityFlags.Bottom);
                dialog.Window.Attributes.Y += 30;
                LinearLayout layout = dialog.FindViewById<LinearLayout>(Resource.Id.container);
                Button button = new Button(Context)
                {
                    Text = Btn.Text,
                    TextSize = 25
                };
                button.Click += (object s, EventArgs e2) => {
                    // SType is a static on CameraActivity, so it must be set before Show starts
                    // that activity.
                    CameraActivity.SType = "C";
                    Show();
                    dialog.Cancel();
                };
                layout.AddView(button);
                button = new Button(Context)
                {
                    Text = Context.GetString(Resource.String.Mobile125),
                    TextSize = 25
                };
                button.Click += (object s, EventArgs e2) => {
                    CameraActivity.SType = "P";
                    Show();
                    dialog.Cancel();
                };
                layout.AddView(button);


                // Three-pixel colored divider that separates the cancel button from the two
                // choices.
                LinearLayout.LayoutParams layout_param = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 3);
                layout_param.SetMargins(0, 0, 0, 5);
                Android.Views.View v = new Android.Views.View(Context);
                v.LayoutParameters = layout_param;
                v.SetBackgroundColor(Color.BurlyWood);
                layout.AddView(v);


                button = new Button(Context)
                {
                    Text = Context.GetString(Resource.String.Mobile047),
                    TextSize = 25
                };

                button.Click += (object s, EventArgs e2) => {
                    dialog.Cancel();
                };
                layout.AddView(button);
                dialog.Show();
            }
            else
            {
                Show();
            }


        }

        void Show()
        {
            // Common.Temp and the cleared ResultCode are shared static state, so only one capture
            // can be in progress at a time.
            Common.Temp = this;
            CameraActivity.ResultCode = null;
            Intent intent = new Intent(Context, typeof(CameraActivity));
            Context.StartActivity(intent);
        }

        void ShowImage(string uri)
        {
            Android.Net.Uri uri2;
            Java.IO.File file = new File(uri);
            // 取得圖檔網址


            if ((int)Android.OS.Build.VERSION.SdkInt >= 24) // Android.OS.Build.VERSION_CODES.N
            {
                uri2 = Android.Support.V4.Content.FileProvider.GetUriForFile(Context.ApplicationContext, Context.PackageName + ".fileprovider", file);
            }
            else
            {
                uri2 = Android.Net.Uri.FromFile(file);
            }

            // Hides the button for good once an image loads; only setting Value to empty brings it
            // back.
            Btn.Visibility = ViewStates.Gone;
            img.Visibility = ViewStates.Visible;
            MediaHelper.SetImageURI(img, uri2);
        }

        public void ChangeBy() { }
        public void SetChangeBy(bool enable = true) { }
    }
}
