/*
 * Holds one form field's configuration, built from a settings row, and works out the field's
 * default value and its links to other fields. The row constructor turns text columns into enums,
 * flags and numbers. DefaultValue is computed again on every read by DefaultType and may call
 * HttpRequest, DBHelper, OffLine or Common.UD. ChangeByDatas pushes a change in this field to the
 * fields named in ChangeBy, resetting their controls through GetDefaultValue. Parent must be set
 * before DefaultValue, ChangeByDatas or GetDefaultValue are used.
 */
using System;
using System.Collections.Generic;

using Android.Util;
using Android.Views;
using Android.Content;

using Java.Util;

using Newtonsoft.Json;

namespace TalreVio
{
	public class FieldSettings
	{
		public Control.iControl Control;
		public ViewGroup FrameView;
		public ProgramSettings Parent;
		public string Field, Name, PageID;
		public ControlType ControlType;
		public string ValueField;
		public string DisplayField;
		public string TableName;
		public QueryType QueryType;
		public DataOrderBy OrderBy;
		public string ChangeBy;

		public string LeftJoin;
		public Dictionary<string, object> Command;
		
		public bool IsShowGrid, IsVirtualField;
		private bool _IsKey;
		public bool IsAllowBlank;

		public int Height, ColSpan;
		public bool IsReadOnlyNew, IsReadOnlyEdit;
		public bool IsForeignKey, IsMapValue, IsShowTag;
		public string MapField;
		public string Mode, Format;
		public MobileEvent Event;
		public List<Dictionary<string, string>> Datas;
		public Dictionary<string, FieldSettings> ChangeByForm = new Dictionary<string, FieldSettings>();
		public bool Visible = true;
		/// <summary>
		/// Setting true also forces IsAllowBlank to false, and setting false does not restore it.
		/// The row constructor sets IsAllowBlank before IsKey, so a key field always ends up not
		/// allowing blanks, whatever the row says.
		/// </summary>
		public bool IsKey
		{
			set
			{
				_IsKey = value;
				if (_IsKey)
				{
					IsAllowBlank = false;
				}
			}
			get
			{
				return _IsKey;
			}
		}
		public Control.ControlVerify Verify = new Control.ControlVerify();

		private string[] _Color = new string[] { };
		public string[] Color
		{
			set { _Color = value; }
			get { return _Color; }
		}

		/// <summary>
		/// if ValueField,DisplayField,TableName exist, return _SqlScript
		/// </summary>
		private string _SqlScript;
		/// <summary>
		/// When nothing has been set (null or empty) and all three source names are non-blank,
		/// builds and caches a query. For example, ValueField "ID", DisplayField "Name" and
		/// TableName "T" give "SELECT ID,Name FROM T". Once cached, later changes to those three
		/// fields are not reflected.
		/// </summary>
		public string SqlScript
		{
			set { _SqlScript = value; }
			get
			{
				if (string.IsNullOrEmpty(_SqlScript) && !string.IsNullOrWhiteSpace(ValueField) && !string.IsNullOrWhiteSpace(DisplayField) && !string.IsNullOrWhiteSpace(TableName))
				{
					_SqlScript = string.Format("SELECT {0},{1} FROM {2}", ValueField, DisplayField, TableName);
				}
				return _SqlScript;
			}
		}

