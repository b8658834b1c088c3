// Jobs J5 and J6 against the server stand-in: the record list of a program (pages, query), its form (add,
// edit, delete), and the rules they rest on (Between bounds, auto numbers, rights, read-only View, failures).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class RecordTests
    {
        const string Manager = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";
        const string Resident = "type et_No resident\ntype et_psd rs1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";
        // the program's tile is in the 住戶服務 group; the menu takes a second tap only after 3 s
        const string OpenRepairs = "tap 住戶服務\nwait 3000\ntap 報修單\n";

        static string Today(string format)
        {
            return DateTime.Now.ToString(format);
        }

        // The list rows of a screen ("- [n] ..." lines).
        static List<string> Rows(string screen)
        {
            return Regex.Matches(screen, @"^    - \[\d+\] (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
        }

        [Fact]
        public void ListPagesOnScroll_QueryWithARangeNarrowsIt_AndNoMatchSaysSo()
        {
            using var server = new ServerRun();
            var run = server.Device(Manager + OpenRepairs + "scroll listView1\n"
                + "tap button1\ntap 報修日(起)\ndate 2024-03-01\ntap 報修日(迄)\ndate 2024-03-31\ntap sbmt\n"
                + "tap button1\ntype 說明 沒有這種故障\ntap sbmt\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            // opening shows the first pages (newest first), scrolling to the end brings the last 5 of 45
            var opened = Rows(run.After("tap 報修單"));
            Assert.Equal(40, opened.Count);
            Assert.Equal("R20240629001 | 2024/06/29 | 門窗 | 大門門鎖故障 45 | 750", opened[0]);
            var scrolled = Rows(run.After("scroll listView1"));
            Assert.Equal(45, scrolled.Count);
            Assert.Equal("R20240105001 | 2024/01/05 | 門窗 | 大門門鎖故障 1 | 150", scrolled[44]);

            // both bounds of the date range reach the query: the 8 requests of March, nothing else
            var march = Rows(run.After("tap sbmt"));
            Assert.Equal(8, march.Count);
            Assert.All(march, r => Assert.Contains(" | 2024/03/", r));
            Assert.StartsWith("R20240329001", march[0]);
            Assert.StartsWith("R20240301001", march[7]);

            var none = run.After("tap sbmt", 1);
            Assert.Empty(Rows(none));
            Assert.Contains("** toast: 查無資料", none);
        }

        [Fact]
        public void ScrollingWithNoConnectionBringsNoPage_AndTheListStays()
        {
            using var server = new ServerRun();
            var run = server.Device(Manager + OpenRepairs + "net off\nscroll listView1\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.Equal(40, Rows(run.After("scroll listView1")).Count);
        }

        [Fact]
        public void AddOnceWithTheRequiredFieldEmpty_ThenEditAndDelete_AndTheListFollows()
        {
            using var server = new ServerRun();
            var run = server.Device(Manager + OpenRepairs + "tap button3\ntap btnSave\ntap 確定\n"
                + "type 說明 三樓走廊燈管閃爍\ntap 類別\ntap 水電\ntype 費用 320\ntap btnSave\ntap 確定\n"
                + "tap 三樓走廊燈管閃爍\ntype 說明 三樓走廊燈管更換\ntap btnSave\ntap 確定\n"
                + "tap 三樓走廊燈管更換\ntap btnDelete\ntap 確定\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);
            string number = "R" + Today("yyyyMMdd") + "001";

            var form = run.After("tap button3");
            Assert.StartsWith("== EditActivity1 ", form);
            Assert.Contains("iTextBox \"" + number + "\" (disabled)", form);
            Assert.Contains("iDateField \"" + Today("yyyy/MM/dd") + "\"", form);
            Assert.Contains("iTextBox \"manager\"", form);
            Assert.Contains("TextView \"說明不可空白\"", run.After("tap btnSave", 0));

            var added = run.After("tap 確定", 1);
            Assert.StartsWith("== ListViewActivity1 ", added);
            Assert.Contains("** toast: 儲存成功", added);
            Assert.Equal(number + " | " + Today("yyyy/MM/dd") + " | 水電 | 三樓走廊燈管閃爍 | 320", Rows(added)[0]);

            // an existing record: its key can no longer change
            Assert.Contains("iTextBox \"" + number + "\" (disabled)", run.After("tap 三樓走廊燈管閃爍"));
            var edited = run.After("tap 確定", 2);
            Assert.Equal(number + " | " + Today("yyyy/MM/dd") + " | 水電 | 三樓走廊燈管更換 | 320", Rows(edited)[0]);

            Assert.Contains("TextView \"確定要刪除嗎？\"", run.After("tap btnDelete"));
            var deleted = run.After("tap 確定", 3);
            Assert.StartsWith("== ListViewActivity1 ", deleted);
            Assert.Contains("** toast: 刪除成功", deleted);
            Assert.DoesNotContain("三樓走廊", deleted);
            Assert.StartsWith("R20240629001", Rows(deleted)[0]);
        }

        [Fact]
        public void NewNumberFollowsTheDaysLast_AndAFailedInsertShowsTheServersReasonAndKeepsTheForm()
        {
            using var server = new ServerRun();
            string day = Today("yyyyMMdd"), date = Today("yyyy/MM/dd");
            server.Sql("INSERT INTO ST1_REPAIR (NO_REPAIR, NO_COMP, DT_REPAIR, GN_DESC) VALUES ('R" + day + "001','C01','" + date + "','a'),"
                + "('R" + day + "007','C01','" + date + "','b')");
            // the form no longer asks for the text, the table still does
            server.Sql("UPDATE Mobile_FieldSettings SET IsAllowBlank='1' WHERE ProID='P_REPAIR' AND Field='GN_DESC'");
            var run = server.Device(Manager + OpenRepairs + "tap button3\ntap btnSave\ntap 確定\ntap 確定\n"
                + "type 說明 地下室積水\ntap btnSave\ntap 確定\ntap button3\ntype 說明 頂樓漏水\nnet off\ntap btnSave\ntap 確定\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            Assert.Contains("iTextBox \"R" + day + "008\"", run.After("tap button3"));
            var failed = run.After("tap 確定", 0);
            Assert.StartsWith("== EditActivity1 ", failed);
            Assert.Contains("儲存失敗:", failed);
            Assert.Contains("GN_DESC", failed);

            var saved = run.After("tap 確定", 2);
            Assert.StartsWith("== ListViewActivity1 ", saved);
            Assert.Equal("R" + day + "008 | " + date + " | 地下室積水", Rows(saved)[0]);

            // with no connection neither the number nor the record can be had: the save fails and says why
            var unsent = run.After("tap 確定", 3);
            Assert.StartsWith("== EditActivity1 ", unsent);
            Assert.Contains("TextView \"儲存失敗:", unsent);
            Assert.DoesNotContain("儲存成功", unsent);
        }

        [Fact]
        public void RightsHideSaveAndDelete_ByUserAndByPage()
        {
            using var server = new ServerRun();
            // resident: may add, not change or delete
            var run = server.Device(Resident + OpenRepairs + "item listView1 0\nback\ntap button3\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.Contains("#button3 \"新增\"", run.After("tap 報修單"));
            var existing = run.After("item listView1 0");
            Assert.StartsWith("== EditActivity1 ", existing);
            Assert.DoesNotContain("#btnSave", existing);
            Assert.DoesNotContain("#btnDelete", existing);
            var fresh = run.After("tap button3");
            Assert.Contains("#btnSave", fresh);
            Assert.DoesNotContain("#btnDelete", fresh);

            // manager, with the page allowing new records only
            server.Sql("UPDATE Mobile_PageSettings SET Permission='1' WHERE ProID='P_REPAIR'");
            run = server.Device(Manager + OpenRepairs + "item listView1 0\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.Contains("#button3", run.After("tap 報修單"));
            existing = run.After("item listView1 0");
            Assert.DoesNotContain("#btnSave", existing);
            Assert.DoesNotContain("#btnDelete", existing);
        }

        [Fact]
        public void ViewProgramListsCardsAndOpensTheRecordReadOnly()
        {
            using var server = new ServerRun();
            var run = server.Device(Manager + "tap 住戶服務\nwait 3000\ntap 報修查詢\nitem listView1 0\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            var list = run.After("tap 報修查詢");
            Assert.DoesNotContain("#button3", list);
            Assert.Equal("單號: | R20240629001 | 報修日: | 2024/06/29 | 類別: | 門窗 | 說明: | 大門門鎖故障 45 | 費用: | 750", Rows(list)[0]);
            var form = run.After("item listView1 0");
            Assert.StartsWith("== EditActivity1 ", form);
            Assert.Contains("iTextBox \"大門門鎖故障 45\"", form);
            Assert.DoesNotContain("#footer", form);
            Assert.DoesNotContain("#btnSave", form);
        }

        // The modes behind the screens, asked as the app asks them (a plain json= is taken as it is).
        [Fact]
        public void ServerModes_OpenRangeBound_RightsRowForEveryone_CommandParameters_UpdateOfAMissingRow()
        {
            using var server = new ServerRun();
            using var http = new HttpClient();
            Func<object, string> ask = data => http.PostAsync(server.Url, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "json", JsonConvert.SerializeObject(data) },
            })).Result.Content.ReadAsStringAsync().Result;

            // a Between field with only its end: every request up to that day
            string sql = ask(new { RequestMode = "QuerySqlBuilder", proid = "P_REPAIR", pageid = "Head",
                values = JsonConvert.SerializeObject(new { DT_REPAIR_b = "", DT_REPAIR_e = "2024/01/20", GN_DESC = "", NO_COMP = "C01" }) });
            var rows = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(ask(new { RequestMode = "Paging", sql, pageSize = "20", pageIndex = "1" }));
            Assert.Equal(new[] { "2024/01/17", "2024/01/13", "2024/01/09", "2024/01/05" }, rows.Select(r => r["DT_REPAIR"]));
            Assert.Equal("門窗", rows[3]["NO_TYPE_text"]);

            // a user without rights still gets the one row the app reads
            var rights = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(ask(new { RequestMode = "GetDataTable",
                sql = "select * from fn_getUserProPermissions('nobody','P_REPAIR')" }));
            Assert.Equal("N", Assert.Single(rights)["YN_ADD"]);

            // @p1, @p2 take the values in their order
            Assert.Equal("1", ask(new { RequestMode = "ExecuteCommand", sql = "UPDATE ST1_REPAIR SET QT_COST=@p2 WHERE NO_REPAIR=@p1", pars = "R20240105001|999" }));
            Assert.Contains("\"QT_COST\":999", ask(new { RequestMode = "GetDataTable", sql = "SELECT QT_COST FROM ST1_REPAIR WHERE NO_REPAIR='R20240105001'" }));

            // an update of a record that is gone is told as text, not taken for success
            string reply = ask(new { RequestMode = "UpdateDatas", proid = "P_REPAIR", pageid = "Head",
                json = JsonConvert.SerializeObject(new[] { new Dictionary<string, string> { { "NO_REPAIR", "R19990101001" }, { "GN_DESC", "x" }, { "__RowState", "upd" } } }) });
            Assert.False(string.IsNullOrWhiteSpace(reply));
        }
    }
}
