using System;
using System.Collections.Generic;
using System.Linq;

using Android.OS;
using Android.Util;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Database;
using Android.Content.Res;
using Android.Locations;
using Android.Runtime;
using Android.Database.Sqlite;

using Java.Net;
using Java.Util;
using Newtonsoft.Json;
using ZXing.Mobile;
namespace TalreVio
{
	/// <summary>
	/// One page of a program, keyed by PageID. Read from the offline store when OffLine.Check is
	/// set, otherwise from dbo.Mobile_PageSettings.
	/// </summary>
	public class PageSettings
	{
		public ProgramSettings Parent;
		public string PageID, PageName, ClickSql, QuerySql;
		public ListType ListType;
		public PagePermission Permission = new PagePermission();

		/// <summary>
		/// 取得程式設定
		/// </summary>
		public static Dictionary<string, PageSettings> GetPageSettings(ProgramSettings pro)
		{
			var pageSettings = new Dictionary<string, PageSettings>();
			var list = OffLine.Check ? OffLine.GetPageSettings(pro.ProID) : DBHelper.GetDataList("SELECT * FROM dbo.Mobile_PageSettings WHERE ProID='{0}'", pro.ProID);

			foreach (var row in list)
			{
				var type = row["ListType"];
				var listType = ListType.Normal;
				// An empty or blank ListType keeps Normal. Any other text must match a ListType
				// name exactly, or Enum.Parse throws and no page of the program loads.
				if (!string.IsNullOrWhiteSpace(type))
				{
					listType = (ListType)Enum.Parse(typeof(ListType), type);
				}
				var setting = new PageSettings
				{
					Parent = pro,
					PageID = row["PageID"],
					PageName = row["PageName"],
					ClickSql = row["ClickSql"],
					QuerySql = row["QuerySql"],
					ListType = listType,
					Permission = new PagePermission(row["Permission"]),
				};
				// Dictionary.Add throws on a second row with the same PageID.
				pageSettings.Add(setting.PageID, setting);
			}
			return pageSettings;
		}

		
	}

	/// <summary>
	/// Page-level switches that can only take rights away. The parameterless form allows all three.
	/// </summary>
	public class PagePermission
	{
		public bool AllowNew = true;
		public bool AllowEdit = true;
		public bool AllowDelete = true;

		public PagePermission()
		{
		}

		/// <summary>
		/// 設定PagePermission
		/// </summary>
		/// <param name="set">New,Edit,Delete,(Upload)</param>
		public PagePermission(string set)
		{
			var premission = (set ?? string.Empty).Split(',').ToList ();
			if (!premission.Contains("1"))
			{
				AllowNew = false;
			}
			if (!premission.Contains("2"))
			{
				AllowEdit = false;
			}
			if (!premission.Contains("3"))
			{
				AllowDelete = false;
			}
		}
	}

	/// <summary>
	/// Role rights of the user for one program, read from fn_getUserProPermissions or the offline
	/// store.
	/// </summary>
	public class Permission
	{
		protected Dictionary<string, string> _PerRow;
		public bool AllowRev = false;
		public bool AllowAdd { get; set; }

		public bool AllowUpd { get; set; }

		public bool AllowDel { get; set; }

		public ProgramSettings PS { get; set; }
		public Permission()
		{
		}

		public Permission(string Proid)
		{

			if (OffLine.Check)
			{
				_PerRow = OffLine.GetPermissions(Proid);

			}
			else
			{
				// Quotes in the user number are doubled because it sits inside a quoted SQL
				// literal. Only the first row is read, so an empty result throws.
				_PerRow = DBHelper.GetDataList("select * from fn_getUserProPermissions('{0}','{1}')", Common.UD.NO_USER.Replace("'", "''"), Proid)[0];
			}
				
			// Only an exact "Y" grants a right; null or any other value denies it.
			AllowAdd = (_PerRow["YN_ADD"] == "Y");
			AllowUpd = (_PerRow["YN_UPD"] == "Y");
			AllowDel = (_PerRow["YN_DEL"] == "Y");
			AllowRev = (_PerRow["YN_REV"] == "Y");


		}

