/*
 * Caches server data on the device as JSON files in an "offline" folder so that screens can run
 * without a network, and queues changes made offline until a connection returns. Init creates the
 * shared instance, whose constructor makes the folder and, when HttpRequest.IsOffLine is set,
 * starts a loop that checks the network every 10 seconds and calls UploadDatas when the device
 * goes from offline to online. Down fills the cache with program, field, page, permission,
 * default-value and selector data. The read methods serve that cache while offline, and SaveDatas,
 * SaveFile, SaveSqlCommand and AddDetail record pending work. Down and UploadDatas share the
 * static _Loading flag so that each waits for the other. Cached data rows carry a "__RowState"
 * marker ("none", "ins", "upd" or "del") that decides what gets uploaded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;

using Android;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using ZXing;
using Java.Lang;

using Newtonsoft.Json;

using File = Java.IO.File;
using Canvas = Android.Graphics.Canvas;
using Thread = Java.Lang.Thread;

namespace TalreVio
{
    /// <summary>
    /// 离线状态下记录缓存数据，待上线后上传
    /// </summary>
    public class OffLine
    {
        /// <summary>
        /// Shared instance that the static methods use for XmlDir and handler; Init, SaveLocalDatas
        /// and GetLocalJson create it when it is still null.
        /// </summary>
        public static OffLine _OffLine;

        /// <summary>
        /// Thread running Interval; it is only started when HttpRequest.IsOffLine is true at
        /// construction.
        /// </summary>
        private Thread _Thread;
        /// <summary>
        /// Network state seen on the previous Interval pass; it starts false, so the first pass
        /// that finds the network online triggers an upload.
        /// </summary>
        private bool _IsOnline;
        /// <summary>
        /// Created on the thread that constructs the instance; Down and UploadDatas post dialogs
        /// and message boxes through it from worker threads.
        /// </summary>
        public Handler handler = new Handler();

        public OffLine()
        {
            #region 初始化离线存档根目录
            // XmlDir is set by its field initializer before the constructor body runs, so the path
            // is ready here.
            File root = new File(XmlDir);
            if (!root.Exists())
            {
                root.Mkdirs();
            }
            #endregion

            #region 开启守护线程，检测网络状态，断线重连后立即上传数据
            if (HttpRequest.IsOffLine)
            {
                // The loop keeps running until an exception escapes its body; see Interval.
                _Thread = Common.Thread(() => Interval(), null);
            }
            #endregion
        }
        /// <summary>
        /// 需要执行离线相关操作
        /// </summary>
        public static bool Check
        {
            get
            {
                // All three must hold: offline support is switched on in HttpRequest, the device
                // is offline now, and the YN_OFFLINE setting is on.
                if (HttpRequest.IsOffLine && !Common.IsOnline && AllowOffLine)
                {
                    return true;
                }
                return false;
            }
        }

        public static void Init()
        {
            // Does nothing unless both switches allow offline mode; the network itself is checked
            // later, in DownloadSettings.
            if (!HttpRequest.IsOffLine || !AllowOffLine)
            {
                return;
            }
            if (_OffLine == null)
            {
                _OffLine = new OffLine();
            }
            // A download is requested on every Init, but Down skips the work unless the server
            // reports a newer update or the cached settings file is missing.
            DownloadSettings();
        }
        #region 守护线程
        /// <summary>
        /// Folder under the app's file path that holds every cache file, one per key, named exactly
        /// by the key with no extension.
        /// </summary>
        private string XmlDir = Settings.FilePath("offline");
        /// <summary>
        /// Busy flag shared by Down and UploadDatas: each polls it every 10 seconds while it is
        /// set, then sets it itself and clears it in its finally block. It is a plain bool, not a
        /// lock.
        /// </summary>
        private static bool _Loading;

        private void Interval()
        {
            // flag only turns false when an exception reaches this catch, so such an error ends
            // the thread. Errors raised inside UploadDatas are caught there and do not stop the
            // loop.
            bool flag = true;
            while (flag)
            {
                try
                {
                    Common.CheckNetwork(Common.CurrentActivity, false);
                    // Uploads only on the change from offline to online: for three passes that
                    // read offline, offline and online, UploadDatas runs once, on the third pass,
                    // and not again while the network stays up.
                    if (!_IsOnline && Common.IsOnline)
                    {
                        UploadDatas();
                    }
                    _IsOnline = Common.IsOnline;
                    // Java long literal for 10000 ms, which sets the polling interval between
                    // network checks.
                    Thread.Sleep(10000l);
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                    Common.WriteError(ex.ToString());
                    flag = false;
                }
            }
        }
        #endregion

        #region 静态方法 获取离线数据
        /// <summary>
        /// Cached setting; it stays null until first read and is then kept for the life of the
        /// process unless the setter replaces it.
        /// </summary>
        private static bool? _AllowOffLine;

        public static bool AllowOffLine
        {
            get
            {
                if (!_AllowOffLine.HasValue)
                {
                    // Reads YN_OFFLINE with a default of "N"; only the exact string "Y" turns
                    // offline mode on.
                    _AllowOffLine = Settings.GetXml("YN_OFFLINE", "N") == "Y";                                
                }
                return _AllowOffLine.Value;
            }
            set 
            {
                _AllowOffLine=value;
            }
        }

        /// <summary>
        /// Runs Down on a pool thread, and only when online; a call made while offline does nothing
        /// and is not retried from here.
        /// </summary>
        public static void DownloadSettings()
        {
            if (Common.IsOnline)
            {
                Common.ThreadPool(Down);
            }
        }

        /// <summary>
        /// Reads the Mobile_OffLine rows in SortNo, No order and decides whether anything changed.
        /// It then handles each row by its DataType: "DataTableLite" rebuilds a SQLite table,
        /// "GetDatas" refreshes one cached data-row file, and "Pro" caches settings, permissions,
        /// default values and selector lists. It relies on _OffLine already existing, as Init
        /// ensures.
        /// </summary>
        private static void Down()
        {
            ProgressDialog pd = null;
            // Decides both whether the download goes ahead and whether the finally block writes
            // OffLineUpdateTime.
            bool datachange = false;
            try
            {
                // The progress dialog is created on the handler's thread, so pd is assigned there
                // and not on this worker thread.
                _OffLine.handler.Post(delegate()
                {
                    pd = ProgressDialog.Show(Common.CurrentActivity, string.Empty, "離線數據下載中...", true);
                });
                List<Dictionary<string, string>> datas = DBHelper.GetDataList(@"
                    SELECT *
                    FROM Mobile_OffLine 
                    ORDER BY SortNo,No");
                DateTime updateTime;
                // If the stored time is missing or cannot be parsed, TryParse leaves
                // DateTime.MinValue, so any "Update" row with a parseable DT_TRN counts as newer.
                DateTime.TryParse(Settings.GetXml("OffLineUpdateTime"), out updateTime);
                foreach (Dictionary<string, string> data in datas)
                {
                    // Only "Update" rows feed the change check: a stored time earlier than any one
                    // row's DT_TRN is enough to start a download.
                    if (data["DataType"] == "Update")
                    {
                        DateTime dt_trn;
                        DateTime.TryParse(data["DT_TRN"], out dt_trn);
                        System.Console.WriteLine("上次更新时间:" + updateTime.ToString() + " 本次更新需求时间:" + dt_trn.ToString());
                        if (updateTime < dt_trn)
                        {
                            datachange = true;
                        }
                    }

                }

                // A missing Mobile_ProgramSettings file forces a download; Reset deletes this file
                // for that reason.
                if (!new File(_OffLine.XmlDir + "/Mobile_ProgramSettings").Exists())
                {
                    datachange = true;
                }

                if (!datachange)
                {
                    return;
                }

                // Waits, checking every 10 seconds, while an upload or another download holds
                // _Loading.
                while (_Loading)
                {
                    System.Threading.Thread.Sleep(10000);
                }

                _Loading = true;

                // Creates the local SQLite database welretra.db before any DataTableLite row
                // writes to it.
                if (!System.IO.File.Exists(Settings.FilePath(Common.CurrentActivity, null, "welretra.db")))
                {
                    DBHelper.InitDBLite(Common.CurrentActivity, "welretra.db");
                }

                foreach (Dictionary<string, string> data in datas)
                {
                    switch (data["DataType"])
                    {
                        // Rebuilds the named SQLite table from the server query. The table is
                        // dropped and recreated with every column typed VARCHAR, using the first
                        // row's keys as column names, and then each row is inserted. An error here
                        // is only logged, so the remaining rows are still processed.
                        case "DataTableLite":
                            try
                            {
                                string tableName = data["TableName"];
                                List<Dictionary<string, string>> tempDatas = DBHelper.GetDataList(ProgramSettings.FormatFieldSign(data["Sql"]));
                                //没有资料时无从建表，保留原有的离线表
                                if (tempDatas.Count == 0) break;

                                DBHelper.ExecuteSqlLite("Drop Table IF EXISTS " + tableName);
                                // For example, keys A and B give CREATE TABLE T (A VARCHAR,B
                                // VARCHAR).
                                DBHelper.ExecuteSqlLite("CREATE TABLE {0} ({1} VARCHAR)", tableName, string.Join(" VARCHAR,", tempDatas[0].Keys));

                                foreach (Dictionary<string, string> tempData in tempDatas)
                                {
                                    // Values are joined with "','" inside the outer quotes, so the
                                    // values x and O'K become ('x','O''K') after EscapeSql doubles
                                    // the quote.
                                    DBHelper.ExecuteSqlLite("insert into {0}({1}) values('{2}')", tableName, string.Join(",", tempData.Keys), string.Join("','", tempData.Values.Select(v => EscapeSql(v))));
                                }
                                System.Console.WriteLine("离线Lite数据存档完成:" + tempDatas.Count.ToString());
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine(ex.ToString());
                            }
                            break;
                        case "GetDatas":
                            try
                            {
                                // A row with blank Sql is logged as JSON and skipped.
                                if (string.IsNullOrWhiteSpace(data["Sql"]))
                                {
                                    System.Console.WriteLine(JsonConvert.SerializeObject(data));
                                    break;
                                }
                                List<Dictionary<string, string>> tempDatas = DBHelper.GetDataList(ProgramSettings.FormatFieldSign(data["Sql"]));
                                // The key is ProIDs + PageID + "ProgramDatas", the same form that
                                // SaveDatas, GetDatas and UploadDatas build from a program ID and
                                // a page ID.
                                string key = data["ProIDs"] + data["PageID"] + "ProgramDatas";
                                List<Dictionary<string, string>> localDatas = GetLocalDatas(key);
                                // Drops only rows already in sync ("none"); rows marked ins, upd
                                // or del by offline edits stay so that they can still be uploaded.
                                // It loops over a copy because the list is changed inside the
                                // loop.
                                foreach (Dictionary<string, string> item in localDatas.ToList())
                                {
                                    if (item["__RowState"] == "none")
                                    {
                                        localDatas.Remove(item);
                                    }
                                }
                                foreach (Dictionary<string, string> tempData in tempDatas)
                                {
                                    // Server rows are marked "none" and each is put at the front:
                                    // server rows S1 and S2 plus a pending row P end up as S2, S1,
                                    // P.
                                    tempData["__RowState"] = "none";
                                    localDatas.Insert(0, tempData);
                                }
                                SaveLocalDatas(key, localDatas);
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine(JsonConvert.SerializeObject(data) + ex.ToString());
                            }
                            break;
                        case "Pro":
                            // ProIDs is a comma list; StringSplitOptions.None keeps empty entries.
                            string[] proids = data["ProIDs"].Split(new char[] { ',' }, StringSplitOptions.None);
                            // Name and icons prefer the company menu map, then the node menu, then
                            // the program's own values; {1} and {2} are filled with the user's
                            // NO_COMP and NO_NOD.
                            List<Dictionary<string, string>> pros = DBHelper.GetDataList(@"SELECT t1.ProID,t1.GroupID,t1.ProType,
	                            t1.TableName,t1.BodyTableName,t1.SortNo,t1.Visible,t1.JavaScript,
	                            t1.CellCount,t1.Path,t1.Separate,t1.ToolBar,t1.IsLock,
	                            t1.Width,t1.Creator,t1.FormHeight,t1.IsDeteleDetail,
	                            t1.Other1,t1.Other2,t1.PerType,t1.IsGroup,t1.CountSql,
	                            t1.IsSingleRow,t1.Command,
	                            ISNULL(ISNULL(m.Name, n.Name), t1.ProName) AS ProName,
	                            ISNULL(ISNULL(m.Icon, n.Icon), t1.Icon) AS Icon,
	                            ISNULL(ISNULL(m.ListIcon, n.ListIcon), t2.ListIcon) AS ListIcon
	                            FROM Mobile_ProgramSettings t1
	                            LEFT JOIN MOBILE_PROGRAMSETTINGS t2 ON t1.ProID=t2.ProID
	                            LEFT JOIN MOBILE_MENUMAP m ON m.NO_COMP='{1}' AND t1.ProID=m.MenuID 
	                            LEFT JOIN MOBILE_MENUNOD n ON n.NO_NOD='{2}' AND t1.ProID=n.MenuID   
	                            where t1.ProID in ('{0}')", string.Join("','", proids.Select(v => EscapeSql(v))), EscapeSql(Common.UD.NO_COMP), EscapeSql(Common.UD.NO_NOD));
                            // Each "Pro" row overwrites these four settings files rather than
                            // merging with what an earlier "Pro" row wrote.
                            SaveLocalDatas("Mobile_ProgramSettings", pros);
                            List<Dictionary<string, string>> fields = DBHelper.GetDataList(@"select * from Mobile_FieldSettings where ProID in ('{0}')", string.Join("','", proids.Select(v => EscapeSql(v))));
                            SaveLocalDatas("Mobile_FieldSettings", fields);
                            List<Dictionary<string, string>> fieldMaps = DBHelper.GetDataList("select * from Mobile_FieldMap where ProID in ('{0}')", string.Join("','", proids.Select(v => EscapeSql(v))));
                            SaveLocalDatas("Mobile_FieldMap", fieldMaps);
                            List<Dictionary<string, string>> pages = DBHelper.GetDataList("select * from Mobile_PageSettings where ProID in ('{0}')", string.Join("','", proids.Select(v => EscapeSql(v))));
                            SaveLocalDatas("Mobile_PageSettings", pages);
                            System.Console.WriteLine("Settings Loaded Over");
                            //档案数据记录
                            Dictionary<string, Dictionary<string, Dictionary<string, string>>> defaultValues = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
                            Dictionary<string, string> permissions = new Dictionary<string, string>();//权限信息
                            foreach (Dictionary<string, string> pro in pros)
                            {
                                Dictionary<string, Dictionary<string, string>> proDefaultValues = new Dictionary<string, Dictionary<string, string>>();
                                string proid = pro["ProID"];
                                // Each program's permission row is stored as a JSON string inside
                                // the Sys_Permissions dictionary, which GetPermissions reads back.
                                Dictionary<string, string> dic = DBHelper.GetData(@"select * from fn_getUserProPermissions('{0}','{1}')", EscapeSql(Common.UD.NO_USER), EscapeSql(proid));
								permissions[proid] = JsonConvert.SerializeObject(dic);
                                #region 获取栏位默认值
                                foreach (Dictionary<string, string> field in fields)
                                {
                                    if (field["ProID"] != proid) continue;
                                    FieldSettings fs = new FieldSettings(field);

                                    if (!proDefaultValues.ContainsKey(fs.PageID))
                                    {
                                        proDefaultValues[fs.PageID] = new Dictionary<string, string>();
                                    }
                                    try
                                    {
                                        // AutoID defaults are not cached. An error while reading a
                                        // default is logged and that field is skipped.
                                        if (fs.DefaultType != DefaultType.AutoID)
                                            proDefaultValues[fs.PageID][fs.Field] = fs.DefaultValue;
                                    }
                                    catch
                                    {
                                        System.Console.WriteLine(proid + " " + fs.PageID + " " + fs.Field + " " + fs.DefaultType.ToString() + " DefaultValueError");
                                    }
                                }
                                // Saved as proid + "DefaultValues", the file that GetDefaultValue
                                // reads.
                                SaveLocalDatas(proid + "DefaultValues", proDefaultValues);
                                #endregion

                                defaultValues[proid] = proDefaultValues;
                            }
                            SaveLocalDatas("Sys_Permissions", permissions);
                            #region 获取栏位的选单值
                            // Only Selector and UserSelector fields get option lists; other
                            // control types fall through the switch untouched.
                            foreach (Dictionary<string, string> field in fields)
                            {
                                string proid = field["ProID"];
                                FieldSettings fs = new FieldSettings(field);
                                switch (fs.ControlType)
                                {
                                    case ControlType.UserSelector:
                                    case ControlType.Selector:
                                        string key = proid + fs.PageID + fs.Field;
                                        // Placeholders in the selector SQL are filled from that
                                        // program's default values. If the query returns rows,
                                        // they are cached under proid + PageID + Field, which
                                        // GetSelectorText reads. Otherwise the whole source table,
                                        // filtered by company, is cached under the table name,
                                        // which GetFieldSourceDatas reads.
                                        List<Dictionary<string, string>> tempDatas = DBHelper.GetDataList(ProgramSettings.FormatFieldSign(fs.SqlScript, defaultValues[proid][fs.PageID]));
                                        if (tempDatas == null || tempDatas.Count == 0)
                                        {
                                            tempDatas = DBHelper.GetDataList("select * from {0} where no_comp='{1}'", fs.TableName, EscapeSql(Common.UD.NO_COMP));
                                            SaveLocalDatas(fs.TableName, tempDatas);
                                        }
                                        else
                                        {
                                            SaveLocalDatas(key, tempDatas);
                                        }
                                        break;
                                }
                            }
                            #endregion
                            System.Console.WriteLine("Selector Datas Loaded Over");
                            break;
                    }
                }

                // Reached only when datachange was true and every row finished without escaping to
                // the outer catch.
                _OffLine.handler.Post(delegate()
                {
                    MessageBox.Show(Common.CurrentActivity, string.Empty, "離線數據下載成功");
                });


            }
            catch (System.Exception ex)
            {
                // Clearing datachange stops the finally block from writing OffLineUpdateTime, so
                // the next Down tries the full download again.
                datachange = false;//下载失败不记录更新时间，下次重新下载
                _OffLine.handler.Post(delegate()
                {
                    MessageBox.Show(Common.CurrentActivity, string.Empty, "離線數據下載失敗");
                });
                System.Console.WriteLine(ex.ToString());
            }
            finally
            {
                // Cleared on every exit from the try block, including the early return taken when
                // nothing changed.
                _Loading = false;
                if (datachange)
                {
                    System.Console.WriteLine("離線數據下載完畢");
                    // Saves the local current time, which the next Down compares with each DT_TRN.
                    Settings.SetXml("OffLineUpdateTime", DateTime.Now.ToString(), true);
                }
                _OffLine.handler.Post(delegate()
                {
                    try
                    {
                        // Any error from closing the dialog is swallowed.
                        pd.Dismiss();
                    }
                    catch
                    {

                    }
                });
            }
        }

        /// <summary>
        /// Deleting the settings file makes the next Down run a full download. This uses _OffLine
        /// without creating it.
        /// </summary>
        public static void Reset()
        {
            File file = new File(_OffLine.XmlDir + "/Mobile_ProgramSettings");
            if (file.Exists())
            {
                file.Delete();
            }
        }
        /// <summary>
        /// Serializes any object to JSON and overwrites the file named fileName in XmlDir, logging
        /// the row count when the data is a list of rows. Creating the shared instance here can
        /// also start the network thread.
        /// </summary>
        public static void SaveLocalDatas(string fileName, object data)
        {
            if (_OffLine == null)
            {
                _OffLine = new OffLine();
            }
            System.IO.File.WriteAllText(_OffLine.XmlDir + "/" + fileName, JsonConvert.SerializeObject(data));
            if (data is List<Dictionary<string, string>>)
            {
                System.Console.WriteLine(fileName + " Write Over Count:" + (data as List<Dictionary<string, string>>).Count.ToString());
            }
        }
        /// <summary>
        /// Returns the raw file text, or null when the file does not exist.
        /// </summary>
        public static string GetLocalJson(string fileName)
        {
            if (_OffLine == null)
            {
                _OffLine = new OffLine();
            }
            string path = _OffLine.XmlDir + "/" + fileName;
            if (!new File(path).Exists())
            {
                return null;
            }
            return System.IO.File.ReadAllText(path);
        }
        /// <summary>
        /// A missing or blank file yields an empty dictionary, so callers need no null check.
        /// </summary>
        public static Dictionary<string, string> GetLocalData(string fileName)
        {
            string json = GetLocalJson(fileName);
            if (string.IsNullOrWhiteSpace(json))
            {
                return new Dictionary<string, string>();
            }
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
        }
        /// <summary>
        /// A missing or blank file yields an empty list, so callers can loop over the result
        /// directly.
        /// </summary>
        public static List<Dictionary<string, string>> GetLocalDatas(string fileName)
        {
            string json = GetLocalJson(fileName);
            if (string.IsNullOrWhiteSpace(json))
            {
                return new List<Dictionary<string, string>>();
            }
            return JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(json);
        }

        /// <summary>
        /// 获取选单离线资料
        /// </summary>
        /// <param name="Field"></param>
        /// <returns></returns>
        public static List<Dictionary<string, string>> GetFieldSourceDatas(FieldSettings Field)
        {
            //选单档案资料
            List<Dictionary<string, string>> tempDatas = new List<Dictionary<string, string>>();
            //读取json原始数据
            string json = GetLocalJson(Field.TableName);
            //将json转换为Datatable
            DataTable oldDatas = DBHelper.JsonToDataTable(json);

            //获取where后的Sql条件
            int index = Field.SqlScript.ToLower().IndexOf("where");
            // Only a SqlScript that contains "where" gets filtered; without it the result is an
            // empty list. For "select * from T where A='x'", Substring(index + 6) skips "where "
            // and leaves A='x', whose placeholders are filled from the current form values.
            if (index != -1)
            {
                string sql = ProgramSettings.FormatFieldSign(Field.SqlScript.Substring(index + 6), Field.Parent.GetFormDatas());
                try
                {

                    // DataTable.Select takes ADO.NET filter expressions rather than SQL, so
                    // conditions it cannot parse throw and fall through to the catch.
                    foreach (DataRow row in oldDatas.Select(sql))
                    {
                        Dictionary<string, string> tempData = new Dictionary<string, string>();
                        foreach (DataColumn col in oldDatas.Columns)
                        {
                            tempData[col.ColumnName] = row[col.ColumnName].ToString();
                        }
                        tempDatas.Add(tempData);
                    }
                }
                catch
                {
                    // As a fallback, it builds equality filters from the fields this selector
                    // depends on (ChangeByForm) whose names are columns of the cached table, for
                    // example A='1' AND B='2'. When no such column exists, every cached row is
                    // returned unfiltered.
                    System.Console.WriteLine("設定過於複雜，不支持離線獲取");
                    List<string> sqls = new List<string>();
                    foreach (FieldSettings fs in Field.ChangeByForm.Values)
                    {
                        if (oldDatas.Columns.Contains(fs.Field))
                        {
                            sqls.Add(string.Format("{0}='{1}'", fs.Field, EscapeSql(fs.Control.Value)));
                        }
                    }
                    if (sqls.Count > 0)
                    {
                        string str = string.Join(" AND ",sqls);
                        foreach (DataRow row in oldDatas.Select(str))
                        {
                            Dictionary<string, string> tempData = new Dictionary<string, string>();
                            foreach (DataColumn col in oldDatas.Columns)
                            {
                                tempData[col.ColumnName] = row[col.ColumnName].ToString();
                            }
                            tempDatas.Add(tempData);
                        }
                    }
                    else
                    {
                        tempDatas = DBHelper.JsonToList(json);
                    }
                }

            }
            return tempDatas;
        }
        #endregion
        #region 读取具体离线数据

        /// <summary>
        /// 离线模式使用的菜单信息
        /// </summary>
        public static List<Dictionary<string, string>> Menus
        {
            get
            {
                // Logs the Check result. The menu rows are the cached program settings, with Name
                // and MenuID keys added as copies of ProName and ProID.
                System.Console.WriteLine("OffLine Mode:" + Check.ToString());
                List<Dictionary<string, string>> datas = GetLocalDatas("Mobile_ProgramSettings");
                foreach (Dictionary<string, string> data in datas)
                {
                    data["Name"] = data["ProName"];
                    data["MenuID"] = data["ProID"];
                }
                return datas;
            }
        }
        /// <summary>
        /// 离线模式下程序基本信息
        /// </summary>
        /// <param name="proid"></param>
        /// <returns></returns>
        public static List<Dictionary<string, string>> GetProgramSetting(string proid)
        {
            // Returns a one-row list for the first matching ProID, or null when none matches;
            // GetSettings instead returns an empty list in that case.
            List<Dictionary<string, string>> proSettings = OffLine.GetLocalDatas("Mobile_ProgramSettings");
            foreach (Dictionary<string, string> pro in proSettings)
            {
                if (pro["ProID"] == proid)
                {
                    List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
                    result.Add(pro);
                    return result;
                }
            }
            return null;
        }
        /// <summary>
        /// 离线模式下页面基本信息
        /// </summary>
        /// <param name="proid"></param>
        /// <returns></returns>
        public static List<Dictionary<string, string>> GetPageSettings(string proid)
        {
            return GetSettings(proid, "PageSettings");
        }
        /// <summary>
        /// 离线模式下栏位基本信息
        /// </summary>
        /// <param name="proid"></param>
        /// <returns></returns>
        public static List<Dictionary<string, string>> GetFieldSettings(string proid)
        {
            return GetSettings(proid, "FieldSettings");
        }
        public static List<Dictionary<string, string>> GetFieldMap(string proid)
        {
            return GetSettings(proid, "FieldMap");
        }
        /// <summary>
        /// Reads the file "Mobile_" + type (so "FieldSettings" reads Mobile_FieldSettings) and
        /// keeps only the rows whose ProID matches.
        /// </summary>
        public static List<Dictionary<string, string>> GetSettings(string proid, string type)
        {
            List<Dictionary<string, string>> oldDatas = GetLocalDatas("Mobile_" + type);
            List<Dictionary<string, string>> newDatas = new List<Dictionary<string, string>>();
            foreach (Dictionary<string, string> data in oldDatas)
            {
                if (data["ProID"] == proid)
                {
                    newDatas.Add(data);
                }
            }
            // Only field settings are sorted, by numeric SortNo in ascending order. If either
            // SortNo fails to convert, the pair compares equal, and List.Sort is not stable, so
            // tied rows may change order.
            if (type == "FieldSettings")
            {
                //关于SortNo进行一次默认排序
                newDatas.Sort(delegate(Dictionary<string, string> left, Dictionary<string, string> right)
                {
                    try
                    {
                        int leftint = Convert.ToInt32(left["SortNo"]);
                        int rightint = Convert.ToInt32(right["SortNo"]);
                        if (leftint > rightint)
                        {
                            return 1;
                        }
                        if (leftint == rightint)
                        {
                            return 0;
                        }
                        return -1;
                    }
                    catch
                    {
                        return 0;
                    }
                });
            }

            return newDatas;
        }
        /// <summary>
        /// Holds one program's defaults in static fields and reloads them only when the current
        /// program ID differs from _ProID. Any failure, such as a missing file, page or field,
        /// returns an empty string.
        /// </summary>
        public static string GetDefaultValue(FieldSettings fs)
        {
            try
            {
                ProgramSettings pro = Common.CurrentPro;
                if (_ProID != pro.ProID)
                {
                    _ProID = pro.ProID;

                    _DefaultValues = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(GetLocalJson(pro.ProID + "DefaultValues"));
                }

                return _DefaultValues[fs.PageID][fs.Field];
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Program whose defaults are loaded in _DefaultValues; it starts null, so the first call
        /// always loads.
        /// </summary>
        private static string _ProID;
        private static Dictionary<string, Dictionary<string, string>> _DefaultValues;

        /// <summary>
        /// Reads the options cached under ProID + PageID + Field and returns the display text of
        /// the first row whose value field equals the control's value, or an empty string. It does
        /// not read the whole-table fallback that Down may have cached instead.
        /// </summary>
        public static string GetSelectorText(FieldSettings fs)
        {
            foreach (Dictionary<string, string> item in GetLocalDatas(fs.Parent.ProID + fs.PageID + fs.Field))
            {
                if (item[fs.ValueField] == fs.Control.Value)
                {
                    return item[fs.DisplayField];
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// 获取离线权限记录值
        /// </summary>
        /// <param name="proid"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetPermissions(string proid)
        {
            // Reads Sys_Permissions as written by Down. A program missing from it gets all six YN_
            // flags set to "N".
            Dictionary<string, string> datas = JsonConvert.DeserializeObject<Dictionary<string, string>>(GetLocalJson("Sys_Permissions"));
            if (datas.ContainsKey(proid))
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(datas[proid]);
            }
            else
            {
                datas = new Dictionary<string, string>()
                {
                    {"YN_ADD","N"},
                    {"YN_UPD","N"},
                    {"YN_DEL","N"},
                    {"YN_DADD","N"},
                    {"YN_DUPD","N"},
                    {"YN_DDEL","N"}
                };
                return datas;
            }
        }

        /// <summary>
        /// Applies one offline edit to the page's cached row list. For "ins" and "upd" it looks for
        /// a row whose IsKey fields all match, and the last match wins. A match is updated in
        /// place; with no match an "ins" is appended and an "upd" shows a message. "del" removes
        /// matching rows that were added offline and marks the others. Any other state is appended.
        /// Every path returns an empty string.
        /// </summary>
        public static string SaveDatas(Dictionary<string, string> datas, string pageid = null)
        {
            ProgramSettings pro = Common.CurrentPro;
            if (pageid == null) pageid = pro.PageID;
            string key = pro.ProID + pageid + "ProgramDatas";
            Dictionary<string, string> oldData = null;
            List<Dictionary<string, string>> list = GetLocalDatas(key);
            switch (datas["__RowState"])
            {
                case "ins":
                case "upd":
                    // Field settings of the target page, looked up by field name; only those with
                    // IsKey take part in matching.
                    Dictionary<string, FieldSettings> fields = pro.Fields[pageid];
                    foreach (Dictionary<string, string> temp in list)
                    {
                        //判断是否为需要修改的数据
                        bool ischange = true;
                        foreach (FieldSettings field in fields.Values)
                        {
                            if (field.IsKey)
                            {
                                if (temp[field.Field] != datas[field.Field])
                                {
                                    ischange = false;
                                }
                            }
                        }
                        if (ischange)
                        {
                            oldData = temp;
                        }
                    }
                    if (oldData == null)
                    {
                        if (datas["__RowState"] == "ins")
                        {
                            list.Add(datas);
                            System.Console.WriteLine("更新前(新增)：" + JsonConvert.SerializeObject(datas));
                        }
                        else
                        {
                            MessageBox.Show("沒找到需要修改的資料");
                            return string.Empty;
                        }
                    }
                    else
                    {
                        System.Console.WriteLine("更新前(修改)：" + JsonConvert.SerializeObject(oldData));
                        foreach (string k in oldData.Keys.ToList())
                        {
                            // Keeps an offline-added row marked "ins", so editing it before upload
                            // still uploads an insert. A synced row ("none") takes the incoming
                            // state instead, for example "upd". Only keys the stored row already
                            // has are copied.
                            if (k == "__RowState" && oldData[k] == "ins") continue;
                            if (datas.ContainsKey(k))
                            {
                                oldData[k] = datas[k];
                            }
                        }
                        System.Console.WriteLine("更新后：" + JsonConvert.SerializeObject(oldData));
                    }
                    break;
                case "del":
                    // Loops over a copy so that rows can be removed inside the loop.
                    foreach (Dictionary<string, string> temp in list.ToList())
                    {
                        bool isremove = true;
                        foreach (FieldSettings field in pro.Fields[pageid].Values)
                        {
                            if (field.IsKey)
                            {
                                if (temp[field.Field] != datas[field.Field])
                                {
                                    isremove = false;
                                }
                            }
                        }
                        if (isremove)
                        {
                            //离线新增的资料直接移除，其余标记删除，待上线后上传
                            if (temp["__RowState"] == "ins")
                                list.Remove(temp);
                            else
                                temp["__RowState"] = "del";
                        }
                    }
                    break;
                default:
                    list.Add(datas);
                    break;
            }

            // The whole list is written back, even when a failed "upd" lookup returned early
            // before reaching this point in other cases.
            SaveLocalDatas(key, list);
            return string.Empty;
        }

        /// <summary>
        /// Returns the page's cached rows without those marked "del". A "Body" page while the head
        /// is in Browse state gets an empty list. When a head record is passed as JSON, body rows
        /// whose key-mapped field differs from the head are dropped, and the rest are then sorted.
        /// </summary>
        public static List<Dictionary<string, string>> GetDatas(string pageid = null, string json = null)
        {
            ProgramSettings pro = Common.CurrentPro;
            if (pageid == null) pageid = pro.PageID;
            if (pageid == "Body" && pro.Status["Head"] == DataState.Browse)
            {
                return new List<Dictionary<string, string>>();
            }
            List<Dictionary<string, string>> list = GetLocalDatas(pro.ProID + pageid + "ProgramDatas");
            // Removes rows only from this loaded copy; the marked rows stay on disk for
            // UploadDatas.
            list.RemoveAll(d => d["__RowState"] == "del");

            if (!string.IsNullOrWhiteSpace(json))
            {
                Dictionary<string, string> head = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

                if (pageid == "Body")
                {
                    foreach (Dictionary<string, string> item in list.ToList())
                    {
                        foreach (FieldMap fm in pro.FieldMaps)
                        {
                            // With a key map from head field NO to body field NO and head NO=A,
                            // body rows with NO=A, or without a NO key, are kept. Removing an item
                            // that an earlier map already removed just returns false.
                            if (fm.IsKeyMap && item.ContainsKey(fm.Field2) && head.ContainsKey(fm.Field1) && item[fm.Field2] != head[fm.Field1])
                            {
                                list.Remove(item);
                            }
                        }
                    }
                }
            }

            #region 排序
            // Each field with an OrderBy sorts the whole list again, in field order. List.Sort is
            // not stable, so a later sort does not keep the earlier order as a tie-breaker.
            foreach (FieldSettings fs in pro.Fields[pageid].Values)
            {
                if (fs.OrderBy != DataOrderBy.None)
                {
                    list.Sort(delegate(Dictionary<string, string> left, Dictionary<string, string> right)
                       {
                           // Date fields compare as DateTime, and a conversion failure counts as
                           // equal; all other fields compare as case-insensitive ordinal strings.
                           if (fs.ControlType == ControlType.DateField)
                           {
                               try
                               {
                                   DateTime leftdt = Convert.ToDateTime(left[fs.Field]);
                                   DateTime rightdt = Convert.ToDateTime(right[fs.Field]);
                                   if (leftdt > rightdt)
                                   {
                                       return fs.OrderBy == DataOrderBy.Asc ? 1 : -1;
                                   }
                                   if (leftdt < rightdt)
                                   {
                                       return fs.OrderBy == DataOrderBy.Asc ? -1 : 1;
                                   }
                                   return 0;
                               }
                               catch
                               {
                                   return 0;
                               }
                           }
                           else
                           {
                               if (string.Compare(left[fs.Field], right[fs.Field], StringComparison.OrdinalIgnoreCase) > 0)
                               {
                                   return fs.OrderBy == DataOrderBy.Asc ? 1 : -1;
                               }
                               if (string.Compare(left[fs.Field], right[fs.Field], StringComparison.OrdinalIgnoreCase) < 0)
                               {
                                   return fs.OrderBy == DataOrderBy.Asc ? -1 : 1;
                               }
                               return 0;
                           }
                       });
                }
            }
            #endregion

            return list;
        }

        /// <summary>
        /// Appends a file action to the SystemFileDatas queue: "ins" with a path to upload, or
        /// "del" with an empty path as DeleteFile sends. Entries for the same guid are not merged.
        /// </summary>
        public static void SaveFile(string guid, string path, string type = "ins")
        {
            string key = "SystemFileDatas";
            List<Dictionary<string, string>> list = GetLocalDatas(key);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["guid"] = guid;
            dic["type"] = type;
            dic["path"] = path;
            list.Add(dic);

            SaveLocalDatas(key, list);
        }
        public static void DeleteFile(string guid)
        {
            OffLine.SaveFile(guid, string.Empty, "del");
        }

        /// <summary>
        /// Run entries are executed through DBHelper.ExecuteScalar on upload; Command entries go to
        /// HttpRequest.ExecuteCommand together with their stored datas.
        /// </summary>
        public enum OffLineSqlType
        {
            Run,
            Command
        }

        /// <summary>
        /// Appends a command to SystemSqlCommandDatas and returns null. UploadDatas reads datas
        /// back as a string array for Command entries, and a null datas is stored as an empty
        /// string.
        /// </summary>
        public static string SaveSqlCommand(string sql, OffLineSqlType t = OffLineSqlType.Run, object datas = null)
        {
            string key = "SystemSqlCommandDatas";
            List<Dictionary<string, string>> list = GetLocalDatas(key);
            Dictionary<string, string> dic = new Dictionary<string, string>()
            {
                {"type",t.ToString()},
                {"sql",sql},
                {"datas",datas==null?string.Empty:JsonConvert.SerializeObject(datas)}
            };
            list.Add(dic);

            SaveLocalDatas(key, list);
            return null;
        }

        /// <summary>
        /// Queues a detail addition for one program, page and field; UploadDatas replays it through
        /// Command.AddDetail.
        /// </summary>
        public static void AddDetail(string proid, string pageid, string field, Dictionary<string, string> datas)
        {
            string key = "SystemCommandDetail";
            List<Dictionary<string, string>> list = GetLocalDatas(key);
            Dictionary<string, string> dic = new Dictionary<string, string>()
            {
                {"proid",proid},
                {"pageid",pageid},
                {"field",field},
                {"datas",JsonConvert.SerializeObject(datas)}
            };
            list.Add(dic);

            SaveLocalDatas(key, list);
        }
        #endregion
        #region 私有相关函数
        /// <summary>
        /// Doubles single quotes so the value can sit inside '...' in built SQL; null is returned
        /// unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// 上传离线数据
        /// 流程:
        /// 1.后台档案数据存档
        /// 2.上传文件
        /// 3.执行后台相关命令(存储过程)
        /// </summary>
        private void UploadDatas()
        {
            try
            {
                // Checked again because the network or the setting may have changed since Interval
                // decided to upload.
                if (!Common.IsOnline || !AllowOffLine)
                {
                    return;
                }

                while (_Loading)
                {
                    System.Threading.Thread.Sleep(10000);
                }

                _Loading = true;

                System.Text.StringBuilder msg = new System.Text.StringBuilder();
                // Not reset for each page, so once any row has been sent, later pages' lists are
                // rewritten too.
                bool isChange = false;
                string signkey = "__RowState";


                int count = 0;
                #region 上传档案数据
                Dictionary<string, ProgramSettings> pros = new Dictionary<string, ProgramSettings>();
                // Walks every cached page except Query, building ProgramSettings once per program,
                // and sends each row not marked "none" through HttpRequest.UpdateDatas. A
                // non-empty reply is treated as an error message and collected in msg.
                foreach (Dictionary<string, string> page in GetLocalDatas("Mobile_PageSettings"))
                {
                    string proid = page["ProID"];
                    string pageid = page["PageID"];
                    if (pageid == "Query") continue;
                    if (!pros.ContainsKey(proid))
                    {
                        pros[proid] = new ProgramSettings(proid);
                    }
                    ProgramSettings pro = pros[proid];
                    string datakey = proid + pageid + "ProgramDatas";
                    List<Dictionary<string, string>> datas = GetLocalDatas(datakey);
                    foreach (Dictionary<string, string> data in datas.ToList())
                    {
                        if (data.ContainsKey(signkey) && data[signkey] == "none") continue;
                        #region 临时栏位处理
                        // Rows flagged "__OffLineState"="temp" hold SysTemp_ keys whose values are
                        // queries. Each one runs now, and the first column of its result fills the
                        // field named after the 8-character prefix; for example, SysTemp_NO fills
                        // NO. The temp keys and the flag are removed whether or not a row came
                        // back.
                        if (data.ContainsKey("__OffLineState") && data["__OffLineState"] == "temp")
                        {
                            foreach (string key in data.Keys.ToList())
                            {
                                if (key.StartsWith("SysTemp_"))
                                {
                                    Dictionary<string, string> temp = DBHelper.GetData(data[key]);
                                    if (temp != null)
                                    {
                                        string field = key.Substring(8);
                                        //这里不考虑栏位不存在的情况
                                        string value = temp[temp.Keys.First()];
                                        data[field] = value;
                                    }
                                    data.Remove(key);
                                }
                            }
                            data.Remove("__OffLineState");
                        }
                        #endregion
                        // For inserts, fields with Constant or NowTime defaults are overwritten
                        // with the field setting's DefaultValue before sending.
                        if (data[signkey] == "ins")
                        {
                            foreach (FieldSettings fs in pro.Fields[pageid].Values)
                            {
                                switch (fs.DefaultType)
                                {
                                    case DefaultType.Constant:
                                    case DefaultType.NowTime:
                                        data[fs.Field] = fs.DefaultValue;
                                        break;
                                }
                            }
                        }

                        //插入json记录
                        string info = HttpRequest.UpdateDatas(proid, pageid, data);

                        // A reply mentioning a PRIMARY KEY constraint means the row already exists
                        // on the server, so it is sent once more as "upd".
                        if (info.IndexOf("PRIMARY KEY constraint") != -1)
                        {
                            System.Console.WriteLine("主键重复");
                            data[signkey] = "upd";
                            info = HttpRequest.UpdateDatas(proid, pageid, data);
                        }
                        // A row that failed keeps its state and is sent again on the next upload;
                        // a sent delete leaves the cache; any other sent row becomes "none".
                        if (!string.IsNullOrWhiteSpace(info))
                        {
                            msg.AppendLine(info);

                        }
                        else if (data[signkey] == "del")
                        {
                            datas.Remove(data);
                        }
                        else
                        {
                            data[signkey] = "none";
                        }
                        isChange = true;//只要执行更新必定更新json数据集
                        count++;
                    }
                    if (isChange)
                    {
                        // The page's list is written once, after all its rows have been handled.
                        OffLine.SaveLocalDatas(datakey, datas);
                    }
                }
                System.Console.WriteLine("离线Pro数据上传：" + count.ToString());
                #endregion

                #region 上传文件
                isChange = false;
                count = 0;

                List<Dictionary<string, string>> files = GetLocalDatas("SystemFileDatas");
                foreach (Dictionary<string, string> file in files.ToList())
                {
                    string guid = file["guid"];
                    // Delete entries are sent and dropped from the queue without checking the
                    // result.
                    if (file["type"] == "del")//如果删除文件直接删除json数据
                    {
                        HttpRequest.DeleteFile(guid);
                        files.Remove(file);
                        isChange = true;
                        continue;
                    }

                    // Files whose guid already has a row in SY0_UploadFile are dropped from the
                    // queue without uploading.
                    if (DBHelper.ExecuteScalar("select count(*) from SY0_UploadFile where guid='{0}'", EscapeSql(guid)) != "0")
                    {
                        files.Remove(file);
                        isChange = true;
                        continue;
                    }

                    string path = file["path"];

                    string filename = System.IO.Path.GetFileName(path);
                    //如果文件是图片则进行压缩后再上传
                    string ext = System.IO.Path.GetExtension(path).ToLower();
                    // .jpg and .png files are scaled by Common.ScaleBitmap with 1280 and 720 and
                    // re-encoded as JPEG at quality 100; other files are sent as stored. A failed
                    // upload stays queued.
                    if (ext == ".jpg" || ext == ".png")
                    {
                        Bitmap bitmap = Common.ScaleBitmap(path, 1280, 720);
                        MemoryStream ms = new MemoryStream();
                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                        var bytes = ms.ToArray();
                        //上传文件至服务器
                        if (HttpRequest.UploadImage(filename, bytes, guid))
                        {
                            files.Remove(file);
                            isChange = true;
                            count++;
                        }
                        ms.Close();
                        ms.Dispose();
                        bitmap.Recycle();

                    }
                    else
                    {
                        // Reads the whole file into memory with a single Read call sized to the
                        // stream length.
                        Stream myStream = new FileStream(path, FileMode.Open);
                        var myBytes = new byte[myStream.Length];
                        myStream.Read(myBytes, 0, myBytes.Length);
                        myStream.Flush();
                        myStream.Close();

                        //上传文件至服务器
                        if (HttpRequest.Upload(filename, myBytes, guid))
                        {
                            files.Remove(file);
                            isChange = true;
                            count++;
                        }
                    }
                }
                if (isChange)
                {
                    OffLine.SaveLocalDatas("SystemFileDatas", files);
                }
                System.Console.WriteLine("离线文件上传：" + count.ToString());
                #endregion

                #region 执行档案SqlCommand


                isChange = false;
                count = 0;
                List<Dictionary<string, string>> commands = GetLocalDatas("SystemSqlCommandDatas");
                foreach (Dictionary<string, string> command in commands.ToList())
                {
                    // Set for any queued entry, so the queue file is rewritten whenever it was
                    // non-empty.
                    isChange = true;
                    // "run" (any case) entries are executed, and a non-empty result counts as an
                    // error that keeps the entry for retry; other entries are removed after the
                    // call without checking its result.
                    if (string.Equals(command["type"], "run", StringComparison.OrdinalIgnoreCase))
                    {
                        string info = DBHelper.ExecuteScalar(command["sql"]);
                        if (!string.IsNullOrWhiteSpace(info))
                        {
                            msg.AppendLine(info);
                        }
                        else
                        {
                            commands.Remove(command);
                        }
                    }
                    else
                    {
                        HttpRequest.ExecuteCommand(command["sql"], JsonConvert.DeserializeObject<string[]>(command["datas"]));
                        commands.Remove(command);
                    }
                }

                if (isChange)
                {
                    OffLine.SaveLocalDatas("SystemSqlCommandDatas", commands);
                }
                #endregion

                #region 执行栏位SqlCommand

                isChange = false;
                // Reuses the files variable for the detail queue. Each entry loads its program on
                // the Head page in Edit state and replays AddDetail; if one throws, the outer
                // catch skips the save, so the whole queue stays on disk.
                files = GetLocalDatas("SystemCommandDetail");
                foreach (Dictionary<string, string> file in files.ToList())
                {
                    isChange = true;
                    ProgramSettings mypro = new ProgramSettings(file["proid"]);
                    mypro.PageID = "Head";
                    mypro.State = DataState.Edit;
                    FieldSettings fs = mypro.Fields[file["pageid"]][file["field"]];
                    Dictionary<string, string> datas = JsonConvert.DeserializeObject<Dictionary<string, string>>(file["datas"]);
                    Command.AddDetail(fs, datas, false);
                    files.Remove(file);
                }

                if (isChange)
                {
                    OffLine.SaveLocalDatas("SystemCommandDetail", files);
                }
                #endregion

                // Shows a toast on the UI thread, and then shows any collected server errors
                // together in one message box.
                handler.Post(delegate()
                {
                    string message = "離線數據上傳完畢";
                    MessageBox.Toast(Common.CurrentActivity, message);
                    System.Console.WriteLine(message);

                    if (msg.Length > 0)
                    {
                        MessageBox.Show(msg.ToString());
                    }
                });

            }
            catch (System.Exception ex)
            {
                // An exception stops the remaining steps; queues already saved before it keep
                // their changes.
                System.Console.WriteLine(ex.ToString());
            }
            finally
            {
                // Releases _Loading so that a waiting Down can continue.
                _Loading = false;
            }
        }


        #endregion
    }
}
