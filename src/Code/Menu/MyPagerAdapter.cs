/*
 * Feeds a ViewPager from a public list of ready-made views. Each page is added to the container
 * when instantiated and removed by position when destroyed, and the view itself serves as the page
 * key.
 */
using System;
using System.Collections.Generic;
using Android.Support.V4.View;

using Android.Views;
using Android.Widget;
using Android.OS;
using Android.App;
using Android.Runtime;
using Android.Annotation;
using Android.Media;
using ZXing.Mobile;
using TalreVio.Control;
using TalreVio.Code;

namespace TalreVio.Code.Menu
{
    public class MyPagerAdapter : PagerAdapter
    {
        public List<View> Views = new List<View>();

        public override int Count
        {
            get
            {
                // Pages can only be added by filling Views before the pager asks for them.
                return Views.Count;
            }
        }
        public MyPagerAdapter()
        {
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return view == @object;
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            container.AddView(Views[position]);
            
            // Returning the view as the key lets IsViewFromObject match by reference.
            return Views[position];
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            // Removal looks the view up by position, so Views must keep the order it had when
            // pages were created.
            container.RemoveView(Views[position]);
        }
    }
}