		/// <summary>
		/// MasterDetail programs also read the body rights (YN_DADD, YN_DUPD, YN_DDEL).
		/// </summary>
		public static Permission GetPermission(string Proid, ProType proType)
		{

			if (proType == ProType.MasterDetail)
			{
				return new MasterDetailPermission(Proid);
			}
			else
			{
				return new Permission(Proid);
			}
		}



		/// <summary>
		/// PS must be set before this is called. Save is hidden when editing without the update
		/// right, or when the add right is missing and the state is New or the update right is
		/// missing too.
		/// </summary>
		public virtual void SetPermission(Button save, Button delete)
		{
			if (PS.State == DataState.Edit && !AllowUpd)
			{
				save.Visibility = ViewStates.Invisible;
			}
			else if (!AllowAdd && (PS.State == DataState.New || !AllowUpd))
			{
				save.Visibility = ViewStates.Invisible;
			}
			else
			{
				save.Visibility = ViewStates.Visible;

			}

			delete.Visibility = (AllowDel) ? ViewStates.Visible : ViewStates.Invisible;

			// The page switches are applied last, so they can hide a button the role allows but
			// never show one the role hides.
			if (PS.State == DataState.Edit && !PS.PageSetting.Permission.AllowEdit)
			{
				save.Visibility = ViewStates.Invisible;
			}

			if (!PS.PageSetting.Permission.AllowDelete)
			{
				delete.Visibility = ViewStates.Invisible;
			}

		}


	}
	public class MasterDetailPermission : Permission
	{
		public bool AllowBodyAdd { get; set; }

		public bool AllowBodyUpd { get; set; }

		public bool AllowBodyDel { get; set; }

		public MasterDetailPermission() : base()
		{
		}

		public MasterDetailPermission(string Proid) : base(Proid)
		{

			AllowBodyAdd = (_PerRow["YN_DADD"] == "Y");
			AllowBodyUpd = (_PerRow["YN_DUPD"] == "Y");
			AllowBodyDel = (_PerRow["YN_DDEL"] == "Y");
		}


		/// <summary>
		/// The head page is judged by the head rights and every other page by the body rights. The
		/// page switches are still applied last.
		/// </summary>
		public override void SetPermission(Button save, Button delete)
		{

			// Only a PageID of exactly "Head" uses the head rights.
			if (PS.PageID == "Head")
			{
				if (PS.State == DataState.Edit && !AllowUpd)
				{
					save.Visibility = ViewStates.Invisible;
				}
				else if (!AllowAdd && (PS.State == DataState.New || !AllowUpd))
				{
					save.Visibility = ViewStates.Invisible;
				}
				else
				{
					save.Visibility = ViewStates.Visible;

				}

				delete.Visibility = (AllowDel) ? ViewStates.Visible : ViewStates.Invisible;
			}
			else
			{
				if (PS.State == DataState.Edit && !AllowBodyUpd)
				{
					save.Visibility = ViewStates.Invisible;
				}
				else if (!AllowBodyAdd && (PS.State == DataState.New || !AllowBodyUpd))
				{
					save.Visibility = ViewStates.Invisible;
				}
				else
				{
					save.Visibility = ViewStates.Visible;

				}

				delete.Visibility = (AllowBodyDel) ? ViewStates.Visible : ViewStates.Invisible;

			}

			if (PS.State == DataState.Edit && !PS.PageSetting.Permission.AllowEdit)
			{
				save.Visibility = ViewStates.Invisible;
			}

			if (!PS.PageSetting.Permission.AllowDelete)
			{
				delete.Visibility = ViewStates.Invisible;
			}

		}
	}

	/// <summary>
	/// Listens for locations and writes "latitude,longitude" into every registered control, then
	/// calls Result.
	/// </summary>
	public class Position : Java.Lang.Object, ILocationListener
	{
		Context Context;
		LocationManager locationManager;
		string provider = "network";
		List<Control.iControl> Controls = new List<Control.iControl>();
		public Action<double, double> Result;

		public Position()
		{
		}

