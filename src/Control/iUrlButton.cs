using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace TalreVio.Control
{
    /// <summary>
    /// Button that opens a web page; the address is the field's SqlScript with @@field#x@@ tokens from
    /// the form. The static ShowUrl family opens addresses in the app's web screen.
    /// </summary>
    class iUrlButton : iButton, iControl
    {
        FieldSettings _fs;
        public string Value { get; set; }
        public void ChangeBy() { }
        public void SetChangeBy(bool enable = true) { }

        public FieldSettings Field
        {
            get
            {
                return _fs;
            }
        }

        public iUrlButton(Context context, FieldSettings fs) : base(context)
        {
            _fs = fs;

            // The button caption is the field name.
            Text = fs.Name;
            Click += iUrlButton_Click;
        }

        private void iUrlButton_Click(object sender, EventArgs e)
        {
            ShowUrl(Context, _fs, _fs.Parent != null ? _fs.Parent.GetFormDatas() : new Dictionary<string, string>());
        }

        /// <summary>
        /// Opens url in the app's web screen (CommonActivity HtmlView); an address without http is taken
        /// under the server (HttpRequest.UrlLocal).
        /// </summary>
        public static void ShowUrl(Context context, string url, string title = null)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            if (!url.ToLower().StartsWith("http"))
            {
                url = HttpRequest.UrlLocal + url.TrimStart('/');
            }
            var intent = new Intent(context, typeof(CommonActivity));
            intent.PutExtra("Type", "HtmlView");
            intent.PutExtra("Url", url);
            intent.PutExtra("Title", title);
            context.StartActivity(intent);
        }

        /// <summary>
        /// Opens the field's address (its SqlScript) with the tokens taken from values.
        /// </summary>
        public static void ShowUrl(Context context, FieldSettings fs, Dictionary<string, string> values)
        {
            ShowUrl(context, ProgramSettings.FormatFieldSign(fs.SqlScript ?? string.Empty, values), fs.Name);
        }

        /// <summary>
        /// Opens url in place of the current screen, which is closed.
        /// </summary>
        public static void ShowUrlCurrent(Context context, string url)
        {
            ShowUrl(context, url);
            var activity = context as Activity;
            if (activity != null && !string.IsNullOrWhiteSpace(url))
            {
                activity.Finish();
            }
        }

        /// <summary>
        /// Shows the panorama picture kept with the guid (SY0_Panorama) in the server's viewer page.
        /// </summary>
        public static void ShowPanorama(Context context, string guid)
        {
            ShowUrl(context, "Mobile/Panorama.html?guid=" + Uri.EscapeDataString(guid ?? string.Empty));
        }
    }
}
