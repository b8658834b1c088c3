/*
 * Shows the push layout, then on each resume starts Activity1 and finishes itself. If that fails,
 * the error is shown and closing the message finishes this screen.
 */
using Android.App;
using Android.Content;

namespace TalreVio
{
    [Activity]
    public class Push : Activity
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.push);
        }

        protected override void OnResume()
        {
            base.OnResume();
            try
            {
                StartActivity(new Intent(this, typeof(Activity1)));
                Finish();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(this, "Error", ex.ToString(), (s, e) => { Finish(); });
            }
        }
    }
}
