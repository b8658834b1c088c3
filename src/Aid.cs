/*
 * Static helpers for three separate UI tasks: wrapping an input view in a labelled form row,
 * running a password-change dialog against the USERS table, and putting an unread count on the
 * launcher icon. ChangePassword builds its dialog rows with BuildField. Every value quoted into
 * SQL here first goes through SqlText. BadgeNumber finds the count, reading it from the database
 * when none is given, and hands it to one device-specific sender chosen by manufacturer. Two of
 * those senders name the launcher activity that GetLauncherClassName finds.
 */
using System;

using Android.Content;
using Android.Media;
using Android.Views;
using Android.Widget;

namespace TalreVio
{
	public class Aid
	{
		public Aid()
		{
		}

		/// <summary>
		/// Returns a horizontal row holding a label and then v. The label's width is fixed at 80,
		/// converted by Common.Dip2px. A view with no layout parameters is stretched to full width;
		/// an existing LayoutParameters object is kept as given. Only EditText and Button get
		/// FontSize2, and only EditText gets the iosedittext background.
		/// </summary>
		public static View BuildField(Context context, string label, View v)
		{
			const int LabelWidth = 80;
			LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			param.SetMargins(0, 10, 0, 0);
			var layout = new LinearLayout(context)
			{
				Orientation = Orientation.Horizontal,
				LayoutParameters = param
			};
			var tv = new TextView(context)
			{
				TextSize = Settings.FontSize1,
				Text = label,
				Gravity = GravityFlags.CenterVertical,
				LayoutParameters = new global::Android.Widget.LinearLayout.LayoutParams(Common.Dip2px(context, LabelWidth), global::Android.Views.ViewGroup.LayoutParams.MatchParent)
			};
			tv.SetTextColor(Android.Graphics.Color.Black);
			tv.SetPadding(0, 0, 0, 5);
			layout.AddView(tv);
			if (v is EditText)
			{
				v.SetBackgroundResource(Resource.Drawable.iosedittext);
			}
			if (v.LayoutParameters == null)
			{
				v.LayoutParameters = new global::Android.Widget.LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			}
			if (v is EditText)
			{
				(v as EditText).TextSize = Settings.FontSize2;
			}
			else if (v is Button)
			{
				(v as Button).TextSize = Settings.FontSize2;
			}
			layout.AddView(v);
			return layout;
		}

		public static void ChangePassword(Context c)
		{

			var dialog = new Control.iDialog(c, Resource.Layout.MyDialog);
			var layout = dialog.FindViewById<LinearLayout>(Resource.Id.iDialog_l1);
			EditText cur = new EditText(c), np = new EditText(c), rp = new EditText(c);
			cur.InputType = np.InputType = rp.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
			layout.AddView(Aid.BuildField(c, c.GetString(Resource.String.ChangePassword_) + ":", cur));
			layout.AddView(Aid.BuildField(c, c.GetString(Resource.String.New_Password) + ":", np));
			layout.AddView(Aid.BuildField(c, c.GetString(Resource.String.New_Password2) + ":", rp));

			dialog.FindViewById<Button>(Resource.Id.iDialog_b1).Click += (s, e) =>
			{
				try
				{
					// Reads the current user's stored password and decrypts it with the same key
					// used to encrypt the new one below, so the plain text can be compared with
					// what was typed. Any exception in this block ends in the catch below.
					string pwd = Common.Decrypt(
						DBHelper.GetDataList("SELECT PassWord FROM USERS WHERE USERID='{0}'", SqlText(Common.UD.NO_USER))[0]["PassWord"], "ENCRYPTION_KEY_PLACEHOLDER");
					// A wrong current password clears that field and puts focus back on it, and
					// the dialog stays open for another try.
					if (pwd != cur.Text)
					{
						MessageBox.Show(c, string.Empty, c.GetString(Resource.String.Password_Error));
						cur.Text = string.Empty;
						cur.RequestFocus();
						cur.RequestFocusFromTouch();
						return;
					}
					if (np.Text != rp.Text)
					{
						MessageBox.Show(c, string.Empty, c.GetString(Resource.String.Password_Error2));
						return;
					}
					// Stores the new password encrypted, then copies the plain text into Common.UD
					// and saves it, so the in-memory user record matches the database.
					DBHelper.ExecuteSql("UPDATE USERS SET PassWord='{1}' WHERE USERID='{0}'", SqlText(Common.UD.NO_USER), SqlText(Common.Encrypt(np.Text, "ENCRYPTION_KEY_PLACEHOLDER")));
					Common.UD.Password = np.Text;
					Common.UD.Save();

					// The dialog closes only once the user dismisses the success message.
					MessageBox.Show(c, string.Empty, c.GetString(Resource.String.Password_Success), (s2, e2) =>
					{
						dialog.Cancel();
                        dialog.Dispose();
					});
				}
				catch (Exception ex)
				{
					Android.Util.Log.Error("ChangePassword:", ex.ToString());
					MessageBox.Show(c, string.Empty, c.GetString(Resource.String.Password_Fail), (s2, e2) =>
					{
						dialog.Cancel();
					});
				}
			};

			dialog.Show();

		}

