/*
 * Declares the Android application object with its label, icon and title-less theme; startup does
 * nothing beyond the base OnCreate.
 */
using System;
using Android.App;
using Android.Runtime;
using Android.Content;

namespace TalreVio
{
    [Application(Label = "智慧社區", Icon = "@drawable/icon", Theme = "@android:style/Theme.NoTitleBar")]
    public class App : Application
    {
        public App(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {

        }

        public override void OnCreate()
        {
            base.OnCreate();
        }
    }
}
