/*
 * Runs the actions configured on a field. Event walks the keys of the field's Command dictionary
 * in order and sends each to a case that queries a database, calls a URL, opens another program or
 * page, shares values, or changes other fields. The cases read form data through fs.Parent or the
 * shared Common.CurrentPro and post screen changes through a Handler. AddDetail builds a new Body
 * row from Head data and saves it, saving the head first while the form is still browsing.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using N = TalreVio;
using System.Text;
using System.Linq;
using TalreVio.Code;
using Android.Net;
using System.Data;
using Android.OS;
using TalreVio.Control;


namespace TalreVio
{
    public class Command
    {
        /// <summary>
        /// Returns null for every command except checkpermission, which returns its bool and ends
        /// the loop. A non-empty checksql result also returns early, so later keys do not run.
        /// </summary>
        public static object Event(FieldSettings fs, Context context = null)
        {
            if (fs.Command == null) return null;
            // The Handler is bound to the looper of the thread calling Event, so every
            // handler.Post below runs on that thread after the current work.
            Handler handler = new Handler();

            foreach (string cmd in fs.Command.Keys)
            {
                // A failing command is logged and the remaining keys still run.
                try
                {
                    switch (cmd)
                    {
                        case "openprogram"://OpenProgram
                            // Remove-then-add keeps one entry per program ID, replacing any
                            // earlier snapshot of the program being left.
                            if (Common.Pros.ContainsKey(Common.CurrentPro.ProID))
                                Common.Pros.Remove(Common.CurrentPro.ProID);
                            Common.Pros.Add(Common.CurrentPro.ProID, Common.CurrentPro);
                            JObject jo = (JObject)fs.Command["openprogram"];
                            var pro = new ProgramSettings(jo["proid"].ToString());
                            // Each values property names a query field of the target program; its
                            // value is looked up as a field of the current form and otherwise used
                            // as literal text. Example: {"CustNo":"ID"} with form data ID=42 gives
                            // CustNo the value 42, while {"Kind":"A"} with no field A gives Kind
                            // the value A.
                            Dictionary<string, string> dic = Common.CurrentPro.GetFormDatas();
                            //values
                            foreach (JProperty item in (IEnumerable<JToken>)jo["values"])
                            {
                                string k = item.Name;
                                string ov = item.Value.ToString();
                                if (pro.QueryFields.ContainsKey(k))
                                {
                                    FieldSettings pf = pro.QueryFields[k];
                                    pf.DefaultType = DefaultType.Content;
                                    pf.OriginalDefaultValue = dic.ContainsKey(ov) ? dic[ov] : ov;
                                }
                            }
                            Intent i;
                            switch (pro.ProType)
                            {
                                case ProType.Report: i = new Intent(context, typeof(TalreVio.ReportActivity)); break;
                                case ProType.Chart: i = new Intent(context, typeof(TalreVio.ChartActivity)); break;
                                default: i = new Intent(context, typeof(TalreVio.ListViewActivity1)); break;
                            }
                            i.PutExtra("PrePro", Common.CurrentPro.ProID);
                            // CurrentPro is switched to the target before StartActivity, and the
                            // PrePro extra carries the ID under which the previous program was
                            // stored in Common.Pros.
                            Common.CurrentPro = pro;
                            context.StartActivity(i);
                            break;
                        case "adddetail":
                            AddDetail(fs);
                            break;
                        case "changepermission"://ChangePermission
                            ChangePermission(fs);
                            break;
                        case "checkpermission":
                            return CheckPermission(fs);
                        case "refresh":
                            // The value is either a JSON array of strings passed to
                            // RefreshCurrentData, or true in any letter case to refresh without
                            // arguments; any other value does nothing.
                            object v = fs.Command[cmd];
                            if (v is JArray)
                            {
                                List<string> pexp = JsonConvert.DeserializeObject<List<string>>(v.ToString());
                                handler.Post(() =>
                                {
                                    Common.CurrentPro.Lists[fs.PageID].RefreshCurrentData(pexp);
                                });
                            }
                            else if (v.ToString().ToLower() == "true")
                            {
                                handler.Post(() =>
                                {
                                    Common.CurrentPro.Lists[fs.PageID].RefreshCurrentData();
                                });
                            }
                            break;
                        case "refreshlist":
                            handler.Post(() =>
                            {
                                Common.CurrentPro.Lists[fs.PageID].ReBind(true);
                            });
                            break;
                        case "runsql":
                            // Field signs are filled from the parent form's data, and the query
                            // always goes through ExecuteScalar, unlike checksql, which switches
                            // to the Lite call offline. A blank result shows nothing.
                            string re = DBHelper.ExecuteScalar(ProgramSettings.FormatFieldSign(fs.Command[cmd].ToString(), fs.Parent.GetFormDatas()));
                            if (!string.IsNullOrWhiteSpace(re))
                            {
                                handler.Post(() =>
                                {
                                    MessageBox.Show(Common.CurrentActivity, string.Empty, re);
                                });
                            }
                            break;
                        case "finish":
                            if (context != null)
                            {
                                handler.Post(() =>
                                {
                                    (context as Activity).Finish();
                                });
                            }
                            break;
                        case "checksql":
                            if (fs.ControlType == ControlType.FlowButton)
                                break;
                            string t = ProgramSettings.FormatFieldSign(fs.Command[cmd].ToString(), fs.Parent.GetFormDatas());
                            string re1 = OffLine.Check ? DBHelper.ExecuteScalarLite(t) : DBHelper.ExecuteScalar(t);
                            // A non-empty result counts as a rejection: it is shown and Event
                            // returns at once, so keys after checksql, such as runsql or finish,
                            // run only when the query returns empty.
                            if (!string.IsNullOrWhiteSpace(re1))
                            {
                                handler.Post(() =>
                                {
                                    MessageBox.Show(Common.CurrentActivity, string.Empty, re1);
                                });
                                return null;
                            }
                            break;
                        case "requesturl":
                            string url = ProgramSettings.FormatFieldSign(fs.Command[cmd].ToString(), fs.Parent.GetFormDatas());
                            // Anything not starting with http, which also covers https, is treated
                            // as relative. Example: Api/Save?id=5 becomes the GetUrl base followed
                            // by Api/Save?id=5.
                            if (!url.ToLower().StartsWith("http"))
                                url = HttpRequest.GetUrl("") + url;
                            string result = HttpRequest.Request(url, 60);
                            if (!string.IsNullOrWhiteSpace(result))
                            {
                                handler.Post(() =>
                                {
                                    MessageBox.Show(context, string.Empty, result);
                                });
                            }
                            break;
                        case "opengooglemap":
                            // The command value names the form field holding the coordinates. A
                            // missing field ends the case silently, and a blank one shows a
                            // message. Otherwise the map page opens full screen with that value as
                            // its l query parameter.
                            string openGoogleMapField = fs.Command[cmd].ToString();
                            var formDatas = fs.Parent.GetFormDatas();
                            if (!formDatas.ContainsKey(openGoogleMapField)) break;
                            if (string.IsNullOrWhiteSpace(formDatas[openGoogleMapField]))
                            {
                                MessageBox.Show(context, string.Empty, "沒有坐標數據!");
                                break;
                            }
                            FullScreenView.ShowViewFormUrl(context, HttpRequest.GetUrl("") + "Mobile/GoogleMap.html?l=" + formDatas[openGoogleMapField]);
                            break;
                        case "share":
                            // The value is a JSON array of field names when it starts with [, the
                            // word all for every field on the page, or else a single field name.
                            string sharefields = fs.Command[cmd].ToString();
                            var fss = Common.CurrentPro.Fields[fs.PageID];
                            StringBuilder sb = new StringBuilder();
                            if (sharefields.StartsWith("["))
                            {
                                foreach (string sf in JsonConvert.DeserializeObject<List<string>>(sharefields))
                                {
                                    ShareField(fss[sf], sb);
                                }
                            }
                            else if (sharefields == "all")
                            {
                                foreach (FieldSettings f in fss.Values)
                                {
                                    ShareField(f, sb);
                                }
                            }
                            else
                            {
                                ShareField(fss[sharefields], sb);
                            }
                            // The Name:value lines are appended to a fixed URI prefix and opened
                            // with a VIEW intent on the handler's thread.
                            string uri = "line://msg/text/" + sb.ToString();
                            Android.Net.Uri mediaPath = Android.Net.Uri.Parse(uri);
                            handler.Post(() =>
                            {
                                context.StartActivity(new Intent("android.intent.action.VIEW", mediaPath));
                            });
                            break;
                        case "changefields":
                            // The updates are handed to Common.Thread as one action. Inside it,
                            // control values are set through handler posts, while CurrentPro.Data
                            // is written directly.
                            JObject jobj = (JObject)fs.Command["changefields"];
                            Common.Thread(() =>
                            {
                                foreach (JProperty jp in jobj.Properties())
                                {
                                    // Each field fails on its own, so the remaining properties are
                                    // still applied.
                                    try
                                    {
                                        string field = jp.Name;
                                        // Field signs come from Common.CurrentPro's form data
                                        // here, not from fs.Parent as in the other cases.
                                        string value = ProgramSettings.FormatFieldSign(jp.Value.ToString(), Common.CurrentPro.GetFormDatas());
                                        string vl = value.ToLower().Trim();
                                        // A value starting with select or exe, after lowering and
                                        // trimming, runs as SQL and is replaced by its scalar. A
                                        // value starting with requesturl: loses those 11
                                        // characters and is fetched, and a relative path is
                                        // prefixed with UrlLocal rather than the GetUrl base.
                                        // Anything else is used as text.
                                        if (vl.StartsWith("select") || vl.StartsWith("exe"))
                                            value = DBHelper.ExecuteScalar(value);
                                        else if (vl.StartsWith("requesturl:"))
                                        {
                                            url = value.Substring(11);
                                            if (!url.ToLower().StartsWith("http"))
                                                url = HttpRequest.UrlLocal + url;
                                            value = HttpRequest.Request(url, 300);
                                        }
                                        // The control changes only when the field is on the
                                        // command's page, and Data only when it already holds the
                                        // key.
                                        var fss2 = Common.CurrentPro.Fields[fs.PageID];
                                        if (fss2.ContainsKey(field))
                                        {
                                            handler.Post(() =>
                                            {
                                                fss2[field].Control.Value = value;
                                            });
                                        }
                                        if (Common.CurrentPro.Data.ContainsKey(field))
                                            Common.CurrentPro.Data[field] = value;
                                    }
                                    catch (Exception exp)
                                    {
                                        System.Console.WriteLine(exp.ToString());
                                    }
                                }
                            });
                            break;
                    }
                }
                catch (Exception exp)
                {
                    System.Console.WriteLine(exp.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Adds one Body row from the adddetail map. fd holds the head values and is read from the
        /// Head page when null; hasResult false skips all feedback after saving. Errors escaping
        /// the steps are shown on the current activity and logged.
        /// </summary>
        public static void AddDetail(FieldSettings fs, Dictionary<string, string> fd = null, bool hasResult = true)
        {
            try
            {
                // Nothing happens while the form is loading data or when the command sits on the
                // Body page itself.
                if (fs.Parent.LoadDataing) return;
                if (fs.PageID == "Body") return;
                // A browsing form is saved first, and the save callback calls AddDetail(fs) again.
                // On that retry fd and hasResult fall back to their defaults.
                if (fs.Parent.State == DataState.Browse)
                {
                    fs.Parent.SaveDatas(Common.CurrentActivity, () =>
                    {
                        AddDetail(fs);
                   }, false);
                    return;
                }

                if (fd == null) fd = fs.Parent.GetFormDatas("Head");
                // The row starts with every Body field set to null, then each field map copies
                // head Field1 into body Field2. Example: Field1 OrderNo and Field2 ParentNo set
                // ParentNo from the head's OrderNo.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                var bodyfields = fs.Parent.Fields["Body"];
                foreach (FieldSettings cfs in bodyfields.Values) { dic.Add(cfs.Field, null); }
                foreach (FieldMap fmap in fs.Parent.FieldMaps) { dic[fmap.Field2] = fd[fmap.Field1]; }

                // Each property names a body field and a rule. A sql: (4 characters) or sqllite:
                // (8) prefix holds a query with field signs filled from fd, local:datetime gives
                // the current time, a head field name gives that field's value, and anything else
                // stays as written.
                foreach (KeyValuePair<string, JToken> jt in (JObject)fs.Command["adddetail"])
                {
                    string field = jt.Key;
                    string value = jt.Value.ToString();
                    try
                    {
                        if (value.ToLower().StartsWith("sql:"))
                        {
                            string Sql = ProgramSettings.FormatFieldSign(value.Substring(4), fd);
                            // Offline, a sql: query is not run. It is kept under SysTemp_ plus the
                            // field name, and the field gets a placeholder: a new GUID for a key
                            // field, TempData otherwise.
                            if (OffLine.Check)
                            {
                                dic["SysTemp_" + field] = Sql;
                                if (bodyfields.ContainsKey(field))
                                {
                                    if (bodyfields[field].IsKey)
                                        value = Guid.NewGuid().ToString();
                                    else
                                        value = "TempData";
                                }
                                else
                                    value = "TempData";
                            }
                            else
                            {
                                // Online, the value under the first key of the returned data is
                                // used, or empty when nothing comes back.
                                Dictionary<string, string> sqlData = DBHelper.GetData(Sql);
                                value = sqlData != null ? sqlData[sqlData.Keys.First()] : string.Empty;
                            }
                        }
                        else if (value.ToLower().StartsWith("sqllite:"))
                        {
                            string Sql = ProgramSettings.FormatFieldSign(value.Substring(8), fd);
                            if (OffLine.Check)
                            {
                                DataRow row = DBHelper.GetDataRowLite(Sql);
                                if (row == null || row.ItemArray == null || row.ItemArray.Length == 0)
                                {
                                    // When no row comes back, the table's row count is shown. The
                                    // table name is the word after the first from. Example: select
                                    // id from Items where x=1 puts start just past "from ", so
                                    // table is Items.
                                    int start = Sql.ToLower().IndexOf("from") + 5;
                                    string table = Sql.Substring(start).Split(' ')[0];
                                    MessageBox.Show("Table:" + table + " Count:" + DBHelper.ExecuteScalarLite("select count(*) from " + table));
                                }
                                value = row != null ? row[0].ToString() : string.Empty;
                            }
                            else
                            {
                                Dictionary<string, string> sqlData = DBHelper.GetData(Sql);
                                value = sqlData != null ? sqlData[sqlData.Keys.First()] : string.Empty;
                            }
                        }
                        else if (value.ToLower().StartsWith("local:"))
                        {
                            string[] lv = value.Substring(6).Split('|');
                            // Only datetime is handled; the part after | is a format, defaulting
                            // to yyyy/MM/dd when missing or blank. Example: local:datetime|HH:mm
                            // gives 14:05 at five past two in the afternoon. Other local: values
                            // keep their original text.
                            if (lv[0].ToLower() == "datetime")
                            {
                                var now = DateTime.Now;
                                value = now.ToString(lv.Length > 1 && lv[1].Trim() != string.Empty ? lv[1] : "yyyy/MM/dd");
                            }
                        }
                        else if (fd.ContainsKey(value))
                        {
                            value = fd[value];
                        }
                    }
                    catch (Exception exp)
                    {
                        System.Console.WriteLine("Command Event:" + value + " " + exp.ToString());
                        Common.WriteError("Command Event:" + value + " " + exp.ToString());
                        // A failing rule is logged and leaves its field empty instead of stopping
                        // the row.
                        value = string.Empty;
                    }
                    dic[field] = value;
                }

                // The row is marked as an insert; offline it is also flagged temp and saved
                // through OffLine.SaveDatas.
                dic["__RowState"] = "ins";
                string msg;
                if (OffLine.Check)
                {
                    dic["__OffLineState"] = "temp";
                    msg = OffLine.SaveDatas(dic, "Body");
                }
                else
                {
                    // 取號失敗或請求沒有回覆時不是新增成功：顯示原因
                    try
                    {
                        // ChangeAutoID runs on the row before UpdateDatas sends it. A null reply
                        // becomes the OMG resource text and an exception becomes its message, so
                        // msg is blank only when the reply itself is blank.
                        fs.Parent.ChangeAutoID(dic, "Body");
                        msg = HttpRequest.UpdateDatas(fs.Parent.ProID, "Body", dic) ?? Common.CurrentActivity.GetString(Resource.String.OMG);
                    }
                    catch (Exception ex)
                    {
                        msg = ex.Message;
                    }
                }
                // With hasResult false the row is saved, but no toast, list update or height
                // change follows.
                if (!hasResult) return;
                var con = ((Android.Views.View)fs.Control).Context;
                // A non-blank msg is shown as the failure text, and a blank one means success.
                if (!string.IsNullOrWhiteSpace(msg))
                {
                    MessageBox.Toast(con, msg);
                }
                else
                {
                    // For MasterDetail2 programs the saved row is appended to the in-memory Body
                    // list, which is rebound, and SetHeight(null) is called on a current
                    // ViewActivity.
                    if (fs.Parent.ProType == ProType.MasterDetail2)
                    {
                        var list = fs.Parent.Lists["Body"];
                        list.Datas.Add(dic);
                        list.ReBind(false);
                        if (Common.CurrentActivity != null)
                        {
                            if (Common.CurrentActivity is N.ViewActivity)
                                (Common.CurrentActivity as ViewActivity).SetHeight(null);
                        }
                    }
                    MessageBox.Toast(con, Resource.String.Addcomplete);
                }
            }
            catch (Exception exp)
            {
                try
                {
                    MessageBox.Show(Common.CurrentActivity, string.Empty, exp.ToString());
                }
                catch { }
                System.Console.WriteLine(exp.ToString());
            }
        }

        private static void ChangePermission(FieldSettings fs)
        {
            // Each entry applies when its value is notnull and this control is not empty, or when
            // it equals this control's value exactly. State on makes the listed fields editable
            // for new and edit, and any other state makes them read-only. A later match overrides
            // an earlier one. Example: {value:Y, state:off, fields:[Amount]} locks Amount once the
            // control holds Y.
            JArray ja = (JArray)fs.Command["changepermission"];
            var fss = fs.Parent.Fields[fs.PageID];
            for (int i = 0; i < ja.Count; i++)
            {
                JObject jobj = (JObject)ja[i];
                string value = jobj["value"].ToString();
                if ((value == "notnull" && fs.Control.Value != string.Empty) ||
                    value == fs.Control.Value)
                {
                    bool state = jobj["state"].ToString() == "on";
                    JArray fields = (JArray)jobj["fields"];
                    for (int j = 0; j < fields.Count; j++)
                    {
                        string field = fields[j].ToString();
                        fss[field].IsReadOnlyNew = !state;
                        fss[field].IsReadOnlyEdit = !state;
                    }
                }
            }
        }

        public static bool CheckPermission(FieldSettings fs)
        {
            if (fs.Command == null || !fs.Command.ContainsKey("checkpermission")) return true;
            JArray ja = (JArray)fs.Command["checkpermission"];
            var fss = fs.Parent.Fields[fs.PageID];
            // The first entry whose field's control equals value decides. A result that is
            // present, non-empty and not false allows; anything else denies. With no match the
            // check passes. Example: [{field:Status, value:Closed, result:false}] denies only
            // while Status is Closed.
            for (int i = 0; i < ja.Count; i++)
            {
                JObject jobj = (JObject)ja[i];
                string field = jobj["field"].ToString();
                string value = jobj["value"].ToString();
                JToken result = jobj["result"];
                if (fss[field].Control.Value == value)
                {
                    if (result != null && result.ToString() != string.Empty && result.ToString() != "false") return true;
                    else return false;
                }
            }
            return true;
        }

        private static void ShareField(FieldSettings fs, StringBuilder sb)
        {
            string value = null;
            // The listed control types contribute nothing. Selectors share their displayed Text
            // rather than the stored Value.
            switch (fs.ControlType)
            {
                case ControlType.Camere://图片
                case ControlType.FileUpload://文件
                case ControlType.FileUploadMultiple://文件
                case ControlType.Signature://手写签名
                case ControlType.CustSelector://自定义文本组件
                case ControlType.MultiSelector://多選文本組件
				case ControlType.CascadeChange:
                case ControlType.Image://图片
                case ControlType.UrlButton://跳转URL
                case ControlType.SqlButton://SQL命令
                case ControlType.FlowButton://流程
                case ControlType.CommandButton://CommandButton
                case ControlType.Phone://电话
                case ControlType.QRCodeText://条码
                case ControlType.PayCode://条码
                case ControlType.HtmlView: //HTML浏览
                case ControlType.VideoView:
                case ControlType.FaceButton:
                    break;
                case ControlType.Selector://下拉框
                    value = (fs.Control as iSelector).Text;
                    break;
                default:
                    value = fs.Control.Value;
                    break;
            }
            if (!string.IsNullOrWhiteSpace(value))
            {
                sb.AppendLine(fs.Name + ":" + value);
            }
        }
    }
}
