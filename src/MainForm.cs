/*
 * Shows a local HTML page in an embedded Chromium browser and registers a jsBinding object for the
 * page's script. When that page sends a "report" command, it opens another such window on the
 * named report's page.
 */
using CefSharp.WinForms;
using System.Windows.Forms;

namespace allano
{
    public class MainForm : Form
    {
        // The main window handles the page's commands; a report window leaves them to its page.
        public MainForm(string address, bool main)
        {
            Text = "Report";
            ChromiumWebBrowser browser = new ChromiumWebBrowser(address) { Dock = DockStyle.Fill };
            JsBindingObject jsBinding = new JsBindingObject { _browser = browser };
            if (main)
                jsBinding.eventDelegate += OnJsBinding;
            browser.JavascriptObjectRepository.Register("jsBinding", jsBinding);
            Controls.Add(browser);
        }

        public static string Page(string name)
        {
            // Builds a file path under the startup folder, e.g. Page("reportcenter") gives
            // <StartupPath>\html-resources\html\reportcenter.html.
            return Application.StartupPath + @"\" + @"html-resources\html\" + name + ".html";
        }

        private void OnJsBinding(JsBindingEventArgs e)
        {
            if (e.Args[0] != "report")
                return;
            // Args are read as [command, report name, position], e.g. "report", "sales", "2" gives
            // the sales.html path plus ?m_name=sales&m_pos=2.
            string uri = Page(e.Args[1]) + @"?m_name=" + e.Args[1] + @"&m_pos=" + e.Args[2];
            // Invoke moves the window's creation onto the thread that owns this form, since the
            // binding may call back from another thread.
            Invoke((MethodInvoker)(() => new MainForm(uri, false).Show()));
        }
    }
}
