// Stand-in for Android.Content.PM (Mono.Android): PackageManager over the app's manifest and [Activity] classes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Host;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MatchDefaultOnly = 65536,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName;
        public string VersionName;
        public int VersionCode;
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string Name;
        public string PackageName;
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo;
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // An unknown name throws InvalidOperationException here, while Mono.Android throws
            // PackageManager.NameNotFoundException.
            if (packageName != AppResources.PackageName)
                throw new InvalidOperationException("NameNotFoundException: " + packageName);
            return new PackageInfo { PackageName = packageName, VersionName = AppResources.VersionName, VersionCode = AppResources.VersionCode };
        }

        // The app's own activities answer explicit and launcher intents; the device answers the rest.
        public ResolveInfo ResolveActivity(Intent intent, PackageInfoFlags flags)
        {
            string name;
            // Android returns null when no installed activity matches, but here any other intent
            // with an action resolves to an entry named after the action string.
            if (intent.ComponentType != null)
                name = intent.ComponentType.FullName;
            else if (intent.Action == Intent.ActionMain && intent.Categories.Contains(Intent.CategoryLauncher))
                name = Android.App.ActivityStack.LauncherType()?.FullName;
            else
                name = intent.Action;
            if (name == null)
                return null;
            return new ResolveInfo { ActivityInfo = new ActivityInfo { Name = name, PackageName = AppResources.PackageName } };
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            // Android lists every match, but this stub lists at most one.
            var hit = ResolveActivity(intent, flags);
            return hit == null ? new List<ResolveInfo>() : new List<ResolveInfo> { hit };
        }

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            Type main = Android.App.ActivityStack.LauncherType();
            if (packageName != AppResources.PackageName || main == null)
                return null;
            var intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryLauncher);
            intent.ComponentType = main;
            return intent;
        }
    }
}
