/*
 * Calls report methods of JsBindingObject against one SqlServerStandIn process and compares the
 * text each method hands its ChromiumWebBrowser with the expected script lines. SqlServerStandIn
 * starts SqlServer.exe through RunningProgram and builds a connection string from the port that
 * the program prints. xUnit builds it once for DatabaseTests and disposes it after the last test
 * of the class. Page replaces Console.Out with a StringWriter for the length of one call, because
 * the browser writes every line it is given to standard output.
 */
using CefSharp.WinForms;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace allano
{
    // The SQL Server stand-in, started on a free port of 127.0.0.1 for the tests of one class.
    public sealed class SqlServerStandIn : IDisposable
    {
        /// <summary>
        /// The process lives as long as the fixture and is killed by Dispose through
        /// RunningProgram.
        /// </summary>
        readonly RunningProgram server = new RunningProgram(Path.Combine(RunningProgram.Directory, "SqlServer.exe"), "0");

        public SqlServerStandIn()
        {
            string port = server.WaitFor("SQL Server stand-in listening on ").Split(':').Last();
            // The SQL Server Data Source syntax puts the port after a comma, not a colon.
            ConnectionString = "Data Source=127.0.0.1," + port + ";User ID=report;Password=report;Encrypt=False";
        }

        public string ConnectionString { get; }

        /// <summary>
        /// xUnit calls this once, after the last test of DatabaseTests.
        /// </summary>
        public void Dispose() => server.Dispose();
    }

    // Jobs 6-26: each method of jsBinding runs its procedure and hands the page the rows.
    public class DatabaseTests : IClassFixture<SqlServerStandIn>
    {
        readonly string connection;

        /// <summary>
        /// xUnit passes the same SqlServerStandIn instance to every test of this class, so all of
        /// them share one server process.
        /// </summary>
        public DatabaseTests(SqlServerStandIn server)
        {
            connection = server.ConnectionString;
        }

        // What the job hands the browser, one line for each thing.
        string Page(Action<JsBindingObject> job, string connectionString = null)
        {
            // The browser is built before Console.Out is redirected, so the load line its
            // constructor prints goes to the real console and is not part of the result. Its
            // handle is never created here, so Show appends to Text directly instead of going
            // through BeginInvoke.
            JsBindingObject jsBinding = new JsBindingObject(connectionString ?? connection) { _browser = new ChromiumWebBrowser("") };
            TextWriter console = Console.Out;
            StringWriter page = new StringWriter();
            // Console.Out is process-wide. This works only because the assembly turns off parallel
            // test runs, so no other test writes to the console in the meantime.
            Console.SetOut(page);
            try
            {
                job(jsBinding);
            }
            finally
            {
                // Restored in finally, so a job that throws leaves the console as it found it
                // while the exception still fails the test.
                Console.SetOut(console);
            }
            // Each Console.WriteLine ends with Environment.NewLine. TrimEnd drops the last one, so
            // separate lines stay joined by it, which is the "\n" in the expected strings.
            return page.ToString().TrimEnd();
        }

        [Fact]
        public void ReportCenterListsTheUsersReports()
        {
            Assert.Equal("script: writeReportCenter([{\"procedure\":\"rpt19_get_reportcenter\",\"_username\":\"developer\"}])", Page(b => b.getReportCenter()));
        }

        [Fact]
        public void LookupListsBindTheirRows()
        {
            Assert.Equal("script: bindAccountCode([{\"procedure\":\"rpt19_get_account\"}])", Page(b => b.getAccount()));
            Assert.Equal("script: bindStockItem([{\"procedure\":\"rpt19_get_stockitem\"}])", Page(b => b.getStockItem()));
            // The number passed to getProject comes back as a second argument to bindProjectCode,
            // after the rows.
            Assert.Equal("script: bindProjectCode([{\"procedure\":\"rpt19_get_project1\"}], 2)", Page(b => b.getProject(2)));
        }

        [Fact]
        public void BoundleBindsEachListedNameInOrder()
        {
            // The listed names are split on commas and trimmed, and each becomes bind plus the
            // name with a capital first letter. A trailing digit, as in project2, is cut off and
            // passed as a second argument. All the calls go into one script, joined by ";\r\n" in
            // the listed order.
            Assert.Equal(
                "script: bindDebtor([{\"procedure\":\"rpt19_get_debtor\"}]);\r\nbindAccount([{\"procedure\":\"rpt19_get_account\"}]);\r\n" +
                "bindProject([{\"procedure\":\"rpt19_get_project1\"}], 2);",
                Page(b => b.getBoundleData("p_grn_reg", 1, "debtor, account,project2")));
            // Other names follow the same rule: pr, po and preturn each get their own procedure
            // and bind function, in the listed order.
            Assert.Equal(
                "script: bindPr([{\"procedure\":\"rpt19_get_pr\"}]);\r\nbindPo([{\"procedure\":\"rpt19_get_po\"}]);\r\n" +
                "bindPreturn([{\"procedure\":\"rpt19_get_preturn\"}]);",
                Page(b => b.getBoundleData("p_pr_reg", 1, "pr,po,preturn")));
        }

        [Fact]
        public void ReportSettingsAreSavedAndLoaded()
        {
            // The saves must come before the reads below, because the reads expect exactly the
            // JSON just saved for p_po_reg at position 2.
            Assert.Equal("script: alert('Saved column done.')", Page(b => b.saveReportColumn("p_po_reg", 2, "[\"docNo\",\"amount\"]")));
            Assert.Equal("script: alert('Saved param done.')", Page(b => b.saveReportParam("p_po_reg", 2, "{\"groupBy\":1}")));
            // The saved JSON comes back as a string field of a row, so its quotes are escaped once
            // more inside the rows array.
            string column = "[{\"column\":\"[\\\"docNo\\\",\\\"amount\\\"]\"}]", param = "[{\"param\":\"{\\\"groupBy\\\":1}\"}]";
            // getReportColumn prints two separate script lines, while getBoundleData below puts
            // the same two calls into a single script.
            Assert.Equal("script: bindReportColumn(" + column + ")\nscript: setReportParam(" + param + ")", Page(b => b.getReportColumn("p_po_reg", 2)));
            Assert.Equal("script: bindReportColumn(" + column + ");\r\nsetReportParam(" + param + ");", Page(b => b.getBoundleData("p_po_reg", 2, "report_column,report_param")));
            // Nothing is saved for position 3, so both functions are still called, each with an
            // empty array.
            Assert.Equal("script: bindReportColumn([])\nscript: setReportParam([])", Page(b => b.getReportColumn("p_po_reg", 3)));
            // Saving a template hides the dialog through a script and then reloads the browser,
            // which prints reload as a line of its own.
            Assert.Equal("script: $('#modalReportTemplate').modal('hide');\nreload", Page(b => b.saveReportTemplate("p_po_reg", "2", "Monthly", "save")));
        }

        [Fact]
        public void GeneralLedgerWritesTheFirstPage()
        {
            // The account list "A1, A2" arrives as "A1,A2" with its space removed. The other
            // arguments pass through in parameter order, and the call ends with a second argument
            // of 0 after the rows.
            Assert.Equal(
                "script: writeGL([{\"procedure\":\"rpt19_gl\",\"_accountCode\":\"A1,A2\",\"_dateFrom\":20240101,\"_dateTo\":20241231,\"_allProject\":0," +
                "\"_projectCode\":\"P1\",\"_desc1\":\"d1\",\"_desc2\":\"d2\",\"_ref1\":\"r1\",\"_ref2\":\"r2\",\"_groupBy\":1,\"_orderBy\":2,\"_orderType\":0," +
                "\"_includeCS\":1,\"_summary\":0,\"_showGroupTotal\":1,\"_showTotal\":1,\"_reportpos\":3,\"_username\":\"developer\"}], 0)",
                Page(b => b.getGL(20240101, 20241231, 0, "P1", "A1, A2", "d1", "d2", "r1", "r2", 1, 2, 0, 1, 0, 1, 1, 3)));
        }

        [Fact]
        public void BalanceSheetsWriteTheirRows()
        {
            // The flags keep the order of the getBS parameters, and project codes already without
            // spaces pass through unchanged.
            Assert.Equal(
                "script: writeBS([{\"procedure\":\"rpt18_bs\",\"_dateTo\":20241231,\"_allProject\":1,\"_projectCode\":\"P1,P2\"," +
                "\"_showChartCode\":1,\"_showChild\":0,\"_showAR\":1,\"_showAP\":0,\"_includeZero\":1}])",
                Page(b => b.getBS(20241231, 1, "P1,P2", 1, 0, 1, 0, 1)));
            Assert.Equal(
                "script: writeBS_3periods([{\"procedure\":\"rpt18_bs_3periods\",\"_dateTo1\":20241231,\"_allProject1\":0,\"_projectCode1\":\"P1\"," +
                "\"_dateTo2\":20231231,\"_allProject2\":1,\"_projectCode2\":\"P2\",\"_dateTo3\":20221231,\"_allProject3\":0,\"_projectCode3\":\"P3\"," +
                "\"_showChartCode\":1,\"_showChild\":0,\"_showAR\":1,\"_showAP\":0,\"_includeZero\":1}])",
                Page(b => b.getBS_3periods(20241231, 0, "P1", 20231231, 1, "P2", 20221231, 0, "P3", 1, 0, 1, 0, 1)));
            Assert.Equal(
                "script: writeBS_12months([{\"procedure\":\"rpt18_bs_12months\",\"_dateTo\":20241231,\"_allProject\":0,\"_projectCode\":\"P1\"," +
                "\"_showChartCode\":1,\"_showChild\":0,\"_showAR\":1,\"_showAP\":0,\"_includeZero\":1}])",
                Page(b => b.getBS_12months(20241231, 0, "P1", 1, 0, 1, 0, 1)));
        }

        [Fact]
        public void TrialBalanceWritesItsRows()
        {
            Assert.Equal(
                "script: writeTB([{\"procedure\":\"rpt18_tb\",\"_dateTo\":20241231,\"_accountType\":2,\"_formatType\":0,\"_allProject\":0,\"_projectCode\":\"P1\",\"_includeZero\":1}])",
                Page(b => b.getTB(20241231, 2, 0, "P1", 1)));
        }

        [Fact]
        public void ProfitAndLossWritesItsRows()
        {
            Assert.Equal(
                "script: writePL([{\"procedure\":\"rpt18_pl\",\"_dateFrom\":20240101,\"_dateTo\":20241231,\"_allProject\":0,\"_projectCode\":\"P1\"," +
                "\"_level\":3,\"_showChartCode\":1,\"_showGroupTotal\":1,\"_includeZero\":0}])",
                Page(b => b.getPL(20240101, 20241231, 0, "P1", 3, 1, 1, 0)));
            Assert.Equal(
                "script: writePL_2periods([{\"procedure\":\"rpt18_pl_2periods\",\"_title1\":\"2024\",\"_dateFrom1\":20240101,\"_dateTo1\":20241231," +
                "\"_allProject1\":0,\"_projectCode1\":\"P1\",\"_title2\":\"2023\",\"_dateFrom2\":20230101,\"_dateTo2\":20231231,\"_allProject2\":1," +
                "\"_projectCode2\":\"P2\",\"_showChartCode\":1,\"_showChild\":0,\"_includeZero\":1}])",
                Page(b => b.getPL_2periods("2024", 20240101, 20241231, 0, "P1", "2023", 20230101, 20231231, 1, "P2", 1, 0, 1)));
            Assert.Equal(
                "script: writePL_12months([{\"procedure\":\"rpt18_pl_12months\",\"_year\":2024,\"_allProject\":0,\"_projectCode\":\"P1\"," +
                "\"_showChartCode\":1,\"_showChild\":0,\"_includeZero\":1}])",
                Page(b => b.getPL_12months(2024, 0, "P1", 1, 0, 1)));
        }

        [Fact]
        public void StockBalanceDropsBlankCodes()
        {
            // "S1, ,S2," becomes "S1,S2": entries are trimmed and blank ones dropped, while lists
            // given as empty strings stay empty.
            Assert.Equal(
                "script: writeSLAB([{\"procedure\":\"rpt19_getslab\",\"_dateTo\":20241231,\"_includeStockItem\":1,\"_tblStockItemCodes\":\"S1,S2\"," +
                "\"_includeStockFa\":0,\"_tblStockFaCodes\":\"\",\"_tblLocationCodes\":\"L1\",\"_tblCategoryCodes\":\"\",\"_tblGroupCodes\":\"\"," +
                "\"_tblClassCodes\":\"\",\"_costingMethod\":2,\"_groupBy\":1,\"_showGroupTotal\":1,\"_seperateLocation\":0,\"_includeZero\":1," +
                "\"_filterText\":\"pump\",\"_title\":\"Stock\"}])",
                Page(b => b.getSLAB(20241231, 1, "S1, ,S2,", 0, "", "L1", "", "", "", 2, 1, 1, 0, 1, "pump", "Stock")));
        }

        [Fact]
        public void SalesAnalysisByItemWritesTheFirstPage()
        {
            // The call passes no costing method or cost option, yet the row carries "WA" and 8 for
            // them.
            Assert.Equal(
                "script: writeS_analysis_by_item_summary([{\"procedure\":\"rpt19_s_analysis_by_item_summary\",\"_dateFrom\":20240101,\"_dateTo\":20241231," +
                "\"_costingMethod\":\"WA\",\"_transactionMethod\":0,\"_costOption\":8,\"_allProject\":0,\"_projectCode\":\"P1\",\"_includeSINV\":1," +
                "\"_includeSDN\":1,\"_includeSCN\":0,\"_includeCS\":1,\"_includeGlobalDiscount\":0,\"_showGroupTotal\":1,\"_showTotal\":1," +
                "\"_reportpos\":4,\"_username\":\"developer\"}], 0)",
                Page(b => b.getS_analysis_by_item_summary(20240101, 20241231, 0, "P1", 1, 1, 0, 1, 0, 1, 1, 4)));
        }

        // Each register is called as the page calls it: every number 7, every filter "DOC-1, ,DOC-2,".
        [Fact]
        public void DocumentRegistersWriteTheirRows()
        {
            // Property getters also start with get_, but they are special names, so the
            // IsSpecialName check leaves only the register methods.
            MethodInfo[] registers = typeof(JsBindingObject).GetMethods().Where(m => m.Name.StartsWith("get_") && !m.IsSpecialName).ToArray();
            // Adding or removing a get_ method changes this count and fails the test here.
            Assert.Equal(23, registers.Length);
            foreach (MethodInfo register in registers)
            {
                string name = register.Name.Substring(4);
                // Every int parameter gets 7 and every other parameter gets the filter string, so
                // each register must take only ints and strings. The cast to object gives both
                // branches one type.
                object[] values = register.GetParameters().Select(p => p.ParameterType == typeof(int) ? (object)7 : "DOC-1, ,DOC-2,").ToArray();
                string page = Page(b => register.Invoke(b, values));
                // For get_s_do_reg the name is s_do_reg, so the page must call write_s_do_reg with
                // procedure rpt19_s_do_reg.
                Assert.StartsWith("script: write_" + name + "([{\"procedure\":\"rpt19_" + name + "\",", page);
                // The filter reaches _tblProject with blanks dropped: "DOC-1, ,DOC-2," becomes
                // "DOC-1,DOC-2".
                Assert.Contains(",\"_tblProject\":\"DOC-1,DOC-2\",", page);
                Assert.EndsWith("}])", page);
            }
        }

        [Fact]
        public void RegisterWithNoServerShowsTheError()
        {
            // Port 0 lets the system pick a free port. Stopping the listener straight after leaves
            // nothing listening on that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            // Connect Timeout=2 bounds how long the failing connection attempt can take.
            string nothing = "Data Source=127.0.0.1," + ((IPEndPoint)free.LocalEndpoint).Port + ";Connect Timeout=2;User ID=report;Password=report";
            free.Stop();
            string page = Page(b => b.get_s_do_reg(20240101, 20241231, "DO-1", "", "", "", 0, "", 0, 0, 0, 1, 1), nothing);
            // The register does not throw to the test. It hands the page a ShowMsg call with the
            // SqlException serialized as JSON, whose first field is ClassName.
            Assert.StartsWith("script: ShowMsg({\"ClassName\":\"System.Data.SqlClient.SqlException\",", page);
            Assert.EndsWith("});", page);
        }
    }
}
