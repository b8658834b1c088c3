// The device stand-in (stubs/Device): prints the screen as text and finds the views a person names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Host;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace DeviceStandIn
{
    public partial class Device
    {
        // What a name in `tap`/`long`/`type`... points at: a view (found by id or by text), a spinner
        // row, or a popup menu item.
        class Target
        {
            public View View;
            public bool ByText;
            public Spinner Spinner;
            public int Position;
            public PopupMenu Menu;
            public IMenuItem Item;
        }

        #region The screen

        const int MaxScripts = 10;

        // The top activity, its visible views, then dialogs, popup menu, notes and a pending request.
        public string Screen()
        {
            var sb = new StringBuilder();
            var top = Phone.Top;
            if (top == null)
            {
                sb.AppendLine("== (no activity)");
            }
            else
            {
                sb.AppendLine("== " + top.GetType().Name + " \"" + Clean(top.Title) + "\"");
                // the window's decor frame is not shown, only what the activity put in it
                var decor = top.Window?.DecorView as ViewGroup;
                for (int i = 0; decor != null && i < decor.ChildCount; i++)
                {
                    Print(sb, decor.GetChildAt(i), 0);
                }
            }
            foreach (var dialog in Phone.Dialogs.Where(d => d.IsShowing))
            {
                sb.AppendLine("-- dialog " + dialog.GetType().Name);
                Print(sb, dialog.ContentView, 1);
            }
            var popup = Phone.Popup;
            if (popup != null)
            {
                sb.AppendLine("-- menu");
                foreach (var item in Items(popup))
                {
                    sb.AppendLine("  - " + Clean(Title(item)));
                }
            }
            foreach (var note in Phone.TakeNotes())
            {
                sb.AppendLine("** " + note.Kind + ": " + Clean(note.Text));
            }
            var pending = Phone.Pending;
            if (pending != null)
            {
                sb.AppendLine("?? waiting for " + pending.Kind + ": " + Clean(pending.Text));
            }
            sb.AppendLine();
            return sb.ToString();
        }

        void Print(StringBuilder sb, View view, int depth)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return;
            }
            string pad = new string(' ', depth * 2);
            sb.Append(pad).AppendLine(Line(view));
            string inner = new string(' ', depth * 2 + 2);
            if (view is AbsListView list)
            {
                // rows are the list's children (the stand-in lays out every row)
                for (int i = 0; i < list.ChildCount; i++)
                {
                    var row = list.GetChildAt(i);
                    if (row != null && row.Visibility == ViewStates.Visible)
                    {
                        sb.Append(inner).AppendLine("- [" + i + "] " + RowText(row));
                    }
                }
                return;
            }
            if (view is Spinner spinner)
            {
                // rows as its drop-down would show them
                for (int i = 0; i < RowCount(spinner); i++)
                {
                    sb.Append(inner).AppendLine("- [" + i + "] " + RowText(spinner.Adapter.GetView(i, null, spinner)));
                }
                return;
            }
            if (view is WebView web && web.EvaluatedJavascript != null)
            {
                // the last scripts the page was given
                var scripts = web.EvaluatedJavascript.ToList();
                if (scripts.Count > MaxScripts)
                {
                    sb.Append(inner).AppendLine("js: (" + (scripts.Count - MaxScripts) + " earlier)");
                }
                foreach (var script in scripts.Skip(Math.Max(0, scripts.Count - MaxScripts)))
                {
                    sb.Append(inner).AppendLine("js: " + Clean(script, 300));
                }
            }
            if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    Print(sb, group.GetChildAt(i), depth + 1);
                }
            }
        }

        // `Type #id "text"` and what else applies to this kind of view.
        static string Line(View view)
        {
            var sb = new StringBuilder(view.GetType().Name);
            string id = IdName(view);
            if (id != null)
            {
                sb.Append(" #").Append(id);
            }
            if (view is TextView text && !string.IsNullOrEmpty(text.Text))
            {
                sb.Append(" \"").Append(Clean(text.Text)).Append('"');
            }
            if (ImageName(view) != null)
            {
                sb.Append(" bg=").Append(ImageName(view));
            }
            // a font of the app's assets (e.g. a barcode font)
            if (view is TextView shown && shown.Typeface != null && shown.Typeface.ToString().StartsWith("asset:"))
            {
                sb.Append(" font=").Append(System.IO.Path.GetFileName(shown.Typeface.ToString()));
            }
            if (view is CheckBox check)
            {
                sb.Append(check.Checked ? " [x]" : " [ ]");
            }
            if (view is ImageView image && image.Source != null)
            {
                sb.Append(" src=").Append(image.Source);
            }
            if (view is WebView web && web.Url != null)
            {
                sb.Append(" url=").Append(Clean(web.Url));
            }
            if (view is Spinner spinner)
            {
                sb.Append(" selected=").Append(spinner.SelectedItemPosition);
            }
            if (view is AChartEngine.GraphicalView chart)
            {
                sb.Append(' ').Append(Clean(chart.Describe()));
            }
            if (view is SurfaceView)
            {
                var player = Org.Videolan.Libvlc.MediaPlayer.ForView(view);
                if (player != null)
                {
                    sb.Append(" video=").Append(player.State);
                    if (player.Media != null)
                    {
                        sb.Append(' ').Append(player.Media);
                    }
                }
            }
            if (!view.Enabled)
            {
                sb.Append(" (disabled)");
            }
            return sb.ToString();
        }

        // The texts of a list row's visible views, joined by " | ".
        static string RowText(View row)
        {
            var parts = new List<string>();
            Walk(row, v =>
            {
                if (v is CheckBox check)
                {
                    parts.Add((check.Checked ? "[x] " : "[ ] ") + Clean(check.Text));
                }
                else if (v is TextView text && !string.IsNullOrEmpty(text.Text))
                {
                    parts.Add(Clean(text.Text));
                }
                return false;
            });
            return string.Join(" | ", parts.Select(p => p.Trim()));
        }

        static string Clean(string text, int max = 0)
        {
            text = (text ?? string.Empty).Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n").Replace("\t", " ");
            return max > 0 && text.Length > max ? text.Substring(0, max) + "..." : text;
        }

        #endregion

        #region Finding what a person names

        // Where taps go: the top dialog, then the top activity.
        IEnumerable<View> Roots()
        {
            var dialog = Phone.Dialogs.LastOrDefault(d => d.IsShowing);
            if (dialog?.ContentView != null)
            {
                yield return dialog.ContentView;
            }
            var decor = Phone.Top?.Window?.DecorView;
            if (decor != null)
            {
                yield return decor;
            }
        }

        // A popup menu item by title, then in each root a view by id name, then by the text it shows
        // (rows of lists and spinners too).
        Target Find(string name)
        {
            var popup = Phone.Popup;
            if (popup != null)
            {
                var item = Items(popup).FirstOrDefault(i => Title(i) == name);
                if (item != null)
                {
                    return new Target { Menu = popup, Item = item };
                }
            }
            foreach (var root in Roots())
            {
                var byId = FindView(root, v => IdName(v) == name);
                if (byId != null)
                {
                    return new Target { View = byId };
                }
                Target found = null;
                Walk(root, v =>
                {
                    if (v is Spinner spinner)
                    {
                        for (int i = 0; i < RowCount(spinner) && found == null; i++)
                        {
                            if (RowText(spinner.Adapter.GetView(i, null, spinner)).Split(" | ").Contains(name))
                            {
                                found = new Target { View = spinner, Spinner = spinner, Position = i };
                            }
                        }
                    }
                    else if (v is TextView text && text.Text == name)
                    {
                        found = new Target { View = v, ByText = true };
                    }
                    else if (ImageName(v) == name || v is ImageView image && IdName(v) == null && "src=" + image.Source == name)
                    {
                        // a picture without id (a banner) is known by what it shows, as printed: src=...
                        found = new Target { View = v };
                    }
                    else if (v is SurfaceView && Org.Videolan.Libvlc.MediaPlayer.ForView(v)?.Media?.ToString() == name)
                    {
                        // a video is known by the address it plays
                        found = new Target { View = v };
                    }
                    return found != null;
                });
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static View FindView(View root, Func<View, bool> match)
        {
            View found = null;
            Walk(root, v =>
            {
                if (match(v))
                {
                    found = v;
                }
                return found != null;
            });
            return found;
        }

        // Visits the visible views in order (list rows are children); stops when visit returns true.
        static bool Walk(View view, Func<View, bool> visit)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return false;
            }
            if (visit(view))
            {
                return true;
            }
            if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    if (Walk(group.GetChildAt(i), visit))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        static int RowCount(AdapterView list)
        {
            return list.Adapter?.Count ?? 0;
        }

        // The resource name of the view's id, or the number of an id given at run time.
        static string IdName(View view)
        {
            return view.Id > 0 ? Phone.ResourceName(view.Id) ?? view.Id.ToString() : null;
        }

        // A button with neither id nor text is known by the image it shows (its background).
        static string ImageName(View view)
        {
            return view is Button button && string.IsNullOrEmpty(button.Text) && IdName(view) == null ? Phone.BackgroundName(view) : null;
        }

        static IEnumerable<IMenuItem> Items(PopupMenu popup)
        {
            var menu = popup.Menu;
            for (int i = 0; menu != null && i < menu.Size(); i++)
            {
                yield return menu.GetItem(i);
            }
        }

        static string Title(IMenuItem item)
        {
            return item.TitleFormatted?.ToString() ?? item.ToString();
        }

        #endregion
    }
}
