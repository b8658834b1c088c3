/*
 * Downloads one file from a URL into the app's download folder while a modal dialog shows a
 * progress bar and a percentage. DownFile builds the dialog on the calling thread, then runs the
 * download on Common.ThreadPool. The worker reports through a Handler tied to the constructing
 * thread: message 0 once the length is known, 1 after each chunk and 2 at the end, so every view
 * change happens on that thread. On completion the optional callback receives the saved file's
 * path.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using TalreVio.Control;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Path = System.IO.Path;

namespace TalreVio
{
    public class DownLoad
    {
        Handler handler;
        ProgressBar progressBar;
        TextView textView;
        iDialog _id;
        /// <summary>
        /// Written by the worker thread and read in HandleMessage when each message is processed.
        /// </summary>
        int FileLength;
        int DownedFileLength;
        Activity context;
        Action<string> _act;
        string _url, _filePath;
        public static void DownFile(Activity c, string url, Action<string> act = null)
        {

            // The constructor builds and shows views, so this must be called on the UI thread.
            var dl = new DownLoad(c, url, act);

            Common.ThreadPool(() =>
            {
                dl.DownFile();
            });
        }

        private DownLoad(Activity c, string url, Action<string> act)
        {
            this.context = c;
            this._url = url;
            this._act = act;
            // The Handler binds to the looper of the thread running the constructor, and
            // HandleMessage runs there.
            this.handler = new Handler(HandleMessage);
            _id = new iDialog(c, Resource.Layout.ListenDialogTheme);
            _id.SetCancelable(false);
            _id.FindViewById<LinearLayout>(Resource.Id.ll_buttons).Visibility = ViewStates.Gone;
            var ll = _id.FindViewById<LinearLayout>(Resource.Id.ll_item_content);
            var t1 = new TextView(c) { Text = c.GetString(Resource.String.downBegin), TextSize = 25 };
            t1.SetTextColor(Color.Black);
            var lpt1 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            lpt1.Gravity = GravityFlags.Center;
            t1.LayoutParameters = lpt1;
            ll.AddView(t1);

            progressBar = new ProgressBar(c, null, Android.Resource.Attribute.ProgressBarStyleHorizontal);

            ll.AddView(progressBar);

            textView = new TextView(c) { Text = "0%", TextSize = 25 };
            textView.SetTextColor(Color.Black);
            var lpt = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            lpt.Gravity = GravityFlags.Center;
            textView.LayoutParameters = lpt;
            ll.AddView(textView);
            _id.Show();
        }

        void HandleMessage(Message msg)
        {
            switch (msg.What)
            {
                case 0:
                    progressBar.Max = FileLength;
                    break;
                case 1:
                    progressBar.Progress = DownedFileLength;
                    // The long cast stops the multiplication from overflowing int. For 30,000,000
                    // of 60,000,000 bytes, 3,000,000,000 / 60,000,000 gives 50, while int
                    // arithmetic would overflow at that size.
                    int progress = (int)((long)DownedFileLength * 100 / FileLength);
                    textView.Text = progress + "%";
                    break;
                case 2:
                    MessageBox.Toast(context, Resource.String.downFinish);
                    if (_act != null)
                    {
                        // The callback runs on the handler thread after both streams have been
                        // closed.
                        _act(_filePath);
                    }
                    _id.Cancel();
                    break;
                default:
                    break;
            }
        }
        public void DownFile()
        {

            var filepath1 = Settings.FilePath(context, "download");
            // The folder path and the URL's last segment are joined directly, so the folder text
            // is expected to end with a separator. For a URL ending in /app.apk, the file name is
            // app.apk.
            _filePath = filepath1 + Path.GetFileName(_url);

            try
            {
                ServicePointManager.CheckCertificateRevocationList = false;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
                ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
                {
                    return sslPolicyErrors == SslPolicyErrors.None;
                };
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_url);
                HttpWebResponse rsp = (HttpWebResponse)request.GetResponse();
                long totalLength = rsp.ContentLength;
                FileLength = (int)totalLength;
                handler.SendMessage(new Message() { What = 0 });
                System.IO.Stream responseSream = rsp.GetResponseStream();
                System.IO.Stream streamSaveFile = new System.IO.FileStream(_filePath, System.IO.FileMode.Create);
                long beginPosition = 0;
                byte[] by = new byte[1024];
                // Reads 1 KB at a time, and each written chunk posts a progress message, so a 1 MB
                // file sends about 1,024 of them.
                int getByteSize = responseSream.Read(by, 0, by.Length);

                while (getByteSize > 0)
                {
                    beginPosition = getByteSize + beginPosition;
                    streamSaveFile.Write(by, 0, getByteSize);
                    DownedFileLength = (int)beginPosition;
                    handler.SendMessage(new Message() { What = 1 });

                    getByteSize = responseSream.Read(by, 0, by.Length);
                }
                streamSaveFile.Close();
                responseSream.Close();
                handler.SendMessage(new Message() { What = 2 });
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // Failures are shown on the handler thread, which also closes the otherwise
                // uncancellable dialog; the callback is not called.
                handler.Post(() =>
                {
                    MessageBox.Toast(context, e.Message);
                    _id.Cancel();
                });
            }
        }
    }
}
