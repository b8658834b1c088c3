/*
 * Pairs a text box with a QR button that launches the ZXing scanner. A tap scans once. A long
 * press sets continuous mode, in which each successful scan starts another. Scanned text goes to
 * the Result callback if one is set; otherwise it goes into the box, with web addresses first
 * offered for opening. When the field's event is Change, typing Enter or leaving the box after an
 * edit raises the field's event through Command.Event.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using ZXing.Mobile;

namespace TalreVio.Control
{
    class iQRCodeText : LinearLayout, iControl
    {
        FieldSettings _fs;
        iTextBox et;
        Button btn;

        bool _IsChangeBy = false;
        bool IsContinuity = false;
        /// <summary>
        /// When set, receives every scan result instead of the box, including null when nothing was
        /// read.
        /// </summary>
        public Action<string> Result;

        public string Value
        {
            get
            {
                return et.Value;
            }
            set
            {
                et.Value = value;
            }
        }

        public FieldSettings Field
        {
            get { return _fs; }
        }

        public iQRCodeText(Context context, FieldSettings fs)
            : base(context)
        {
            _fs = fs;
            this.et = new iTextBox(context, fs);
            et.SetSingleLine();

            InputMethodManager myInputMethodManager = (InputMethodManager)this.Context.
                GetSystemService(Context.InputMethodService);
            myInputMethodManager.HideSoftInputFromWindow(et.WindowToken, HideSoftInputFlags.None);

            // Weights 5 and 1 split the row, so the box takes five sixths of the width and the
            // button one sixth.
            et.LayoutParameters = new LinearLayout.LayoutParams(0, LayoutParams.WrapContent) { Weight = 5 };
            btn=new Button(context)
            {
                Text = "QR"
            };
            btn.LayoutParameters = new LinearLayout.LayoutParams(0, LayoutParams.WrapContent) { Weight = 1 };
            btn.Click += delegate(object a, EventArgs b)
            {
                this.IsContinuity = false;
                ShowQRCode();
            };
            btn.LongClick += (s, e) =>
            {
                this.IsContinuity = true;
                ShowQRCode();
            };
            this.AddView(et);
            this.AddView(btn);
            this.Orientation = Orientation.Horizontal;
            // Ending as multi-line lets an Enter key put a newline into the text, which the Change
            // handler below treats as a submit.
            et.SetSingleLine(false);


            if (_fs.Event == MobileEvent.Change)
            {
                bool _changed=false;
                et.AfterTextChanged += (s, e) =>
                {
                    // Edits made while the form is loading data are not counted as user changes.
                    if (!_fs.Parent.LoadDataing)
                    {
                        _changed = true;
                    }
                    // A newline submits: "ABC\n" is reduced to "ABC", the event runs with that
                    // text, and then the box is emptied. Clearing the box re-enters this handler
                    // and marks a change, so the flag is reset after it.
                    if (e.Editable.ToString().IndexOf("\n") != -1)
                    {
                        string str = e.Editable.ToString().Replace("\n", string.Empty);
                        et.Text = str;
                        Command.Event(_fs, null);
                        et.Text = string.Empty;
                        _changed = false;
                    }
                };
                et.FocusChange += (s, e) =>
                {
                    // Losing focus raises the event only when a user edit is pending.
                    if (et.IsFocused || !_changed) return;
                    Command.Event(_fs, null);
                    _changed = false;
                };
            }

            
        }
        public async void ShowQRCode()
        {
            try
            {
                // Falls back to the current activity when the control was created with a
                // non-activity context.
                var activity = this.Context as Activity;
                if (activity == null)
                    activity = Common.CurrentActivity;
                ZXing.Mobile.MobileBarcodeScanner.Initialize(activity.Application);
                var scanner = new ZXing.Mobile.MobileBarcodeScanner();

                scanner.UseCustomOverlay = false;
                scanner.TopText = "Hold the camera up to the barcode\nAbout 6 inches away";
                scanner.BottomText = "Wait for the barcode to automatically scan!";

                // Any exception from the scan or from handling its result ends up in a message
                // box.
                var result = await scanner.Scan();

                HandleScanResult(result);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this.Context, string.Empty, ex.ToString(), null);
            }
        }

        private void HandleScanResult(ZXing.Result result)
        // handling the result
        {
            try
            {
                if (result != null && !string.IsNullOrEmpty(result.Text))
                {
                    string lowerStr = result.Text.ToLower();
                    if (Result == null)
                    {
                        // Web addresses ask first: one choice opens the page and the other stores
                        // the text. Neither choice runs the field's change or event logic.
                        if (lowerStr.StartsWith("http://") || lowerStr.StartsWith("https://"))
                        {
                            MessageBox.Confirm(this.Context, string.Empty, this.Context.GetString(
                                        Resource.String.msg_ConfirmOpenHyperlink), (o, b) =>
                            {
                                Control.iUrlButton.ShowUrl(this.Context, result.Text);
                            }, (o, b) =>
                            {
                                Value = result.Text;
                            });
                        }
                        else
                        {
                            Value = result.Text;
                            // A plain scan updates dependent fields once SetChangeBy was called,
                            // then raises the field's event.
                            if (_IsChangeBy)
                                this.ChangeBy();
                            Command.Event(_fs, null);
                        }
                    }
                    else
                    {
                        Result(result.Text);
                    }
                    // Continuous mode rescans only after a non-empty result, so cancelling the
                    // scanner ends the loop.
                    if (IsContinuity)
                    {
                        ShowQRCode();
                    }
                }
                else
                {
                    if (Result == null)
                    {
                        MessageBox.Show(this.Context, null, Resource.String.msg_PositionFailed, null);
                    }
                    else
                        Result(null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this.Context, string.Empty, ex.ToString(), null);
            }
        }

        #region IControl 成員
        public void ChangeBy()
        {
            _fs.ChangeByDatas();
        }
        public void SetChangeBy(bool enable = true)
        {
            _IsChangeBy = true;
            et.SetChangeBy(true);
        }
        #endregion

        /// <summary>
        /// Enabling or disabling forwards to both the box and the button.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                et.Enabled = value;
                btn.Enabled = value;
            }
        }
    }
}
