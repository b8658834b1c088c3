/*
 * Shows a dialog with a finger-drawing pad above three equal-width buttons. Touch strokes build up
 * in a Path and are burned onto an offscreen bitmap when the finger lifts, while OnDraw paints
 * that bitmap and then the stroke still in progress. The bitmap and its canvas are made lazily, so
 * Clear, Load, touch handling and OnDraw all read the Bitmap getter before they use _Canvas. OK
 * passes that same bitmap object to the handler as sender and then dismisses. ImagePath can paint
 * a saved picture onto the pad after construction.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace TalreVio.Control
{
    /// <summary>
    /// 簽名板: a pad the person writes on with a finger. OK hands the drawn bitmap to the handler (as
    /// sender) and closes the dialog; Clear empties the pad; Cancel closes it. ImagePath puts an existing
    /// signature on the pad.
    /// </summary>
    public class WritePadDialog : Dialog
    {
        /// <summary>
        /// May be null, in which case OK just closes the dialog.
        /// </summary>
        private iEventHandler _Handler;
        private WritePadView _Pad;

        public WritePadDialog(Context context, iEventHandler handler) : base(context)
        {
            _Handler = handler;
            RequestWindowFeature((int)WindowFeatures.NoTitle);

            var root = new LinearLayout(context) { Orientation = Orientation.Vertical };
            // The pad is full width and 200 dp tall, but its bitmap size is fixed the first time
            // Bitmap is read, so it matches the view only if that read happens after layout.
            _Pad = new WritePadView(context)
            {
                Id = Resource.Id.writePad,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, Common.Dip2px(context, 200))
            };
            _Pad.SetBackgroundColor(Color.White);
            root.AddView(_Pad);

            var buttons = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            // One LayoutParams with width 0 and weight 1 is shared by all three buttons, so they
            // split the row into equal thirds.
            var lp = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent) { Weight = 1 };
            var btnOk = new Button(context) { Text = context.GetString(Resource.String.ok), LayoutParameters = lp };
            btnOk.Click += (s, e) =>
            {
                if (_Handler != null)
                {
                    // The live pad bitmap is passed, not a copy, and the handler runs before
                    // Dismiss.
                    _Handler(_Pad.Bitmap, EventArgs.Empty);
                }
                // Guards against dismissing a dialog that is no longer shown, for example one the
                // handler already closed.
                if (IsShowing)
                {
                    Dismiss();
                }
            };
            var btnClear = new Button(context) { Text = "清除", LayoutParameters = lp };
            btnClear.Click += (s, e) => { _Pad.Clear(); };
            var btnCancel = new Button(context) { Text = context.GetString(Resource.String.cancel), LayoutParameters = lp };
            // Cancel closes without calling the handler, so the caller sees no new picture.
            btnCancel.Click += (s, e) => { Cancel(); };
            buttons.AddView(btnOk);
            buttons.AddView(btnClear);
            buttons.AddView(btnCancel);
            root.AddView(buttons);

            SetContentView(root);
        }

        /// <summary>
        /// A saved signature to write over: drawn on the pad, scaled to it.
        /// </summary>
        public string ImagePath
        {
            set
            {
                // DecodeFile gives null for a missing or undecodable file, and then the pad is
                // left untouched.
                var bitmap = BitmapFactory.DecodeFile(value);
                if (bitmap != null)
                {
                    _Pad.Load(bitmap);
                }
            }
        }

        /// <summary>
        /// Records touch strokes into a white bitmap: down starts a stroke, moves extend it, up draws it.
        /// </summary>
        class WritePadView : View
        {
            /// <summary>
            /// Both stay null until the Bitmap getter first runs, which creates them together.
            /// </summary>
            private Bitmap _Bitmap;
            private Canvas _Canvas;
            /// <summary>
            /// Holds only the stroke being drawn; it is emptied once that stroke is painted into
            /// _Bitmap.
            /// </summary>
            private Path _Path = new Path();
            private Paint _Paint = new Paint();

            public WritePadView(Context context) : base(context)
            {
                _Paint.AntiAlias = true;
                _Paint.Color = Color.Black;
                // Width is in pixels, so strokes look thinner on denser screens.
                _Paint.StrokeWidth = 6f;
                _Paint.SetStyle(Paint.Style.Stroke);
            }

            /// <summary>
            /// The pad's picture: the view's size once it is laid out, else 360 x 200 dp.
            /// </summary>
            public Bitmap Bitmap
            {
                get
                {
                    if (_Bitmap == null)
                    {
                        // Before layout Width and Height are 0, so the 360 x 200 dp default is
                        // used; once created the bitmap never changes size, even if the view is
                        // later laid out larger or smaller.
                        int w = Width > 0 ? Width : Common.Dip2px(Context, 360);
                        int h = Height > 0 ? Height : Common.Dip2px(Context, 200);
                        _Bitmap = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
                        _Canvas = new Canvas(_Bitmap);
                        _Canvas.DrawColor(Color.White);
                    }
                    return _Bitmap;
                }
            }

            public void Clear()
            {
                _Path.Reset();
                // Reading Bitmap makes sure _Canvas exists before it is painted.
                var bitmap = Bitmap;
                // Painting white erases both drawn strokes and any picture loaded with Load.
                _Canvas.DrawColor(Color.White);
                Invalidate();
            }

            public void Load(Bitmap picture)
            {
                var bitmap = Bitmap;
                // The picture is stretched to the bitmap's exact size, ignoring its aspect ratio,
                // and drawn over whatever is already on the pad.
                _Canvas.DrawBitmap(Bitmap.CreateScaledBitmap(picture, bitmap.Width, bitmap.Height, true), 0f, 0f, null);
                Invalidate();
            }

            public override bool OnTouchEvent(MotionEvent e)
            {
                float x = e.GetX(), y = e.GetY();
                switch (e.Action)
                {
                    case MotionEventActions.Down:
                        // Down starts a new subpath at the touch point, so separate strokes are
                        // not joined.
                        _Path.MoveTo(x, y);
                        break;
                    case MotionEventActions.Move:
                        _Path.LineTo(x, y);
                        break;
                    case MotionEventActions.Up:
                        // Up adds the last point, burns the whole stroke into the bitmap and
                        // empties the path, so OnDraw stops drawing it separately; other actions
                        // only trigger a redraw.
                        _Path.LineTo(x, y);
                        var bitmap = Bitmap;
                        _Canvas.DrawPath(_Path, _Paint);
                        _Path.Reset();
                        break;
                }
                Invalidate();
                // Returning true claims the gesture, so the Move and Up events of the same touch
                // keep arriving.
                return true;
            }

            protected override void OnDraw(Canvas canvas)
            {
                base.OnDraw(canvas);
                // The burned-in bitmap goes first and the unfinished stroke on top.
                canvas.DrawBitmap(Bitmap, 0f, 0f, null);
                canvas.DrawPath(_Path, _Paint);
            }
        }
    }
}
