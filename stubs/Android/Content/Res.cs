// Stand-in for Android.Content.Res (Mono.Android): Resources and AssetManager over the app's embedded resources.
using System.IO;
using System.Linq;
using Android.Host;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public string GetString(int id)
        {
            return Phone.GetString(id);
        }

        public Android.Util.DisplayMetrics DisplayMetrics
        {
            get
            {
                var dm = new Android.Util.DisplayMetrics();
                Android.Views.Display.Default.GetMetrics(dm);
                return dm;
            }
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        // "fonts/x.ttf" -> the app's "Assets/fonts/x.ttf"
        public Stream Open(string fileName)
        {
            Stream s = Phone.OpenResource("Assets/" + fileName);
            // A missing asset throws System.IO.FileNotFoundException here, where Mono.Android
            // throws Java.IO.FileNotFoundException.
            if (s == null)
                throw new FileNotFoundException(fileName);
            return s;
        }

        public string[] List(string path)
        {
            string prefix = "Assets/" + (string.IsNullOrEmpty(path) ? "" : path.TrimEnd('/') + "/");
            return (Phone.App?.GetManifestResourceNames() ?? new string[0])
                .Where(n => n.StartsWith(prefix))
                .Select(n => n.Substring(prefix.Length).Split('/')[0])
                .Distinct().ToArray();
        }
    }
}