		public DefaultType DefaultType;
		public string OriginalDefaultValue;
		/// <summary>
		/// Nothing is cached, so each read of an AutoID, Sql or Session default can make a new
		/// server or database call.
		/// </summary>
		public string DefaultValue
		{
			get
			{
				switch (DefaultType)
				{
					case DefaultType.AutoID:
						// The table is Parent.TableName on the "Head" page and
						// Parent.BodyTableName otherwise. The parameters are OriginalDefaultValue,
						// with its placeholders filled, split on commas.
						return HttpRequest.GetAutoID(Field, this.PageID == "Head" ? Parent.TableName : Parent.BodyTableName, ProgramSettings.FormatFieldSign(OriginalDefaultValue ?? string.Empty).Split(','));
					case DefaultType.AutoID2:
						var paras = ProgramSettings.FormatFieldSign(OriginalDefaultValue ?? string.Empty).Split(',');
						// The second parameter names a head field. An ID is fetched only when that
						// field defaults to ToDay; otherwise the result is empty. Fewer than two
						// parameters, or an unknown field name, throws here.
						if (Parent.HeadFields[paras[1]].DefaultType != DefaultType.ToDay)
						{
							return string.Empty;
						}
						return HttpRequest.GetAutoID(Field, this.PageID == "Head" ? Parent.TableName : Parent.BodyTableName, paras);
					case DefaultType.Sql:
						if (OffLine.Check)
						{
							return OffLine.GetDefaultValue(this);
						}
						return DBHelper.ExecuteScalar(ProgramSettings.FormatFieldSign(OriginalDefaultValue));

					case DefaultType.Session:
						try
						{
							// "IP" asks the server. Any other value is a key into the user's data,
							// and an empty value means the field's own name is used. Any failure,
							// such as a null Common.UD or a missing key, is logged and gives an
							// empty string.
							if (OriginalDefaultValue == "IP")
							{
								return HttpRequest.Request(HttpRequestMode.Info, new[] { "type", "IP" });
							}
							else
							{
								return Common.UD.Datas[string.IsNullOrEmpty(OriginalDefaultValue) ? Field : OriginalDefaultValue] ?? string.Empty;
							}
						}
						catch
						{
							Log.Error("FieldSettings Session Error:", "  Field:" + Field + "  OriginalDefaultValue:" + OriginalDefaultValue + "  Common.UD:" + (Common.UD == null).ToString());
							return string.Empty;
						}
					case DefaultType.ToDay:
						// These date defaults take HttpRequest.Now, while Formula below uses
						// DateTime.Now.
						return HttpRequest.Now.ToString("yyyy/MM/dd");
					case DefaultType.YearMonth:
						return HttpRequest.Now.ToString("yyyy/MM");
					case DefaultType.ThisDateString:
						return HttpRequest.Now.ToString("yyyy/MM/dd HH:mm");
					case DefaultType.ThisTime:
						return HttpRequest.Now.ToString("HH:mm:ss");
					case DefaultType.Formula:
						string result = null;
						var value = OriginalDefaultValue ?? string.Empty;
						string change_day = null;
						// The value has the form "code,offset". For "e,-1d": the first of this
						// month, plus one month, minus one day gives the month's last day, and the
						// offset then moves it back one more day. Any other code is used as a
						// DateTime.Now format string, and the offset is ignored.
						if (value.IndexOf(",") != -1)
						{
							var _value = value.Split(',');
							value = _value[0];
							change_day = _value[1];
						}
						if (ControlType == ControlType.DateField)
						{
							DateTime result_date;
							switch (value)
							{
								case "t":
									result_date = DateTime.Now;
									break;
								case "b":
									result_date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
									break;
								case "e":
									result_date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
									result_date = result_date.AddMonths(1);
									result_date = result_date.AddDays(-1);
									break;
								default:
									DateTime now = DateTime.Now;
									return now.ToString(value);
							}
							// The offset counts only when it ends in "d". The text before the "d"
							// is parsed as a number, and non-numeric text throws.
							if (change_day != null && change_day.EndsWith("d"))  //1Days days
							{
								result_date = result_date.AddDays(Convert.ToDouble(change_day.Remove(change_day.Length - 1)));
							}
							result = result_date.ToString("yyyy/MM/dd");
						}
						// For any control other than a date field, the result is null.
						return result;
					case DefaultType.ProID:
						return Parent.ProID;
					case DefaultType.True:
						return "Y";
					case DefaultType.Guid:
						return System.Guid.NewGuid().ToString();
					default:
						return OriginalDefaultValue ?? string.Empty;
				}
			}
		}

		public FieldSettings()
		{
		}

