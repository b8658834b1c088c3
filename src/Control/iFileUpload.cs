/*
 * Provides a button bound to an uploaded-file reference whose label reflects whether a file is
 * set. A click stores the control in Common.Temp and then shows a panorama, opens the first stored
 * file for read-only fields, or starts an upload activity chosen by ControlType. Any exception
 * during the click is shown to the user as a message.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using System;
using System.Text;


namespace TalreVio.Control
{
    class iFileUpload : iButton, iControl
    {
        string _Value;
        FieldSettings _Field = null;

        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
                // Whitespace-only values count as empty, giving the upload label.
                if (!string.IsNullOrWhiteSpace(_Value))
                {
                    Text = Field.Mode == "Panorama" ? "全景圖顯示" : Context.GetString(Resource.String.Mobile128);
                }
                else
                {
                    Text = Field.Mode == "Panorama" ? "全景圖上傳" : Context.GetString(Resource.String.Mobile130);
                    // An empty field that is read-only in both new and edit modes hides its whole
                    // frame.
                    if (Field.IsReadOnlyNew && Field.IsReadOnlyEdit)
                    {
                        Field.FrameView.Visibility = ViewStates.Gone;
                    }
                }
            }
        }

        public FieldSettings Field
        {
            get
            {
                return _Field;
            }
        }

        public iFileUpload(Context context) : base(context)
        {
            // This constructor uses a new FieldSettings and adds no click handler.
            _Field = new FieldSettings();
        }
        public iFileUpload(Context context, FieldSettings fs) : base(context)
        {
            _Field = fs;
            // The initial label matches the empty-value label from the Value setter.
            Text = Field.Mode == "Panorama" ? "全景圖上傳" : Context.GetString(Resource.String.Mobile130);

            Click += iFileUpload_Click;
        }

        private void iFileUpload_Click(object sender, EventArgs e)
        {
            // Set before any branch, so the upload activity and the viewers can reach this
            // control.
            Common.Temp = this;
            try
            {
                // 程全景圖顯示
                if (!string.IsNullOrWhiteSpace(Value) && Field.Mode == "Panorama")
                {
                    iUrlButton.ShowPanorama(Context, Value);
                    return;
                }

                // 如果是ReadOnly，開檔案
                if (Field.IsReadOnlyNew && Field.IsReadOnlyEdit && !string.IsNullOrWhiteSpace(Value))
                {
                    string[] files = Value.Split('|');
                    if (files.Length > 0)
                    {
                        var handler = new Handler();
                        FileManage.Download(files[0], (p)=> {
                            Context.StartActivity(FileUploadActivity.OpenFile(Context, p));
                        },null, handler, FileSqlTable.UploadFile);
                        return;
                    }
                }

                Intent intent;
                // FileUpload fields open FileUploadActivity; every other control type opens
                // FileUploadActivity2.
                if (Field.ControlType == ControlType.FileUpload)
                    intent = new Intent(Context, typeof(FileUploadActivity));
                else
                    intent = new Intent(Context, typeof(FileUploadActivity2));

                Context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Context, string.Empty, ex.ToString());
            }
        }

        public void ChangeBy() { }
        public void SetChangeBy(bool enable = true) { }
    }
}
