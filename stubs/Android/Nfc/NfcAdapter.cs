// Stand-in for Android.Nfc NfcAdapter and Tag (Mono.Android): tags come from the device (Phone.DeliverNfc).
using Android.App;
using Android.Content;

namespace Android.Nfc
{
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ExtraId = "android.nfc.extra.ID";

        static readonly NfcAdapter adapter = new NfcAdapter();

        NfcAdapter()
        {
        }

        public static NfcAdapter GetDefaultAdapter(Context context)
        {
            return adapter;
        }

        public bool IsEnabled { get { return true; } }

        // stand-in only: the activity that enabled foreground dispatch and has not disabled it, or null
        public static Activity DispatchActivity { get; private set; }

        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists)
        {
            DispatchActivity = activity;
        }

        public void DisableForegroundDispatch(Activity activity)
        {
            if (DispatchActivity == activity)
            {
                DispatchActivity = null;
            }
        }

        // stand-in only: the intent Android hands to OnNewIntent when a tag with this id is read
        public static Intent CreateTagIntent(byte[] id)
        {
            var intent = new Intent(ActionTagDiscovered);
            intent.PutExtra(ExtraTag, new Tag(id));
            return intent;
        }
    }

    public sealed class Tag : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly byte[] id;

        // stand-in only: a tag read by the device
        public Tag(byte[] id)
        {
            this.id = id;
        }

        public byte[] GetId()
        {
            return id == null ? null : (byte[])id.Clone();
        }

        public string[] GetTechList()
        {
            return new[] { "android.nfc.tech.NfcA" };
        }

        public override string ToString()
        {
            return "TAG: Tech [android.nfc.tech.NfcA]";
        }
    }
}
