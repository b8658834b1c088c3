// Stand-in for namespaces the app imports but uses nothing from: one placeholder type each, so the usings compile.
namespace Android.Annotation { public static class Placeholder { } }
namespace Android.Renderscripts { public static class Placeholder { } }
namespace Android.Speech { public static class Placeholder { } }
namespace Android.Preferences { public static class Placeholder { } }
namespace Android.Support.V4.Widget { public static class Placeholder { } }
namespace Java.Util { public static class Placeholder { } }
namespace Java.Util.Zip { public static class Placeholder { } }
namespace Java.Net { public static class Placeholder { } }
