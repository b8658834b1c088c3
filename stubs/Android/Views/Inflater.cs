// Stand-in for Android's LayoutInflater (Mono.Android): turns Resources/layout/<name>.axml into stand-in views.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Host;
using Android.Widget;

namespace Android.Views
{
    internal static class Inflater
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static Dictionary<string, Type> _types;
        static Assembly _typesApp;

        internal static View Inflate(Context context, int layoutResID)
        {
            string name = AppResources.LayoutName(layoutResID);
            using (var s = AppResources.OpenNamed("layout", name))
            {
                if (s == null)
                    throw new InvalidOperationException("Resources$NotFoundException: layout " + (name ?? "#0x" + layoutResID.ToString("x")));
                return Create(context, XDocument.Load(s).Root, null);
            }
        }

        // simple names of the stand-in's view types, and full names (any case) of all view types
        static Type Resolve(string element)
        {
            if (_types == null || _typesApp != Phone.App)
            {
                // Keys compare in any case, simple names included, while Android's LayoutInflater
                // matches class names exactly.
                var map = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                var mine = typeof(View).Assembly.GetExportedTypes().Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract);
                foreach (Type t in mine)
                {
                    if (t.Namespace == "Android.Widget" || t.Namespace == "Android.Views" || t.Namespace == "Android.Webkit")
                        map[t.Name] = t;
                }
                var app = Phone.App == null ? Enumerable.Empty<Type>() : Phone.App.GetTypes().Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract);
                foreach (Type t in mine.Concat(app))
                    map[t.FullName] = t;
                _types = map;
                _typesApp = Phone.App;
            }
            return _types.TryGetValue(element, out Type hit) ? hit : null;
        }

        static View Create(Context context, XElement e, ViewGroup parent)
        {
            string element = e.Name.LocalName;
            if (element == "include")
            {
                string layout = (string)e.Attribute("layout");
                string name = layout?.Substring(layout.IndexOf('/') + 1);
                using (var s = AppResources.OpenNamed("layout", name))
                {
                    if (s == null)
                        throw new InvalidOperationException("Resources$NotFoundException: layout " + name);
                    View inc = Create(context, XDocument.Load(s).Root, parent);
                    Apply(inc, e, parent);
                    return inc;
                }
            }
            if (element == "view")
                element = (string)e.Attribute("class") ?? "View";
            Type type = Resolve(element);
            // Android throws an InflateException for a tag with no matching class; this stub logs
            // it and substitutes a LinearLayout or a plain View.
            if (type == null)
            {
                Console.Error.WriteLine("layout: unknown view <" + element + ">, shown as " + (e.HasElements ? "LinearLayout" : "View"));
                type = e.HasElements ? typeof(LinearLayout) : typeof(View);
            }
            View v;
            if (type.GetConstructor(new[] { typeof(Context) }) != null)
                v = (View)Activator.CreateInstance(type, context);
            else
                v = (View)Activator.CreateInstance(type, context, null);
            Apply(v, e, parent);
            if (v is ViewGroup g)
            {
                foreach (XElement child in e.Elements())
                {
                    // The <requestFocus/> element is dropped here, whereas Android gives focus to
                    // the enclosing view while inflating.
                    if (child.Name.LocalName == "requestFocus")
                        continue;
                    if (child.Name.LocalName == "merge")
                        continue;
                    View c = Create(context, child, g);
                    g.AddView(c, c.LayoutParameters);
                }
            }
            return v;
        }

        static string Attr(XElement e, string name)
        {
            return (string)e.Attribute(A + name);
        }

        // "@+id/x", "@id/x", "@android:id/x" -> the name x
        static string RefName(string value)
        {
            return value == null ? null : value.Substring(value.IndexOf('/') + 1);
        }

        static int Size(string value)
        {
            switch (value)
            {
                case null: return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent": return ViewGroup.LayoutParams.MatchParent;
                case "wrap_content": return ViewGroup.LayoutParams.WrapContent;
            }
            string digits = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            // References such as @dimen/x, and values that fail to parse, become WrapContent here
            // instead of being resolved.
            if (!float.TryParse(digits, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float n))
                return ViewGroup.LayoutParams.WrapContent;
            // Every unit other than px, including dp, sp, in and mm, is scaled by a fixed factor
            // of 3, while Android converts by the unit and the display's density; for example 16dp
            // gives 48 here.
            return value.EndsWith("px") ? (int)n : (int)(n * 3);
        }

        static void Apply(View v, XElement e, ViewGroup parent)
        {
            string id = Attr(e, "id");
            if (id != null)
                v.Id = AppResources.IdFor(RefName(id));
            string vis = Attr(e, "visibility");
            if (vis != null)
                v.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (Attr(e, "enabled") == "false")
                v.Enabled = false;
            if (Attr(e, "focusable") != null)
                v.Focusable = Attr(e, "focusable") == "true";
            if (Attr(e, "focusableInTouchMode") != null)
                v.FocusableInTouchMode = Attr(e, "focusableInTouchMode") == "true";
            if (Attr(e, "clickable") == "true")
                v.Clickable = true;

            if (v is TextView tv)
            {
                if (Attr(e, "text") != null)
                    tv.Text = AppResources.Text(Attr(e, "text"));
                if (Attr(e, "hint") != null)
                    tv.Hint = AppResources.Text(Attr(e, "hint"));
                switch (Attr(e, "inputType"))
                {
                    case null: break;
                    case "none": tv.InputType = Android.Text.InputTypes.Null; break;
                    case "textPassword": tv.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword; break;
                    case "number": tv.InputType = Android.Text.InputTypes.ClassNumber; break;
                    case "numberDecimal": tv.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal; break;
                    case "phone": tv.InputType = Android.Text.InputTypes.ClassPhone; break;
                    // Only single named types are mapped, and any other value, including
                    // combinations joined with '|', becomes plain ClassText, while Android sets
                    // the flags of each named part.
                    default: tv.InputType = Android.Text.InputTypes.ClassText; break;
                }
            }
            if (v is CompoundButton cb && Attr(e, "checked") == "true")
                cb.Checked = true;
            if (v is LinearLayout ll && Attr(e, "orientation") != null)
                ll.Orientation = Attr(e, "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            if (v is GridView gv && int.TryParse(Attr(e, "numColumns"), out int cols))
                gv.SetNumColumns(cols);

            string src = Attr(e, "src");
            string background = Attr(e, "background");
            if (v is ImageView iv && (src ?? background) != null && (src ?? background).StartsWith("@drawable/"))
                iv.Source = "resource:" + RefName(src ?? background);
            if (background != null && background.StartsWith("@drawable/"))
                v.SetBackgroundResource(AppResources.Id("drawable", RefName(background)));

            if (Attr(e, "layout_width") != null || Attr(e, "layout_height") != null || v.LayoutParameters == null)
                v.LayoutParameters = Params(e, parent);
        }

        static ViewGroup.LayoutParams Params(XElement e, ViewGroup parent)
        {
            int w = Size(Attr(e, "layout_width")), h = Size(Attr(e, "layout_height"));
            ViewGroup.MarginLayoutParams p;
            if (parent is LinearLayout)
            {
                var lp = new LinearLayout.LayoutParams(w, h);
                if (float.TryParse(Attr(e, "layout_weight"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float weight))
                    lp.Weight = weight;
                p = lp;
            }
            else if (parent is RelativeLayout)
            {
                var rp = new RelativeLayout.LayoutParams(w, h);
                foreach (var (attr, rule) in RelativeRules)
                {
                    string value = Attr(e, attr);
                    if (value == null || value == "false")
                        continue;
                    if (value == "true")
                        rp.AddRule(rule);
                    else
                        rp.AddRule(rule, AppResources.IdFor(RefName(value)));
                }
                p = rp;
            }
            else if (parent is AbsListView)
                return new AbsListView.LayoutParams(w, h);
            else
                p = new FrameLayout.LayoutParams(w, h);
            string m = Attr(e, "layout_margin");
            int all = m == null ? 0 : Size(m);
            p.SetMargins(Margin(e, "layout_marginLeft", all), Margin(e, "layout_marginTop", all), Margin(e, "layout_marginRight", all), Margin(e, "layout_marginBottom", all));
            return p;
        }

        static int Margin(XElement e, string name, int all)
        {
            string v = Attr(e, name);
            return v == null ? all : Size(v);
        }

        static readonly (string, LayoutRules)[] RelativeRules =
        {
            ("layout_toLeftOf", LayoutRules.LeftOf), ("layout_toRightOf", LayoutRules.RightOf),
            ("layout_above", LayoutRules.Above), ("layout_below", LayoutRules.Below),
            ("layout_alignParentLeft", LayoutRules.AlignParentLeft), ("layout_alignParentTop", LayoutRules.AlignParentTop),
            ("layout_alignParentRight", LayoutRules.AlignParentRight), ("layout_alignParentBottom", LayoutRules.AlignParentBottom),
            ("layout_centerInParent", LayoutRules.CenterInParent), ("layout_centerHorizontal", LayoutRules.CenterHorizontal),
            ("layout_centerVertical", LayoutRules.CenterVertical),
        };
    }
}
