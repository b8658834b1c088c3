/*
 * Shows the RoadFlow layout on its own: OnCreate sets it as the content view and looks up the
 * frame container but adds no views to it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace TalreVio
{
    [Activity (Label = "TestActivity")]			
	public class TestActivity : Activity
	{
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.RoadFlow);
            var webViewFrame = FindViewById<RelativeLayout>(Resource.Id.frame);
        }
    }
}
