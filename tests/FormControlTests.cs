// Jobs J8 and J22 against the server stand-in: the parcel form (P_PARCEL) with a field of each control type,
// its dialogs, dependent fields, read-only fields, the server's check and the field commands; then the
// rules they rest on (placeholder kinds, recomputing dependents, a failed check blocking the save).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TalreVio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test runs a device against a ServerRun with a script of one command per line, then
    /// checks the screen that run.After returns for a command. When a command repeats, After's
    /// second argument picks which occurrence to read, counting from 0 in script order.
    /// </summary>
    public class FormControlTests
    {
        /// <summary>
        /// Signs in as the manager account and picks the community. Every script here starts with
        /// it except the second run of J8, which reuses the first run's data directory.
        /// </summary>
        const string Manager = "type et_No manager\ntype et_psd mg1234\ntap SigninBtn\ntap \"C01 綠園社區\"\n";
        // the program's tile is in the 住戶服務 group; the menu takes a second tap only after 3 s
        const string OpenParcels = "tap 住戶服務\nwait 3000\ntap 包裹登記\n";
        /// <summary>
        /// Walks the household dialog down to building B, picks K003 and confirms with button2. J8
        /// checks the dialog's intermediate lists.
        /// </summary>
        const string PickTenant = "tap 住戶\ntap B棟\ntap \"K003 陳大同\"\ntap button2\n";

        // The line of the control beside the label in a form screen, e.g. `iTextBox "陳大同"`.
        static string Field(string screen, string label)
        {
            // The control must be on the line right after its label's TextView. Multiline makes ^
            // and $ work per line, and Regex.Escape makes the label match literally. The result is
            // the whole control line without its indent, e.g. `iNumberField "30"`, or a bare
            // `iSelector` when the control is empty.
            var m = Regex.Match(screen, "^ *TextView \"" + Regex.Escape(label) + "\"\n *(.*)$", RegexOptions.Multiline);
            // A missing label fails with the whole screen in the message, so the dump can be read
            // in the failure output.
            Assert.True(m.Success, "no field " + label + " in\n" + screen);
            return m.Groups[1].Value;
        }

        // What the open dialog shows.
        static string Dialog(string screen)
        {
            // Returns everything from the first "-- dialog" marker to the end. Rows on that text
            // then sees only the dialog's rows, not the list rows of the form's type combo.
            int at = screen.IndexOf("-- dialog");
            Assert.True(at >= 0, "no dialog in\n" + screen);
            return screen.Substring(at);
        }

        /// <summary>
        /// Returns the text after "- [n] " on every list line, in order and without the index. For
        /// example, "- [1] K003 陳大同" gives "K003 陳大同". A screen with no such lines gives an empty
        /// list.
        /// </summary>
        static List<string> Rows(string screen)
        {
            var rows = new List<string>();
            foreach (Match m in Regex.Matches(screen, @"^ *- \[\d+\] (.*)$", RegexOptions.Multiline)) rows.Add(m.Groups[1].Value);
            return rows;
        }

        /// <summary>
        /// One script creates a parcel, works every control, is refused once for a missing
        /// recipient, then saves and reopens the parcel. A second device run on the same data
        /// directory then reopens it again.
        /// </summary>
        [Fact]
        public void J8_FillEveryFieldAndPickInEachDialog_RequiredFieldEmptyOnce_SaveAndReopenShowsEveryValue()
        {
            using var server = new ServerRun();
            // A temporary directory per test, made unique by a GUID. Both Device calls get it, so
            // the second run sees what the first stored, and the finally block removes it.
            string data = Path.Combine(Path.GetTempPath(), "talrevio-j8-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The shelf search first types 沒有, which finds nothing, then C02. The tags dialog
                // closes with btnSubmit2. The first btnSave fails because 收件人 is empty; then the
                // recipient is typed, 已領取 is ticked and confirmed, and the save is confirmed.
                var run = server.Device(Manager + OpenParcels + "tap button3\n" + PickTenant
                    + "type 追蹤號 T0100\ntype 件數 3\ntap 冷藏\n"
                    + "tap 儲位\ntype searchEdit 沒有\ntap textView1\ntype searchEdit C02\ntap textView1\ntap \"冰箱 C02\"\n"
                    + "type 單件費 25\ntap 到件日\ndate 2024-06-10\ntap 到件時間\ntime 14:30\ntap 領取期限\ndate 2024-06-17\n"
                    + "tap 標記\ntap 易碎\ntap 急件\ntap btnSubmit2\n"
                    + "tap 經辦人\ntype searchEdit 林\ntap textView1\ntap 林小美\n"
                    + "type 備註 放在管理室\ntap btnSave\ntap 確定\n"
                    + "type 收件人 陳大同\ntap 已領取\ntap 確定\ntap btnSave\ntap 確定\ntap 陳大同\nquit\n", data);
                // run.Report() gives the failure message when the device run does not end cleanly.
                // Any "!! " line in the output also fails the test.
                Assert.True(run.ExitCode == 0, run.Report());
                Assert.DoesNotContain("!! ", run.Output);
                // The expected number is "P", today's date as yyyyMMdd, then 001. So this must be
                // the first parcel numbered today.
                string number = "P" + DateTime.Now.ToString("yyyyMMdd") + "001";

                // The defaults of a new form: the number is filled but disabled, the count is 1,
                // the arrival date is today and 已領取 is unticked.
                var fresh = run.After("tap button3");
                Assert.Equal("iTextBox \"" + number + "\" (disabled)", Field(fresh, "單號"));
                Assert.Equal("iNumberField \"1\"", Field(fresh, "件數"));
                Assert.Equal("iDateField \"" + DateTime.Now.ToString("yyyy/MM/dd") + "\"", Field(fresh, "到件日"));
                Assert.Equal("iSelector \"王大明\"", Field(fresh, "經辦人"));    // the session's user, its name from the server
                Assert.Equal("iCheckBox [ ]", Field(fresh, "已領取"));
                Assert.Equal(new[] { "", "一般", "冷藏", "大型" }, Rows(fresh).GetRange(0, 4));

                // the customer dialog: building, floor, house, then owner or tenant
                var cascade = run.After("tap B棟");
                Assert.Contains("-- dialog CustSelectorDialog", cascade);
                Assert.Contains("- [0] B1梯\n", cascade);
                Assert.Contains("- [0] 5樓\n", cascade);
                Assert.Contains("- [0] 王小華\n", cascade);
                Assert.Contains("- [1] K003 陳大同\n", cascade);
                var picked = run.After("tap button2");
                Assert.Equal("iCustSelector \"K003 陳大同\"", Field(picked, "住戶"));
                Assert.Contains("TextView \"0933222444\"", picked);

                // the type sets the fee, then the amount follows from the count and that fee
                var chilled = run.After("tap 冷藏");
                // 冷藏 sets the fee to 30. With the count 3 typed earlier, the amount becomes 3 × 30
                // = 90.
                Assert.Equal("iNumberField \"30\"", Field(chilled, "單件費"));
                Assert.Equal("iNumberField \"90\"", Field(chilled, "代收金額"));

                // the shelves of the chosen type; a search that finds nothing leaves only the blank row
                Assert.Equal(new[] { "", "冰箱 C01", "冰箱 C02" }, Rows(Dialog(run.After("tap 儲位"))));
                // Occurrence 0 is the search after typing 沒有, and occurrence 1 the search after
                // typing C02.
                Assert.Equal(new[] { "" }, Rows(Dialog(run.After("tap textView1", 0))));
                Assert.Equal(new[] { "", "冰箱 C02" }, Rows(Dialog(run.After("tap textView1", 1))));

                // Both tapped tags show [x] in the dialog, and the other tags stay unticked.
                Assert.Equal(new[] { "[x] | 易碎", "[x] | 急件", "[ ] | 貴重", "[ ] | 代收" }, Rows(Dialog(run.After("tap 急件"))));
                Assert.DoesNotContain("-- dialog", run.After("tap btnSubmit2"));

                // The refused save stays on the edit screen and shows the required-field message.
                var refused = run.After("tap btnSave", 0);
                Assert.StartsWith("== EditActivity1 ", refused);
                Assert.Contains("TextView \"收件人不可空白\"", refused);

                // Ticking 已領取 raises a confirmation naming the recipient.
                var filled = run.After("tap 已領取");
                Assert.Contains("TextView \"陳大同 已領取包裹\"", filled);
                // Confirmations in order: 0 dismisses the refusal, 1 confirms the pickup, 2
                // confirms the save.
                var saved = run.After("tap 確定", 2);
                Assert.StartsWith("== ListViewActivity1 ", saved);
                Assert.Contains("** toast: 儲存成功", saved);
                // The amount is 75 = 3 × 25, because the fee 25 was typed after the type had set
                // it to 30. The columns are number, household, recipient, shelf, amount and
                // arrival date.
                Assert.Equal(number + " | K003 陳大同 | 陳大同 | 冰箱 C02 | 75 | 2024/06/10", Rows(saved)[0]);

                // This run opens the parcel list without signing in and works on the data
                // directory the first run left.
                var again = server.Device(OpenParcels + "tap 陳大同\nback\ntap P20240601001\nquit\n", data);
                Assert.True(again.ExitCode == 0, again.Report());
                Assert.DoesNotContain("!! ", again.Output);
                Assert.Equal(number + " | 陳大同 | 陳大同 | 冰箱 C02 | 75 | 2024/06/10", Rows(again.After("tap 包裹登記"))[0]);
                // The form reopened in each run must show every value that was saved.
                foreach (var form in new[] { run.After("tap 陳大同"), again.After("tap 陳大同") })
                {
                    Assert.EndsWith("陳大同\"", Field(form, "住戶"));
                    Assert.Equal("iTextBox \"陳大同\"", Field(form, "收件人"));
                    Assert.Equal("iTextBox \"T0100\"", Field(form, "追蹤號"));
                    Assert.Contains("iComboBox selected=2", form);
                    Assert.Equal("iSelector \"冰箱 C02\"", Field(form, "儲位"));
                    Assert.Equal("iNumberField \"3\"", Field(form, "件數"));
                    Assert.Equal("iNumberField \"25\"", Field(form, "單件費"));
                    Assert.Equal("iNumberField \"75\"", Field(form, "代收金額"));
                    Assert.Equal("iDateField \"2024/06/10\"", Field(form, "到件日"));
                    Assert.Equal("iTimeText \"14:30\"", Field(form, "到件時間"));
                    // The deadline field shows its date in a different form from the arrival date.
                    Assert.Equal("iDateField \"113/06/17\"", Field(form, "領取期限"));
                    Assert.Equal("iMultiSelector \"易碎,急件\"", Field(form, "標記"));
                    Assert.Equal("iSelector \"林小美\"", Field(form, "經辦人"));
                    Assert.Equal("iCheckBox [x]", Field(form, "已領取"));
                    // Ticking 已領取 stamped the pickup time, so only today's date prefix is
                    // compared.
                    Assert.StartsWith("iDateText \"" + DateTime.Now.ToString("yyyy/MM/dd"), Field(form, "領取時間"));
                    Assert.Equal("iTextArea \"放在管理室\"", Field(form, "備註"));
                    Assert.Contains("TextView \"0933222444\"", form);
                }
                // a parcel signed for shows its signature
                Assert.Contains("iSignature\n          ImageView src=bitmap 64x32", again.After("tap P20240601001"));
            }
            finally
            {
                // Recursive delete, which runs even when an assertion has failed.
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void J22_ButtonsRunTheirCommands_CallShareOpenAndQuery_AndACheckStopsTheRest()
        {
            using var server = new ServerRun();
            // On a new form, 通知住戶 is tapped before any household is chosen. The script then goes
            // back, opens an existing parcel and taps each command button in turn.
            var run = server.Device(Manager + OpenParcels + "tap button3\ntap 通知住戶\ntap 確定\nback\n"
                + "tap P20240603001\ntap 電話\ntap 待領件數\ntap 確定\ntap 通知住戶\n"
                + "tap 物流查詢\nback\ntap 批次領取\nback\ntap 同期報修\nback\ntap btnSave\ntap 確定\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            // no household yet: the check's message, and nothing else of the command
            var stopped = run.After("tap 通知住戶", 0);
            // Occurrence 0 is the tap on the new form: the check's message shows, nothing is
            // opened and the remarks stay empty.
            Assert.Contains("TextView \"請先選擇住戶\"", stopped);
            Assert.DoesNotContain("** open:", stopped);
            Assert.Equal("iTextArea", Field(stopped, "備註"));

            // The call command dials the household's phone as a tel: URI.
            Assert.Contains("** call: tel:0912345678", run.After("tap 電話"));
            Assert.Contains("TextView \"K001 尚有 1 件待領\"", run.After("tap 待領件數"));
            // Occurrence 1 is on the existing parcel: the command writes the remarks and opens a
            // message built from the parcel's fields.
            var notified = run.After("tap 通知住戶", 1);
            Assert.Equal("iTextArea \"已通知 林小美\"", Field(notified, "備註"));
            // The \\n in the C# string matches a literal backslash-n in the output.
            Assert.Contains("** open: line://msg/text/單號:P20240603001\\n收件人:林小美\\n儲位:冰箱 C01", notified);

            // The expected URL comes from the server URL with the handler path swapped for
            // Track.aspx and the parcel's tracking number.
            Assert.Contains("WebView url=" + server.Url.Replace("Handler/Mobile2.ashx", "Mobile/Track.aspx?no=T0002"), run.After("tap 物流查詢"));
            // The batch button opens the SelectorAndRun page, given the program, the page and the
            // button's field.
            Assert.Contains("/Special/Mobile/SelectorAndRun.aspx?ProID=P_PARCEL&PageID=Head&Field=BTN_BATCH", run.After("tap 批次領取"));

            // the repairs from the parcel's arrival day on, then back on the parcel as it was
            var repairs = run.After("tap 同期報修");
            Assert.StartsWith("== ListViewActivity1 ", repairs);
            // Seven repairs are listed; only the first and last are checked.
            Assert.Equal(7, Rows(repairs).Count);
            Assert.StartsWith("R20240629001", Rows(repairs)[0]);
            Assert.StartsWith("R20240605001", Rows(repairs)[6]);
            // Occurrence 3 of back leaves the repair list. The remarks the notify command wrote
            // are still on the unsaved form.
            var back = run.After("back", 3);
            Assert.StartsWith("== EditActivity1 ", back);
            Assert.Equal("iTextArea \"已通知 林小美\"", Field(back, "備註"));
            // the parcel program is the current one again: its record is saved
            var saved = run.After("tap 確定", 2);
            // Confirmations in order: 0 after the first notify, 1 after 待領件數, 2 for the save.
            Assert.StartsWith("== ListViewActivity1 ", saved);
            Assert.Contains("** toast: 儲存成功", saved);
            Assert.StartsWith("P20240603001 | 林小美", Rows(saved)[0]);
        }

        [Fact]
        public void FormatFieldSign_EachKind()
        {
            // Values for FormatFieldSign: A plain, E empty, L a list, N a number, T a date with
            // midnight time, D a date only. Z is deliberately absent.
            var v = new Dictionary<string, string>
            {
                { "A", "x" }, { "E", "" }, { "L", "a,b" }, { "N", "12.5" }, { "T", "2024/06/30 00:00:00" }, { "D", "2024/06/30" },
            };
            // r and g give the value; @@A#R@@ gives it too. For the absent field Z, both
            // placeholders stay as written.
            Assert.Equal("x x x @@Z#r@@ @@Z#g@@", ProgramSettings.FormatFieldSign("@@A#r@@ @@A#g@@ @@A#R@@ @@Z#r@@ @@Z#g@@", v));
            // e gives 20 '正' characters for an empty or absent value, and the value itself
            // otherwise.
            Assert.Equal(new string('正', 20) + " " + new string('正', 20) + " x", ProgramSettings.FormatFieldSign("@@E#e@@ @@Z#e@@ @@A#e@@", v));
            // te gives 9999/12/31 when there is no value. A midnight time becomes 23:59:59 of the
            // same day, and a bare date stays as it is.
            Assert.Equal("9999/12/31 2024/06/30 23:59:59 2024/06/30", ProgramSettings.FormatFieldSign("@@E#te@@ @@T#te@@ @@D#te@@", v));
            // in turns "a,b" into a','b, which completes the quoted list; an absent field stays
            // untouched.
            Assert.Equal("IN ('a','b') IN ('@@Z#in@@')", ProgramSettings.FormatFieldSign("IN ('@@L#in@@') IN ('@@Z#in@@')", v));
            // n keeps a number, and gives 0 for text, an empty value or an absent field.
            Assert.Equal("12.5 0 0 0", ProgramSettings.FormatFieldSign("@@N#n@@ @@A#n@@ @@E#n@@ @@Z#n@@", v));
            // gc becomes a $c.getGc call with the field name, and the unknown kind zz gives an
            // empty string.
            Assert.Equal("$c.getGc('A') []", ProgramSettings.FormatFieldSign("@@A#gc@@ [@@A#zz@@]", v));
            // with no values: r stays for the server, n is 0, te the open end
            Assert.Equal("@@A#r@@ 0 9999/12/31", ProgramSettings.FormatFieldSign("@@A#r@@ @@A#n@@ @@A#te@@"));
        }

        [Fact]
        public void DependentFieldsRecompute_OnEachChange_AndReadOnlyFieldsTakeNoTyping()
        {
            // Adds GN_TAGS to what changing NO_TYPE recomputes, so the tags are cleared along with
            // the fee, shelf and amount.
            using var server = new ServerRun();
            // the tags depend on the type too
            server.Sql("UPDATE Mobile_FieldSettings SET ChangeBy='QT_FEE,NO_SHELF,QT_AMT,GN_TAGS' WHERE ProID='P_PARCEL' AND Field='NO_TYPE'");
            var run = server.Device(Manager + OpenParcels + "tap button3\n" + PickTenant
                + "tap 住戶\ntap B棟\ntap 王小華\ntap button2\ntype 件數 4\ntype 單件費 5\n"
                + "tap 一般\ntap 儲位\nscroll listView1\ntap \"一般櫃 A11\"\ntap 儲位\nitem listView1 0\ntap 儲位\ntap \"一般櫃 A02\"\n"
                + "tap 標記\ntap 易碎\ntap btnSubmit2\ntap 冷藏\ntype 代收金額 9\n"
                + "type 收件人 王小華\ntap 已領取\ntap 確定\ntap 已領取\n"
                + "back\ntap P20240603001\ntype 追蹤號 T9\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            // The phone shown follows the household: occurrence 0 is K003, occurrence 1 is 王小華.
            Assert.Contains("TextView \"0933222444\"", run.After("tap button2", 0));
            Assert.Contains("TextView \"0922000111\"", run.After("tap button2", 1));
            // count is recomputed when it is left, the fee on each key
            Assert.Equal("iNumberField \"0\"", Field(run.After("type 件數"), "代收金額"));
            Assert.Equal("iNumberField \"20\"", Field(run.After("type 單件費"), "代收金額"));

            // the selector pages its list 10 at a time; its blank row clears it
            Assert.Equal(11, Rows(Dialog(run.After("tap 儲位", 0))).Count);
            Assert.Equal(13, Rows(Dialog(run.After("scroll listView1"))).Count);
            Assert.Equal("iSelector \"一般櫃 A11\"", Field(run.After("tap \"一般櫃 A11\""), "儲位"));
            // item listView1 0 picks the blank row, which empties the selector.
            Assert.Equal("iSelector", Field(run.After("item listView1 0"), "儲位"));
            Assert.Equal("iSelector \"一般櫃 A02\"", Field(run.After("tap \"一般櫃 A02\""), "儲位"));
            // another type: its fee; the shelf of the other type and the tags are cleared
            Assert.Equal("iMultiSelector \"易碎\"", Field(run.After("tap btnSubmit2"), "標記"));
            var chilled = run.After("tap 冷藏");
            Assert.Equal("iNumberField \"30\"", Field(chilled, "單件費"));
            Assert.Equal("iSelector", Field(chilled, "儲位"));
            Assert.Equal("iMultiSelector", Field(chilled, "標記"));
            // Typing into a read-only field returns a message instead of a screen.
            Assert.StartsWith("\"代收金額\" is read-only", run.After("type 代收金額"));

            // Ticking stamps the pickup time and asks for confirmation; unticking clears the time
            // and asks nothing.
            var picked = run.After("tap 已領取", 0);
            Assert.StartsWith("iDateText \"" + DateTime.Now.ToString("yyyy/MM/dd "), Field(picked, "領取時間"));
            Assert.Contains("TextView \"王小華 已領取包裹\"", picked);
            var unpicked = run.After("tap 已領取", 1);
            Assert.Equal("iDateText", Field(unpicked, "領取時間"));
            Assert.DoesNotContain("-- dialog", unpicked);

            // the tracking number is typed when new, read-only once saved
            Assert.StartsWith("\"追蹤號\" is read-only", run.After("type 追蹤號"));
        }

        [Fact]
        public void AFailedServerCheckBlocksTheSave_UntilTheValueIsFixed_AndTheRecordsOwnValuePasses()
        {
            using var server = new ServerRun();
            // T0001 is already registered, so leaving 追蹤號 raises the check's dialog. The save
            // fails until the number is changed to T0009.
            var run = server.Device(Manager + OpenParcels + "tap button3\n" + PickTenant
                + "type 追蹤號 T0001\ntype 收件人 陳大同\ntap 確定\ntap btnSave\ntap 確定\ntap 確定\n"
                + "type 追蹤號 T0009\ntype 收件人 陳大同\ntap btnSave\ntap 確定\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            Assert.DoesNotContain("!! ", run.Output);

            var told = run.After("type 收件人", 0);
            // The dialog titled Verify carries the server's message.
            Assert.Contains("TextView \"Verify\"\n    TextView \"T0001 已登記過\"", told);
            var refused = run.After("tap btnSave", 0);
            Assert.StartsWith("== EditActivity1 ", refused);
            // The refusal prefixes the field label and never reaches the save confirmation.
            Assert.Contains("追蹤號:T0001 已登記過", refused);
            Assert.DoesNotContain("確定要儲存嗎", refused);

            Assert.DoesNotContain("-- dialog", run.After("type 收件人", 1));
            // Occurrence 3 is the confirmation of the successful save.
            var saved = run.After("tap 確定", 3);
            Assert.StartsWith("== ListViewActivity1 ", saved);
            Assert.Contains("** toast: 儲存成功", saved);
            Assert.Equal(3, Rows(saved).Count);

            // Verify.aspx as the app posts it: the same number on the record that holds it is no duplicate
            using var http = new HttpClient();
            // Posts json holding the program, page and field, with the record's values as a nested
            // JSON string. It returns the reply body, which is empty when the value passes.
            Func<string, string, string> verify = (parcel, field) => http.PostAsync(server.Url.Replace("Mobile2.ashx", "Verify.aspx"),
                new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "json", JsonConvert.SerializeObject(new { proid = "P_PARCEL", pageid = "Head", field,
                        data = JsonConvert.SerializeObject(new { NO_PARCEL = parcel, NO_TRACK = "T0001", GN_NAME = "T0001" }) }) },
                })).Result.Content.ReadAsStringAsync().Result;
            // T0001 on the record that holds it passes and fails on another record. The field
            // GN_NAME with the same value returns empty.
            Assert.Equal(string.Empty, verify("P20240601001", "NO_TRACK"));
            Assert.Equal("T0001 已登記過", verify("P20240603001", "NO_TRACK"));
            Assert.Equal(string.Empty, verify("P20240603001", "GN_NAME"));
        }

        [Fact]
        public void MultiSelectorAllowingOne_PicksOnTapAndCloses_AndShowsThePickNextTime()
        {
            using var server = new ServerRun();
            // The second open of 選擇資料庫 shows whether the first pick was kept.
            var run = server.Device(Manager + "tap 報表查詢\nwait 3000\ntap 報修統計\ntap Menu\ntap 選擇資料庫\ntap 綠園測試資料庫\n"
                + "tap Menu\ntap 選擇資料庫\nquit\n");
            Assert.True(run.ExitCode == 0, run.Report());
            // First open: 全部資料庫 is ticked and there is no submit button, so tapping a row is the
            // pick.
            var first = run.After("tap 選擇資料庫", 0);
            Assert.Contains("- [0] [x] | 全部資料庫\n", first);
            Assert.DoesNotContain("#btnSubmit2", first);
            Assert.DoesNotContain("-- dialog", run.After("tap 綠園測試資料庫"));
            var second = run.After("tap 選擇資料庫", 1);
            Assert.Contains("- [0] [ ] | 全部資料庫\n", second);
            Assert.Contains("- [2] [x] | 綠園測試資料庫\n", second);
        }
    }
}
