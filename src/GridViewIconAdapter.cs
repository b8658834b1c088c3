/*
 * Feeds a grid of menu tiles, each a RelativeLayout holding an icon, a name and an optional count
 * badge. The icon comes from a resource id, a cached PNG file or a download that is then cached. A
 * tile's count is either given in its row or computed from its CountSql. Computed counts are
 * queued in Corners and worked off one at a time by a single background thread, which writes each
 * result back into the tile's row and posts the badge to the UI through the handler.
 * RefreshCurrentCorner recomputes the badge of the tile at Position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.App;

namespace TalreVio
{
    public class GridViewIconAdapter : BaseAdapter
    {
        /// <summary>
        /// Set from outside; RefreshCurrentCorner needs it to find the on-screen view of a tile.
        /// </summary>
        public GridView GridView;
        private Context context;
        private Handler handler;
        private Android.Graphics.Color _FontColor;
        private List<Dictionary<string, string>> dt;        
        /// <summary>
        /// Index into the data list of the tile whose badge RefreshCurrentCorner updates. When it
        /// is null, refreshing does nothing.
        /// </summary>
        public int? Position;
        Java.Lang.Thread _t;
        List<Corner> Corners = new List<Corner>();
        /// <summary>
        /// A quarter of the screen width minus 40 pixels, for four columns. For example, on a
        /// 1080-pixel-wide screen this gives 1080 / 4 - 40 = 230.
        /// </summary>
        public int IconWidth;
        int FontSize;
        public GridViewIconAdapter(Context c, Handler h, List<Dictionary<string, string>> datas)
        {          
            context = c;  
            handler = h;            
            dt = datas;            
            _FontColor = Settings.GetColor("AppMenuFontColor", "255,0,0,0");
            Android.Util.DisplayMetrics _dMetrics = new Android.Util.DisplayMetrics();
            (c as Activity).Window.WindowManager.DefaultDisplay.GetMetrics(_dMetrics);            
            IconWidth = _dMetrics.WidthPixels / 4 - 40;
            FontSize = AdjustFontSize(_dMetrics.WidthPixels, _dMetrics.HeightPixels);
        }

        /// <summary>
        /// 根據螢幕大小設定標題字型大小
        /// </summary>
        /// <param name="screenWidth"></param>
        /// <param name="screenHeight"></param>
        /// <returns></returns>
        public int AdjustFontSize(int screenWidth, int screenHeight)
        {
            // Uses the shorter side, so the size is the same in portrait and landscape.
            screenWidth = (screenWidth > screenHeight) ? screenHeight : screenWidth;
            // Scales 5 points per 320 pixels with integer division. For example, 1080 gives 5400 /
            // 320 = 16, while 480 gives 2400 / 320 = 7, which is raised to the minimum of 15
            // below.
            int iFontSize = Convert.ToInt32(screenWidth * 5) / 320;
            return (iFontSize < 15) ? 15 : iFontSize;
        }

        public override int Count
        {
            get
            {
                if (dt != null) return dt.Count;
                return 0;
            }
        }

        /// <summary>
        /// Tiles are addressed by position in dt, so item and id lookups return placeholders.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A fresh tile is built on every call; convertView is not reused.
            RelativeLayout rl = new RelativeLayout(context);
            try
            {
                Dictionary<string, string> dic = dt[position];
                if(dic.ContainsKey("BackgroundColor"))
                {
                    // The colour is four comma-separated integers in alpha, red, green, blue
                    // order. For example, "255,0,0,0" is opaque black.
                    string[] argb = dic["BackgroundColor"].Split(',');
                    rl.SetBackgroundColor(Color.Argb(int.Parse(argb[0]), int.Parse(argb[1]), int.Parse(argb[2]), int.Parse(argb[3])));
                }                
                RelativeLayout.LayoutParams iconParams = new RelativeLayout.LayoutParams(IconWidth, IconWidth);
                iconParams.AddRule(LayoutRules.CenterHorizontal);               
                ImageView imgIcon = new ImageView(context);                
                // This fixed id is what the name text is placed Below.
                imgIcon.Id = 20001;
                imgIcon.LayoutParameters = iconParams;                
                imgIcon.SetScaleType(ImageView.ScaleType.CenterCrop);                
                imgIcon.SetPadding(8, 8, 8, 8);                
                try
                {
                    string icon = dic.ContainsKey("Icon") ? dic["Icon"] : string.Empty;
                    int idRes;
                    // A numeric Icon value is taken as a drawable resource id, and an empty one
                    // gets the default icon. Anything else names a PNG in the icon folder, which
                    // is downloaded when the file is missing or at most 10 bytes long.
                    if (int.TryParse(icon, out idRes))
                    {
                        imgIcon.SetImageResource(idRes);
                    }
                    else if (string.IsNullOrWhiteSpace(icon))
                    {
                        imgIcon.SetImageResource(Resource.Drawable.defaultIcon);
                    }
                    else
                    {
                        string bm = Settings.FilePath(this.context, "icon", icon + ".png");
                        Java.IO.File f = new Java.IO.File(bm);
                        if (f.Exists() && f.Length() > 10)
                        {
                            imgIcon.SetImageBitmap(BitmapFactory.DecodeFile(bm));
                        }
                        else
                        {
                            if (OffLine.Check)
                            {
                                imgIcon.SetImageResource(Resource.Drawable.defaultIcon);
                            }
                            else
                            {
                                // Offline, a missing icon falls back to the default. Online, a
                                // download shorter than 10 bytes is treated as no image.
                                byte[] googlePic = HttpRequest.DownLoad(icon);
                                if (googlePic == null || googlePic.Length < 10)
                                {
                                    imgIcon.SetImageResource(Resource.Drawable.defaultIcon);
                                }
                                else
                                {
                                    Bitmap bitmap = BitmapFactory.DecodeByteArray(googlePic, 0, googlePic.Length);
                                    imgIcon.SetImageBitmap(bitmap);
                                    // The downloaded bitmap is cached as PNG under the same icon
                                    // path, so later calls load it from the file.
                                    FileStream stream = new FileStream(bm, FileMode.CreateNew);
                                    bitmap.Compress(Bitmap.CompressFormat.Png, 90, stream);
                                    stream.Flush();
                                    stream.Close();
                                }
                            }
                        }
                    }
                }
                catch(Exception er)
                {
                    MessageBox.ShowError(context, er);
                    imgIcon.SetImageResource(Resource.Drawable.defaultIcon);
                }
                rl.AddView(imgIcon);
                RelativeLayout.LayoutParams txtParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
                txtParams.AddRule(LayoutRules.Below, imgIcon.Id);
                txtParams.AddRule(LayoutRules.CenterHorizontal);
                TextView txtName = new TextView(context)
                {
                    TextSize = FontSize,
                    Text = dic["Name"],
                    LayoutParameters = txtParams,
                    Gravity = GravityFlags.Center
                };
                // The name box is five lines of the font size tall, so long names can wrap inside
                // it.
                txtName.SetHeight(FontSize * 5);
                txtName.SetTextColor(_FontColor);
                txtName.SetSingleLine(false);
                rl.AddView(txtName);
                // A row with a ready Count shows it directly. Otherwise the row must have a
                // CountSql key; an empty one means no badge. A row with neither key raises an
                // error that the outer catch shows, and the tile is returned without its badge.
                if(dic.ContainsKey("Count"))
                {
                    handler.Post(() =>
                    {
                        CreateTxtCount(position, rl, Convert.ToInt32(dic["Count"]));
                    });
                }
                else
                {
                    string countSql = dic["CountSql"];                   
                    if (countSql != string.Empty)
                    {
                        // Corners is also read and changed by the counting thread, so it is only
                        // touched under its own lock.
                        lock (Corners)
                        {
                            Corners.Add(new Corner() { 
                                ProID = dic["MenuID"], 
                                Data = dic,
                                Sql = countSql, 
                                Position = position,
                                Layout = rl
                            });
                        }
                        BuildCorner();
                    }
                }

            }
            catch(Exception er) { MessageBox.ShowError(context, er); }
            return rl;
        }

        // Corners is shared by GetView (UI thread) and the counting thread, both under its lock; the thread
        // ends, clearing _t, only under that lock, so a corner added meanwhile starts a new one.
        void BuildCorner()
        {
            // Offline, queued corners stay in the list and are not counted until a later call
            // finds the adapter online.
            if (Corners.Count == 0 || OffLine.Check)
                return;
            lock (Corners)
            {
                if (_t == null || !_t.IsAlive)
                    _t=Common.Thread(() =>
                    {
                        while (true)
                        {
                            Corner item;
                            lock (Corners)
                            {
                                if (Corners.Count == 0) { _t = null; return; }
                                // The head item stays in the list while it is counted and is
                                // removed only after the count is done. This keeps the list
                                // non-empty, so the thread cannot see it as finished early.
                                item = Corners[0];
                            }
                            try
                            {    
                                string retCount = CountOf(item.Sql, item.ProID);
                                int count = 0;
                                // A result that is not a whole number counts as 0, which keeps the
                                // badge hidden.
                                int.TryParse(retCount, out count);
                                // Storing the count in the row means a later GetView for this tile
                                // shows the number directly instead of queueing it again.
                                item.Data["Count"] = count.ToString();                            
                                handler.Post(() =>
                                {
                                    CreateTxtCount(item.Position, item.Layout, count);
                                });
                            }
                            catch { Console.WriteLine("CountSql Error:" + item.Sql); }
                            lock (Corners) { Corners.Remove(item); }
                        }                    
                    });
            }
        }      

        // A tile's count: a web address is asked over HTTP, anything else runs as SQL.
        static string CountOf(string countSql, string proid)
        {
            // The field-sign tokens are filled in before the text is checked or run.
            var sql = ProgramSettings.FormatFieldSign(countSql);
            return sql.Trim().ToLower().StartsWith("http") ? HttpRequest.Request(sql) : DBHelper.ExecuteScalar(sql, proid);
        }

        public class Corner
        {
            public string Sql;
            public string ProID;
            // The tile's row, which keeps its count even when tiles are put in front of it meanwhile.
            public Dictionary<string, string> Data;
            public int Position;
            public RelativeLayout Layout;
        }

        void CreateTxtCount(int position, RelativeLayout rl, int count)
        {                    
            // The badge sits at the top right of the tile, 10 dp from the top and right edges.
            RelativeLayout.LayoutParams txtParams = new RelativeLayout.LayoutParams(
                RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            txtParams.AddRule(LayoutRules.AlignParentRight);
            txtParams.SetMargins(0, Common.Dip2px(context, 10), Common.Dip2px(context, 10), 0);
            // The fixed id 29527 is how RefreshCurrentCorner finds this badge again. A count of 0
            // makes the badge Gone but it is still added.
            TextView txtCount = new TextView(context)
            {
                Id = 29527,
                Text = count.ToString(),
                TextSize = Settings.CountFontSize,
                LayoutParameters = txtParams,
                Visibility = (count == 0)?ViewStates.Gone:ViewStates.Visible
            };
            txtCount.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
            txtCount.SetPadding(Common.Dip2px(context, 9), 0, Common.Dip2px(context, 9), 0);
            txtCount.SetTextColor(Android.Graphics.Color.White);
            txtCount.SetBackgroundResource(Resource.Drawable.round3);

            // Callers already run this on the handler. Posting again adds the view on a later pass
            // of the message queue.
            handler.Post(() =>
            {
                rl.AddView(txtCount);
            });            
        }

        public void RefreshCurrentCorner()
        {
            if (Position == null)
                return;
            try
            {
                // GridView children cover only the visible tiles, so the data position is shifted
                // by the first visible position. For example, tile 9 with 8 as the first visible
                // tile is child 1.
                View v = GridView.GetChildAt(Position.Value - GridView.FirstVisiblePosition);
                TextView tv = v.FindViewById<TextView>(29527);
                if (tv != null)
                    tv.Visibility = ViewStates.Gone;
                var dt1 = dt[Position.Value];
                // A tile without CountSql can only show the count already stored in its row, and
                // then returns.
                if (!dt1.ContainsKey("CountSql") || string.IsNullOrWhiteSpace(dt1["CountSql"]))
                {
                    if(dt1.ContainsKey("Count") && !string.IsNullOrWhiteSpace(dt1["Count"]) && dt1["Count"] != "0")
                    {
                        tv.Visibility = ViewStates.Visible;
                        tv.Text = dt1["Count"];
                    }
                        
                    return;
                }
                if (!OffLine.Check)
                {
                    var countSql = dt1["CountSql"];
                    // The count runs on a pool thread and the result is written into the row
                    // before the UI update is posted. The badge stays hidden when the new count is
                    // 0.
                    Common.ThreadPool(() =>
                    {
                        var retCount = CountOf(countSql, dt1["MenuID"]);
                        int count = 0;
                        int.TryParse(retCount, out count);
                        dt1["Count"] = count.ToString();
                        handler.Post(() =>
                        {
                            if (tv == null || count == 0)
                                return;
                            tv.Visibility = ViewStates.Visible;
                            tv.Text = count.ToString();
                        });
                        return;
                    });
                }
            }
            catch (Exception er) { Console.WriteLine(er.ToString()); }
        }

    }
}
