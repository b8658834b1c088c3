// Jobs J15 and J16 against the server stand-in: acting on a pending approval (the tile, the list, the item's page, the
// action form with its phrases, signature and attachment) and submitting a record for approval; then the branches of
// the flow: return to a chosen step and reject, notify and added signers, rescinded items and the applicant's step.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class ApprovalTests
    {
        /// <summary>
        /// Each login script types a user number and password, taps SigninBtn and then picks
        /// community C01. Manager acts at 管理員審核 as 王大明, Chair at 主委核准 as 陳主委, and Resident is the
        /// applicant and added signer 林小美.
        /// </summary>
        const string Manager = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";
        const string Resident = "type et_No resident\ntype et_psd rs1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";
        const string Chair = "type et_No chair\ntype et_psd ch1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";
        // the first pending item, its menu's 簽核: the action dialog
        const string OpenItem = "tap Flow\nitem list 0\ntap btnMenu\ntap 簽核\n";
        // the action form's 確定, then the confirmation's: the server's answer is shown
        const string Send = "tap btnSave\ntap 確定\n";
        /// <summary>
        /// This is the id of the seeded pending document for R20240105001. The URLs use it as
        /// CommentID, WFComment uses it as id, and WorkFlowTask uses it as InstanceID.
        /// </summary>
        const string Item = "7e1f0c2a-9b3d-4e5f-a6b7-c8d9e0f1a201";

        /// <summary>
        /// Takes the address from the first "WebView url=" line of a screen dump. When no such line
        /// exists the failed match's group gives an empty string, and the asserts that follow then
        /// fail.
        /// </summary>
        static string Url(string screen)
        {
            return Regex.Match(screen, @"WebView url=(\S+)").Groups[1].Value;
        }

        /// <summary>
        /// Blocks on .Result. GetStringAsync throws on a non-success status, so a refused page
        /// fails the test with an AggregateException instead of returning its error text.
        /// </summary>
        static string Page(string url)
        {
            using var http = new HttpClient();
            return http.GetStringAsync(url).Result;
        }

        /// <summary>
        /// The script approves with a phrase, a drawn signature and an uploaded file, then goes
        /// back twice to the menu. Counting "tap 確定" from 0: occurrence 0 closes the signature pad,
        /// 1 confirms Send and shows the server's answer, and 2 closes that answer.
        /// </summary>
        [Fact]
        public void J15_TheApproverOpensThePendingItem_ApprovesItSignedWithAPhraseAndAFile_AndTheTileCountDrops()
        {
            using var server = new ServerRun();
            // A GUID in the name keeps concurrent runs apart, and the name is later matched in the
            // history row. The finally block deletes the file even when an assert fails.
            string file = Path.Combine(Path.GetTempPath(), "talrevio-quote-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "報價單 150 元");
            try
            {
                var run = server.Device(Manager + OpenItem + "tap 核准\ntap 請補充報價單後再送\ntap 簽名\nswipe writePad 10 10 200 120\ntap 確定\n"
                    + "tap 上傳附件\nfile " + file + "\nwait 1000\n" + Send + "tap 確定\nback\nback\nquit\n");
                Assert.True(run.ExitCode == 0, run.Report());
                Assert.DoesNotContain("!! ", run.Output);

                // Before acting, the manager's Flow tile counts one pending item.
                Assert.Contains("- [0] Flow | 1\n", run.After("tap \"C01"));
                Assert.Contains("時間: | 2024/06/03 09:30:00 | 委託人: | 林小美 | 流程名稱: | 報修費用核准 R20240105001", run.After("tap Flow"));
                var item = run.After("item list 0");
                Assert.StartsWith("== FlowContextActivity \"簽核明細\"", item);
                string data = Url(item);
                Assert.Contains("/login/Mobile/Flow/FlowData.aspx?ProID=P_REPAIR&CommentID=" + Item + "&NO_COMP=C01&Cipher=", data);
                // A pending item offers all five actions, in this order.
                Assert.Contains("Button \"核准\"\n      Button \"退回\"\n      Button \"駁回\"\n      Button \"知會\"\n      Button \"加簽\"", run.After("tap 簽核"));

                // the default phrase fills the comment, another phrase replaces it
                var form = run.After("tap 核准");
                // The phrase list starts at entry 1, whose text 同意 fills the comment. Tapping
                // another phrase replaces the comment rather than appending to it.
                Assert.Contains("iComboBox selected=1", form);
                Assert.Contains("iTextArea \"同意\"", form);
                Assert.Contains("iTextArea \"請補充報價單後再送\"", run.After("tap 請補充報價單後再送"));
                // This is occurrence 1 of "tap 確定", the confirmation inside Send. Its screen names
                // 主委核准, the step the item moves on to.
                Assert.Contains("TextView \"核准完成，已送至「主委核准」\"", run.After("tap 確定", 1));
                Assert.StartsWith("== FlowActivity ", run.After("back", 0));
                // The second back reaches the menu. The tile is gone because the manager's count
                // dropped from 1 to 0.
                var menu = run.After("back", 1);
                Assert.StartsWith("== MenuGrid ", menu);
                Assert.DoesNotContain("Flow", menu);

                // the item's page, from the record; a page asked without the user's cipher is refused
                string page = Page(data);
                Assert.Contains("<h3>報修費用核准 R20240105001</h3>", page);
                Assert.Contains("狀態：簽核中：主委核准", page);
                Assert.Contains("<tr><th>說明</th><td>大門門鎖故障 1</td></tr>", page);
                using var http = new HttpClient();
                // Only the cipher is swapped for "x" and the rest of the address is kept, so the
                // 403 comes from the cipher check alone.
                Assert.Equal(403, (int)http.GetAsync(data.Substring(0, data.IndexOf("&Cipher=")) + "&Cipher=x").Result.StatusCode);
                // The history page sits in the same folder as FlowData.aspx and is addressed by
                // the item's id.
                string history = Page(data.Substring(0, data.IndexOf("FlowData.aspx")) + "FlowHistory.aspx?NO_COMP=C01&CommentID=" + Item);
                // One history row carries the step, the approver, the action, the chosen phrase
                // rather than the default, the signature and the attachment's file name.
                Assert.Contains("<td>管理員審核</td><td>王大明</td><td>核准</td><td>請補充報價單後再送</td><td>簽名</td><td>附件：" + Path.GetFileName(file) + "</td>", history);

                // the next step's approver has it now
                Assert.Contains("- [0] Flow | 1\n", server.Device(Chair + "quit\n").After("tap \"C01"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void J16_AResidentSubmitsARecordAsARole_ItsCommentIdIsStored_ItWaitsForTheApprover_AndASecondSubmitIsRefused()
        {
            using var server = new ServerRun();
            // Occurrences of "tap 確定": 0 confirms Send with no role chosen, 1 closes the refusal,
            // 2 confirms after 住戶 is picked, and 3 closes the answer. The last "tap 確定" follows
            // the second 送出簽核, which is occurrence 1 of that command.
            var run = server.Device(Resident + "tap 住戶服務\nwait 3000\ntap 報修單\ntap R20240629001\ntap 費用核准\ntap 送出簽核\n"
                + Send + "tap 確定\ntap 住戶\n" + Send + "tap 確定\ntap 費用核准\ntap 送出簽核\ntap 確定\ntap 流程歷程\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            // in a form only submitting and the history are offered
            var dialog = run.After("tap 費用核准", 0);
            // Inside the record's own form the dialog offers only submitting and the history,
            // unlike the five actions a pending item shows.
            Assert.Contains("Button \"送出簽核\"\n      Button \"流程歷程\"\n    Button #button1", dialog);
            var form = run.After("tap 送出簽核", 0);
            // Entry 0 is blank, so confirming without a pick leaves the role empty.
            Assert.Contains("TextView \"角色\"\n      iComboBox selected=0\n        - [0] \n        - [1] 住戶\n", form);
            Assert.Contains("TextView \"請選擇角色\"", run.After("tap 確定", 0));
            Assert.Contains("TextView \"已送出簽核，等待「管理員審核」\"", run.After("tap 確定", 2));
            // Occurrence 1 of "tap 送出簽核" is the second attempt on the same record, refused because
            // its flow already exists.
            Assert.Contains("TextView \"流程已存在，不得再次申請!\"", run.After("tap 送出簽核", 1));

            // the record keeps the document's id, which the history page shows
            string url = Url(run.After("tap 流程歷程"));
            // The 36-character GUID pattern must match for the id to be non-empty.
            string id = Regex.Match(url, "CommentID=([0-9a-f-]{36})").Groups[1].Value;
            Assert.NotEqual("", id);
            using var http = new HttpClient();
            // Reads GN_FLOW through the GetDataTable mode, to show that the record itself stored
            // the new document's id.
            string stored = http.PostAsync(server.Url, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "json", JsonConvert.SerializeObject(new { RequestMode = "GetDataTable", sql = "SELECT GN_FLOW FROM ST1_REPAIR WHERE NO_REPAIR='R20240629001'" }) },
            })).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains(id, stored);
            string page = Page(url);
            Assert.Contains("<h3>報修費用核准 R20240629001</h3>", page);
            Assert.Contains("<td>申請人</td><td>林小美</td><td>送出</td><td>同意</td>", page);

            // The manager now has two pending items, the seeded one and this one. Item 0 of the
            // list is the new submission, as its CommentID shows.
            var approver = server.Device(Manager + "tap Flow\nitem list 0\nquit\n");
            Assert.Contains("- [0] Flow | 2\n", approver.After("tap \"C01"));
            Assert.Contains("流程名稱: | 報修費用核准 R20240629001", approver.After("tap Flow"));
            Assert.Contains("CommentID=" + id + "&", Url(approver.After("item list 0")));
        }

        [Fact]
        public void ReturnGoesBackToTheChosenEarlierStep_RejectEndsTheFlow_AndTheRecordMayThenBeSubmittedAgain()
        {
            using var server = new ServerRun();
            // the item is at step 2, the chair's
            server.Sql("UPDATE WFComment SET SeqID=2 WHERE id='" + Item + "'");
            server.Sql("UPDATE WorkFlowTask SET ReceiveID='chair', SeqID=2 WHERE InstanceID='" + Item + "'");
            // Occurrences of "tap 確定": 0 confirms Send with no step chosen, 1 closes the refusal,
            // 2 confirms the return to 管理員審核, and 3 closes the answer.
            var chair = server.Device(Chair + OpenItem + "tap 退回\n" + Send + "tap 確定\ntap 管理員審核\n" + Send + "tap 確定\nback\nback\nquit\n");
            Assert.True(chair.ExitCode == 0, chair.Report());
            // Return offers only the steps before the current one, after a blank entry 0.
            Assert.Contains("TextView \"退回至\"\n      iComboBox selected=0\n        - [0] \n        - [1] 申請人\n        - [2] 管理員審核\n", chair.After("tap 退回"));
            Assert.Contains("TextView \"請選擇退回步驟\"", chair.After("tap 確定", 0));
            Assert.Contains("TextView \"已退回至「管理員審核」\"", chair.After("tap 確定", 2));
            Assert.DoesNotContain("Flow", chair.After("back", 1));

            // The return brought the item back to the manager, whose tile counts 1 again.
            // Rejecting with a phrase ends the flow.
            var manager = server.Device(Manager + OpenItem + "tap 駁回\ntap 費用過高，不同意\n" + Send + "tap 確定\nback\nback\nquit\n");
            Assert.True(manager.ExitCode == 0, manager.Report());
            Assert.Contains("- [0] Flow | 1\n", manager.After("tap \"C01"));
            Assert.Contains("TextView \"已駁回，流程結束\"", manager.After("tap 確定", 0));
            Assert.DoesNotContain("Flow", manager.After("back", 1));

            // The history address is built from server.Url by swapping the handler path
            // Handler/Mobile2.ashx for the page's path.
            string history = server.Url.Replace("Handler/Mobile2.ashx", "Mobile/Flow/FlowHistory.aspx?NO_COMP=C01&CommentID=" + Item);
            string all = Page(history);
            Assert.Contains("<td>主委核准</td><td>陳主委</td><td>退回至「管理員審核」</td>", all);
            Assert.Contains("<td>管理員審核</td><td>王大明</td><td>駁回</td><td>費用過高，不同意</td>", all);
            // With &Type=1 the page lists each step's state: 已駁回 at the rejecting step and 未到 at
            // the step never reached.
            Assert.Contains("<tr><td>管理員審核</td><td>已駁回</td></tr>\n<tr><td>主委核准</td><td>未到</td></tr>", Page(history + "&Type=1"));

            // a rejected document no longer holds its record
            var resident = server.Device(Resident + "tap 住戶服務\nwait 3000\ntap 報修單\ntap button1\ntype 說明 大門門鎖故障 1\ntap sbmt\n"
                + "tap R20240105001\ntap 費用核准\ntap 送出簽核\nquit\n");
            Assert.True(resident.ExitCode == 0, resident.Report());
            // The role form opens, rather than the 流程已存在 refusal J16 meets. This shows the reject
            // released R20240105001 from its document.
            Assert.StartsWith("== FlowButtonActivity ", resident.After("tap 送出簽核"));
            Assert.Contains("- [1] 住戶", resident.After("tap 送出簽核"));
        }

        [Fact]
        public void NotifyAndAddedSignersGetTasks_AndTheApproverWaitsUntilTheAddedSignerHasSigned()
        {
            using var server = new ServerRun();
            // Occurrences of "tap 確定": 0 confirms the notice to the 管委會 role, 2 confirms an added
            // signer before anyone is picked, 4 confirms after 住戶 is chosen, and 6 is the approval
            // sent while the added signer has not signed.
            var first = server.Device(Manager + OpenItem + "tap 知會\ntap 角色\ntap 管委會\ntap btnSubmit2\n" + Send + "tap 確定\n"
                + "tap btnMenu\ntap 簽核\ntap 加簽\n" + Send + "tap 確定\ntap 角色\ntap 住戶\ntap btnSubmit2\n" + Send + "tap 確定\n"
                + "tap btnMenu\ntap 簽核\ntap 核准\n" + Send + "quit\n");
            Assert.True(first.ExitCode == 0, first.Report());
            Assert.Contains("[ ] | 管委會", first.After("tap 角色", 0));
            Assert.Contains("TextView \"已知會：陳主委\"", first.After("tap 確定", 0));
            Assert.Contains("TextView \"請選擇人員\"", first.After("tap 確定", 2));
            Assert.Contains("TextView \"已加簽：林小美\"", first.After("tap 確定", 4));
            Assert.Contains("TextView \"尚有加簽人員未簽核\"", first.After("tap 確定", 6));

            // The added signer now has one pending task. Approving it answers 加簽完成 and removes
            // their tile.
            var signer = server.Device(Resident + OpenItem + "tap 核准\n" + Send + "tap 確定\nback\nback\nquit\n");
            Assert.Contains("- [0] Flow | 1\n", signer.After("tap \"C01"));
            Assert.Contains("TextView \"加簽完成\"", signer.After("tap 確定", 0));
            Assert.DoesNotContain("Flow", signer.After("back", 1));

            // For the notified chair, approving a notice task answers 已閱.
            var notified = server.Device(Chair + OpenItem + "tap 核准\n" + Send + "quit\n");
            Assert.Contains("TextView \"已閱\"", notified.After("tap 確定", 0));

            // the manager's second phone takes his session over
            var again = server.Device(Manager.Replace("SigninBtn\n", "SigninBtn\ntap 確定\n") + OpenItem + "tap 核准\n" + Send + "quit\n");
            Assert.Contains("TextView \"核准完成，已送至「主委核准」\"", again.After("tap 確定", 1));
        }

        [Fact]
        public void ARescindedItemRefusesActions_AndAnItemReturnedToTheApplicantHasNoStepBackButGoesOnWhenApproved()
        {
            using var server = new ServerRun();
            // Marking the document as rescinded should make every action refuse, which the next
            // run checks.
            server.Sql("UPDATE WFComment SET ExStatus='Rescind' WHERE id='" + Item + "'");
            // 退回 is refused at once, occurrence 0 of "tap 確定" closes that refusal, and occurrence
            // 1 is the 核准 sent through Send, refused too.
            var rescinded = server.Device(Manager + OpenItem + "tap 退回\ntap 確定\ntap 核准\n" + Send + "quit\n");
            Assert.True(rescinded.ExitCode == 0, rescinded.Report());
            Assert.Contains("TextView \"撤銷的簽核無法做此操作\"", rescinded.After("tap 退回"));
            Assert.Contains("TextView \"撤銷的簽核無法做此操作\"", rescinded.After("tap 確定", 1));

            // Clearing ExStatus, setting step 0 and making the resident the task's receiver puts
            // the item at the applicant's own step.
            server.Sql("UPDATE WFComment SET ExStatus=NULL, SeqID=0 WHERE id='" + Item + "'");
            server.Sql("UPDATE WorkFlowTask SET ReceiveID='resident', SeqID=0 WHERE InstanceID='" + Item + "'");
            var applicant = server.Device(Resident + OpenItem + "tap 退回\ntap 確定\ntap 核准\n" + Send + "quit\n");
            Assert.True(applicant.ExitCode == 0, applicant.Report());
            // At step 0 there is no earlier step, so 退回 has nothing to offer. Approving still
            // forwards the item to 管理員審核.
            Assert.Contains("TextView \"沒有可以退回的步驟！\"", applicant.After("tap 退回"));
            Assert.Contains("TextView \"核准完成，已送至「管理員審核」\"", applicant.After("tap 確定", 1));
        }
    }
}
