using Android.App;
using Android.Content;
using Android.OS;

namespace TalreVio
{
    /// <summary>
    /// Base of the screens a form control opens (CameraActivity, FileUploadActivity, FileUploadActivity2):
    /// Value, Field and HasPermission come from that control (Common.Temp), or, when the web bridge
    /// opened the screen with a "Guid" extra, from that extra.
    /// </summary>
    public class ControlActivity : Activity
    {
        private Control.iControl _Control;
        private string _Value;
        private FieldSettings _Field;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var guid = Intent.GetStringExtra("Guid");
            if (guid != null)
            {
                // 網頁呼叫: no control, the page's program
                _Value = guid;
                _Field = new FieldSettings { Field = string.Empty, Parent = Common.CurrentPro ?? new ProgramSettings() };
            }
            else
            {
                _Control = Common.Temp as Control.iControl;
                _Field = _Control == null ? null : _Control.Field;
            }
        }

        /// <summary>
        /// The file guid(s) of the control; an empty value reads as null. Setting it fills the control,
        /// or, for the web bridge, is broadcast to Receiver.Action with ReceiverType and Guid.
        /// </summary>
        public string Value
        {
            get
            {
                var value = _Control != null ? _Control.Value : _Value;
                return string.IsNullOrEmpty(value) ? null : value;
            }
            set
            {
                _Value = value;
                if (_Control != null)
                {
                    _Control.Value = value;
                    return;
                }
                var intent = new Intent(Receiver.Action);
                intent.PutExtra("ReceiverType", (int)(this is CameraActivity ? ReceiverType.Camera : ReceiverType.FileUpload));
                intent.PutExtra("Guid", value ?? string.Empty);
                SendBroadcast(intent);
            }
        }

        public FieldSettings Field
        {
            get { return _Field; }
        }

        /// <summary>
        /// Whether files may be added or deleted: the field is not read-only in the form's state.
        /// </summary>
        public bool HasPermission
        {
            get
            {
                if (_Control == null || _Field == null)
                {
                    return true;
                }
                var readOnly = _Field.Parent != null && _Field.Parent.State == DataState.Insert ? _Field.IsReadOnlyNew : _Field.IsReadOnlyEdit;
                return !readOnly;
            }
        }
    }
}
