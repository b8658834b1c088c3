/*
 * Reads NFC tag IDs for an activity and writes them into the focused input control. Init registers
 * foreground dispatch so tag-discovered intents return to the same activity class. Result turns
 * the tag ID bytes into a zero-padded decimal string. ResultAndSetValue then assigns that string
 * to the focused control and runs its change-by handling.
 */
using System.Linq;
using Android.App;
using Android.Nfc;
using Android.Content;

using TalreVio.Control;

namespace TalreVio
{
    public class NFC
    {

        NfcAdapter nfcAdapter;
        Activity _Act;

        /// <summary>
        /// False when the device has no NFC adapter or NFC is switched off; an exception during
        /// setup leaves it true and shows the error instead.
        /// </summary>
        public bool IsEnabled { get { return _IsEnabled; } }
        bool _IsEnabled = true;

        NFC(Activity act)
        {
            try
            {
                _Act = act;
                this.nfcAdapter = NfcAdapter.GetDefaultAdapter(_Act);
                if (this.nfcAdapter == null || !this.nfcAdapter.IsEnabled)
                {
                    this._IsEnabled = false;
                    return;
                }

                var ndef = new IntentFilter(NfcAdapter.ActionTagDiscovered);
                IntentFilter[] filters = new IntentFilter[] { ndef };
                // SingleTop with the activity's own type delivers a scanned tag back to the
                // running activity instead of starting a new one.
                Intent intent = new Intent(_Act, _Act.GetType()).AddFlags(ActivityFlags.SingleTop);
                PendingIntent pendingIntent = PendingIntent.GetActivity(_Act, 0, intent, 0);
                this.nfcAdapter.EnableForegroundDispatch(_Act, pendingIntent, filters, null);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(act, string.Empty, ex.ToString());
            }
        }
        public static NFC Init(Activity act)
        {
            NFC n = new NFC(act);
            return n;
        }

        public string Result(Intent intent)
        {

            byte[] id = (intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag).GetId();
            if (id == null)
                return null;

            // The bytes are reversed before hex parsing, so {01, 02} becomes hex "0201", which is
            // 513 and pads to "0000000513"; an ID longer than eight bytes exceeds a ulong and
            // makes the parse throw.
            id = id.Reverse().ToArray();
            ulong _id = ulong.Parse(System.BitConverter.ToString(id).Replace("-", ""), System.Globalization.NumberStyles.HexNumber);
            string stringId = _id.ToString().PadLeft(10, '0');
            return stringId;
        }

        public void ResultAndSetValue(Intent intent, Activity act)
        {
            string stringId = Result(intent);

            // Only a focused view that implements iControl receives the ID.
            var focus = act.Window.DecorView.FindFocus() as iControl;

            if (!string.IsNullOrWhiteSpace(stringId) && focus != null)
            {
                focus.Value = stringId;
                // With ChangeBy set, dependent data is refreshed and the field's event raised,
                // after which the value is cleared again.
                if (!string.IsNullOrEmpty(focus.Field.ChangeBy))
                {
                    focus.Field.ChangeByDatas();
                    Command.Event(focus.Field);
                    focus.SetChangeBy(false);
                    focus.Value = string.Empty;
                }
            }
        }

    }
}
