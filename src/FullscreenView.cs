/*
 * Shows one view full screen inside the activity's innerRelative layout and restores the screen
 * later. FullScreen hides the group's visible children, remembers them, and adds a layout holding
 * an optional top bar plus the view. Back removes that layout, shows the remembered children again
 * and runs BackAction. ShowViewFormUrl applies this to a JavaScript-enabled WebView.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.OS;
using TalreVio.Code;
using LayoutParams = Android.Views.ViewGroup.LayoutParams;

namespace TalreVio
{
    public class FullScreenView
    {
        private View _View;
        private ViewGroup _Group;
        private RelativeLayout _FullLayout;
        /// <summary>
        /// Children hidden by FullScreen, so that Back shows exactly those again.
        /// </summary>
        List<View> _displayViews = new List<View>();
        /// <summary>
        /// FullScreen reads this, so set it before calling FullScreen.
        /// </summary>
        public bool IsShowTopbar = true;
        public Action BackAction;

        public FullScreenView(View view)
        {
            _View = view;
        }

        public void FullScreen()
        {
            try
            {
                // The view's context must be an Activity whose layout contains innerRelative;
                // otherwise the failure is logged.
                _Group = (_View.Context as Activity).FindViewById<RelativeLayout>(Resource.Id.innerRelative);
                for (int i = 0; i < _Group.ChildCount; i++)
                {
                    View v = _Group.GetChildAt(i);
                    if (v.Visibility == ViewStates.Visible)
                    {
                        v.Visibility = ViewStates.Gone;
                        _displayViews.Add(v);
                    }
                }

                _FullLayout = new RelativeLayout(_View.Context) { LayoutParameters = new ViewGroup.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent) };
                if (IsShowTopbar)
                {
                    _FullLayout.AddView(TopBar());

                    // The view sits below the bar through the bar's fixed Id 7741; without the bar
                    // it fills the layout.
                    RelativeLayout.LayoutParams viewParams = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
                    viewParams.AddRule(LayoutRules.Below, 7741);
                    _View.LayoutParameters = viewParams;
                }
                else
                    _View.LayoutParameters = new ViewGroup.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
                _FullLayout.AddView(_View);
                _Group.AddView(_FullLayout);

                // The Handler belongs to the calling thread, so after a 2000 ms sleep the pass
                // runs there and hides any child other than the full layout that became visible
                // meanwhile. Those children are not added to _displayViews.
                var timer = new Handler();
                Common.ThreadPool(() =>
                {
                    System.Threading.Thread.Sleep(2000);
                    timer.Post(() =>
                    {
                        if (_FullLayout.Parent == null) return; // Back already pressed: the views it showed stay
                        for (int i = 0; i < _Group.ChildCount; i++)
                        {
                            View v = _Group.GetChildAt(i);
                            if (v.Visibility == ViewStates.Visible && v != _FullLayout)
                                v.Visibility = ViewStates.Gone;
                        }
                    });
                });
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
            }
        }

        public void Back()
        {
            try
            {
                if (_View == null) return;
                _Group.RemoveView(_FullLayout);
                foreach (View v in _displayViews)
                {
                    v.Visibility = ViewStates.Visible;
                }
                if (BackAction != null) BackAction();
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
            }
        }

        RelativeLayout TopBar()
        {
            // The bar is 75 pixels high and carries Id 7741, which FullScreen's Below rule refers
            // to; its back button calls Back.
            RelativeLayout layout = new RelativeLayout(_View.Context)
            {
                LayoutParameters = new ViewGroup.LayoutParams(LayoutParams.MatchParent, 75),
                Focusable = true,
                FocusableInTouchMode = true,
                Id = 7741,
            };
            layout.SetBackgroundColor(Android.Graphics.Color.Argb(255, 0, 51, 102));

            Button btn_back = new Button(_View.Context);
            btn_back.SetBackgroundResource(Resource.Drawable.back);
            RelativeLayout.LayoutParams param = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            param.AddRule(LayoutRules.CenterVertical);
            param.LeftMargin = 20;
            layout.AddView(btn_back, param);

            btn_back.Click += (s, e) =>
            {
                this.Back();
            };

            return layout;
        }

        public static FullScreenView ShowViewFormUrl(Context c, string url)
        {
            var _webView = new WebView(c);
            _webView.Settings.JavaScriptEnabled = true;
            _webView.SetWebViewClient(new iWebViewClient());

            // A JavaScriptInterface built on the activity is exposed to page scripts under the
            // name CSharp, with View set to this WebView.
            var js = new JavaScriptInterface(c as Activity) { View = _webView };
            _webView.AddJavascriptInterface(js, "CSharp");

            // The view goes full screen before LoadUrl runs. The caller can use the returned
            // object to set BackAction or call Back.
            var full = new FullScreenView(_webView);
            full.FullScreen();

            _webView.LoadUrl(url);
            System.Console.WriteLine(url);
            return full;
        }
    }
}