		/// <summary>
		/// Sets the launcher badge to number. When number is null it uses the Badge value stored
		/// for the current user and company, and a blank result counts as 0. A device whose
		/// lower-cased manufacturer matches none of the three tests gets no badge. Any exception is
		/// only written to the console.
		/// </summary>
		public static void BadgeNumber(Context context, int? number = null)
		{
			try
			{
				if (!number.HasValue) //取资料库最新的
				{
					var s = DBHelper.ExecuteScalar("SELECT ISNULL(Badge,0) as Badge FROM SY0_USERD3 WHERE NO_COMP='{0}' AND NO_USER='{1}'", new object[] {
						SqlText(Common.UD.NO_COMP),
						SqlText(Common.UD.NO_USER)
					});
					number = string.IsNullOrWhiteSpace(s) ? 0 : Convert.ToInt32(s);

				}
				if (Android.OS.Build.Manufacturer.ToLower() == "xiaomi")
				{
					Aid.SendToXiaoMi(context, number.Value);
				}
				else if (Android.OS.Build.Manufacturer.ToLower() == "samsung")
				{
					Aid.SendToSamsumg(context, number.Value);
				}
				else if (Android.OS.Build.Manufacturer.ToLower().Contains("sony"))
				{
					Aid.SendToSony(context, number.Value);
				}
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.ToString());
			}
		}


		#region 小米
		/// <summary>
		/// Posts an auto-cancelling notification whose title and ticker carry the count. Before
		/// posting, it uses reflection to attach a platform-specific extra object whose
		/// messageCount field holds the count as text. If any step in the try throws, for instance
		/// when the extra class does not exist, the catch sends the older broadcast instead.
		/// isSuccess then keeps the notification from being posted, so only one of the two paths
		/// takes effect.
		/// </summary>
		private static void SendToXiaoMi(Context context, int number)
		{
			var nm = (global::Android.App.NotificationManager)context.GetSystemService(Context.NotificationService);
			Android.App.Notification n = null;
			bool isSuccess = true;
			try
			{
				var builder = new global::Android.Support.V4.App.NotificationCompat.Builder(context);
				builder.SetContentTitle("您有" + number.ToString() + "未读消息");
				builder.SetTicker("您有" + number.ToString() + "未读消息");
				builder.SetAutoCancel(true);
				var iid = TalreVio.Resource.Drawable.icon;
				builder.SetSmallIcon(iid);
				n = builder.Build();
				//用反射给notification的字段extraNotification设置值，这个extraNotification对象是MiuiNotification本类的实例
				var miuiNotification = Java.Lang.Class.ForName("android.app.MiuiNotification").NewInstance();
				var field = miuiNotification.Class.GetDeclaredField("messageCount");
				field.Accessible = true;
				field.Set(miuiNotification, number.ToString()); // 设置信息数
				var field2 = n.Class.GetField("extraNotification");
				field2.Accessible = true;
				field2.Set(n, miuiNotification);

			}
			catch
			{
				isSuccess = false;
				//miui 6之前的版本
				Intent localIntent = new Intent("android.intent.action.APPLICATION_MESSAGE_UPDATE");
				localIntent.PutExtra("android.intent.extra.update_application_component_name", context.PackageName + "/" + context.Class.Name);
				localIntent.PutExtra("android.intent.extra.update_application_message_text", number.ToString());
				context.SendBroadcast(localIntent);
			}
			finally
			{
				if (n != null && isSuccess)
				{
					// Because the id is fixed, each call replaces the previous badge notification
					// instead of adding another.
					nm.Notify(101010, n);
				}
			}
		}