		public void OpenProvider(Context c, Control.iControl con = null)
		{
			// Another context drops the old controls and stops the old listener before anything is
			// registered again.
			if(Context != c)
			{
				Context = c;
				Controls.Clear();
				if (locationManager != null) { locationManager.RemoveUpdates(this); locationManager.Dispose(); }
				locationManager = null;
			}
			//檢查android 6.0 權限
			if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
			{
				Common.CheckPermission(c as Activity, Android.Manifest.Permission.AccessFineLocation);
				Common.CheckPermission(c as Activity, Android.Manifest.Permission.AccessCoarseLocation);
			}

			if (con != null)
			{
				Controls.Add(con);
			}

			if (locationManager == null)
			{
				locationManager = (LocationManager)Context.GetSystemService(Context.LocationService);
				provider = LocationManager.NetworkProvider;

				if (locationManager.AllProviders.Contains(provider))
				{
					// Updates arrive at most every 3000 ms and only after a move of 10 m.
					locationManager.RequestLocationUpdates(provider, 3000, 10, this);
				}

				//在模擬器端 Network取不到,但Gps可以
				if (locationManager.GetLastKnownLocation(provider) == null)
				{
					// From here on, reads use GPS, while the network listener stays registered.
					provider = LocationManager.GpsProvider;
					if (locationManager.AllProviders.Contains(provider))
					{
						locationManager.RequestLocationUpdates(provider, 3000, 10, this);
					}
				}

			}

			UpdateLocation();
		}

		/// <summary>
		/// With no location given, this falls back to the last known fix of the current provider.
		/// With none known, the controls keep their values and Result is not called.
		/// </summary>
		public void UpdateLocation(Location location = null)
		{
			if (location == null)
			{
				location = locationManager.GetLastKnownLocation(provider);
			}
			if (location == null)
			{
				return;
			}
			foreach (var con in Controls)
			{
				con.Value = location.Latitude.ToString() + "," + location.Longitude.ToString();
			}
			if (Result != null)
			{
				Result(location.Latitude, location.Longitude);
			}
		}

		public void OnLocationChanged(Location location)
		{
			UpdateLocation(location);
		}

		public void OnProviderDisabled(string provider)
		{
		}

		public void OnProviderEnabled(string provider)
		{
			UpdateLocation();
		}

		public void OnStatusChanged(string provider, [GeneratedEnum]  Availability status, Bundle extras)
		{
			UpdateLocation();
		}

		public void OpenGPS(Context context)
		{
			MessageBox.Show(context, string.Empty, "Please Open GPS", (s, e) =>
			   {
				   Intent GPSIntent = new Intent("android.settings.LOCATION_SOURCE_SETTINGS");//直接開啟手機設定定位權限位置
				   context.StartActivity(GPSIntent);
				   var filter = new IntentFilter();
				   filter.AddAction("android.location.PROVIDERS_CHANGED");
				   context.RegisterReceiver(new GpsReceiver { Position = this }, filter);
			   });
		}

		/// <summary>
		/// OpenProvider must have run first, or locationManager is null.
		/// </summary>
		public void RequestGPS()
		{
			//請開啟手機GPS
			bool isNetEnabled = locationManager.IsProviderEnabled(LocationManager.NetworkProvider);
			bool isGPSEnabled = locationManager.IsProviderEnabled(LocationManager.GpsProvider);
			if (!isNetEnabled && !isGPSEnabled)
			{
				OpenGPS(Context);
			}
		}
	}

	public class GpsReceiver : BroadcastReceiver
	{
		public Position Position;

		/// <summary>
		/// This reacts only once the network or GPS provider is on again.
		/// </summary>
		public override void OnReceive(Context context, Intent intent)
		{
			if (intent.Action != "android.location.PROVIDERS_CHANGED")
			{
				return;
			}
			LocationManager locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
			//檢測gps是否被開啟
			if (!locationManager.IsProviderEnabled(LocationManager.NetworkProvider) && !locationManager.IsProviderEnabled(LocationManager.GpsProvider))
			{
				return;
			}
			// With the same context, OpenProvider only reads the last known fix again. With
			// another context, it starts over without controls.
			Position.OpenProvider(context);
		}
	}


	/// <summary>
	/// Query form over Common.CurrentPro.QueryFields. Submit receives the SQL as its first
	/// argument.
	/// </summary>
	class QueryDialog : Dialog
	{
		public event iEventHandler Submit;

