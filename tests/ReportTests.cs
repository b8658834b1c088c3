// Jobs J17 and J18 against the server stand-in: a report and a simple report run on a date range (both bounds
// reach the page), the data database chosen for the simple report, and the chart re-queried on its range.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class ReportTests
    {
        const string Manager = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";
        // the programs are in the 報表查詢 group; the menu takes a second tap only after 3 s
        const string Reports = "tap 報表查詢\nwait 3000\n";
        const string March = "tap 報修日(起)\ndate 2024-03-01\ntap 報修日(迄)\ndate 2024-03-31\n";

        static string Match(string text, string pattern)
        {
            var m = Regex.Match(text, pattern);
            Assert.True(m.Success, pattern + " not in:\n" + text);
            return m.Groups[1].Value;
        }

        [Fact]
        public void Report_OnADateRange_OpensTheLinkPageWithBothBounds_AndItListsThatRange()
        {
            using var server = new ServerRun();
            var run = server.Device(Manager + Reports + "tap 報修費用報表\n" + March + "tap ReportQeury\nback\ntype 說明 水電&門窗\ntap ReportQeury\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);
            Assert.DoesNotContain("#Menu", run.After("tap 報修費用報表"));

            // LinkUrl is the server's own address; the user's token (not the password), then the program and the query values
            string site = server.Url.Substring(0, server.Url.IndexOf("/login/"));
            string url = Match(run.After("tap ReportQeury"), @"WebView url=(\S+)");
            Assert.StartsWith(site + "/MyWebs/Spec/Link.aspx?cid=C01&uid=manager&token=", url);
            Assert.EndsWith("&ProID=P_FEE_RPT&DT_REPAIR_b=2024%2f03%2f01&DT_REPAIR_e=2024%2f03%2f31&GN_DESC=&NO_COMP=C01", url);
            Assert.DoesNotContain("mg1234", url);

            using var http = new HttpClient();
            string page = http.GetStringAsync(url).Result;
            Assert.Contains("<p>報修日：2024/03/01 ~ 2024/03/31</p>", page);
            Assert.Equal(8, Regex.Matches(page, "<td>2024/03/").Count);
            Assert.Contains("<th>合計 8 筆</th><th></th><th></th><th></th><th>6200</th>", page);
            // the page is the user's: a wrong token gets nothing
            Assert.Equal(HttpStatusCode.Forbidden, http.GetAsync(url.Replace("token=", "token=x")).Result.StatusCode);
            // a value with "&" reaches the page whole
            Assert.Contains("<p>說明：水電&amp;門窗</p>", http.GetStringAsync(Match(run.After("tap ReportQeury", 1), @"WebView url=(\S+)")).Result);
        }

        [Fact]
        public void SimpleReport_OnTheChosenDataBase_OpensItsPageWithTitleDbAndBothBounds_AndKeepsTheChoice()
        {
            using var server = new ServerRun();
            var run = server.Device(Manager + Reports + "tap 報修統計\ntap Menu\ntap 選擇資料庫\ntap 綠園測試資料庫\n" + March
                + "tap ReportQeury\njs Parameter Parameters\njs Parameter QueryValues\njs Commoncs Token x\n"
                + "back\ntap Menu\ntap 選擇資料庫\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            // one choice over the company's databases and "all", which is chosen at first
            var choice = run.After("tap 選擇資料庫");
            Assert.Contains("- [0] [x] | 全部資料庫\n      - [1] [ ] | 綠園正式資料庫\n      - [2] [ ] | 綠園測試資料庫", choice);
            Assert.DoesNotContain("MultiSelectorDialog", run.After("tap 綠園測試資料庫"));

            var opened = run.After("tap ReportQeury");
            Assert.StartsWith("== CommonActivity \"報修統計\"", opened);
            string url = Match(opened, @"WebView url=(\S+)");
            Assert.Equal(server.Url.Replace("Handler/Mobile2.ashx", "Mobile/SimpleReport.html"), url);
            Assert.Contains("js returned: {\"db\":\"DB2\"}", run.After("js Parameter Parameters"));
            string values = Match(run.After("js Parameter QueryValues"), @"js returned: (\{.*\})");
            Assert.Equal("{\"ProID\":\"P_REPAIR_SRPT\",\"DT_REPAIR_b\":\"2024/03/01\",\"DT_REPAIR_e\":\"2024/03/31\",\"GN_DESC\":\"\",\"NO_COMP\":\"C01\"}", values);

            // what the page asks the web part for, with the user's token
            using var http = new HttpClient();
            Assert.Contains("CSharp.Parameter('QueryValues')", http.GetStringAsync(url).Result);
            var query = JsonConvert.DeserializeObject<Dictionary<string, string>>(values);
            query["db"] = "DB2";
            query["token"] = Match(run.After("js Commoncs Token"), @"js returned: (\S+)");
            string page = http.GetStringAsync(new Uri(new Uri(url), "../MyWebs/Spec/Link.aspx?" + new FormUrlEncodedContent(query).ReadAsStringAsync().Result)).Result;
            Assert.Contains("<h3>報修統計</h3>", page);
            Assert.Contains("<p>資料庫：綠園測試資料庫</p>", page);
            Assert.Contains("合計 8 筆", page);

            Assert.Contains("- [0] [ ] | 全部資料庫\n      - [1] [ ] | 綠園正式資料庫\n      - [2] [x] | 綠園測試資料庫", run.After("tap 選擇資料庫", 1));
        }

        [Fact]
        public void Chart_ShowsItsDefaultRange_ThenANarrowerOne_ThenNothingForARangeWithoutRows()
        {
            using var server = new ServerRun();
            var run = server.Device(Manager + Reports + "tap 報修趨勢\ntap QueryBtn\ntap 報修日(起)\ndate 2024-03-01\ntap 報修日(迄)\ndate 2024-04-30\ntap sbmt\n"
                + "tap QueryBtn\ntap 報修日(起)\ndate 2025-01-01\ntap 報修日(迄)\ndate 2025-12-31\ntap sbmt\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            // the defaults "2024/01/01|2024/06/30" split between the two ends
            Assert.Contains("GraphicalView line chart \"報修趨勢\" | 件數: 2024/01=7, 2024/02=7, 2024/03=8, 2024/04=8, 2024/05=7, 2024/06=8"
                + " | 費用: 2024/01=4200, 2024/02=9550, 2024/03=6200, 2024/04=7800, 2024/05=7700, 2024/06=5800", run.After("tap 報修趨勢"));
            var dialog = run.After("tap QueryBtn");
            Assert.Contains("iDateField \"2024/01/01\"", dialog);
            Assert.Contains("iDateField \"2024/06/30\"", dialog);

            Assert.Contains("GraphicalView line chart \"報修趨勢\" | 件數: 2024/03=8, 2024/04=8 | 費用: 2024/03=6200, 2024/04=7800", run.After("tap sbmt"));
            Assert.Contains("GraphicalView line chart \"報修趨勢\" | 件數: | 費用:\n", run.After("tap sbmt", 1));
        }
    }
}
