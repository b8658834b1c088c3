/*
 * Static helpers for alerts, confirmations, error logging, a progress dialog, item pickers and
 * toasts. One progress dialog is held in a static field shared by all screens: OpenProgress closes
 * any earlier one first, and CloseProgress does nothing when none is open. ShowError only logs and
 * writes to a file; it shows nothing on screen.
 */
using System;
using Android;
using System.IO;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Database;
using Android.Media;
using Android.Graphics;
using Android.Locations;
using Android.Database.Sqlite;
using Android.Content.PM;

using Java.Net;
using Java.Util;


namespace TalreVio
{
	public class MessageBox
	{
		private static ProgressDialog _ProgressDialog;

		static AlertDialog.Builder CreateDialog(Context ctx, string title, string message)
		{
			return new AlertDialog.Builder(ctx)
				.SetTitle(title)
					.SetMessage(message);
		}

		public static AlertDialog Show(string message, EventHandler<DialogClickEventArgs> handler = null)
		{
			// Uses Common.CurrentActivity, so when no screen is registered the message only goes
			// to the console.
			return Show(Common.CurrentActivity, string.Empty, message, handler);
		}

		public static AlertDialog Show(Context ctx, int? titleid, int msgid, EventHandler<DialogClickEventArgs> handler = null)
		{
			// A null titleid gives an empty title.
			return Show(ctx, titleid == null ? string.Empty : ctx.GetString(titleid.Value), ctx.GetString(msgid), handler);
		}

		public static AlertDialog Show(Context ctx, string title, string message, EventHandler<DialogClickEventArgs> handler = null)
		{
			if (ctx != null)
			{
				return CreateDialog(ctx, title, message)
					.SetPositiveButton(Resource.String.ok, handler)
						.Show();
			}
			else
			{
				Console.WriteLine("MessageBox Error:" + message);
				return null;
			}
		}

		public static AlertDialog Confirm(Context ctx, string title, string message,
			EventHandler<DialogClickEventArgs> okHandler, EventHandler<DialogClickEventArgs> cancelHandler = null)
		{
			// Unlike Show, this has no null-context check.
			return CreateDialog(ctx, title, message)
				.SetPositiveButton(Resource.String.ok, okHandler)
					.SetNegativeButton(Resource.String.cancel, cancelHandler)
					.Show();
		}

		public static void ShowError(Context context, Exception ex, string title = "Error:", string msg = null)
		{
			try
			{
				// The caller's msg is put before the exception text. The entry is appended to
				// error.txt with a time stamp and a blank line after it; if writing fails, the
				// exception is printed to the console instead.
				msg = (msg??string.Empty) + ex.ToString();
				Log.Error(title, msg);
				StreamWriter file = new StreamWriter(Settings.FilePath(context, null, "error.txt"), true);
				file.Write(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss  :") + msg);
				file.WriteLine();
				file.WriteLine();
				file.Close();
			}
			catch
			{
				Console.WriteLine(ex.ToString());
			}
		}

		public static void OpenProgress(Context ctx, string title = null, string message = null)
		{
			// One progress dialog at a time: one still open would otherwise be lost and never closed.
			CloseProgress();
			if (title == null)
			{
				title = string.Empty;
			}
			if (message == null)
			{
				message = ctx.GetString(Resource.String.loading);
			}
			// The final true makes the dialog indeterminate, with no progress amount shown.
			_ProgressDialog = ProgressDialog.Show(ctx, new Java.Lang.String(title), new Java.Lang.String(message), true);
		}

		public static void CloseProgress()
		{
			if (_ProgressDialog == null)
			{
				return;
			}
			_ProgressDialog.Dismiss();
			_ProgressDialog.Dispose();
			// Clearing the field lets the next CloseProgress return early instead of dismissing a
			// disposed dialog.
			_ProgressDialog = null;
		}

		public static void ShowSelector(Context ctx, string title, string[] items, EventHandler<DialogClickEventArgs> handler)
		{
			var dialog = new AlertDialog.Builder(ctx);
			dialog.SetTitle(title)
				.SetItems(items, handler);
			dialog.Show();
		}


		public static void Toast(Context context, int msgid, ToastLength tl = ToastLength.Short)
		{
			Toast(context, context.GetString(msgid), tl);
		}

		public static void Toast(Context context, string message, ToastLength tl = ToastLength.Short)
		{
			if (context == null)
			{
				return;
			}
			// A null context is silently ignored. The toast uses its own view: blue text at size
			// 30, shown 120 pixels above the bottom.
			var toast = new Toast(context);
			toast.SetGravity(GravityFlags.Bottom, 0, 120);
			toast.Duration = tl;
			var textView = new TextView(context) { Text = message, TextSize = 30 };
			textView.SetTextColor(Color.Blue);
			toast.View = textView;
			toast.Show();
		}
	}
}
