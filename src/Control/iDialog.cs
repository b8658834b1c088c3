/*
 * Borderless dialog with a transparent background whose content is either a layout resource or a
 * ready view. Views queued with AddView are appended to linearlayout1 when the dialog is created.
 * A button1 in the content, if present, cancels it.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using System;
using System.Collections.Generic;

namespace TalreVio.Control
{
    class iDialog:Android.App.Dialog
    {
        /// <summary>
        /// -1 marks that content comes from _View instead of a resource.
        /// </summary>
        private int _LayoutResID = -1;

        View _View;

        List<View> list = new List<View>();

        public iDialog(Context context, int layoutResID) : base(context)
        {
            _LayoutResID = layoutResID;
            Init();
        }

        public iDialog(Context context, View view)
            : base(context)
        {
            _View = view;
            Init();
        }

        public void AddView(View view)
        {
            list.Add(view);
        }

        /// <summary>
        /// Runs in the constructor because window features must be requested before SetContentView.
        /// </summary>
        private void Init()
        {
            RequestWindowFeature((int)WindowFeatures.NoTitle);
            RequestWindowFeature((int)WindowFeatures.Progress);
            Window.SetSoftInputMode(Android.Views.SoftInput.StateHidden);
            Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);
            if (_LayoutResID != -1) { 
                SetContentView(_LayoutResID);
            } else { 
                SetContentView(_View);
            }
        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Button cancel = base.FindViewById<Button>(Resource.Id.button1);
            if (cancel != null)
            {
                cancel.Click += (s, e) => { Cancel(); };
            }

            LinearLayout ll = base.FindViewById<LinearLayout>(Resource.Id.linearlayout1);
            if (ll != null)
            {
                // Only views queued before the first Show are added. OnCreate runs once, so later
                // AddView calls are not attached.
                foreach (View item in list)
                {
                    ll.AddView(item);
                }
            }
        }
    }
}
