// Stand-in for Android.Support.V4.Content (Xamarin.Android.Support.Compat): FileProvider and ContextCompat.
using Android.Content;
using Android.Content.PM;

namespace Android.Support.V4.Content
{
    public class FileProvider : Java.Lang.Object
    {
        // The file's own address: the device opens files by path.
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return Android.Net.Uri.FromFile(file);
        }
    }

    public class ContextCompat : Java.Lang.Object
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Permission.Granted;
        }
    }
}