		#endregion

		#region Sony

		/**
		 * 索尼添加通知角标
		 * @param context
		 * @param number
		 */
		private static void SendToSony(Context context, int number)
		{
			// A count of 0 sends SHOW_MESSAGE as false, so the launcher hides the badge instead of
			// showing 0.
			var showMessage = true;
			if (number == 0)
			{
				showMessage = false;
			}

			Intent localIntent = new Intent();
			localIntent.SetAction("com.sonyericsson.home.action.UPDATE_BADGE");
			localIntent.PutExtra("com.sonyericsson.home.intent.extra.badge.SHOW_MESSAGE", showMessage);//是否显示
			localIntent.PutExtra("com.sonyericsson.home.intent.extra.badge.ACTIVITY_NAME", GetLauncherClassName(context));//启动页
			localIntent.PutExtra("com.sonyericsson.home.intent.extra.badge.MESSAGE", number.ToString());//数字
			localIntent.PutExtra("com.sonyericsson.home.intent.extra.badge.PACKAGE_NAME", context.PackageName);//包名

			context.SendBroadcast(localIntent);
		}

		#endregion

		#region Samsung

		/**
		 * 三星
		 * @param context
		 * @param number
		 */
		private static void SendToSamsumg(Context context, int number)
		{
			// The broadcast needs the launcher activity's class, so nothing is sent when no name
			// comes back.
			string launcherClassName = GetLauncherClassName(context);
			if (launcherClassName == null)
			{
				return;
			}

			Intent localIntent = new Intent("android.intent.action.BADGE_COUNT_UPDATE");
			localIntent.PutExtra("badge_count", number);//数字
			localIntent.PutExtra("badge_count_package_name", context.PackageName);//包名
			localIntent.PutExtra("badge_count_class_name", launcherClassName);//启动页

			context.SendBroadcast(localIntent);
		}

		#endregion

		#region Util
		/// <summary>
		/// Resolves the activity in this package that handles MAIN with the LAUNCHER category and
		/// returns its class name. It first tries default-category matches only, then retries with
		/// no flags if that finds nothing.
		/// </summary>
		private static string GetLauncherClassName(Context context)
		{
			var packageManager = context.PackageManager;

			Intent intent = new Intent(Intent.ActionMain);
			intent.SetPackage(context.PackageName);
			intent.AddCategory(Intent.CategoryLauncher);
			var resolveInfo = packageManager.ResolveActivity(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);

			if (resolveInfo == null)
			{
				resolveInfo = packageManager.ResolveActivity(intent, 0);
			}

			return resolveInfo.ActivityInfo.Name;
		}

		/// <summary>
		/// Doubles every single quote so the value can sit inside a '...' literal in the formatted
		/// SQL: ab'c becomes ab''c.
		/// </summary>
		private static string SqlText(object value)
		{
			var text = Convert.ToString(value);
			return text == null ? null : text.Replace("'", "''");
		}
		#endregion
	}
}
