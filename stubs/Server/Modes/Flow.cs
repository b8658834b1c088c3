// Part of the stand-in for the back-end server: the approval flow (Flow) and its pages (FlowData, FlowHistory).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace TalreVio.Server
{
    // A flow is a WFlow (path '<FlowName>.xaml', the FlowButton field's DefaultValue) with steps WFlowStep from SeqId 1,
    // each for the members of a role (WFGroup/WFGroupUser) or one user; step 0 is the applicant. A submitted document
    // is a WFComment (its step SeqID, State Running/Approved/Rejected, the record's KeyValue; its program in
    // SYS_FLOWDATAS); who has to act on it is a WorkFlowTask row (ReceiveID, Type Approve/Plus/Notify) with Status
    // 'Waiting' until Done or Closed; what each one did is a WFHistory row.
    public static partial class Modes
    {
        // type, ... -> Waiting (NO_USER, NO_COMP): rows JSON of the items waiting for the user, newest first:
        // Date, CommentName (the sender), Title, CommentID, KeyValue, ExStatus.
        // ReturnSeq (CommentID): {"Data":[{SeqId,SeqName}]} of the steps before the item's own, {} when none.
        // Role (NO_USER, NO_COMP, FlowName): the user's roles, while that flow exists; RoleList: the company's roles.
        // Submit and "" (mode = approve/return/reject/notify/plus): see FlowSubmit and FlowAct.
        public static object Flow(Call c)
        {
            string user = c["NO_USER"] ?? string.Empty, comp = c["NO_COMP"] ?? string.Empty;
            switch (c["type"] ?? string.Empty)
            {
                case "Waiting":
                    return Db.Json(c.Db.Query("SELECT w.DT_SEND AS Date,IFNULL(u.USERNAME,w.Sender) AS CommentName,w.Title,"
                        + "w.id AS CommentID,w.KeyValue,IFNULL(w.ExStatus,'') AS ExStatus FROM WorkFlowTask t "
                        + "JOIN WFComment w ON w.id=t.InstanceID LEFT JOIN USERS u ON u.USERID=w.Sender "
                        + "WHERE t.ReceiveID=@0 AND w.NO_COMP=@1 AND t.Status='Waiting' ORDER BY w.DT_SEND DESC", user, comp));
                case "ReturnSeq":
                    Row w = c.Db.First("SELECT * FROM WFComment WHERE id=@0 AND NO_COMP=@1", c["CommentID"] ?? string.Empty, comp);
                    List<Row> steps = w == null ? new List<Row>() : Steps(c.Db, w).Where(s => Convert.ToInt32(s["SeqId"]) < Convert.ToInt32(w["SeqID"])).ToList();
                    return steps.Count == 0 ? "{}" : JsonConvert.SerializeObject(new { Data = steps.Select(s => new Row { { "SeqId", s.Text("SeqId") }, { "SeqName", s.Text("SeqName") } }) });
                case "Role":
                    return Db.Json(c.Db.Query("SELECT g.GROUPID,g.GROUPNAME FROM WFGroupUser m JOIN WFGroup g ON g.NO_COMP=m.NO_COMP AND g.GROUPID=m.GROUPID "
                        + "WHERE m.NO_COMP=@0 AND m.USERID=@1 AND EXISTS (SELECT 1 FROM WFlow f WHERE f.path IN (@2, @2 || '.xaml')) ORDER BY g.GROUPID",
                        comp, user, c["FlowName"] ?? string.Empty));
                case "RoleList":
                    return Db.Json(c.Db.Query("SELECT GROUPID,GROUPNAME FROM WFGroup WHERE NO_COMP=@0 ORDER BY GROUPID", comp));
                case "Submit":
                    return FlowSubmit(c, user, comp);
                case "":
                    return FlowAct(c, user, comp);
                default:
                    Handler.Log("Flow", "no such type: " + c["type"]);
                    return string.Empty;
            }
        }

        // fileName (the flow), role (one of the user's), proid and keys (JSON {key field: value}) of the record, remark,
        // signature, filePath -> {"status","msg","CommentID"}: a new document at the first step with a task for each
        // of its users, its CommentID written into the record's FlowButton field of that flow. Refused while the
        // record's earlier document still holds it (fn_CanChangeDataOfFlow2).
        static string FlowSubmit(Call c, string user, string comp)
        {
            string flowName = c["fileName"] ?? string.Empty, proid = c["proid"] ?? string.Empty;
            Func<string, string> refuse = msg => JsonConvert.SerializeObject(new Dictionary<string, string> { { "status", "false" }, { "msg", msg }, { "CommentID", string.Empty } });
            Row flow = c.Db.First("SELECT * FROM WFlow WHERE path IN (@0, @0 || '.xaml')", flowName);
            if (flow == null) return refuse("找不到流程：" + flowName);
            if (c.Db.First("SELECT 1 AS x FROM WFGroupUser WHERE NO_COMP=@0 AND USERID=@1 AND GROUPID=@2", comp, user, c["role"] ?? string.Empty) == null)
                return refuse("您不是所選的角色");

            string table = TableOf(c.Db, proid, "Head");
            var keys = JsonConvert.DeserializeObject<Dictionary<string, string>>(c["keys"] ?? "{}") ?? new Dictionary<string, string>();
            HashSet<string> columns = table == null ? new HashSet<string>() : Columns(c.Db, table);
            if (keys.Count == 0 || keys.Keys.Any(k => !columns.Contains(k))) return refuse("找不到要送簽的資料");
            string match = string.Join(" AND ", keys.Keys.Select((k, i) => Name(k) + "=@" + i));
            object[] keyArgs = keys.Values.Cast<object>().ToArray();
            Row record = c.Db.First("SELECT * FROM " + Name(table) + " WHERE " + match, keyArgs);
            if (record == null) return refuse("找不到要送簽的資料");
            string field = c.Db.Query("SELECT Field FROM Mobile_FieldSettings WHERE ProID=@0 AND PageID='Head' AND ControlType='FlowButton' AND DefaultValue=@1",
                proid, flowName).Select(f => f.Text("Field")).FirstOrDefault(columns.Contains);
            foreach (string earlier in new[] { c["CommentID"], field == null ? null : record.Text(field) })
            {
                if (!string.IsNullOrEmpty(earlier) && Procedures.fn_CanChangeDataOfFlow2(c.Db, earlier) != "N") return refuse("流程已存在，不得再次申請!");
            }
            Row first = Steps(c.Db, flow["id"]).FirstOrDefault(s => Convert.ToInt32(s["SeqId"]) > 0);
            List<string> users = first == null ? new List<string>() : Receivers(c.Db, comp, first, null);
            if (users.Count == 0) return refuse("流程「" + flowName + "」沒有可簽核的人員");

            string id = Guid.NewGuid().ToString(), keyValue = string.Join(",", keys.Values);
            c.Db.Execute("INSERT INTO WFComment (id, flow_id, NO_COMP, Title, Sender, DT_SEND, KeyValue, SeqID, State, Role) VALUES (@0,@1,@2,@3,@4,@5,@6,@7,'Running',@8)",
                id, flow["id"], comp, (flow.Text("Title") ?? flowName) + " " + keyValue, user, Now(), keyValue, first["SeqId"], c["role"]);
            c.Db.Execute("INSERT INTO SYS_FLOWDATAS (ProID, LISTID) VALUES (@0,@1)", proid, id);
            AddTasks(c.Db, id, first["SeqId"], "Approve", users);
            History(c, id, 0, "申請人", "送出", c["remark"]);
            if (field != null) c.Db.Execute("UPDATE " + Name(table) + " SET " + Name(field) + "=@" + keyArgs.Length + " WHERE " + match, keyArgs.Append(id).ToArray());
            return JsonConvert.SerializeObject(new Dictionary<string, string> { { "status", "true" }, { "msg", "已送出簽核，等待「" + first.Text("SeqName") + "」" }, { "CommentID", id } });
        }

        // CommentID, mode and the action form (Memo, signature, filePath; SeqID to return to; Roles to notify; list of
        // roles to add as signers) -> the message the app shows. The user's waiting task of the document is what acts:
        // a Notify task is only read, a Plus task only signed; an Approve task moves the document on once no added
        // signer is waiting (to the next step, or approved after the last), returns it to an earlier step or rejects it.
        static string FlowAct(Call c, string user, string comp)
        {
            string id = c["CommentID"] ?? string.Empty, mode = c["mode"] ?? string.Empty;
            Row w = c.Db.First("SELECT * FROM WFComment WHERE id=@0 AND NO_COMP=@1", id, comp);
            if (w == null) return "找不到這筆簽核";
            if (w.Text("ExStatus") == "Rescind") return "撤銷的簽核無法做此操作";
            if (w.Text("State") != "Running") return "這筆簽核已結案";
            Row task = c.Db.First("SELECT rowid AS n, Type FROM WorkFlowTask WHERE InstanceID=@0 AND ReceiveID=@1 AND Status='Waiting' "
                + "ORDER BY CASE IFNULL(Type,'Approve') WHEN 'Approve' THEN 0 WHEN 'Plus' THEN 1 ELSE 2 END", id, user);
            if (task == null) return "您沒有這筆簽核的待辦";
            string type = task.Text("Type") ?? "Approve";
            int seq = Convert.ToInt32(w["SeqID"]);
            string seqName = StepName(c.Db, w, seq);
            if (type != "Approve" && mode != "approve") return "知會或加簽的人員只能核准";

            switch (mode)
            {
                case "approve":
                    if (type == "Approve" && c.Db.First("SELECT 1 AS x FROM WorkFlowTask WHERE InstanceID=@0 AND Type='Plus' AND Status='Waiting'", id) != null)
                        return "尚有加簽人員未簽核";
                    c.Db.Execute("UPDATE WorkFlowTask SET Status='Done' WHERE rowid=@0", task["n"]);
                    History(c, id, seq, seqName, type == "Notify" ? "已閱" : type == "Plus" ? "加簽核准" : "核准", c["Memo"]);
                    if (type != "Approve") return type == "Notify" ? "已閱" : "加簽完成";
                    CloseTasks(c.Db, id, "'Approve'");
                    Row next = Steps(c.Db, w).FirstOrDefault(s => Convert.ToInt32(s["SeqId"]) > seq);
                    if (next == null)
                    {
                        c.Db.Execute("UPDATE WFComment SET State='Approved' WHERE id=@0", id);
                        CloseTasks(c.Db, id, "'Notify'");
                        return "核准完成，流程已結案";
                    }
                    c.Db.Execute("UPDATE WFComment SET SeqID=@1 WHERE id=@0", id, next["SeqId"]);
                    AddTasks(c.Db, id, next["SeqId"], "Approve", Receivers(c.Db, comp, next, w.Text("Sender")));
                    return "核准完成，已送至「" + next.Text("SeqName") + "」";
                case "return":
                    Row back = Steps(c.Db, w).FirstOrDefault(s => s.Text("SeqId") == c["SeqID"] && Convert.ToInt32(s["SeqId"]) < seq);
                    if (back == null) return "請選擇退回步驟";
                    CloseTasks(c.Db, id, "'Approve','Plus'");
                    c.Db.Execute("UPDATE WFComment SET SeqID=@1 WHERE id=@0", id, back["SeqId"]);
                    AddTasks(c.Db, id, back["SeqId"], "Approve", Receivers(c.Db, comp, back, w.Text("Sender")));
                    History(c, id, seq, seqName, "退回至「" + back.Text("SeqName") + "」", c["Memo"]);
                    return "已退回至「" + back.Text("SeqName") + "」";
                case "reject":
                    c.Db.Execute("UPDATE WFComment SET State='Rejected' WHERE id=@0", id);
                    CloseTasks(c.Db, id, "'Approve','Plus','Notify'");
                    History(c, id, seq, seqName, "駁回", c["Memo"]);
                    return "已駁回，流程結束";
                case "notify":
                case "plus":
                    string kind = mode == "notify" ? "Notify" : "Plus", word = mode == "notify" ? "知會" : "加簽";
                    var roles = (c[mode == "notify" ? "Roles" : "list"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries);
                    var added = new List<string>();
                    foreach (string role in roles)
                    {
                        foreach (string u in Receivers(c.Db, comp, new Row { { "GROUPID", role } }, null))
                        {
                            if (u.Equals(user, StringComparison.OrdinalIgnoreCase) || added.Contains(u, StringComparer.OrdinalIgnoreCase)
                                || c.Db.First("SELECT 1 AS x FROM WorkFlowTask WHERE InstanceID=@0 AND ReceiveID=@1 AND Status='Waiting'", id, u) != null) continue;
                            added.Add(u);
                        }
                    }
                    if (added.Count == 0) return "所選角色沒有可" + word + "的人員";
                    AddTasks(c.Db, id, seq, kind, added);
                    string names = string.Join("、", added.Select(u => c.Db.First("SELECT USERNAME FROM USERS WHERE USERID=@0", u)?.Text("USERNAME") ?? u));
                    History(c, id, seq, seqName, word + "：" + names, c["Memo"]);
                    return "已" + word + "：" + names;
                default:
                    return "不明的簽核動作：" + mode;
            }
        }

        #region flow data
        static List<Row> Steps(Db db, object flowId)
        {
            return db.Query("SELECT * FROM WFlowStep WHERE flow_id=@0 ORDER BY SeqId", flowId);
        }

        // The steps of a document's flow, the applicant (step 0) first.
        static List<Row> Steps(Db db, Row w)
        {
            var steps = Steps(db, w["flow_id"]);
            steps.Insert(0, new Row { { "SeqId", 0L }, { "SeqName", "申請人" } });
            return steps;
        }

        static string StepName(Db db, Row w, int seq)
        {
            return Steps(db, w).FirstOrDefault(s => Convert.ToInt32(s["SeqId"]) == seq)?.Text("SeqName") ?? seq.ToString();
        }

        // Who acts at a step: its user, else the members of its role in the company; the applicant at step 0.
        static List<string> Receivers(Db db, string comp, Row step, string sender)
        {
            if (step.Text("SeqId") == "0") return new List<string> { sender };
            if (!string.IsNullOrEmpty(step.Text("USERID"))) return new List<string> { step.Text("USERID") };
            return db.Query("SELECT USERID FROM WFGroupUser WHERE NO_COMP=@0 AND GROUPID=@1 ORDER BY USERID", comp, step.Text("GROUPID") ?? string.Empty)
                .Select(r => r.Text("USERID")).ToList();
        }

        static void AddTasks(Db db, string id, object seq, string type, IEnumerable<string> users)
        {
            foreach (string u in users)
            {
                db.Execute("INSERT INTO WorkFlowTask (InstanceID, ReceiveID, Status, SeqID, Type) VALUES (@0,@1,'Waiting',@2,@3)", id, u, seq, type);
            }
        }

        // Ends the waiting tasks of those types ('Approve','Plus') nobody needs to do any more.
        static void CloseTasks(Db db, string id, string types)
        {
            db.Execute("UPDATE WorkFlowTask SET Status='Closed' WHERE InstanceID=@0 AND Status='Waiting' AND IFNULL(Type,'Approve') IN (" + types + ")", id);
        }

        static void History(Call c, string id, int seq, string seqName, string action, string memo)
        {
            c.Db.Execute("INSERT INTO WFHistory (CommentID, SeqId, SeqName, USERID, Action, Memo, Signature, FilePath, DT_ACT) VALUES (@0,@1,@2,@3,@4,@5,@6,@7,@8)",
                id, seq, seqName, c["NO_USER"], action, memo, c["signature"], c["filePath"], Now());
        }

        static string Now()
        {
            return DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
        }
        #endregion

        #region pages
        // Mobile/Flow/FlowData.aspx?ProID&CommentID&NO_COMP&Cipher (Common.Encrypt of the user's Datas) -> the document:
        // title, sender, date, where it stands, and the record's visible Head fields (selectors by their text).
        public static async Task FlowDataPage(HttpContext ctx, Db db, string baseUrl)
        {
            var q = ctx.Request.Query.ToDictionary(p => p.Key, p => p.Value.ToString(), StringComparer.OrdinalIgnoreCase);
            var page = new StringBuilder();
            lock (db.Gate)
            {
                ctx.Response.StatusCode = FlowData(db, q, page);
            }
            await SendPage(ctx, "FlowData.aspx", page);
        }

        static int FlowData(Db db, Dictionary<string, string> q, StringBuilder page)
        {
            string comp = Get(q, "NO_COMP"), user;
            try
            {
                var ud = JsonConvert.DeserializeObject<Dictionary<string, string>>(Crypto.Decrypt(Get(q, "Cipher"), Crypto.EnvelopeKey));
                user = Get(ud, "NO_USER");
                if (Get(ud, "NO_COMP") != comp || Procedures.fn_ChkUserValid(db, user) != "Y"
                    || db.First("SELECT 1 AS x FROM SY0_USERD3 WHERE NO_USER=@0 AND NO_COMP=@1", user, comp) == null) user = null;
            }
            catch (Exception)
            {
                user = null;
            }
            if (user == null)
            {
                page.Append("<h3>驗證失敗</h3>\n");
                return 403;
            }
            Row w = Document(db, q, page);
            if (w == null) return 404;
            string proid = Get(q, "ProID");
            var keys = Fields(db, proid, "Head").Where(f => f.Text("IsKey") == "1").Select(f => f.Text("Field")).ToList();
            var values = (w.Text("KeyValue") ?? string.Empty).Split(',');
            var call = new Call { Db = db, Data = new Dictionary<string, string> { { "proid", proid }, { "pageid", "Head" }, { "values", "{}" } } };
            string sql = (string)QuerySqlBuilder(call);
            Row record = keys.Count == 0 || keys.Count != values.Length || string.IsNullOrEmpty(sql) ? null
                : db.First("SELECT * FROM (" + sql + ") r WHERE " + string.Join(" AND ", keys.Select((k, i) => "r." + Name(k) + "=@" + i)), values.Cast<object>().ToArray());
            if (record == null)
            {
                page.Append("<p>找不到單據資料：").Append(Html(w.Text("KeyValue"))).Append("</p>\n");
                return 200;
            }
            page.Append("<table border=\"1\">\n");
            foreach (Row f in Fields(db, proid, "Head").Where(f => f.Text("Visible") == "1" && f.Text("IsVirtualField") != "1" && f.Text("ControlType") != "FlowButton"))
            {
                string field = f.Text("Field");
                page.Append("<tr><th>").Append(Html(f.Text("Name"))).Append("</th><td>").Append(Html(record.Text(field + "_text") ?? record.Text(field))).Append("</td></tr>\n");
            }
            page.Append("</table>\n");
            return 200;
        }

        // Mobile/Flow/FlowHistory.aspx?NO_COMP&CommentID[&Type=1] -> Type=1: the steps of the flow, each passed, at hand
        // (with who is to act) or to come; otherwise every action taken on the document, its signature and attachment.
        public static async Task FlowHistoryPage(HttpContext ctx, Db db, string baseUrl)
        {
            var q = ctx.Request.Query.ToDictionary(p => p.Key, p => p.Value.ToString(), StringComparer.OrdinalIgnoreCase);
            var page = new StringBuilder();
            lock (db.Gate)
            {
                Row w = Document(db, q, page);
                ctx.Response.StatusCode = w == null ? 404 : 200;
                if (w != null && Get(q, "Type") == "1")
                {
                    int seq = Convert.ToInt32(w["SeqID"]);
                    string state = w.Text("State");
                    page.Append("<table border=\"1\">\n<tr><th>關卡</th><th>狀態</th></tr>\n");
                    foreach (Row s in Steps(db, w).Skip(1))
                    {
                        int n = Convert.ToInt32(s["SeqId"]);
                        string shown = state == "Approved" || n < seq ? "已通過" : n > seq ? "未到" : state == "Rejected" ? "已駁回"
                            : "簽核中：" + string.Join("、", db.Query("SELECT IFNULL(u.USERNAME,t.ReceiveID) AS Who FROM WorkFlowTask t LEFT JOIN USERS u ON u.USERID=t.ReceiveID "
                                + "WHERE t.InstanceID=@0 AND t.Status='Waiting' AND IFNULL(t.Type,'Approve')<>'Notify' ORDER BY t.rowid", w["id"]).Select(r => r.Text("Who")));
                        page.Append("<tr><td>").Append(Html(s.Text("SeqName"))).Append("</td><td>").Append(Html(shown)).Append("</td></tr>\n");
                    }
                    page.Append("</table>\n");
                }
                else if (w != null)
                {
                    page.Append("<table border=\"1\">\n<tr><th>時間</th><th>關卡</th><th>人員</th><th>動作</th><th>意見</th></tr>\n");
                    foreach (Row h in db.Query("SELECT h.*, IFNULL(u.USERNAME,h.USERID) AS Who, f.FileName FROM WFHistory h LEFT JOIN USERS u ON u.USERID=h.USERID "
                        + "LEFT JOIN SY0_UploadFile f ON f.GUID=h.FilePath WHERE h.CommentID=@0 ORDER BY h.rowid", w["id"]))
                    {
                        page.Append("<tr>").Append(string.Concat(new[] { "DT_ACT", "SeqName", "Who", "Action", "Memo" }.Select(k => "<td>" + Html(h.Text(k)) + "</td>")))
                            .Append(string.IsNullOrEmpty(h.Text("Signature")) ? string.Empty : "<td>簽名</td>")
                            .Append(string.IsNullOrEmpty(h.Text("FilePath")) ? string.Empty : "<td>附件：" + Html(h.Text("FileName") ?? h.Text("FilePath")) + "</td>").Append("</tr>\n");
                    }
                    page.Append("</table>\n");
                }
            }
            await SendPage(ctx, "FlowHistory.aspx", page);
        }

        // The document of CommentID in the company, its heading put on the page; null (and why) when there is none.
        static Row Document(Db db, Dictionary<string, string> q, StringBuilder page)
        {
            Row w = db.First("SELECT c.*, IFNULL(u.USERNAME,c.Sender) AS SenderName FROM WFComment c LEFT JOIN USERS u ON u.USERID=c.Sender "
                + "WHERE c.id=@0 AND c.NO_COMP=@1", Get(q, "CommentID"), Get(q, "NO_COMP"));
            if (w == null)
            {
                page.Append("<h3>尚無簽核紀錄</h3>\n");
                return null;
            }
            string state = w.Text("ExStatus") == "Rescind" ? "已撤銷" : w.Text("State") == "Approved" ? "已核准" : w.Text("State") == "Rejected" ? "已駁回"
                : "簽核中：" + StepName(db, w, Convert.ToInt32(w["SeqID"]));
            page.Append("<h3>").Append(Html(w.Text("Title"))).Append("</h3>\n<p>申請人：").Append(Html(w.Text("SenderName")))
                .Append("　送出：").Append(Html(w.Text("DT_SEND"))).Append("</p>\n<p>狀態：").Append(Html(state)).Append("</p>\n");
            return w;
        }

        static Task SendPage(HttpContext ctx, string name, StringBuilder page)
        {
            Handler.Log(name, ctx.Request.QueryString + " -> " + ctx.Response.StatusCode);
            ctx.Response.ContentType = "text/html; charset=utf-8";
            return ctx.Response.WriteAsync("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"></head><body>\n" + page + "</body></html>\n");
        }
        #endregion
    }
}
