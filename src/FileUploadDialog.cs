/*
 * Shows a dialog that browses external storage as a list of folder and file rows and lets the user
 * pick files. OnCreate sizes the window, wires the two buttons and runs Build, which redraws the
 * list for the folder in _Current. Clicking a folder row or the "..." row changes _Current and
 * calls Build again. Clicking a file row toggles its path in SelectedPaths, and the submit button
 * raises Submit so handlers can read that list.
 */
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;

namespace TalreVio

{
    public class FileUploadDialog : Android.App.Dialog
    {
        /// <summary>
        /// True while _Current is the storage root. Build shows the "..." parent row only when this
        /// is false.
        /// </summary>
        private bool _IsRoot = true;
        /// <summary>
        /// Absolute path of the folder being listed. Folder clicks and the parent row set it before
        /// each Build.
        /// </summary>
        private string _Current;
        private LinearLayout topLL;
        public event iEventHandler Submit;
        /// <summary>
        /// Build replaces this with an empty list, so it only ever holds files picked in the folder
        /// currently shown.
        /// </summary>
        public List<string> SelectedPaths { get; set; }
        public FileUploadDialog(Android.Content.Context context) : base(context)
        {
            _Current = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;         
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // 設定Dialog視窗
            RequestWindowFeature((int)WindowFeatures.NoTitle);
            RequestWindowFeature((int)WindowFeatures.Progress);
            this.Window.SetSoftInputMode(SoftInput.StateHidden);
            SetContentView(Resource.Layout.FileUploadControl);

            WindowManagerLayoutParams wmlp = Window.Attributes;
            DisplayMetrics dm = new DisplayMetrics();
            // 將螢幕資料塞到dm
            Window.WindowManager.DefaultDisplay.GetMetrics(dm);

            // 讓視窗為螢幕 80% 高
            int height = System.Convert.ToInt32(dm.HeightPixels * 0.8);

            // For example, a display 1920 px high gives a dialog 1536 px high.
            wmlp.Height = height;
            // 設定視窗為90%螢幕寬

            wmlp.Width = System.Convert.ToInt32(dm.WidthPixels * 0.9);
            // 找到Dialog內的取消按鈕，並且設定委派
            var ok = (Button)FindViewById(Resource.Id.button2);
            // Hide keeps the dialog and its fields, so a later Show returns to the same folder
            // without running OnCreate again.
            ok.Click += delegate { Hide(); };

            // 找到Dialog內的設定按鈕，並且設定委派
            var submit = (Button)FindViewById(Resource.Id.button1);
            // Submit passes no sender or arguments, so handlers read SelectedPaths for the chosen
            // files.
            submit.Click += delegate { Submit.Invoke(null,null); Hide(); };

            topLL = FindViewById<LinearLayout>(Resource.Id.topLL);            

            Build();
        }

        private void Build()
        {
            // Clears the rows and the selection from the previous folder before the new listing is
            // drawn.
            topLL.RemoveAllViews();
            SelectedPaths = new List<string>();

            var file = new Java.IO.File(_Current);
            List<RelativeLayout> folderLL = new List<RelativeLayout>();
            List<RelativeLayout> fileLL = new List<RelativeLayout>();
            // ListFiles gives null when the path can't be listed. In that case no entries are
            // added and only the parent row can appear.
            var files = file.ListFiles();
            if(files != null) {               
                foreach (var f in files)
                {                    
                    RelativeLayout rl = new RelativeLayout(Context);                                        
                    var lp = new RelativeLayout.LayoutParams(Common.Dip2px(Context, 80), Common.Dip2px(Context, 80));
                    lp.SetMargins(-20, 0, 0, 0);
                    // Every row reuses this Id. Each row is its own RelativeLayout, so the text's
                    // RightOf rule still finds the icon in the same row.
                    var iv = new ImageView(Context) { Id = 770002, LayoutParameters = lp };
                    
                    if (f.IsDirectory)
                    {
                        iv.SetImageResource(Resource.Drawable.folder2);
                        folderLL.Add(rl);
                        // The handler captures this entry's f and goes down one folder level.
                        rl.Click += (s, e) =>
                        {
                            _Current  = f.AbsolutePath;
                            _IsRoot = false;
                            Build();
                        };
                    }
                    else
                    {
                        var ext = System.IO.Path.GetExtension(f.AbsolutePath);
                        // ToLower makes the match case-insensitive, so ".JPG" still gets a
                        // thumbnail. A file with no extension gives an empty string and falls to
                        // the generic icon.
                        switch (ext.ToLower())
                        {
                            case ".jpg":
                            case ".png":
                            case ".gif":
                            case ".jpeg":
                                // A copy decoded near the icon's size, not the full photo.
                                iv.SetImageBitmap(Common.ReadBitmapAutoSize(f.AbsolutePath, lp.Width, lp.Height));
                                break;
                            default:
                                iv.SetImageResource(Resource.Drawable.file);
                                break;
                        }
                        fileLL.Add(rl);
                        rl.Click += (s, e) =>
                        {
                            // Toggles the file: blue marks it as selected, white clears the mark.
                            if (SelectedPaths.Contains(f.AbsolutePath))
                            {
                                SelectedPaths.Remove(f.AbsolutePath);
                                rl.SetBackgroundColor(Color.White);
                            } else
                            {
                                SelectedPaths.Add(f.AbsolutePath);
                                rl.SetBackgroundColor(Color.Blue);
                            }
                        };
                    }
                    rl.AddView(iv);

                    var lp2 = new RelativeLayout.LayoutParams(-2, -2);
                    lp2.AddRule(LayoutRules.RightOf, iv.Id);
                    lp2.AddRule(LayoutRules.CenterVertical);
                    lp2.SetMargins(10, 0, 0, 0);
                    var tv = new TextView(Context) { Text = f.Name, TextSize = 20, LayoutParameters = lp2 };
                    tv.SetTextColor(Color.Black);

                    rl.AddView(tv);                      
                }
            }

            if (_IsRoot == false)
            {               
                RelativeLayout t = new RelativeLayout(Context);                
                var textView = new TextView(Context) { Text = "...", TextSize = 50, };
                textView.SetTextColor(Color.Black);
                t.AddView(textView);
                t.Click += (s, e) =>
                {
                    // Cuts the last path segment to go up one level, for example
                    // "root/DCIM/Camera" becomes "root/DCIM". Reaching the storage root sets
                    // _IsRoot back to true.
                    _Current = _Current.Substring(0, _Current.LastIndexOf("/"));
                    if(_Current == Android.OS.Environment.ExternalStorageDirectory.AbsolutePath)
                    {
                        _IsRoot = true;
                    }
                    Build();
                };
                topLL.AddView(t);
            }

            // Folders are added before files, whatever order ListFiles returned them in.
            foreach (var item in folderLL)
                topLL.AddView(item);

            foreach (var item in fileLL)
                topLL.AddView(item);

        }



    }
}
