// Stand-in for Android.Views menus (Mono.Android): IMenu/IMenuItem and MenuInflater reading Resources/menu/<name>.xml.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Host;

namespace Android.Views
{
    public interface IMenuItem
    {
        int ItemId { get; }
        int GroupId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        bool IsVisible { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetVisible(bool visible);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(string title);
        void RemoveItem(int id);
        void Clear();
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        string _title;

        internal MenuItem(int groupId, int itemId, string title)
        {
            GroupId = groupId;
            ItemId = itemId;
            _title = title ?? string.Empty;
        }

        public int ItemId { get; private set; }
        public int GroupId { get; private set; }
        public bool IsVisible { get; private set; } = true;

        public Java.Lang.ICharSequence TitleFormatted
        {
            get { return new Java.Lang.String(_title); }
        }

        public IMenuItem SetTitle(string title)
        {
            _title = title ?? string.Empty;
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public override string ToString()
        {
            return _title;
        }
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        readonly List<MenuItem> _items = new List<MenuItem>();

        public int Size()
        {
            return _items.Count;
        }

        public IMenuItem GetItem(int index)
        {
            return _items[index];
        }

        public IMenuItem FindItem(int id)
        {
            return _items.FirstOrDefault(i => i.ItemId == id);
        }

        /// <summary>
        /// The order is ignored and items keep insertion order, whereas Android sorts a menu's
        /// items by their order value.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(groupId, itemId, title);
            _items.Add(item);
            return item;
        }

        public IMenuItem Add(string title)
        {
            return Add(0, 0, 0, title);
        }

        public void RemoveItem(int id)
        {
            _items.RemoveAll(i => i.ItemId == id);
        }

        public void Clear()
        {
            _items.Clear();
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public MenuInflater(Context context)
        {
        }

        // <item android:id="@+id/x" android:title="..."/> (inside <group> too) become menu items.
        public void Inflate(int menuRes, IMenu menu)
        {
            string name = AppResources.Name("menu", menuRes) ?? AppResources.Name(null, menuRes);
            using (var s = AppResources.OpenNamed("menu", name))
            {
                if (s == null)
                    throw new System.IO.FileNotFoundException("menu resource not found: " + (name ?? menuRes.ToString()));
                // Each item is added with group 0, and items of nested submenus flatten into this
                // menu, while Android keeps group ids and builds submenus.
                foreach (XElement item in XDocument.Load(s).Root.Descendants("item"))
                {
                    string id = (string)item.Attribute(AndroidNs + "id");
                    int itemId = id == null ? 0 : AppResources.IdFor(id.Substring(id.IndexOf('/') + 1));
                    string title = AppResources.Text((string)item.Attribute(AndroidNs + "title"));
                    var added = menu.Add(0, itemId, 0, title);
                    if ((string)item.Attribute(AndroidNs + "visible") == "false")
                        added.SetVisible(false);
                }
            }
        }
    }
}
