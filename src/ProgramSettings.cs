/*
 * Holds the settings and live form state of one program identified by ProID. It loads field, page
 * and program definitions either from the offline store or from the Mobile_* tables, builds
 * Android label-and-control rows for a page, and moves values between those controls and per-page
 * dictionaries. It then saves or deletes the record through OffLine or HttpRequest. Almost all
 * state is keyed by the current PageID (Datas, TempDatas, Status, SaveActions, Lists), so changing
 * PageID changes what Data, State and the form methods act on. BuildForm must create each field's
 * Control before SetValues, GetFormDatas, SaveDatas or DeleteDatas touch it.
 */
namespace TalreVio {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using Newtonsoft.Json;
    using TalreVio.Control;
    using Android.Graphics;
    public class ProgramSettings
    {
        /// <summary>
        /// TableName is the table ChangeAutoID numbers for the Head page; BodyTableName serves
        /// every other page and the detail delete after a Head delete.
        /// </summary>
        public string ProID, ProName, TableName, BodyTableName,Path;
        public ProType ProType;
        /// <summary>
        /// Selects the page that Data, TempData, State, SaveAction and the form methods work on;
        /// PageSetting also treats a null PageID as "Head".
        /// </summary>
        public string PageID="Head";
		/// <summary>
		/// LoadDataing is raised while SetValues writes control values and lowered before
		/// SetFieldPermission runs; IsSingleRow is true only when the stored flag is exactly "1".
		/// </summary>
		public bool LoadDataing, IsSingleRow;
		/**
		 *data_store={ proid:{pageid:{field:value,...},...},...}
		 * */
		public Dictionary<string, Dictionary<string, string>>/** proid,by pageid */ Datas;
		/// <summary>
		/// Values handed in for a page; while present, SetValues fills the form from them instead
		/// of from Datas and then clears them.
		/// </summary>
		public Dictionary<string, Dictionary<string, string>>/** proid,by pageid */ TempDatas;
		/// <summary>
		/// Missing pages read back as default(DataState) through State.
		/// </summary>
		public Dictionary<string, DataState> Status = new Dictionary<string, DataState>();
		private Dictionary<string, ListControl> _Lists = new Dictionary<string, ListControl>();
		/// <summary>
		/// Returns null when nothing is stored for the current page.
		/// </summary>
		public Dictionary<string, string> Data { get { if (Datas == null || !Datas.ContainsKey(PageID)) return null; return Datas[PageID]; }
			// Storing a record first sets TempData to null, which leaves a null entry for the
			// page, so the next SetValues reads this record rather than older handed-in values;
			// any earlier record of the page is replaced.
			set { TempData = null; if (Datas == null) Datas = new Dictionary<string, Dictionary<string, string>>(); if (Datas.ContainsKey(PageID)) Datas.Remove(PageID); Datas.Add(PageID, value); }
		}
		public Dictionary<string, string> TempData {
			get { 
				// ViewDetail programs never expose handed-in values, so SetValues always takes its
				// Data path for them.
				if (ProType == ProType.ViewDetail) return null;
                if (TempDatas == null || !TempDatas.ContainsKey(PageID)) return null;
                return TempDatas[PageID];
            } 
			set {
				// An empty PageID stores nothing, so there is no entry under an empty key.
				if (string.IsNullOrEmpty(PageID)) return;
				if (TempDatas == null)
					TempDatas = new Dictionary<string, Dictionary<string, string>>();
				if (TempDatas.ContainsKey(PageID))
					TempDatas.Remove(PageID);
				TempDatas.Add(PageID, value);
			}
		}		
		public DataState State {
			// TryGetValue leaves the default DataState when the page has no entry yet.
			get { DataState state; Status.TryGetValue(PageID , out state);  return state ; }
			set { Status[PageID] = value; }
		}
		private Permission _Permission = null;
		public Permission Permission {
			get {
				if (_Permission == null) {
                    // Fetched once on first read; the back reference PS lets the permission object
                    // reach these settings.
                    _Permission = TalreVio.Permission.GetPermission(ProID, ProType);
					_Permission.PS = this;
				}
				return _Permission;
			}
			set {
				_Permission = value;
			}
		}

		/// <summary>
		/// Lists are keyed by page id; saving and deleting call Lists[PageID], so the page's list
		/// must be registered first or the indexer throws.
		/// </summary>
		public Dictionary<string, ListControl> Lists {
			get {
				return _Lists;
			}
		}		
		private Dictionary<string, PageSettings> _PageSettings = null;
		public Dictionary<string, PageSettings> PageSettings {
			get {
				if (_PageSettings == null) {
                    _PageSettings = global::TalreVio.PageSettings.GetPageSettings(this);
				}
				return _PageSettings;
			}
			set { _PageSettings = value; }
		}
		/// <summary>
		/// Throws KeyNotFoundException if the loaded page settings lack the current page.
		/// </summary>
		public PageSettings PageSetting { get { return PageSettings[PageID ?? "Head"]; } }

