// Stand-in for Android.Resource (Mono.Android): the framework resource ids the app uses.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int ProgressBarStyleHorizontal = 16842872;
        }

        public sealed class Color
        {
            public const int Transparent = 17170445;
        }

        public sealed class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleSpinnerItem = 17367048;
        }
    }
}
