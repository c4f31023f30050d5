/*
 * Starts Report.exe under mono for each test, types jsBinding calls into its standard input and
 * checks the lines its ChromiumWebBrowser prints. The checks cover the address loaded at start,
 * the addresses report calls load, and the browser commands and scripts that calls produce. Each
 * test disposes its program, which kills the process if it is still running.
 */
using System.IO;
using Xunit;

namespace allano
{
    // Jobs 1-5: the report viewer started as Report.exe, its page's part typed as jsBinding calls.
    public class StartTests
    {
        /// <summary>
        /// The full base directory, with a trailing slash trimmed, followed by backslash-separated
        /// folders; this is the exact text Report.exe prints.
        /// </summary>
        static readonly string Pages = Path.GetFullPath(RunningProgram.Directory).TrimEnd('/') + @"\html-resources\html\";

        static RunningProgram Start() => new RunningProgram(Path.Combine(RunningProgram.Directory, "Report.exe"));

        [Fact]
        public void StartLoadsTheReportCenter()
        {
            using (RunningProgram report = Start())
                Assert.Equal("load: " + Pages + "reportcenter.html", report.WaitFor("load: "));
        }

        [Fact]
        public void ReportOpensANewWindowThatLoadsInPlace()
        {
            using (RunningProgram report = Start())
            {
                // Reads past the start page's load line first, so the next WaitFor can only match
                // the report's load.
                report.WaitFor("load: ");
                report.Type("jsBinding._report(\"p_grn_reg\", \"1\", \"GRN\", \"Register\")");
                // For GRN the address has only m_name and m_pos, while PINV below adds
                // m_header=PINV%20Register. The test pins both forms.
                Assert.Equal("load: " + Pages + "p_grn_reg.html?m_name=p_grn_reg&m_pos=1", report.WaitFor("load: "));
                report.Type("jsBinding._report(\"p_inv_reg\", \"2\", \"PINV\", \"Register\")");
                Assert.Equal("load: " + Pages + "p_inv_reg.html?m_name=p_inv_reg&m_pos=2&m_header=PINV%20Register", report.WaitFor("load: "));
            }
        }

        [Fact]
        public void CallsRaiseCommandsThatOnlyReportHandles()
        {
            using (RunningProgram report = Start())
            {
                report.WaitFor("load: ");
                report.Type("jsBinding._call2(\"close\", \"p_grn_reg\")");
                report.Type("jsBinding._call3(\"report\", \"p_po_reg\", \"3\")");
                // The close command must print no load line, because the first load after the
                // start page has to be the one from the report command.
                Assert.Equal("load: " + Pages + "p_po_reg.html?m_name=p_po_reg&m_pos=3", report.WaitFor("load: "));
            }
        }

        [Fact]
        public void BrowserCommandsReachTheBrowser()
        {
            using (RunningProgram report = Start())
            {
                // Typed before any line is awaited. The lines wait in the pipe until the browser
                // handle starts the reading thread, and WaitFor then finds devtools, back and the
                // script in that order.
                report.Type("jsBinding.showDevTools()");
                report.Type("jsBinding.back()");
                report.Type("jsBinding.exportExcel()");
                report.WaitFor("devtools");
                report.WaitFor("back");
                Assert.Equal("script: exportExcel()", report.WaitFor("script: "));
            }
        }

        [Fact]
        public void RawHtmlOpensInChrome()
        {
            using (RunningProgram report = Start())
            {
                report.Type("jsBinding.getRawHtml(\"<p>Stock balance</p>\")");
                string content = report.WaitFor("<p>");
                Assert.Equal("<p>Stock balance</p>", content);
                // The line printed just before the content is a file path, and that file must hold
                // exactly the content.
                Assert.Equal(content, File.ReadAllText(report.Previous(content)));
            }
        }
    }
}
