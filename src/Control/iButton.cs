/*
 * Provides a button that takes its background from Settings.BtnColor on first draw, turns orange
 * while pressed and returns to that color on release or cancel. Subclasses can set
 * EnableBackgroundColor to false to keep their own background.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace TalreVio.Control
{
    public class iButton : Android.Widget.Button
    {
        /// <summary>
        /// Limits the first-draw color to one time, so later redraws keep any color set by touch
        /// handling.
        /// </summary>
        bool _IsSetColored = false;
        protected bool EnableBackgroundColor = true;
        public iButton(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            if (!_IsSetColored)
            {
                if (EnableBackgroundColor)
                {
                    SetBackgroundColor(Settings.BtnColor);
                }
                _IsSetColored = true;
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (EnableBackgroundColor)
            {
                switch (e.Action)
                {
                    case MotionEventActions.Down:
                        this.SetBackgroundColor(Color.Orange);
                        break;
                    case MotionEventActions.Up:
                    case MotionEventActions.Cancel:
                        // Up, or a gesture cancelled (e.g. taken by a scrolling parent), restores the color.
                        this.SetBackgroundColor(Settings.BtnColor);
                        break;
                }
            }
            // The base handler still runs, so Click events fire after the color change.
            return base.OnTouchEvent(e);
        }
    }
}
