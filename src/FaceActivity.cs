/*
 * Takes a photo with the device's camera app and passes the saved file's path on to the rest of
 * the app through a broadcast. OnCreate shows a progress spinner and starts the camera only when
 * camera permission is already granted; otherwise the activity closes at once. StartCamera picks
 * the output file and URI and launches the capture. OnActivityResult broadcasts the path on
 * success and finishes in every case.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Views;
using Android.OS;
using Android.Runtime;

namespace TalreVio
{
    [Activity]
    class FaceActivity : Activity
    {
        /// <summary>
        /// The URI handed to the camera app as its output target. It is kept in a field between
        /// StartCamera and the result callback.
        /// </summary>
        Android.Net.Uri _Uri;
        string _path;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Face);
            RelativeLayout rlLayout = this.FindViewById<RelativeLayout>(Resource.Id.FaceLayout);
            // A 300 by 300 pixel spinner is centred in the layout while the external camera app is
            // open.
            RelativeLayout.LayoutParams centerParams = new RelativeLayout.LayoutParams(300, 300);
            centerParams.AddRule(LayoutRules.CenterHorizontal);
            centerParams.AddRule(LayoutRules.CenterVertical);
            rlLayout.AddView(new ProgressBar(this) { LayoutParameters = centerParams });
            if (Common.CheckPermission(this, Android.Manifest.Permission.Camera))
                StartCamera();
            else
                Finish();
        }


        void StartCamera()
        {
            Java.IO.File _dir = Settings.File(this, "face");
            string _fileName = "temp.jpg";
            // The file name is fixed, so each capture overwrites the previous temp.jpg in the face
            // folder.
            _path = System.IO.Path.Combine(_dir.AbsolutePath, _fileName);
            var file = new Java.IO.File(_path);
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
            {
                // A VmPolicy built with default settings has no detections enabled. Installing it
                // replaces whatever VM policy the process had before.
                Android.OS.StrictMode.VmPolicy.Builder builder = new Android.OS.StrictMode.VmPolicy.Builder();
                Android.OS.StrictMode.SetVmPolicy(builder.Build());
                // From Android 7 on, the camera app gets a content URI from the FileProvider. The
                // authority must equal the package name plus ".fileprovider" as declared for the
                // provider.
                _Uri = FileProvider.GetUriForFile(this.ApplicationContext, this.PackageName + ".fileprovider", file);
            }
            else _Uri = Android.Net.Uri.FromFile(file);
            var intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
            // The grant flags let the receiving camera app write the picture through the content
            // URI.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
            intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, _Uri);
            intent.PutExtra("android.intent.extra.screenOrientation", false);
            StartActivityForResult(intent, 1);
        }


        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // The request code is not checked. A cancelled or failed capture sends nothing,
                // and the activity finishes either way.
                if (resultCode == Result.Ok)
                {
                    Intent intent = new Intent(Face.Action);
                    intent.PutExtra("path", _path);
                    // Intent here is the intent that launched this activity, so its "face" extra
                    // is passed through unchanged alongside the photo path.
                    intent.PutExtra("face", Intent.GetStringExtra("face"));
                    SendBroadcast(intent);
                }
                Finish();
            }
            catch (Exception err) { MessageBox.ShowError(this, err); }
        }

    }
}
