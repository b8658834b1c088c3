/*
 * Builds a location field whose layout depends on Field.Mode. "Button" shows a button that
 * refreshes the GPS fix and copies this field's value into another field on the same page. "Map"
 * shows a WebView page fed with coordinates. Any other mode shows a plain text box. The text box
 * is created in every mode and holds the value even when it is not on screen. All instances share
 * one static Position object, so setting its Result callback affects every instance.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Webkit;

namespace TalreVio.Control
{
    public class iPosition : LinearLayout, iControl
    {
        public FieldSettings Field { get; }
        string url;
        public iTextBox _Text;
        WebView _WebView;

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                if (_Text != null)
                    _Text.Enabled = value;
            }
        }

        public string Value
        {
            get
            {
                return _Text.Text;
            }
            set
            {
                // Null or blank values are ignored, leaving the previous text.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    switch (Field.Mode)
                    {
                        case "Map":
                            // The value is appended to the page address as its l parameter, for
                            // example "...GoogleMap.html?l=25.03,121.56".
                            _WebView.LoadUrl(url + value);
                            _Text.Text = value;
                            break;
                        case "Address":
                            // Address mode expects "latitude,longitude", and a value without a
                            // comma is dropped. The coordinates show first and are replaced by the
                            // looked-up address when the request returns.
                            if (value.Split(',').Length <= 1) break;
                            _Text.Text = value;
                            var handler = new Handler();
                            Common.Thread(new Action(() =>
                            {
                                try
                                {
                                    var loc = value.Split(',');
                                    // The order is swapped for the query: "25.03,121.56" sends
                                    // lng=121.56 and lat=25.03.
                                    var method = HttpRequest.UrlLocal + string.Format("/Handler/Common.aspx?method=Location&lng={0}&lat={1}", loc[1], loc[0]);

                                    var result = HttpRequest.Request(method, 60);
                                    // The result is posted through the Handler created on the
                                    // setter's thread, so the text box is updated there. A failed
                                    // request is only logged, and the coordinates stay.
                                    handler.Post(new Action(() =>
                                    {
                                        _Text.Text = result;
                                    }));
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("獲取地址失敗：" + ex.ToString());
                                }
                            }), null);
                            break;
                        default:
                            _Text.Text = value;
                            break;
                    }
                }
            }
        }

        public iPosition(Context context, Action<double, double> result)
            : base(context)
        {
            this.Field = new FieldSettings();
            // Result is stored on the shared static Position, so it applies to every instance.
            Pos.Result = result;
            Init();
        }

        public iPosition(Context context, FieldSettings fs) : base(context)
        {
            this.Field = fs;
            Init();
        }

        void Init()
        {
            try
            {
                // Created in every mode because Value reads and writes it.
                _Text = new iTextBox(this.Context, Field);

                LayoutParams _param = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                switch (Field.Mode)
                {
                    case "Button":
                        var _Button = new iButton(this.Context)
                        {
                            Text = Field.Name
                        };
                        _Button.LayoutParameters = _param;
                        _Button.Click += delegate (object s, EventArgs e)
                        {
                            try
                            {
                                Pos.RequestGPS();
                                Pos.UpdateLocation(null);
                                // Field.Format names the target field on this field's page.
                                // Nothing is copied when that key is missing, and any error is
                                // only logged.
                                var fields = Field.Parent.Fields[Field.PageID];
                                if (fields.ContainsKey(Field.Format))
                                {
                                    fields[Field.Format].Control.Value = Value;
                                    fields[Field.Format].ChangeByDatas();
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                            }
                        };
                        AddView(_Button);
                        Pos.OpenProvider(this.Context, _Text);
                        break;
                    case "Map":
                        // The map page address is built once here and reused by every later Value
                        // set in Map mode.
                        url = HttpRequest.GetUrl("") + "Mobile/GoogleMap.html?l=";
                        _WebView = new WebView(Context);
                        _WebView.LayoutParameters = new Android.Widget.LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, 400);
                        _WebView.Settings.JavaScriptEnabled = true;
                        _WebView.SetWebViewClient(new iWebViewClient());
                        AddView(_WebView);
                        break;
                    default:
                        _Text.LayoutParameters = _param;
                        _Text.SetBackgroundResource(Resource.Drawable.frame_controls);
                        _Text.Text = string.Empty;
                        AddView(_Text);
                        Pos.OpenProvider(this.Context, this);
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failure while building the layout is shown as a short toast and logged instead
                // of reaching the caller.
                MessageBox.Toast(this.Context, Resource.String.msg_PositionFailed,
                    ToastLength.Short);
                Log.Error("iPosition:", ex.ToString());
            }
        }

        static Position Pos = new Position();
        #region IControl 成員

        /// <summary>
        /// Change handling is delegated to the inner text box.
        /// </summary>
        public void ChangeBy()
        {
            _Text.ChangeBy();
        }

        public void SetChangeBy(bool enable = true)
        {
            _Text.SetChangeBy(enable);
        }

        #endregion


    }
}
