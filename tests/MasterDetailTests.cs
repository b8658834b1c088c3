// Job J7 against the server stand-in: a repair request (head) with its dispatch lines in the four master-detail
// kinds, and the rules they rest on (FieldMap copies, the adddetail command, body rights, read-only kinds).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class MasterDetailTests
    {
        const string Manager = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";
        // the programs' tiles are in the 工務管理 group; the menu takes a second tap only after 3 s
        const string Work = "tap 工務管理\nwait 3000\n";

        // The list rows of a screen ("- [n] ..." lines of its one list).
        static List<string> Rows(string screen)
        {
            return Regex.Matches(screen, @"^ +- \[\d+\] (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
        }

        // The dispatch lines the server holds, as "NO_REPAIR NO_LINE GN_ITEM".
        static List<string> Lines(ServerRun server)
        {
            using var http = new HttpClient();
            string reply = http.PostAsync(server.Url, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "json", JsonConvert.SerializeObject(new { RequestMode = "GetDataTable",
                    sql = "SELECT NO_REPAIR, NO_LINE, GN_ITEM FROM ST1_DISPATCH ORDER BY NO_REPAIR, NO_LINE" }) },
            })).Result.Content.ReadAsStringAsync().Result;
            return JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(reply)
                .Select(r => r["NO_REPAIR"] + " " + r["NO_LINE"] + " " + r["GN_ITEM"]).ToList();
        }

        [Fact]
        public void CreateAHead_AddTwoLinesEditOneDeleteOne_ThenDeletingTheHeadTakesItsLines()
        {
            using var server = new ServerRun();
            string number = "R" + DateTime.Now.ToString("yyyyMMdd") + "001", date = DateTime.Now.ToString("yyyy/MM/dd");
            var run = server.Device(Manager + Work + "tap 派工作業\ntap button3\ntap 新增明細\ntap 確定\n"
                + "type 說明 頂樓水塔清洗\ntap btnSave\ntap 確定\nback\nwait 3000\n"
                + "tap 派工單\ntap 頂樓水塔清洗\ntap btnLink\n"
                + "tap btnAdd\ntype 工作項目 關閉總水閥\ntype 師傅 陳師傅\ntap btnSave\ntap 確定\n"
                + "tap btnAdd\ntype 工作項目 清洗水塔\ntype 工時 3\ntap btnSave\ntap 確定\n"
                + "tap 關閉總水閥\ntype 工時 1\ntap btnSave\ntap 確定\n"
                + "tap 清洗水塔\ntap btnDelete\ntap 確定\n"
                + "back\ntap btnDelete\ntap 確定\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            // a head not yet saved takes no line: the person is told to save it first
            var fresh = run.After("tap button3");
            Assert.StartsWith("== ViewActivity ", fresh);
            Assert.Contains("iTextBox \"" + number + "\" (disabled)", fresh);
            Assert.Contains("Button #btnDelete \"刪除\" (disabled)", fresh);
            Assert.Contains("TextView \"請先儲存主檔資料\"", run.After("tap 新增明細"));
            Assert.StartsWith("== ViewActivity ", run.After("tap 確定", 0));
            var saved = run.After("tap 確定", 1);
            Assert.StartsWith("== ListViewActivity1 ", saved);
            Assert.StartsWith(number + " | " + date + " | 頂樓水塔清洗", Rows(saved)[0]);

            // the head in the MasterDetail program: its lines behind the button named after the Body page
            Assert.Contains("Button #btnLink \"派工明細\"", run.After("tap 頂樓水塔清洗"));
            var none = run.After("tap btnLink");
            Assert.StartsWith("== ListViewActivity2 ", none);
            Assert.Empty(Rows(none));
            var first = run.After("tap btnAdd", 0);
            Assert.StartsWith("== EditActivity2 ", first);
            Assert.Contains("iTextBox \"" + number + "\"", first);
            Assert.Contains("iTextBox \"1\"", first);
            Assert.Equal(new[] { "1 | " + date + " | 關閉總水閥 | 陳師傅" }, Rows(run.After("tap 確定", 2)));
            Assert.Contains("iTextBox \"2\"", run.After("tap btnAdd", 1));
            Assert.Equal(new[] { "2 | " + date + " | 清洗水塔 | 3", "1 | " + date + " | 關閉總水閥 | 陳師傅" }, Rows(run.After("tap 確定", 3)));
            var edited = run.After("tap 確定", 4);
            Assert.StartsWith("== ListViewActivity2 ", edited);
            Assert.Equal("1 | " + date + " | 關閉總水閥 | 陳師傅 | 1", Rows(edited)[1]);
            var deleted = run.After("tap 確定", 5);
            Assert.Contains("** toast: 刪除成功", deleted);
            Assert.Equal(new[] { "1 | " + date + " | 關閉總水閥 | 陳師傅 | 1" }, Rows(deleted));

            // the head goes, and its remaining line with it; the other heads keep theirs
            Assert.StartsWith("== EditActivity1 ", run.After("back", 1));
            var gone = run.After("tap 確定", 6);
            Assert.StartsWith("== ListViewActivity1 ", gone);
            Assert.DoesNotContain("頂樓水塔清洗", gone);
            Assert.Equal(new[] { "R20240625001 1 更換水管接頭", "R20240629001 1 拆下舊門鎖", "R20240629001 2 安裝新門鎖" }, Lines(server));
        }

        [Fact]
        public void ANewLineTakesTheHeadsMappedValues_InTheViewScreen_AndByTheAdddetailCommand()
        {
            using var server = new ServerRun();
            string today = DateTime.Now.ToString("yyyy/MM/dd");
            var run = server.Device(Manager + Work + "tap 派工作業\ntap \"大門門鎖故障 45\"\ntap 新增明細\n"
                + "type 工作項目 清洗水塔\ntap 工作日\ndate 2024-07-02\ntap btnSave\ntap 確定\n"
                + "tap 拆下舊門鎖\ntap btnDelete\ntap 確定\ntap 加派巡檢\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            var head = run.After("tap \"大門門鎖故障 45\"");
            Assert.StartsWith("== ViewActivity ", head);
            Assert.Equal(new[] { "1 | 2024/06/29 | 拆下舊門鎖 | 王師傅 | 1", "2 | 2024/06/30 | 安裝新門鎖 | 王師傅 | 2" }, Rows(head));

            // the key and the head's date are copied; the next number comes from the head's lines
            var line = run.After("tap 新增明細");
            Assert.StartsWith("== EditActivity2 ", line);
            Assert.Contains("iTextBox \"R20240629001\"", line);
            Assert.Contains("iTextBox \"3\"", line);
            Assert.Contains("iDateField \"2024/06/29\"", line);

            // a copied value the person changed does not take the line from its head
            var added = run.After("tap 確定", 0);
            Assert.StartsWith("== ViewActivity ", added);
            Assert.Equal(new[] { "3 | 2024/07/02 | 清洗水塔", "1 | 2024/06/29 | 拆下舊門鎖 | 王師傅 | 1", "2 | 2024/06/30 | 安裝新門鎖 | 王師傅 | 2" }, Rows(added));
            var deleted = run.After("tap 確定", 1);
            Assert.StartsWith("== ViewActivity ", deleted);
            Assert.Equal(new[] { "3 | 2024/07/02 | 清洗水塔", "2 | 2024/06/30 | 安裝新門鎖 | 王師傅 | 2" }, Rows(deleted));

            // the head's button adds a line at once: mapped key, a sql: number, a literal, a head field, local:datetime
            var patrol = run.After("tap 加派巡檢");
            Assert.Contains("** toast: 新增完成", patrol);
            Assert.Equal("4 | " + today + " | 現場巡檢 | manager", Rows(patrol).Last());
            Assert.Equal(new[] { "R20240625001 1 更換水管接頭", "R20240629001 2 安裝新門鎖", "R20240629001 3 清洗水塔", "R20240629001 4 現場巡檢" }, Lines(server));
        }

        [Fact]
        public void BodyRightsActOnTheLineButtonsOnly_AndABodyPageWithoutNewHidesTheViewScreensNewLine()
        {
            using var server = new ServerRun();
            // manager: lines may be deleted, not added or changed; the head keeps its rights
            server.Sql("UPDATE Mobile_Permission SET YN_DADD='N', YN_DUPD='N' WHERE USERID='manager' AND ProID='P_DISPATCH'");
            server.Sql("UPDATE Mobile_PageSettings SET Permission='2,3' WHERE ProID='P_DISPATCH2' AND PageID='Body'");
            var run = server.Device(Manager + Work + "tap 派工單\ntap \"大門門鎖故障 45\"\ntap btnLink\ntap 拆下舊門鎖\n"
                + "back\nback\nback\nback\nwait 3000\ntap 派工作業\ntap \"大門門鎖故障 45\"\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            var head = run.After("tap \"大門門鎖故障 45\"", 0);
            Assert.Contains("#btnSave", head);
            Assert.Contains("#btnDelete", head);
            var lines = run.After("tap btnLink");
            Assert.Equal(2, Rows(lines).Count);
            Assert.DoesNotContain("#btnAdd", lines);
            var line = run.After("tap 拆下舊門鎖");
            Assert.StartsWith("== EditActivity2 ", line);
            Assert.DoesNotContain("#btnSave", line);
            Assert.Contains("Button #btnDelete \"刪除\"", line);

            var view = run.After("tap \"大門門鎖故障 45\"", 1);
            Assert.StartsWith("== ViewActivity ", view);
            Assert.Equal(2, Rows(view).Count);
            Assert.Contains("#btnSave", view);
            Assert.DoesNotContain("新增明細", view);
        }

        [Fact]
        public void ANewLineIsSavedByTheAddRight_NotTheChangeRight_NorThePagesEditRight()
        {
            using var server = new ServerRun();
            // 派工作業: the head's rights, change but not add; 派工單's lines: the page allows new and delete, not edit
            server.Sql("UPDATE Mobile_Permission SET YN_ADD='N' WHERE USERID='manager' AND ProID='P_DISPATCH2'");
            server.Sql("UPDATE Mobile_PageSettings SET Permission='1,3' WHERE ProID='P_DISPATCH' AND PageID='Body'");
            var run = server.Device(Manager + Work + "tap 派工作業\ntap \"大門門鎖故障 45\"\ntap 新增明細\nback\nback\nback\nwait 3000\n"
                + "tap 派工單\ntap \"大門門鎖故障 45\"\ntap btnLink\ntap btnAdd\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());

            var noAdd = run.After("tap 新增明細");
            Assert.StartsWith("== EditActivity2 ", noAdd);
            Assert.DoesNotContain("#btnSave", noAdd);
            var noEdit = run.After("tap btnAdd");
            Assert.StartsWith("== EditActivity2 ", noEdit);
            Assert.Contains("#btnSave", noEdit);
        }

        [Fact]
        public void ReadOnlyKinds_ShowTheHeadAndItsLinesWithNothingToChangeThem()
        {
            using var server = new ServerRun();
            var run = server.Device(Manager + Work + "tap 派工單查詢\ntap \"大門門鎖故障 45\"\ntap btnLink\ntap 拆下舊門鎖\n"
                + "back\nback\nback\nback\nwait 3000\ntap 派工明細查詢\ntap \"大門門鎖故障 45\"\ntap 安裝新門鎖\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            // MasterDetailView: head, lines and line without footer or new button
            Assert.DoesNotContain("#button3", run.After("tap 派工單查詢"));
            var head = run.After("tap \"大門門鎖故障 45\"", 0);
            Assert.StartsWith("== EditActivity1 ", head);
            Assert.DoesNotContain("#footer", head);
            Assert.Contains("Button #btnLink \"派工明細\"", head);
            var lines = run.After("tap btnLink");
            Assert.Equal(2, Rows(lines).Count);
            Assert.DoesNotContain("#footer", lines);
            Assert.DoesNotContain("#btnAdd", lines);
            var line = run.After("tap 拆下舊門鎖");
            Assert.StartsWith("== EditActivity2 ", line);
            Assert.Contains("iTextBox \"拆下舊門鎖\"", line);
            Assert.DoesNotContain("#footer", line);

            // ViewDetail: the view screen without its buttons, a line without footer
            Assert.DoesNotContain("#button3", run.After("tap 派工明細查詢"));
            var view = run.After("tap \"大門門鎖故障 45\"", 1);
            Assert.StartsWith("== ViewActivity ", view);
            Assert.Equal(2, Rows(view).Count);
            Assert.DoesNotContain("#edit_button", view);
            Assert.DoesNotContain("新增明細", view);
            var viewLine = run.After("tap 安裝新門鎖");
            Assert.StartsWith("== EditActivity2 ", viewLine);
            Assert.DoesNotContain("#footer", viewLine);
        }
    }
}