		/// <summary>
		/// 初始欄位設定
		/// </summary>
		/// <param name="row">Row.</param>
		public FieldSettings(Dictionary<string, string> row)
		{
			// Every column read here must exist in the row, because the Dictionary indexer throws
			// on a missing key. Enum.Parse also throws on a name it does not know.
			Field = row["Field"];
			Name = row["Name"];
			PageID = row["PageID"];
			Format = row["Format"];

			if (!string.IsNullOrWhiteSpace(row["ControlType"]))
			{
				ControlType = (ControlType)Enum.Parse(typeof(ControlType), row["ControlType"]);
			}
			if (!string.IsNullOrWhiteSpace(row["QueryType"]))
			{
				QueryType = (QueryType)Enum.Parse(typeof(QueryType), row["QueryType"]);
			}
			if (!string.IsNullOrWhiteSpace(row["OrderBy"]))
			{
				OrderBy = (DataOrderBy)Enum.Parse(typeof(DataOrderBy), row["OrderBy"]);
			}
			if (!string.IsNullOrWhiteSpace(row["FnType"]))
			{
				Event = (MobileEvent)Enum.Parse(typeof(MobileEvent), row["FnType"]);
			}
			if (!string.IsNullOrWhiteSpace(row["DefaultType"]))
			{
				DefaultType = (DefaultType)Enum.Parse(typeof(DefaultType), row["DefaultType"]);
			}
			Mode = row["Mode"];
			ValueField = row["ValueField"];
			DisplayField = row["DisplayField"];
			TableName = row["TableName"];
			SqlScript = row["SqlScript"];
			// These flags are true only for "1". Visible and IsAllowBlank are true unless the
			// value is exactly "0", so a null or empty value keeps the field visible and blanks
			// allowed.
			IsShowGrid = row["IsShowGrid"] == "1";
			IsVirtualField = row["IsVirtualField"] == "1";
			Visible = row["Visible"] != "0";
			IsAllowBlank = row["IsAllowBlank"] != "0";
			OriginalDefaultValue = row["DefaultValue"];
			ChangeBy = row["ChangeBy"];
			IsKey = row["IsKey"] == "1";
			IsShowTag = row["IsShowTag"] == "1";

			var com = row["Command"] ?? string.Empty;
			// Text of two characters or fewer, such as "{}" or an empty value, is skipped and
			// leaves Command null.
			if (com.Length > 2)
			{
				Command = JsonConvert.DeserializeObject<Dictionary<string, object>>(com);
			}

			LeftJoin = row["LeftJoin"];

			int i;
			// Height falls back to 0 when the text does not parse, and ColSpan falls back to 1.
			Int32.TryParse(row["Height"], out i);
			Height = i;

			ColSpan = Int32.TryParse(row["ColSpan"], out i) ? i : 1;


			// "1,2" marks the field read-only both for new records and for edits. Other tokens are
			// ignored.
			foreach (var Per in (row["IsReadOnly"] ?? string.Empty).Split(','))
			{
				switch (Per)
				{
					case "1":
						IsReadOnlyNew = true;
						break;
					case "2":
						IsReadOnlyEdit = true;
						break;
				}
			}

			// An empty value gives an array holding one empty string, not an empty array.
			Color = (row["Color"] ?? string.Empty).Split(',');
			Verify = new Control.ControlVerify() { VerifyType = row["VerifyType"], Parent = this };
		}

		/// <summary>
		/// 複製基本欄位屬性，進行關係連動附加
		/// </summary>
		/// <returns>The clone.</returns>
		public FieldSettings Clone()
		{
			// Only the listed attributes are copied. Parent, Control, ChangeBy, IsKey and the
			// other flags keep their defaults, so Parent must be set before the clone's
			// DefaultValue is read.
			return new FieldSettings()
			{
				Field = Field,
				Name = Name,
				PageID = PageID,
				ControlType = ControlType,
				QueryType = QueryType,
				ValueField = ValueField,
				DisplayField = DisplayField,
				TableName = TableName,
				SqlScript = SqlScript,
				Visible = Visible,
				DefaultType = DefaultType,
				OriginalDefaultValue = OriginalDefaultValue,
				Format = Format
			};
		}

		/// <summary>
		/// 關係連動
		/// </summary>
		public void ChangeByDatas()
		{
			try
			{
				// Nothing happens while Parent is loading a record, so loaded values do not reset
				// the fields that depend on this one.
				if (string.IsNullOrWhiteSpace(ChangeBy) || Parent.LoadDataing)
				{
					return;
				}

				// Names in ChangeBy that are not on this page are skipped. Each dependent field
				// records this field in its ChangeByForm, refreshes its control, and then takes a
				// fresh default. An exception is only logged, and it also stops the remaining
				// dependents from being updated.
				var optionFields = Parent.Fields[PageID];
				foreach (var ch in ChangeBy.Split(','))
				{
					if (optionFields.ContainsKey(ch))
					{
						var chField = optionFields[ch];
						chField.ChangeByForm[this.Field] = this;
						var chCon = chField.Control;
						chCon.ChangeBy();
						chCon.Value = chField.GetDefaultValue();
						if (chCon is Control.iSelector)
						{
							(chCon as Control.iSelector).SetText();
						}
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}
		}

		public string GetDefaultValue()
		{
			// When online, a Sql default is filled with the form's current values from
			// Parent.GetFormDatas, so it can depend on what was just entered. In every other case
			// the result is the same as DefaultValue.
			if (DefaultType == DefaultType.Sql && !OffLine.Check)
			{
				return DBHelper.ExecuteScalar(ProgramSettings.FormatFieldSign(OriginalDefaultValue, Parent.GetFormDatas()));
			}
			else
			{
				return DefaultValue;
			}
		}
	}
}
