/*
 * Passes each received broadcast intent to the Act callback when one is set, and otherwise ignores
 * it.
 */
using System;
using Android.App;
using Android.Content;

namespace TalreVio
{
    public class SimpleReceiver : BroadcastReceiver
    {
        public Action<Intent> Act;
        public override void OnReceive(Context context, Intent intent)
        {
            if (Act != null)
                Act(intent);
        }
    }
}