		public QueryDialog(Context context) : base(context)
		{
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Window features must be requested before SetContentView.
			RequestWindowFeature((int)WindowFeatures.NoTitle);
			RequestWindowFeature((int)WindowFeatures.Progress);
			Window.SetSoftInputMode(SoftInput.StateHidden);

			SetContentView(Resource.Layout.QueryDialog);
			var lpst = Window.Attributes;
			var displayMetrics = new DisplayMetrics();
			Window.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);

			// The height is 50 dp per query field plus 150 dp, capped at 80% of the screen. For
			// example, 4 fields give 350 dp, which is 700 px at density 2 and stays under a cap of
			// 1536 px on a 1920 px screen.
			var maxH = Convert.ToInt32(displayMetrics.HeightPixels * 0.8);
			var curH = Common.Dip2px(base.Context, Common.CurrentPro.QueryFields.Count * 50 + 150);

			lpst.Height = (curH > maxH) ? maxH : curH;
			lpst.Width = Convert.ToInt32(displayMetrics.WidthPixels * 0.9);


			var cls = FindViewById<Button>(Resource.Id.cls);
			cls.Click += (s, e) =>
			{
				Hide();
			};

			var sbmt = FindViewById<Button>(Resource.Id.sbmt);
			sbmt.Click += (s, e) =>
			{
				var QuerySql = new Dictionary<string,string>();
				foreach (var f in Common.CurrentPro.QueryFields.Values)
				{
					QuerySql.Add(f.Field, f.Control.Value);
				}
				try
				{
					string sql;
					// A chart fills the query values into the chart page's own QuerySql. Other
					// programs build the SQL with HttpRequest.QuerySqlBuilder from the values as
					// JSON.
					if (Common.CurrentPro.ProType == ProType.Chart)
					{
						sql = ProgramSettings.FormatFieldSign(Common.CurrentPro.PageSettings["Chart"].QuerySql, QuerySql);
					}
					else
					{
						sql = HttpRequest.QuerySqlBuilder(Common.CurrentPro.ProID, "Head", JsonConvert.SerializeObject(QuerySql));
					}
					Submit?.Invoke(sql, null);
				}
				catch (Exception ex)
				{
					MessageBox.ShowError(base.Context, ex, "Query Submit");
				}
				// The dialog is hidden after an error as well. It is hidden rather than dismissed,
				// so it can be shown again.
				Hide();
			};

			// BuildForm builds the fields of the current PageID, so "Query" and its field set must
			// be in place first. CurrentPro.PageID stays "Query" afterwards.
			Common.CurrentPro.PageID = "Query";
			Common.CurrentPro.Fields["Query"] = Common.CurrentPro.QueryFields;
			Common.CurrentPro.BuildForm(FindViewById<LinearLayout>(Resource.Id.genFields), base.Context);
			// Defaults go in only after BuildForm, because the controls exist only then.
			foreach (var f in Common.CurrentPro.Fields["Query"].Values)
			{
				f.Control.Value = f.DefaultValue;
			}
		}

