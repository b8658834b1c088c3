/*
 * Shows the "Head" list page for the program in Common.CurrentPro, with a query button, a
 * new-record button and a favourite toggle on the title. OnCreate builds the ListViewControl,
 * waits on a worker thread until CurrentPro and its Fields exist, then posts the list's init with
 * query defaults to the UI thread and registers it under "Head". OnResume refreshes that list and
 * sets up NFC, OnNewIntent hands NFC intents to that object, and OnDestroy switches CurrentPro
 * back to the program named in the "PrePro" extra.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace TalreVio
{
    [Activity]
    public class ListViewActivity1 : Activity
    {
        ListViewControl _list;
        QueryDialog _qd;
        NFC _NFC;
        Android.OS.Handler handler = new Android.OS.Handler();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // 這行一定要寫, 元件才顯示出來
            SetContentView(Resource.Layout.QueryActivity);          
            Common.Init(this, null);

            var b1 = FindViewById<Button>(Resource.Id.button1);
            b1.Click += delegate
            {
                // The query dialog is created once and reused, so its Submit handler is attached
                // only once.
                if(_qd == null)
                {
                    _qd = new QueryDialog(this);
                    _qd.Submit += (s2, e2) =>
                    {                 
                        // The list is rebound with the string form of the dialog's sender.
                        _list.ReBind(s2.ToString());
                    };
                }
                _qd.Show();
            };

            var b3 = FindViewById<Button>(Resource.Id.button3);

            if (Common.CurrentPro.ProType == ProType.OneForm ||
                Common.CurrentPro.ProType == ProType.MasterDetail ||
                Common.CurrentPro.ProType == ProType.Picture ||
                Common.CurrentPro.ProType == ProType.HtmlView)
            {
                // These program types never get a new button.
                b3.Visibility = ViewStates.Gone;
            }
            else
            {
                b3.Click += delegate
                {
                    MessageBox.OpenProgress(this);
                    Common.ThreadPool(() =>
                    {

                        // The current program's state is reset to a new, empty "Head" record just
                        // before the editor opens, so the page and data are cleared only at this
                        // point.
                        Common.CurrentPro.PageID = "Head";
                        Common.CurrentPro.State = DataState.New;
                        Common.CurrentPro.Data = new Dictionary<string, string>();

                        // 因為開啟編輯時，要key + now 做PageID，所以UI有修改到程式的流程，都不能把但前的資料清掉，不用編輯後再清，所以在開編輯時，再清資料
                        // 開啟編輯都由這個新建按鈕開啟

                        if (Common.CurrentPro.ProType == ProType.MasterDetail2)
                        {
                            // MasterDetail2 opens ViewActivity, and every other type opens
                            // EditActivity1.
                            this.StartActivity(new Intent(this, typeof(ViewActivity)));
                        } else
                        {
                            this.StartActivity(new Intent(this, typeof(EditActivity1)));
                        }

                        MessageBox.CloseProgress();
                    });


                };
            }

            //沒有Add的權限，或PageSetting沒有新增權限時隱藏新增功能
            if (Common.CurrentPro.Permission.AllowAdd == false || Common.CurrentPro.PageSetting.Permission.AllowNew == false)
            {
                // This check runs after the type check above and applies to every program type.
                b3.Visibility = ViewStates.Invisible;
            }

            _list = new ListViewControl(this, FindViewById<ListView>(Resource.Id.listView1), "Head");

            MessageBox.OpenProgress(this);
            Common.Thread(() =>
            {            
                // Polls once a second until CurrentPro and its Fields are loaded elsewhere.
                while(Common.CurrentPro == null || Common.CurrentPro.Fields == null) {
                    System.Threading.Thread.Sleep(1000);
                }
                var dfDatas = new Dictionary<string, string>();
                foreach (var fields in Common.CurrentPro.QueryFields.Values)
                {
                    // Each query field's default value is keyed by its field name for the list's
                    // first load.
                    dfDatas.Add(fields.Field, fields.DefaultValue);
                }
                // Init is posted through the handler because it touches the ListView, which must
                // happen on the UI thread.
                handler.Post(() => { _list.Init(dfDatas); });

                // Removing first lets the new control take the "Head" slot from any earlier list.
                Common.CurrentPro.Lists.Remove("Head");
                Common.CurrentPro.Lists.Add("Head", _list);
                MessageBox.CloseProgress();
            }, () => { MessageBox.CloseProgress(); });


            var title = FindViewById<TextView>(Resource.Id.textView1);
            title.LongClick += (s, e) => {
                // Favourites are stored as program IDs joined with '|'. An empty setting splits
                // into one empty entry, so adding "P1" saves "|P1".
                var menulist = new List<string>(Settings.GetSetting("UserCommonMenu", string.Empty).Split(new Char[] { '|' }));
                var has = false;
                foreach(var m in menulist)
                {
                    if (m == Common.CurrentPro.ProID) { has = true;break; }
                }
                var menu = new Android.Widget.PopupMenu(this, title);
                menu.Menu.Add(0, 0, 0, "這是隱藏功能");
                // The star prefix shows that this program is already a favourite. Item 0 has no
                // action in the click handler.
                menu.Menu.Add(0, 1, 1, (has ? "★" :string.Empty) + "收藏" );
                menu.MenuItemClick += (s2, e2) => {
                    if (e2.Item.ItemId == 1)
                    {
                        if(has)
                        {
                            menulist.Remove(Common.CurrentPro.ProID);
                        } else
                        {
                            menulist.Add(Common.CurrentPro.ProID);
                        }
                        Settings.SaveSetting("UserCommonMenu",string.Join("|",menulist.ToArray()));
                    }
                };
                menu.Show();
            };        
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            //按下Back時關閉進度視窗
            if (keyCode == Keycode.Back)
            {
                MessageBox.CloseProgress();
            }
            return base.OnKeyDown(keyCode, e);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // 設定回上一個程式下一步為何            
            if (!string.IsNullOrEmpty(this.Intent.GetStringExtra("PrePro")) == true)
            {
                // When the activity closes, the program that opened it becomes current again,
                // looked up by the "PrePro" key.
                Common.CurrentPro = Common.Pros[this.Intent.GetStringExtra("PrePro")];
            }
        }
        protected override void OnResume()
        {
            base.OnResume();
            // Refreshes the list on every resume, for example after returning from the editor.
            _list.Update();
            //第一次進入有呼叫宣告NFC，目的在於傳值
            try
            {
                // NFC is set up again on every resume and stored, because OnNewIntent uses that
                // object. Errors here are only written to the console.
                _NFC = NFC.Init(this);
                Common.Events.Execute(EventType.EditResume);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }            
        }

        protected override void OnNewIntent(Intent intent)
        {
            _NFC.ResultAndSetValue(intent,this);
        }
    }
}