		private List<FieldMap> _FieldMaps = null;
		/// <summary>
		/// Loaded on first read; SetValues uses the maps whose From is "Head" and To is "Body" to
		/// copy header values into a new detail row.
		/// </summary>
		public List<FieldMap> FieldMaps {
			get {
				if (_FieldMaps == null) {
					_FieldMaps = FieldMap.GetFieldMaps(this);
				}
				return _FieldMaps;
			}
		}
		/// <summary>
		/// Filled from the program's JSON Command column; the key "afterSave" with "refreshList"
		/// makes a successful online save rebind the page list.
		/// </summary>
		public Dictionary<string, List<string>> Command = new Dictionary<string, List<string>>();
		public Dictionary<string, List<Action>> SaveActions = new Dictionary<string, List<Action>>();
		/// <summary>
		/// Creates an empty action list for the page on first read; _SaveDatas runs and clears it
		/// only after a successful save.
		/// </summary>
		public List<Action> SaveAction { get { if (!SaveActions.ContainsKey(PageID)) { SaveActions.Add(PageID, new List<Action>()); }return SaveActions[PageID]; } }
		private Dictionary<string, Dictionary<string, FieldSettings>> _Fields = null;
		/// <summary>
		/// Loaded once and grouped as page id, then field name. A duplicate field within a page
		/// makes Add throw ArgumentException.
		/// </summary>
		public Dictionary<string, Dictionary<string, FieldSettings>> Fields {
			get {
				if (_Fields == null) {
					_Fields = new Dictionary<string, Dictionary<string, FieldSettings>>();
					// The translated name is taken from the language column named by
					// Settings.Language when it is not empty; ProID has its single quotes doubled
					// before going into the text.
					var list = OffLine.Check ? OffLine.GetFieldSettings(ProID) : DBHelper.GetDataList(@"
SELECT f.ProID,f.PageID,f.Field,ISNULL(l.{1},f.Name) AS Name,f.IsKey,f.ControlType,
f.DisplayField,f.ValueField,f.TableName,f.SqlScript,f.StoreID,f.Script,
f.SortNo,f.QueryType,f.ColSpan,f.RowSpan,f.Visible,f.IsShowGrid,f.DataType,
f.IsAllowBlank,f.DefaultType,f.DefaultValue,f.DefaultState,f.FnName,f.FnType,
f.IsReadOnly,f.Width,f.OrderBy,f.ChangeBy,f.Page,f.LeftJoin,f.IsVirtualField,
f.Mode,f.MaxLength,f.Precision,f.Other,f.Height,f.Color,f.Command,f.IsShowTag,f.Format,f.VerifyType 
FROM Mobile_FieldSettings f
LEFT JOIN dbo.Mobile_Language l ON f.ProID=l.ProID AND f.PageID=l.PageID AND f.Field=l.Field AND l.{1}<>''
WHERE f.ProID='{0}' ORDER BY f.SortNo", QuoteSqlValue(ProID), Settings.Language);
					foreach (var row in list) {
						FieldSettings fs = new FieldSettings(row) { Parent =this};
                        if (!_Fields.ContainsKey(fs.PageID)) _Fields.Add(fs.PageID, new Dictionary<string, FieldSettings>());
						_Fields[fs.PageID].Add(fs.Field, fs);

					}
				}
				return _Fields;
			}
		}
		private Dictionary<string, FieldSettings> _QueryFields = null;
		/// <summary>
		/// Built once from the Query page; if there is no Query page the result stays an empty
		/// dictionary and Fields is left untouched.
		/// </summary>
		public Dictionary<string, FieldSettings> QueryFields {
			get {
				if (_QueryFields == null) {
					_QueryFields = new Dictionary<string, FieldSettings>();
					if (Fields.ContainsKey("Query")) {
						foreach (var f in Fields["Query"].Values) {
							// Only entries whose own PageID is "Query" are kept; others are
							// dropped from the rebuilt set.
							if (f.PageID != "Query") continue;
							if (f.QueryType == QueryType.Between) {
								var f2 = f.Clone();
								// Between fields are split into a start and an end copy, for
								// example Date into Date_b and Date_e. A default value of "a|b"
								// gives a to the start and b to the end, and only the first two
								// parts are used. The Query page of Fields is then this set, so
								// its keys agree with the Field values and both ends are there.
								f.Field += "_b";
								// Needs at least one activity in MenuGrid.Activitys, since First
								// throws on an empty sequence.
								f.Name += MenuGrid.Activitys.First().GetString(Resource.String.Query_Start);
								f2.Field += "_e";
								f2.Name += MenuGrid.Activitys.First().GetString(Resource.String.Query_End);
								if (!string.IsNullOrWhiteSpace(f.OriginalDefaultValue)&& f.OriginalDefaultValue.IndexOf("|")!=-1) {
									var dvs = f.OriginalDefaultValue.Split('|');
									f.OriginalDefaultValue = dvs[0];
									f2.OriginalDefaultValue = dvs[1];
								}
								_QueryFields.Add(f.Field, f);
								_QueryFields.Add(f2.Field, f2);								
							} else {
								_QueryFields.Add(f.Field, f);
							}
						}
						Fields["Query"] = _QueryFields;
					}

				}
				return _QueryFields;
			}
		}
		/// <summary>
		/// Reading throws when there is no Head page.
		/// </summary>
		public Dictionary<string, FieldSettings> HeadFields {
			get {
				return Fields["Head"];
			}
			set {
				// If this runs before Fields was ever read, _Fields becomes non-null, so the
				// Fields getter no longer loads the other pages from the store.
				if (_Fields == null) {
					_Fields = new Dictionary<string, Dictionary<string, FieldSettings>>();
				} else {
					_Fields.Remove("Head");
				}
				_Fields.Add("Head", value);
			}
		}
		public ProgramSettings()
		{ }

		/// <summary>
		/// Reads the program row, fills the basic settings and forces Fields and PageSettings to
		/// load now.
		/// </summary>
		public ProgramSettings(string proid)
		{ 
			ProID = proid;
			var sets = OffLine.Check ?OffLine.GetProgramSetting(proid): DBHelper.GetDataList(@"
                    SELECT isnull(l.{1},p.ProName) as ProName,p.ProType,p.TableName,p.BodyTableName,
                    p.IsSingleRow,p.Path,p.Command 
                    FROM Mobile_ProgramSettings p
                    LEFT JOIN dbo.Mobile_Language l ON p.ProID=l.ProID AND l.PageID='SYS_MENU' AND l.Field='SYS_MENU' 
                    WHERE p.ProID='{0}'", QuoteSqlValue(ProID), Settings.Language);
			// With no row found, the message is posted through a Handler and the constructor
			// returns, so Fields, PageSettings and Command are not loaded here.
			if (sets == null || sets.Count == 0) {
				new Handler().Post(() => { MessageBox.Show("讀取設定失敗"); });
				return;
			}
			var dt = sets[0];
			ProName = dt["ProName"];
			TableName = dt["TableName"];
			BodyTableName = dt["BodyTableName"];
			Path = dt["Path"];
			ProType ptype;
			// An unknown ProType text leaves the enum's default value.
			Enum.TryParse<ProType>(dt["ProType"], out ptype);
			this.ProType = ptype;
			IsSingleRow = dt["IsSingleRow"] == "1" ? true : false;
			var tmp1 = Fields;
			var tmp2 = PageSettings;
			// A blank Command column keeps the empty dictionary set by the field initializer.
			if (!string.IsNullOrWhiteSpace(dt["Command"])) {
				Command = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(dt["Command"]);
			}
		}


		/// <summary>
		/// Fills the current page's controls. With no handed-in values it applies insert defaults
		/// or the stored record; otherwise it takes the handed-in values. It then applies read-only
		/// rules and marks every field verified.
		/// </summary>
		public void SetValues() {
			if (!Fields.ContainsKey(PageID)) return;
			LoadDataing = true;
			List<string> mapfields = new List<string>();
			if (TempData == null) {	// 沒有傳過來的 用這份
				// Copies Head control values into mapped Body controls for a new detail row and
				// records those fields so the default loop below does not overwrite them; both
				// pages' controls must already exist.
				if (PageID == "Body" && State == DataState.Insert) { // 要帶入主檔欄位
					foreach (var f in FieldMaps) {
						if (f.From == "Head" && f.To == "Body") {
							mapfields.Add(f.Field2);
							Fields["Body"][f.Field2].Control.Value = Fields["Head"][f.Field1].Control.Value;
						}
					}
				}
				// Current form values with quotes doubled, used to fill @@field#kind@@ tokens in
				// SQL defaults.
				Dictionary<string, string> datas = GetFormDatas();

				foreach (var f in Fields[PageID].Values) {
					if (f.Control == null) {
						continue;
					}
					if (State == DataState.Insert) { // 插入資料的情況
						if (mapfields.Contains(f.Field) || f.ControlType == ControlType.FlowButton) continue;
						// SQL defaults run only online; offline the plain DefaultValue is used
						// instead.
						if (f.DefaultType == DefaultType.Sql && !OffLine.Check) {
							f.Control.Value = DBHelper.ExecuteScalar(FormatFieldSign(f.OriginalDefaultValue, QuoteSqlValues(datas)));
						} else {
							f.Control.Value = f.DefaultValue;
						}
						if (f.ControlType == ControlType.Selector) {
							if (f.Control is iSelector) (f.Control as iSelector).SetText();
						}
					} else {
						// A hidden field gets the raw value. A visible selector also takes its
						// display text from the "_text" key, for example Cust="C01" with
						// Cust_text="First customer" sets both value and label.
						if (Data != null && Data.ContainsKey(f.Field)) { // 有傳值過來
							if (!f.Visible) {
								f.Control.Value = Data[f.Field];
							} else {
								switch (f.ControlType) {
									case ControlType.Selector:
										var selector = (f.Control as iSelector); selector.Value = Data[f.Field];
										if (Data.ContainsKey(f.Field + "_text")) selector.Text = Data[f.Field + "_text"]; 
										break;
									case ControlType.CustSelector:
										var cselector = (f.Control as iCustSelector); cselector.Value = Data[f.Field];
										if (Data.ContainsKey(f.Field + "_text")) cselector.Text = Data[f.Field + "_text"];
										break;
									// HtmlView controls are loaded rather than given a value,
									// whether or not the record holds one.
									case ControlType.HtmlView:
                                        (f.Control as iHtmlView).Load();
										break;
									default:
										f.Control.Value = Data[f.Field];
										break;
								}
							}
						} else {
                            if (f.ControlType == ControlType.HtmlView)
                            {
                                (f.Control as iHtmlView).Load();
                            }
                        }
					}
					// && binds tighter than ||, so key fields are disabled only in Edit, while
					// AutoID and AutoID2 fields are disabled in every state.
					if (State == DataState.Edit && f.IsKey || (f.DefaultType == DefaultType.AutoID || f.DefaultType == DefaultType.AutoID2)) {
						(f.Control as View).Enabled = false;
					}
				}
			} else {
				// This path applies no insert defaults, no Head-to-Body mapping and no HtmlView
				// loading; fields missing from the handed-in values keep what their controls
				// already hold.
				foreach (var f in Fields[PageID].Values) {
					if (f.Control == null) {
						continue;
					}
					if (TempData.ContainsKey(f.Field)) {
						if (!f.Visible) {
							f.Control.Value = TempData[f.Field];
						} else {
							switch (f.ControlType) {
								case ControlType.Selector:
									var selector = (f.Control as iSelector); selector.Value = TempData[f.Field];
									if (TempData.ContainsKey(f.Field + "_text")) selector.Text = TempData[f.Field + "_text"];									
									break;
								case ControlType.CustSelector:
									var cselector = (f.Control as iCustSelector); cselector.Value = TempData[f.Field];
									if (TempData.ContainsKey(f.Field + "_text")) cselector.Text = TempData[f.Field + "_text"];
									break;
								default:
									f.Control.Value = TempData[f.Field];
									break;
							}
						}
					} 
					if (State == DataState.Edit && f.IsKey || (f.DefaultType == DefaultType.AutoID || f.DefaultType == DefaultType.AutoID2)) {
						(f.Control as View).Enabled = false;
					}
				}
			}
			LoadDataing = false;
			SetFieldPermission();
			//設置欄位輸入檢核             
			foreach (var f in Fields[PageID].Values)
			{
				// Verification is reset for every field on the page, so SaveDatas only blocks on
				// fields that fail after this load.
				f.Verify.IsVerified = true;
			}
			// Clears the handed-in values so the next SetValues falls back to Data.
			TempData = null;
		}
		/// <summary>
		/// Doubles single quotes, so O'Neil becomes O''Neil; null stays null.
		/// </summary>
		private static string QuoteSqlValue(string value) {
			return value?.Replace("'", "''");
		}
		/// <summary>
		/// Returns a new dictionary; the caller's values are left unchanged.
		/// </summary>
		private static Dictionary<string, string> QuoteSqlValues(Dictionary<string, string> values) {
			return values.ToDictionary(p => p.Key, p => QuoteSqlValue(p.Value));
		}
		// 設置只讀狀態
		private void SetFieldPermission() {
			// Every non-upload field on the page needs a Control, since each one is cast to View
			// here.
			foreach (var f in Fields[PageID].Values) {
				// Upload controls are skipped, so their enabled state is left as the control set
				// it.
				if (f.ControlType == ControlType.FileUpload || f.ControlType == ControlType.FileUploadMultiple) continue;
				// New records use IsReadOnlyNew and all other states use IsReadOnlyEdit.
				if (((State == DataState.Insert) ? f.IsReadOnlyNew : f.IsReadOnlyEdit)) {
					// Read-only text boxes stay enabled but cannot take focus and lose their click
					// listener; other controls are disabled.
					if (f.Control is EditText) {
						var ctrl = (f.Control as EditText) as View;
						ctrl.Focusable = false;
						ctrl.SetOnClickListener(null);
					} else {
						(f.Control as View).Enabled = false;
					}
				} else {
					// Key fields while editing and auto-number fields stay disabled, as SetValues left them.
					(f.Control as View).Enabled = !(State == DataState.Edit && f.IsKey || f.DefaultType == DefaultType.AutoID || f.DefaultType == DefaultType.AutoID2);
				}
			}
		}
		/// <summary>
		/// Checks every field of the page for a required blank value or a failed verification and
		/// reports all problems in one message. The return value only says whether saving was
		/// started; the save itself, with or without a confirm dialog, reports its own outcome.
		/// </summary>
		public bool SaveDatas(Context context, Action act = null, bool confirm = true,bool showSuccess=true) {
			var result = true;
			string msg = string.Empty;
			foreach (var f in Fields[PageID].Values) { // 判斷是否允許留空
				if (!f.IsAllowBlank && string.IsNullOrEmpty(f.Control.Value)) { // 可能要判斷 該欄位是否為FLOW
					if (msg.Length > 0) msg += "\n";
					msg += f.Name + context.GetString(Resource.String.not_allow);
					result = false;
				}
                if (!f.Verify.IsVerified) {
                    result = false;
                    msg += f.Name + ":" + f.Verify.Msg;
                }
            }
			if (!result) {
				MessageBox.Show(context, "", msg);
				return false;
			}
			if (confirm) {
				MessageBox.Confirm(context, context.GetString(Resource.String.talk), context.GetString(Resource.String.sure_save), (s, e) => { _SaveDatas(context, act,showSuccess); });
			} else {
				_SaveDatas(context, act,showSuccess);
			}
			// Also returned when confirm is true and the user has not yet answered.
			return true;
		}
		/// <summary>
		/// Sends the current form as one row and, on success, notifies the page list, switches a
		/// new record to edit mode, runs the queued save actions and an optional list refresh.
		/// </summary>
		private void _SaveDatas(Context context, Action act = null,bool showSuccess=true) {
			var jsonDatas = GetFormDatas();
			// __RowState tells the receiver whether to insert or update. The auto number is
			// requested only online, just before an insert is sent; a number that cannot be had, or
			// a request left without reply, fails the save with its message.
			jsonDatas["__RowState"] = State == DataState.Insert ? "ins" : "upd";
			string msg = string.Empty;
			if (OffLine.Check) {
				msg=OffLine.SaveDatas(jsonDatas);
			}else{
				try {
					if (State == DataState.Insert)
						ChangeAutoID(jsonDatas);
					msg = HttpRequest.UpdateDatas(ProID, PageID, jsonDatas) ?? context.GetString(Resource.String.OMG);
				} catch (Exception ex) {
					msg = ex.Message;
				}
			}
			// An empty or blank message counts as success; a null reply from UpdateDatas was
			// already replaced by the OMG text.
			if (string.IsNullOrWhiteSpace(msg)) {
				if(showSuccess)
					MessageBox.Toast(context, context.GetString(Resource.String.save_success), ToastLength.Long);
			} else {
				MessageBox.Show(context, "Error", context.GetString(Resource.String.save_data_error) + ":" + msg);
				return;
			}
			// Runs only after success, because the error branch returns first.
			Lists[PageID].OnAfterSave(jsonDatas);
			// After an insert, keys are locked and the sent values, including __RowState and the
			// _text keys, become Data, so the next save is sent as an update.
			if (State == DataState.Insert) {
                foreach (var f in Fields[PageID].Values)
                {
                    if (f.IsKey) { (f.Control as View).Enabled = false; }
                }
                State = DataState.Edit;
				Data = jsonDatas;
				SetFieldPermission();
			} else {
				// For updates, the list refreshed is the one of Common.CurrentPro for this page
				// id.
				Common.CurrentPro.Lists[PageID].RefreshCurrentData();
			}
			if (act != null) act();
			// The refresh runs only online and only when the afterSave command includes
			// refreshList.
			if (Command.ContainsKey("afterSave") && !OffLine.Check && Command["afterSave"].Contains("refreshList")) {
				Common.CurrentPro.Lists[PageID].ReBind(true);
			}
			// Queued actions run once per successful save; a failed save leaves them queued for
			// the next attempt.
			foreach (var f in SaveAction) { f(); }
            SaveAction.Clear();
		}
		/// <summary>
		/// Returns true at once; the delete itself runs only if the user confirms.
		/// </summary>
		public bool DeleteDatas(Context context) {
			MessageBox.Confirm(context, context.GetString(Resource.String.talk), context.GetString(Resource.String.sure_delete), (s, e) => { _DeleteDatas(context); });
			return true;
		}
		/// <summary>
		/// Sends the current form with __RowState "del"; on success it clears detail rows of a
		/// master header, tells the list, closes the activity and moves back to the Head page.
		/// </summary>
		private void _DeleteDatas(Context context) {
			var jsonDatas = GetFormDatas();
			jsonDatas.Add("__RowState", "del");
			string msg = OffLine.Check ? OffLine.SaveDatas(jsonDatas) : HttpRequest.UpdateDatas(ProID, PageID, jsonDatas) ?? context.GetString(Resource.String.OMG);
			if (string.IsNullOrWhiteSpace(msg)) {
				MessageBox.Toast(context, context.GetString(Resource.String.delete_success), ToastLength.Short);
			} else {
				MessageBox.Show(context, "Error", context.GetString(Resource.String.delete_error) + ":" + msg);
				return;
			}
			// Detail rows are removed only when a MasterDetail header is deleted; the Body page
			// must exist in Fields.
			if (ProType == ProType.MasterDetail && PageID == "Head") { // 清除明細
                DeleteDetailDatas(BodyTableName, Fields["Body"], jsonDatas);
            }
            // The context must be an Activity, since it is cast and finished here.
            Lists[PageID].OnAfterDelete(jsonDatas);
            (context as Activity).Finish();
			if (PageID != "Head") PageID = "Head";
		}

        /// <summary>
        /// Builds a DELETE on the detail table with one positional parameter per foreign-key field,
        /// each taking the header value under its MapField.
        /// </summary>
        private void DeleteDetailDatas(string tableName,Dictionary <string,FieldSettings> fields, Dictionary<string,string> jsonDatas) {
            var n = FieldMaps;
            List<string> lstWhere = new List<string>();
            List<string> lstValues = new List<string>();
            int paraIndex = 1;
            // For foreign keys OrderNo and Line the condition becomes "OrderNo=@p1 AND Line=@p2",
            // with values taken in the same order.
            foreach (var f in fields.Values.Where(f=>f.IsForeignKey)) {
                lstWhere.Add($"{f.Field}=@p{paraIndex++}");
                // A MapField missing from the header values makes the indexer throw.
                lstValues.Add(jsonDatas[f.MapField]??string.Empty);
            }
            if (OffLine.Check) {
                OffLine.SaveSqlCommand($"DELETE FROM {tableName} WHERE {string.Join(" AND ", lstWhere)}", OffLine.OffLineSqlType.Command, lstValues.ToArray());
            } else {
                HttpRequest.ExecuteCommand($"DELETE FROM {tableName} WHERE {string.Join(" AND ", lstWhere)}", lstValues.ToArray());
            }
        }

        /// <summary>
        /// Assigns the auto number to the first AutoID or AutoID2 field of a page, writing it into
        /// both the data and the control. It returns true only when the value changed, and false
        /// when there is no such field, the date is blank or the number is unchanged. Failures are
        /// logged and rethrown to the caller.
        /// </summary>
        public bool ChangeAutoID(Dictionary<string, string> datas,string pageid=null) {
			try {
				string resultAutoID = null;
				// A blank page id falls back to the current page, or "Head" when that is null.
				if (string.IsNullOrWhiteSpace(pageid)) pageid = PageID ?? "Head";
				if (!Fields.ContainsKey(pageid)) return false;
				var fs = Fields[pageid].Values.Where(f => f.DefaultType == DefaultType.AutoID || f.DefaultType == DefaultType.AutoID2).ToList(); 
				if (fs.Count == 0) return false;
				var field = fs.First();
				var tableName = (pageid == "Head") ? TableName : BodyTableName;
				if (field.DefaultType == DefaultType.AutoID) {
					resultAutoID = field.DefaultValue;
				} else {
					// AutoID2 defaults are filled from the given values without quoting and split
					// on commas; the second part names the date field, so fewer than two parts or
					// a missing key throws.
					var autoIDParas = FormatFieldSign(field.OriginalDefaultValue, datas).Split(',');
					var date = datas[autoIDParas[1]];
					if (string.IsNullOrWhiteSpace(date)) return false;
					// An 8-character yyyyMMdd value is rewritten as yyyy-MM-dd so
					// Convert.ToDateTime can parse it.
					if (date.Length == 8) {
						date = date.Substring(0, 4) + "-" + date.Substring(4, 2) + "-" + date.Substring(6);
					}
					resultAutoID = HttpRequest.GetAutoID(field.Field, tableName, autoIDParas, Convert.ToDateTime(date));
				}
				// An empty number is turned into an exception so the save fails with the OMG
				// message.
				if (string.IsNullOrEmpty(resultAutoID)) throw new Exception(Common.CurrentActivity.GetString(Resource.String.OMG));
				// The field and its control are rewritten only when the number differs from what
				// the data already holds.
				if (!(datas.ContainsKey(field.Field) && resultAutoID == datas[field.Field])) {
					datas[field.Field] = resultAutoID;
					field.Control.Value = resultAutoID;
					return true;
				}
				return false;
			} catch (Exception ex) {
				// 取不到編號 (日期欄位缺少或無法轉換、取號失敗) 不可存檔：交給呼叫端顯示
				Console.WriteLine(ex.ToString());
				throw;
			}
		}

		/// <summary>
		/// Collects the current page's form values.
		/// </summary>
		public Dictionary<string, string> GetFormDatas() {
			return GetFormDatas(PageID);
		}
		/// <summary>
		/// Returns an empty dictionary for a blank or unknown page id; a repeated field name or
		/// "_text" key makes Add throw.
		/// </summary>
		public Dictionary<string, string> GetFormDatas(string pageid) {
			var result = new Dictionary<string, string>();
			if (!string.IsNullOrWhiteSpace(pageid) && Fields.ContainsKey(pageid)) {
				foreach (var f in Fields[pageid].Values) {
					if (f.Control == null) {
						Android.Util.Log.Info("GetFormDatas Null Control:", f.Field);
						// A field without a control contributes its DefaultValue, so hidden or
						// unbuilt fields are still sent.
						result.Add(f.Field, f.DefaultValue);
						continue;
					}
					// HtmlView fields are left out entirely; both selector kinds add a field_text
					// entry before the value.
					switch (f.ControlType) {
						case ControlType.HtmlView: continue;
						case ControlType.Selector:
							if (f.Control != null && f.Control is iSelector) {
								result.Add(f.Field + "_text", ((f.Control as iSelector) as TextView).Text);
							}
							break;
						case ControlType.CustSelector:
							// Customer selectors send their display text as field_text too; SetValues and the lists read it.
							result.Add(f.Field + "_text", (f.Control as TextView).Text);
							break;
					}
					result.Add(f.Field, f.Control.Value);
				}
			}
			return result;
		}
		/// <summary>
		/// Builds the current page using the column count from Settings.
		/// </summary>
		public void BuildForm(ViewGroup vg, Context context) {
			BuildForm(vg, context, PageID, Settings.CellCount);
		}
		public void BuildForm(ViewGroup vg, Context context,string pageid,int cellcount)
        {
            if (!Fields.ContainsKey(pageid)) return;
            BuildForm(vg, context, Fields[pageid], cellcount);
        }
		/// <summary>
		/// Adds a label-and-control column for each visible field. Hidden fields get an unattached
		/// textbox, or iPosition, holding their DefaultValue.
		/// </summary>
		public void BuildForm(ViewGroup vg, Context context, Dictionary<string, FieldSettings> fields, int cellcount) {// 動態畫出控制項
			var lb_param = new LinearLayout.LayoutParams(Common.Dip2px(context, 70), LinearLayout.LayoutParams.MatchParent);
            LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            param.SetMargins(0, 10, 0, 0);
            LinearLayout.LayoutParams param2 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            int cell = 0;
			LinearLayout.LayoutParams param3 = null;
			LinearLayout lyRow = null;
			// With more than one cell per row, columns share each row equally through Weight 1;
			// ColSpan only decides when a row is full.
			if (cellcount > 1) {
				param3 = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
				param.Weight = 1;
				lyRow = new LinearLayout(context) { Orientation=Orientation.Horizontal, LayoutParameters = param3 };
			}
            foreach (var fpair in fields.Values) {
				// Hidden controls are created but never added to the view group, so GetFormDatas
				// and SetValues still find them.
				if (!fpair.Visible) {
					if (fpair.ControlType == ControlType.Position) {
						fpair.Control = new iPosition(context, fpair);
					} else {
						fpair.Control = new iTextBox(context, fpair);
					}
					fpair.Control.Value = fpair.DefaultValue;
					continue;
				}
                LinearLayout ly_col = new LinearLayout(context) { Orientation = Orientation.Horizontal, LayoutParameters = param };
                fpair.FrameView = ly_col;
				TextView tv = new TextView(context) { TextSize = Settings.FontSize1, Text = fpair.Name, Gravity = GravityFlags.CenterVertical, LayoutParameters = lb_param };
				try {
                    // A six-digit hex colour gets an "FF" alpha prefix; an empty colour uses
                    // orange, and a bad or missing colour is swallowed by the catch and keeps the
                    // default text colour.
                    if (fpair.Color.Length == 0 || string.IsNullOrEmpty(fpair.Color[0]))
                        tv.SetTextColor(Android.Graphics.Color.Rgb(255, 153, 51));
                    else
                        tv.SetTextColor(new Color(Convert.ToInt32("FF" + fpair.Color[0], 16)));
                } catch {}
				tv.SetPadding(0, 0, 0, 5);
				ly_col.AddView(tv);
				View ctrl = null;
				switch (fpair.ControlType) {
					case ControlType.NumberField: ctrl = new iNumberField(context, fpair); break;
					case ControlType.DateField: ctrl = new iDateField(context, fpair); break;
                    case ControlType.DateField2: ctrl = new iDateField(context, fpair) {IsTwDate=true };break;
					case ControlType.TimeField: ctrl = new iTimeText(context, fpair); break;
					case ControlType.ComboBox: ctrl = new iComboBox(context, fpair); break;
					case ControlType.UserSelector:
					case ControlType.Selector: ctrl = new iSelector(context, fpair); break;
					case ControlType.CheckBox: ctrl = new iCheckBox(context, fpair); break;
					case ControlType.TextArea: ctrl = new iTextArea(context, fpair); break;
					case ControlType.Camere: ctrl = new iCamera(context, fpair); break;
					case ControlType.FileUpload:
					case ControlType.FileUploadMultiple: ctrl = new iFileUpload(context, fpair); break;
					case ControlType.Signature: ctrl = new iSignature(context, fpair); break;
					case ControlType.CustSelector: ctrl = new iCustSelector(context, fpair); break;
					case ControlType.UrlButton: ctrl = new iUrlButton(context, fpair); break;
					case ControlType.SqlButton: ctrl = new iSqlButton(context, fpair); break;
					// A flow button that comes back Gone is kept as the field's control, but its
					// label column is never placed in the layout.
					case ControlType.FlowButton:
                        if (HttpRequest.IsRoadFlow)
                        {ctrl = new iRoadFlowButton(context, fpair);}
                        else
                        {ctrl = new iFlowButton(context, fpair);} 
                        if (ctrl.Visibility == ViewStates.Gone)  {
                            fpair.Control = ctrl as iControl;
                            continue;
                        }
                        break;
					case ControlType.Image: ctrl = new iImage(context, fpair); break;
					case ControlType.Phone: ctrl = new iPhone(context, fpair); break;
					case ControlType.MultiSelector: ctrl = new iMultiSelector(context, fpair); break;
					case ControlType.DateText: ctrl = new iDateText(context, fpair); break;
					case ControlType.QRCodeText: ctrl = new iQRCodeText(context, fpair); break;
					case ControlType.PayCode: ctrl = new iPayCode(context, fpair); break;
					case ControlType.Position: ctrl = new iPosition(context, fpair); break;
					case ControlType.HtmlView: ctrl = new iHtmlView(context, fpair); break;
					case ControlType.CommandButton: ctrl = new iCommandButton(context, fpair); break;
                    case ControlType.VideoView:ctrl = new iVideoView(context, fpair); break;
                    case ControlType.FaceButton:ctrl = new iFaceButton(context, fpair); break;
                    case ControlType.Special:ctrl = new iSpecial(context, fpair); break;
					default: ctrl = new iTextBox(context, fpair); break;
				}
				// Text boxes get the border drawable unless their Mode is "Barcode".
				if (ctrl is EditText && fpair.Mode != "Barcode") ctrl.SetBackgroundResource(Resource.Drawable.ctrl_border);
				// The shared full-width parameters apply only when the control did not set its
				// own.
				if (ctrl.LayoutParameters == null) ctrl.LayoutParameters = param2;
				fpair.Control = ctrl as iControl;
				/** 有設定ChangeBy */
                if (!string.IsNullOrEmpty(fpair.ChangeBy)) fpair.Control.SetChangeBy(true);
                if (ctrl is EditText) (ctrl as EditText).TextSize = Settings.FontSize2; 
				else if (ctrl is Button) (ctrl as Button).TextSize = Settings.FontSize2; 
                ly_col.AddView(ctrl);
                // With 2 cells and ColSpans 1, 2, 1: the first field goes to cell 1; the second
                // overflows, so one blank is added, the row is flushed and cell becomes 2; the
                // third flushes again; at the end one blank pads the last row.
                if (cellcount > 1)
                {
                    if (cell + fpair.ColSpan > cellcount)
                    { // 跨欄後超過欄數
                        for (int i = cell; i < cellcount; i++)
                        { // 其餘欄補空白
                            lyRow.AddView(new LinearLayout(context) { LayoutParameters = param });
                        }
                        vg.AddView(lyRow);
                        lyRow = new LinearLayout(context) { Orientation = Orientation.Horizontal, LayoutParameters = param3 };
                        cell = 0;
                    }
                    cell += fpair.ColSpan;
                    lyRow.AddView(ly_col);
                }
                else
                {
                    vg.AddView(ly_col);
                }
			}
			// Pads and adds the final row unless it was left empty.
			if (cellcount > 1 && cell != 0) {
				for (int i = cell; i < cellcount; i++) { // 其餘欄補空白
					lyRow.AddView(new LinearLayout(context) {  LayoutParameters = param });
				}
				vg.AddView(lyRow);
			}
		}			
		public static string FormatFieldSign(string signString, Dictionary<string, string> values = null) {
			// Each token's text is replaced everywhere at once, so a token repeated in the string
			// is handled by its first match.
			foreach (Match m in Regex.Matches(signString, @"@@\w+#\w+@@")) {
				string s1 = m.ToString();
				string[] arr = s1.Replace("@@", string.Empty).Split('#');
				string field = arr[0];
				string result = string.Empty;
				switch (arr[1].ToLower()) {
					case "r":
						// For r, g and in, a field absent from values leaves the token text
						// unchanged, because continue skips the Replace.
						if (values == null || !values.ContainsKey(field)) continue;
						result = (values[field] ?? string.Empty).ToString();
						break;
					case "e"://empty
						// A missing, null or empty value is replaced by a fixed placeholder text.
						result = values == null || !values.ContainsKey(field) || values[field] == null || values[field].ToString() == string.Empty ? "正正正正正正正正正正正正正正正正正正正正" : (values[field] ?? string.Empty).ToString();
						break;
					case "te"://empty
						// Missing values become a fixed far-future date; values longer than 10
						// characters have a midnight time turned into 23:59:59, covering the whole
						// day.
						result = values == null || !values.ContainsKey(field) || values[field] == null || values[field].ToString() == string.Empty ? "9999/12/31" : (values[field] ?? string.Empty).ToString();
						if (result.Length > 10) {
							result = result.Replace("00:00:00", "23:59:59");
						}
						break;
					case "g":
						if (values == null || !values.ContainsKey(field)) continue;
						result = (values[field] ?? string.Empty).ToString();
						break;
					// UUID, MAC_ADDRESS and IP come from the device or a server Info request, and
					// MAC_ADDRESS asks the server only when the device gives none; other names are
					// read from Common.UD.Datas.
					case "s"://系統變數
						switch (field) {
							case "UUID":
								result = Helper.GetDeviceId();
								break;
							case "MAC_ADDRESS":
								result = Helper.GetMacAddress();
								if (!string.IsNullOrWhiteSpace(result)) break;
								result = HttpRequest.Request(HttpRequestMode.Info, new string[] { "type", "MAC_ADDRESS" });
								break;
							case "IP":
								result = HttpRequest.Request(HttpRequestMode.Info, new string[] { "type", "IP" });
								break;
							default:
								result = (Common.UD.Datas[field] ?? string.Empty).ToString();
								break;
						}
						break;
					case "gc":
						// Emits a script expression text rather than a value.
						result = $@"$c.getGc('{field}')";
						break;
					case "in":
						if (values == null || !values.ContainsKey(field)) continue;
						result = (values[field] ?? string.Empty).ToString();
						// Turns "A,B" into "A','B", so a template that wraps the token in quotes
						// yields an IN list 'A','B'.
						result = string.Join(@"','", result.Split(','));
						break;
					case "n":
						// A missing, empty or non-numeric value becomes "0"; a numeric text is
						// kept as written.
						if (values == null || !values.ContainsKey(field))  {
                            result = "0";
                        } else {
                            result = (values[field] ?? "0").ToString();
                        }
                        double n = 0;
						if (result == string.Empty || !double.TryParse(result, out n)) result = "0";
						break;
				}
				// Replacing the token text itself also rewrites later identical tokens in the
				// string.
				signString = signString.Replace(s1, result);
			}
			return signString;
		}


    }
}