		void Build()
		{
			var content = FindViewById<LinearLayout>(Resource.Id.genFields);
			var capWidth = new LinearLayout.LayoutParams(150, ViewGroup.LayoutParams.MatchParent);

			LinearLayout.LayoutParams wrapMargin = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			wrapMargin.SetMargins(0, 10, 0, 0);

			var lp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 90);
			foreach (var f in Common.CurrentPro.QueryFields.Values)
			{

				if (!f.Visible)
				{
					f.Control = new Control.iTextBox(base.Context, f);
					f.Control.Value = f.DefaultValue;
				}
				else
				{
					var layout = new LinearLayout(base.Context);
					layout.LayoutParameters = wrapMargin;
					layout.Orientation = Orientation.Horizontal;

					var cap = new TextView(base.Context)
					{
						TextSize = 20,
						Text = f.Name,
						Gravity = GravityFlags.CenterVertical,
						LayoutParameters = capWidth,
					};
					cap.SetTextColor(Color.Black);
					cap.SetPadding(0, 0, 0, 5);
					layout.AddView(cap);

					Android.Views.View vie;
					switch (f.ControlType)
					{
						case ControlType.NumberField:
							vie = new Control.iNumberField(base.Context, f);
							vie.SetBackgroundResource(Resource.Drawable.textbox);
							break;

						case ControlType.DateField:
							vie = new Control.iDateField(base.Context, f);
							vie.SetBackgroundResource(Resource.Drawable.textbox);
							break;

						case ControlType.ComboBox:
							vie = new Control.iComboBox(base.Context, f);
							break;

						case ControlType.Selector:
							vie = new Control.iSelector(base.Context, f);
							vie.SetBackgroundResource(Resource.Drawable.textbox);
							break;

						case ControlType.CheckBox:
							vie = new Control.iCheckBox(base.Context, f);
							break;

						default:
							vie = new Control.iTextBox(base.Context, f);
							vie.SetBackgroundResource(Resource.Drawable.textbox);
							break;

					}

					if (vie.LayoutParameters == null)
					{
						vie.LayoutParameters = lp;
					}
					f.Control = vie as Control.iControl;

					layout.AddView(vie);
					content.AddView(layout);
				}
			}
		}

	}

	/// <summary>
	/// 共用: the current screen, program and user, threads, network, pictures and the cipher.
	/// </summary>
	public static class Common
	{
		#region 目前狀態
		public static Activity CurrentActivity { get; set; }
		public static ProgramSettings CurrentPro { get; set; }
		/// <summary>
		/// The signed-in user; null until UserDatas.Load or the company choice sets it.
		/// </summary>
		public static UserDatas UD { get; set; }
		/// <summary>
		/// Programs kept by ProID while a program opened from them is shown (Command "openprogram").
		/// </summary>
		public static Dictionary<string, ProgramSettings> Pros { get; } = new Dictionary<string, ProgramSettings>();
		/// <summary>
		/// Hand-over to the next screen: the control (iCamera, iFileUpload) or field (PayCode) that opened it.
		/// </summary>
		public static object Temp { get; set; }
		public static EventRegistry Events { get; } = new EventRegistry();
		#endregion

		#region 畫面
		/// <summary>
		/// Registers a screen: CurrentActivity, the title (Activity.Title and the top bar's "title" view)
		/// when given, the top bar's "back" button, and the screen stack MenuGrid.Activitys (finished
		/// screens are dropped).
		/// </summary>
		public static void Init(Activity activity, string title = null)
		{
			CurrentActivity = activity;
			if (!string.IsNullOrEmpty(title))
			{
				activity.Title = title;
				var tvTitle = activity.FindViewById(Resource.Id.title) as TextView;
				if (tvTitle != null)
				{
					tvTitle.Text = title;
				}
			}
			var back = activity.FindViewById(Resource.Id.back);
			if (back != null)
			{
				back.Click += (s, e) => { activity.Finish(); };
			}
			// Finished screens are dropped first, so the stack holds only live ones. The Contains
			// check keeps a second Init from adding the same screen twice.
			MenuGrid.Activitys.RemoveAll(a => a.IsFinishing);
			if (!MenuGrid.Activitys.Contains(activity))
			{
				MenuGrid.Activitys.Add(activity);
			}
		}

		/// <summary>
		/// Opens a program the way the menu does (MenuGrid.OpenProgram). parameters are menu-row values
		/// (ClickUrl, ListIcon) that the routing reads beside MenuID.
		/// </summary>
		public static void OpenProgram(Activity activity, string proid, Dictionary<string, string> parameters = null)
		{
			// Without a MenuGrid caller, the first unfinished menu on the screen stack is used.
			var menu = activity as MenuGrid ?? MenuGrid.Activitys.OfType<MenuGrid>().FirstOrDefault(m => !m.IsFinishing);
			if (menu == null)
			{
				Console.WriteLine("OpenProgram " + proid + ": the menu is not open");
				return;
			}
			// The copy keeps MenuID out of the caller's dictionary.
			var d = parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters);
			d["MenuID"] = proid;
			menu.OpenProgram(d);
		}

		public static int Dip2px(Context context, int dp)
		{
			// Adding 0.5 rounds to the nearest pixel. For example, 33 dp at density 1.5 is 49.5 +
			// 0.5, which gives 50 px.
			return (int)(dp * context.Resources.DisplayMetrics.Density + 0.5f);
		}
		#endregion

		#region 執行緒
		/// <summary>
		/// Runs work on a new, started Java thread. An exception is logged and onError runs on that thread.
		/// </summary>
		public static Java.Lang.Thread Thread(Action work, Action onError = null)
		{
			var thread = new Java.Lang.Thread(() =>
			{
				try
				{
					work();
				}
				catch (Exception ex)
				{
					// The exception is not rethrown, so the thread ends normally.
					Console.WriteLine(ex.ToString());
					if (onError != null)
					{
						onError();
					}
				}
			});
			thread.Start();
			return thread;
		}

		/// <summary>
		/// Screen work on a new thread: on an exception the progress dialog is closed and the error is
		/// shown, both through the screen's handler.
		/// </summary>
		public static Java.Lang.Thread Thread(Activity activity, Handler handler, Action work)
		{
			var thread = new Java.Lang.Thread(() =>
			{
				try
				{
					work();
				}
				catch (Exception ex)
				{
					// The dialogs must be touched on the handler's thread, not on this worker.
					handler.Post(() =>
					{
						MessageBox.CloseProgress();
						MessageBox.ShowError(activity, ex);
						MessageBox.Toast(activity, ex.Message, ToastLength.Long);
					});
				}
			});
			thread.Start();
			return thread;
		}

		/// <summary>
		/// Background work whose thread the caller does not keep; a Java thread too, so that the device
		/// sees when the app is idle.
		/// </summary>
		public static void ThreadPool(Action work, Action onError = null)
		{
			Thread(work, onError);
		}
		#endregion

		#region 網路與權限
		/// <summary>
		/// Whether the device has a connected network now.
		/// </summary>
		public static bool IsOnline
		{
			get { return CheckNetwork(CurrentActivity, false); }
		}

		/// <summary>
		/// Reads the connectivity; when offline and showMessage, says so in a toast.
		/// </summary>
		public static bool CheckNetwork(Context context, bool showMessage)
		{
			// A null context falls back to the application context.
			var c = context ?? Application.Context;
			if (c == null)
			{
				return false;
			}
			var cm = c.GetSystemService(Context.ConnectivityService) as Android.Net.ConnectivityManager;
			var info = cm == null ? null : cm.ActiveNetworkInfo;
			bool online = info != null && info.IsConnected;
			if (!online && showMessage)
			{
				MessageBox.Toast(c, Resource.String.λnetworkNotAvailable, ToastLength.Long);
			}
			return online;
		}

		/// <summary>
		/// True when the permission is granted; otherwise asks for it (when there is an activity) and
		/// returns false.
		/// </summary>
		public static bool CheckPermission(Activity activity, string permission)
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.M)
			{
				return true;
			}
			Context c = activity ?? Application.Context;
			if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(c, permission) == Android.Content.PM.Permission.Granted)
			{
				return true;
			}
			if (activity != null)
			{
				// The answer arrives later in the activity's permission callback with request code
				// 1. This call has already returned false by then.
				Android.Support.V4.App.ActivityCompat.RequestPermissions(activity, new[] { permission }, 1);
			}
			return false;
		}

		static readonly string[] StoragePermissions = { "android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE" };

		/// <summary>
		/// True when storage may be read and written; otherwise asks for the missing permissions.
		/// </summary>
		public static bool VerifyStoragePermissions(Activity activity)
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.M)
			{
				return true;
			}
			var missing = StoragePermissions.Where(p => Android.Support.V4.Content.ContextCompat.CheckSelfPermission(activity, p) != Android.Content.PM.Permission.Granted).ToArray();
			if (missing.Length == 0)
			{
				return true;
			}
			// Only the missing permissions are asked for, under request code 2.
			Android.Support.V4.App.ActivityCompat.RequestPermissions(activity, missing, 2);
			return false;
		}
		#endregion

		#region 圖片
		/// <summary>
		/// The bitmap scaled to exactly w x h.
		/// </summary>
		public static Bitmap ZoomImage(Bitmap bitmap, int w, int h)
		{
			return Bitmap.CreateScaledBitmap(bitmap, w, h, true);
		}

		/// <summary>
		/// The picture file scaled to fit inside w x h (see ScaleBitmap(Bitmap, int, int)).
		/// </summary>
		public static Bitmap ScaleBitmap(string path, int w, int h)
		{
			// Both bounds are the larger side, so the sampled picture is large enough whichever
			// way it turns. For example, 1280 x 720 decodes with 1280 x 1280.
			return ScaleBitmap(ReadBitmapAutoSize(path, Math.Max(w, h), Math.Max(w, h)), w, h);
		}

		/// <summary>
		/// The bitmap scaled to fit inside w x h, keeping its proportions; the box turns with the picture
		/// (a portrait photo in 1280X720 becomes at most 720 x 1280). Never enlarged.
		/// </summary>
		public static Bitmap ScaleBitmap(Bitmap bitmap, int w, int h)
		{
			if (bitmap == null)
			{
				return null;
			}
			// A square picture counts as landscape here.
			if ((bitmap.Height > bitmap.Width) != (h > w))
			{
				var t = w; w = h; h = t;
			}
			// For example, a 4000 x 3000 picture in 1280 x 720 gives scale min(0.32, 0.24) = 0.24,
			// so the result is 960 x 720.
			float scale = Math.Min((float)w / bitmap.Width, (float)h / bitmap.Height);
			if (scale >= 1)
			{
				return bitmap;
			}
			// Max(1, …) keeps very thin pictures at least one pixel wide and high.
			return Bitmap.CreateScaledBitmap(bitmap, Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale)), true);
		}

		/// <summary>
		/// Decodes the picture file halved as often as it stays at least maxW x maxH, to save memory.
		/// </summary>
		public static Bitmap ReadBitmapAutoSize(string path, int maxW, int maxH)
		{
			var bounds = new BitmapFactory.Options { InJustDecodeBounds = true };
			BitmapFactory.DecodeFile(path, bounds);
			int sample = 1;
			// For example, 4000 x 3000 with maxW and maxH both 1280 gives 2000 x 1500 at sample 2.
			// The loop stops there, because 1000 would be below 1280. An unreadable file reports 0
			// x 0 and keeps sample 1.
			while (bounds.OutWidth / (sample * 2) >= maxW && bounds.OutHeight / (sample * 2) >= maxH)
			{
				sample *= 2;
			}
			return BitmapFactory.DecodeFile(path, new BitmapFactory.Options { InSampleSize = sample });
		}

		/// <summary>
		/// Downloads and decodes a picture; null when it fails.
		/// </summary>
		public static Bitmap GetImageBitmapFromUrl(string url)
		{
			try
			{
				using (var client = new System.Net.Http.HttpClient())
				{
					// Result blocks the calling thread until the download ends. Its errors come
					// wrapped in an AggregateException and are caught below.
					var bytes = client.GetByteArrayAsync(url).Result;
					return bytes.Length == 0 ? null : BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				return null;
			}
		}
		#endregion

		#region 加解密
		/// <summary>
		/// AES-256-CBC, PKCS7; the key is the SHA-256 of the key text; Base64 of a random IV and the cipher bytes.
		/// </summary>
		public static string Encrypt(string text, string key)
		{
			if (text == null)
			{
				return null;
			}
			using (var aes = System.Security.Cryptography.Aes.Create())
			{
				// The SHA-256 of the key text is always 32 bytes, which selects AES-256. A null
				// key is treated as empty.
				aes.Key = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(key ?? string.Empty));
				// A fresh IV on every call makes the same text encrypt differently each time.
				aes.GenerateIV();
				var cipher = aes.EncryptCbc(System.Text.Encoding.UTF8.GetBytes(text), aes.IV, System.Security.Cryptography.PaddingMode.PKCS7);
				// The layout is the 16-byte IV, then the cipher. For example, 5 bytes of text pad
				// to one 16-byte block, giving 32 bytes and 44 Base64 characters.
				var data = new byte[aes.IV.Length + cipher.Length];
				aes.IV.CopyTo(data, 0);
				cipher.CopyTo(data, aes.IV.Length);
				return Convert.ToBase64String(data);
			}
		}

		/// <summary>
		/// Reverses Encrypt; throws when the text was not encrypted with this key.
		/// </summary>
		public static string Decrypt(string text, string key)
		{
			// Null or empty text is returned unchanged.
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			var data = Convert.FromBase64String(text);
			using (var aes = System.Security.Cryptography.Aes.Create())
			{
				aes.Key = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(key ?? string.Empty));
				// The first 16 bytes are the IV that Encrypt wrote.
				var plain = aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16), System.Security.Cryptography.PaddingMode.PKCS7);
				return System.Text.Encoding.UTF8.GetString(plain);
			}
		}

		/// <summary>
		/// The user's token for page addresses (ud=, Cipher=): user, company and time, encrypted with the
		/// key of HttpRequest; URL-encoded when urlEncode.
		/// </summary>
		public static string Token(bool urlEncode)
		{
			var datas = new Dictionary<string, string>
			{
				{ "NO_USER", UD == null ? null : UD.NO_USER },
				{ "NO_COMP", UD == null ? null : UD.NO_COMP },
				{ "Time", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") },
			};
			var token = Encrypt(JsonConvert.SerializeObject(datas), "<encryption-key>");
			// Base64 can contain '+', '/' and '=', which would change meaning in a query string.
			return urlEncode ? System.Web.HttpUtility.UrlEncode(token) : token;
		}
		#endregion

		#region 其他
		/// <summary>
		/// Reports an error to the server (HttpRequest.WriteError); never throws.
		/// </summary>
		public static void WriteError(string msg)
		{
			try
			{
				HttpRequest.WriteError(msg);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Device facts sent with Login2 and Log ("other"), as JSON.
		/// </summary>
		public static string SimInfo(Context context)
		{
			var info = new Dictionary<string, string>();
			info["Manufacturer"] = Build.Manufacturer;
			info["Sdk"] = ((int)Build.VERSION.SdkInt).ToString();
			info["DeviceId"] = Helper.GetDeviceId();
			info["Mac"] = Helper.GetMacAddress();
			try
			{
				// If the version cannot be read, the JSON simply has no "Version".
				info["Version"] = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
			return JsonConvert.SerializeObject(info);
		}

		/// <summary>
		/// Asks the server whether a newer version is out: SP_AppCommonDatas 'IntervalCheck' gets the
		/// package name and version, and a reply row of type 2 with a url is the package to install; it is
		/// downloaded and opened. Offline, no row or no url: nothing happens.
		/// </summary>
		public static void AutoUpdate(Activity activity)
		{
			if (!IsOnline || OffLine.Check)
			{
				return;
			}
			// The handler belongs to the calling thread, so the download is started back on it.
			var handler = new Handler();
			ThreadPool(() =>
			{
				var dic = DBCommon.IntervalCheck(activity);
				if (dic == null || !dic.ContainsKey("type") || dic["type"] != "2" || !dic.ContainsKey("url") || string.IsNullOrWhiteSpace(dic["url"]))
				{
					return;
				}
				handler.Post(() =>
				{
					DownLoad.DownFile(activity, dic["url"], path =>
					{
						var intent = FileUploadActivity.OpenFile(activity, path);
						if (intent != null)
						{
							activity.StartActivity(intent);
						}
					});
				});
			});
		}
		#endregion
	}

	/// <summary>
	/// Common.Events: actions kept by EventType and run by Execute (the edit screens' pause and resume).
	/// </summary>
	public class EventRegistry
	{
		/// <summary>
		/// Access is guarded by locking this dictionary.
		/// </summary>
		private readonly Dictionary<EventType, List<Action>> _Events = new Dictionary<EventType, List<Action>>();

		public void Add(EventType type, Action action)
		{
			lock (_Events)
			{
				if (!_Events.ContainsKey(type))
				{
					_Events.Add(type, new List<Action>());
				}
				_Events[type].Add(action);
			}
		}

		public void Remove(EventType type, Action action)
		{
			lock (_Events)
			{
				if (_Events.ContainsKey(type))
				{
					// List.Remove takes out only the first matching entry. An action added twice
					// stays once.
					_Events[type].Remove(action);
				}
			}
		}

		/// <summary>
		/// Runs the actions of the type in the order added; an action may remove itself.
		/// </summary>
		public void Execute(EventType type)
		{
			Action[] actions;
			lock (_Events)
			{
				if (!_Events.ContainsKey(type))
				{
					return;
				}
				// The actions are copied under the lock and run outside it. An action can then add
				// or remove actions without changing the list being run or waiting on the lock.
				actions = _Events[type].ToArray();
			}
			foreach (var action in actions)
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					// A failing action is logged, and the remaining ones still run.
					Console.WriteLine(ex.ToString());
				}
			}
		}
	}
}
