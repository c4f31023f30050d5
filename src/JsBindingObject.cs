/*
 * Connects a Chromium browser control to SQL Server accounting reports. Each get method builds
 * parameters, turning comma-separated code lists into one-column tables sent as the tp_codehelper
 * table type. It then runs one stored procedure on a new connection from CONNECTION_STRING and
 * serializes the first result table to JSON. Finally it evaluates a script that passes that JSON
 * to a matching write function on the current page. _report either hands a report request to
 * eventDelegate subscribers or loads a local HTML page itself. _browser must be set first, and the
 * loaded page must define the write function each get method calls.
 */
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Configuration;

namespace allano
{
    public partial class JsBindingObject
    {
        /// <summary>
        /// The browser that _report loads pages into and that every get method sends its script to;
        /// neither constructor sets it, so the owner must assign it before those methods or
        /// showDevTools run.
        /// </summary>
        public ChromiumWebBrowser _browser { get; set; }

        /// <summary>
        /// Read afresh by each get method when it creates its SqlConnection, so assigning a new
        /// value affects every later report.
        /// </summary>
        public string CONNECTION_STRING;
        string _username = "developer";

        /// <summary>
        /// Uses the supplied connection string as given, without consulting configuration.
        /// </summary>
        public JsBindingObject(string conn)
        {
            CONNECTION_STRING = conn;
        }

        public JsBindingObject()
        {
            // Reads the appSettings entry keyed util; if that key is absent AppSettings returns
            // null, and CONNECTION_STRING stays null until assigned.
            CONNECTION_STRING = ConfigurationManager.AppSettings["util"];
        }

        /// <summary>
        /// Subscribers receive a JsBindingEventArgs built from a string array, with the request
        /// kind such as report in the first element and its arguments after it.
        /// </summary>
        public event JsBindingDelegate eventDelegate;

        /// <summary>
        /// Matches SetText's signature so that SetText can re-invoke itself through Control.Invoke.
        /// </summary>
        delegate void SetTextCallback(Control c, string text);

        /// <summary>
        /// Chooses between two paths depending on whether eventDelegate has subscribers; title and
        /// remark are used only on the path that loads the page directly.
        /// </summary>
        public void _report(string name, string pos, string title, string remark)
        {
            // When a handler is attached, the browser is not touched and the handler gets {
            // "report", name, pos } to act on.
            if(eventDelegate != null)
            {
                eventDelegate(new JsBindingEventArgs(
                    new string[] { "report", name, pos }
                ));
            }
            else
            {
                // Title and remark are joined with a space and percent-encoded, so title Trial
                // Balance with remark Q1 becomes Trial%20Balance%20Q1 and any & or ? in them stays
                // inside the m_header value.
                string m_header = Uri.EscapeDataString(title + " " + remark);

                // Load single html file
                string uri = Application.StartupPath + @"\" + @"html-resources\html\" + name + ".html" + @"?m_name=" + name + @"&m_pos=" + pos + @"&m_header=" + m_header;
                // The file is looked up under the application's startup folder by report name, so
                // name tb with pos 3 loads
                // ...\html-resources\html\tb.html?m_name=tb&m_pos=3&m_header=..., and a page file
                // must exist for each name passed in.
                _browser.Load(uri);
            }
        }

        /// <summary>
        /// Sets a control's text from any thread: off the UI thread it calls itself again through
        /// Control.Invoke, which waits until the UI thread runs that second call, where
        /// InvokeRequired is false and the text is assigned directly.
        /// </summary>
        private void SetText(Control c, string text)
        {
            if (c.InvokeRequired)
            {
                SetTextCallback set = new SetTextCallback(SetText);
                c.Invoke(set, new object[] { c, text });
            }
            else
            {
                c.Text = text;
            }
        }

        /// <summary>
        /// Raises eventDelegate with two arguments in order; unlike _report there is no fallback
        /// path, so a handler must be attached before this is called.
        /// </summary>
        public void _call2(string arg0, string arg1)
        {
            eventDelegate(new JsBindingEventArgs(
                new string[] { arg0, arg1 }
            ));
        }

        /// <summary>
        /// Same as _call2 with a third value; handlers see the arguments at indexes 0, 1 and 2 in
        /// the order given.
        /// </summary>
        public void _call3(string arg0, string arg1, string arg2)
        {
            eventDelegate(new JsBindingEventArgs(
                new string[] { arg0, arg1, arg2 }
            ));
        }

        /// <summary>
        /// Opens Chromium's developer tools for _browser, which lets the report page and its write
        /// functions be inspected.
        /// </summary>
        public void showDevTools()
        {
            _browser.ShowDevTools();
        }

        /// <summary>
        /// Each tp_codehelper parameter is filled from a table of this shape: one string column
        /// chCODE and no rows yet. Structured parameters map columns by position, so any change
        /// here has to match the table type on the server.
        /// </summary>
        private DataTable CreateDataTable()
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("chCODE", typeof(string));

            return dataTable;
        }

        /// <summary>
        /// Variant of the comma splitting in the get methods that drops blank items: " A, B,,C "
        /// gives rows A, B and C, while those loops would give A, B, an empty code and C.
        /// </summary>
        private DataTable SplitToDataTable(string text)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("chCODE", typeof(string));
            // Each item is trimmed once for the blank test and again for the stored value, so
            // whitespace-only items such as "  " are skipped.
            foreach(string t in text.Trim().Split(','))
                if (!string.IsNullOrWhiteSpace(t.Trim()))
                    dataTable.Rows.Add(t.Trim());

            return dataTable;
        }

        /// <summary>
        /// Runs rpt19_gl with a date range, account and project lists, four text filters and the
        /// grouping, ordering and total flags, then hands the first result table to the page's
        /// writeGL together with page number 0.
        /// </summary>
        public void getGL(int dateFrom, int dateTo, int allProject, string projectCode, string accountCode, string desc1, string desc2, string ref1, string ref2, int groupBy, int orderBy, int orderType, int includeCS, int summary, int showGroupTotal, int showTotal, int reportPos)
        {
            // A new connection per call, disposed when the using block ends, including on the
            // early return after a failed Fill.
            using (SqlConnection conn = new SqlConnection(CONNECTION_STRING))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandText = "[dbo].[rpt19_gl]";
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Zero removes the time limit, so the command waits however long the ledger
                    // query takes on the server.
                    cmd.CommandTimeout = 0;

                    // An empty accountCode still yields one row holding an empty string, because
                    // splitting "" gives a single empty item; a null accountCode throws here,
                    // before any connection is opened.
                    DataTable accountList = CreateDataTable();
                    foreach (string t in accountCode.Trim().Split(','))
                        accountList.Rows.Add(t.Trim());

                    // The project list is built and sent whatever allProject holds; both values
                    // always reach the procedure.
                    DataTable projectList = CreateDataTable();
                    foreach (string t in projectCode.Trim().Split(','))
                        projectList.Rows.Add(t.Trim());

                    // SqlClient binds stored-procedure parameters by name, so array order does not
                    // matter, but every name must exist on rpt19_gl; the two structured entries
                    // need TypeName to name the server table type.
                    var parameters = new[]
                    {
                        new SqlParameter {ParameterName = "@_accountCode", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = accountList},
                        new SqlParameter {ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom},
                        new SqlParameter {ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                        new SqlParameter {ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject},
                        new SqlParameter {ParameterName = "@_projectCode", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = projectList },
                        new SqlParameter {ParameterName = "@_desc1", SqlDbType = SqlDbType.NVarChar, Value = desc1},
                        new SqlParameter {ParameterName = "@_desc2", SqlDbType = SqlDbType.NVarChar, Value = desc2},
                        new SqlParameter {ParameterName = "@_ref1", SqlDbType = SqlDbType.NVarChar, Value = ref1},
                        new SqlParameter {ParameterName = "@_ref2", SqlDbType = SqlDbType.NVarChar, Value = ref2},
                        new SqlParameter {ParameterName = "@_groupBy", SqlDbType = SqlDbType.Int, Value = groupBy},
                        new SqlParameter {ParameterName = "@_orderBy", SqlDbType = SqlDbType.Int, Value = orderBy},
                        new SqlParameter {ParameterName = "@_orderType", SqlDbType = SqlDbType.Int, Value = orderType},
                        new SqlParameter {ParameterName = "@_includeCS", SqlDbType = SqlDbType.Int, Value = includeCS},
                        new SqlParameter {ParameterName = "@_summary", SqlDbType = SqlDbType.Int, Value = summary},
                        new SqlParameter {ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal},
                        new SqlParameter {ParameterName = "@_showTotal", SqlDbType = SqlDbType.Int, Value = showTotal},
                        new SqlParameter {ParameterName = "@_reportpos", SqlDbType = SqlDbType.Int, Value = reportPos},
                        new SqlParameter {ParameterName="@_username", SqlDbType = SqlDbType.VarChar, Value = _username }
                    };
                    foreach (var param in parameters)
                        cmd.Parameters.Add(param);
                    // Opened outside the try, so a failure to connect propagates to the caller
                    // instead of reaching the message box below.
                    conn.Open();

                    // A DataSet accepts however many result sets the procedure returns; only the
                    // first is used below.
                    DataSet ds = new DataSet();
                    try
                    {
                        // Since the connection is already open, Fill leaves it open for the using
                        // block to close, and each result set becomes its own table in ds.
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);
                    }
                    catch (Exception e)
                    {
                        // Errors raised while running the procedure are shown in a message box on
                        // the calling thread, and the method returns without calling writeGL.
                        MessageBox.Show(e.Message);
                        return;
                    }

                    // Requires the procedure to return at least one result set. Json.NET writes a
                    // DataTable as an array of row objects keyed by column name, which is also a
                    // valid JavaScript literal for the script.
                    var json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);

                    int pageNumber = 0;
                    // The JSON goes in as a Format argument rather than into the format string, so
                    // braces inside it are not parsed; with pageNumber 0 the script reads
                    // writeGL([...], 0).
                    string script = string.Format("writeGL({0}, {1})", json, pageNumber);

                    // Evaluation is asynchronous, so getGL returns before writeGL has run in the
                    // page; the continuation runs once the evaluation task completes.
                    _browser.EvaluateScriptAsync(script).ContinueWith(x =>
                    {
                        // Reading Result does not block here because the task has already
                        // completed when the continuation starts.
                        var response = x.Result;

                        // Success is false when the script throws in the page, for example if
                        // writeGL is not defined there, and Result is null when the function
                        // returns nothing.
                        if (response.Success && response.Result != null)
                        {
                            var result = response.Result;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs rpt18_bs for a single cutoff date with the chart-code, child, AR, AP and zero-row
        /// flags, then sends the first table to writeBS; it has no date range, account list or user
        /// name.
        /// </summary>
        public void getBS(int dateTo, int allProject, string projectCode, int showChartCode, int showChild, int showAR, int showAP, int includeZero)
        {
            using (SqlConnection conn = new SqlConnection(CONNECTION_STRING))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandText = "[dbo].[rpt18_bs]";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = 0;

                    // Same comma handling as in getGL: "P1, P2" becomes rows P1 and P2.
                    DataTable projectList = CreateDataTable();
                    foreach (string t in projectCode.Trim().Split(','))
                        projectList.Rows.Add(t.Trim());

                    var parameters = new[]
                    {
                        new SqlParameter {ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                        new SqlParameter {ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject},
                        new SqlParameter {ParameterName = "@_projectCode", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = projectList},
                        new SqlParameter {ParameterName = "@_showChartCode", SqlDbType = SqlDbType.Int, Value = showChartCode},
                        new SqlParameter {ParameterName = "@_showChild", SqlDbType = SqlDbType.Int, Value = showChild},
                        new SqlParameter {ParameterName = "@_showAR", SqlDbType = SqlDbType.Int, Value = showAR},
                        new SqlParameter {ParameterName = "@_showAP", SqlDbType = SqlDbType.Int, Value = showAP},
                        new SqlParameter {ParameterName = "@_includeZero", SqlDbType = SqlDbType.Int, Value = includeZero}
                    };
                    foreach (var param in parameters)
                        cmd.Parameters.Add(param);

                    conn.Open();

                    DataSet ds = new DataSet();
                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        return;
                    }

                    // An empty first result set serializes as [] and writeBS is still called with
                    // it.
                    var json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                    // Built by concatenation because writeBS takes the JSON array as its only
                    // argument.
                    string script = "writeBS(" + json + ")";

                    _browser.EvaluateScriptAsync(script).ContinueWith(x =>
                    {
                        var response = x.Result;

                        if (response.Success && response.Result != null)
                        {
                            var result = response.Result;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs rpt18_bs_3periods with three independent triples of cutoff date, all-project flag
        /// and project list, so each period can cover different projects, while the display flags
        /// are shared by all three; the result goes to writeBS_3periods.
        /// </summary>
        public void getBS_3periods(
            int dateTo1, int allProject1, string projectCode1,
            int dateTo2, int allProject2, string projectCode2,
            int dateTo3, int allProject3, string projectCode3,
            int showChartCode, int showChild, int showAR, int showAP, int includeZero)
        {
            using (SqlConnection conn = new SqlConnection(CONNECTION_STRING))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandText = "[dbo].[rpt18_bs_3periods]";
                    // No CommandTimeout is set, so the SqlCommand default of 30 seconds applies
                    // here, unlike the unlimited wait in getGL and getBS.
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Each list comes from its own comma string; a null in any of the three throws
                    // before the connection opens.
                    DataTable projectList1 = CreateDataTable();
                    foreach (string t in projectCode1.Trim().Split(','))
                        projectList1.Rows.Add(t.Trim());

                    DataTable projectList2 = CreateDataTable();
                    foreach (string t in projectCode2.Trim().Split(','))
                        projectList2.Rows.Add(t.Trim());

                    DataTable projectList3 = CreateDataTable();
                    foreach (string t in projectCode3.Trim().Split(','))
                        projectList3.Rows.Add(t.Trim());

                    // The suffixes 1 to 3 tie each date, flag and list to one period, so passing
                    // projectList2 as @_projectCode3 would report period three with the second
                    // period's projects.
                    var parameters = new[]
                    {
                        new SqlParameter {ParameterName = "@_dateTo1", SqlDbType = SqlDbType.Int, Value = dateTo1},
                        new SqlParameter {ParameterName = "@_allProject1", SqlDbType = SqlDbType.Int, Value = allProject1},
                        new SqlParameter {ParameterName = "@_projectCode1", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value=projectList1},

                        new SqlParameter {ParameterName = "@_dateTo2", SqlDbType = SqlDbType.Int, Value = dateTo2},
                        new SqlParameter {ParameterName = "@_allProject2", SqlDbType = SqlDbType.Int, Value = allProject2},
                        new SqlParameter {ParameterName = "@_projectCode2", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value=projectList2},

                        new SqlParameter {ParameterName = "@_dateTo3", SqlDbType = SqlDbType.Int, Value = dateTo3},
                        new SqlParameter {ParameterName = "@_allProject3", SqlDbType = SqlDbType.Int, Value = allProject3},
                        new SqlParameter {ParameterName = "@_projectCode3", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value=projectList3},
                        
                        new SqlParameter {ParameterName = "@_showChartCode", SqlDbType = SqlDbType.Int, Value = showChartCode},
                        new SqlParameter {ParameterName = "@_showChild", SqlDbType = SqlDbType.Int, Value = showChild},
                        new SqlParameter {ParameterName = "@_showAR", SqlDbType = SqlDbType.Int, Value = showAR},
                        new SqlParameter {ParameterName = "@_showAP", SqlDbType = SqlDbType.Int, Value = showAP},
                        new SqlParameter {ParameterName = "@_includeZero", SqlDbType = SqlDbType.Int, Value = includeZero}
                    };
                    foreach (var param in parameters)
                        cmd.Parameters.Add(param);

                    conn.Open();

                    DataSet ds = new DataSet();
                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        return;
                    }

                    var json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                    // The JSON carries whatever columns rpt18_bs_3periods returns for the three
                    // periods, and writeBS_3periods must read them by those names.
                    string script = "writeBS_3periods(" + json + ")";

                    _browser.EvaluateScriptAsync(script).ContinueWith(x =>
                    {
                        var response = x.Result;

                        if (response.Success && response.Result != null)
                        {
                            var result = response.Result;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Takes the same arguments as getBS but runs rpt18_bs_12months and sends the result to
        /// writeBS_12months.
        /// </summary>
        public void getBS_12months
            (int dateTo, int allProject, string projectCode, int showChartCode, int showChild, int showAR, int showAP, int includeZero)
        {
            using (SqlConnection conn = new SqlConnection(CONNECTION_STRING))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    // A limit of 5000 seconds, about 83 minutes, for the twelve-month query; getTB
                    // sets the same limit.
                    cmd.CommandTimeout = 5000;
                    cmd.Connection = conn;
                    cmd.CommandText = "[dbo].[rpt18_bs_12months]";
                    cmd.CommandType = CommandType.StoredProcedure;

                    DataTable projectList = CreateDataTable();
                    foreach (string t in projectCode.Trim().Split(','))
                        projectList.Rows.Add(t.Trim());

                    var parameters = new[]
                    {
                        new SqlParameter {ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                        new SqlParameter {ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject},
                        new SqlParameter {ParameterName = "@_projectCode", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = projectList},
                        new SqlParameter {ParameterName = "@_showChartCode", SqlDbType = SqlDbType.Int, Value = showChartCode},
                        new SqlParameter {ParameterName = "@_showChild", SqlDbType = SqlDbType.Int, Value = showChild},
                        new SqlParameter {ParameterName = "@_showAR", SqlDbType = SqlDbType.Int, Value = showAR},
                        new SqlParameter {ParameterName = "@_showAP", SqlDbType = SqlDbType.Int, Value = showAP},
                        new SqlParameter {ParameterName = "@_includeZero", SqlDbType = SqlDbType.Int, Value = includeZero}
                    };
                    foreach (var param in parameters)
                        cmd.Parameters.Add(param);

                    conn.Open();

                    DataSet ds = new DataSet();
                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        return;
                    }

                    var json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                    string script = "writeBS_12months(" + json + ")";

                    _browser.EvaluateScriptAsync(script).ContinueWith(x =>
                    {
                        var response = x.Result;

                        if (response.Success && response.Result != null)
                        {
                            var result = response.Result;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs rpt18_tb for one cutoff date with the caller's account type and project selection,
        /// then sends the first table to writeTB.
        /// </summary>
        public void getTB(int dateTo, int accountType, int allProject, string projectCode, int includeZero)
        {
            using (SqlConnection conn = new SqlConnection(CONNECTION_STRING))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandTimeout = 5000;
                    cmd.Connection = conn;
                    cmd.CommandText = "[dbo].[rpt18_tb]";
                    cmd.CommandType = CommandType.StoredProcedure;

                    DataTable projectList = CreateDataTable();
                    foreach (string t in projectCode.Trim().Split(','))
                        projectList.Rows.Add(t.Trim());

                    // @_formatType is always 0 here, so callers cannot request another format
                    // through this method.
                    var parameters = new[]
                    {
                        new SqlParameter {ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                        new SqlParameter {ParameterName = "@_accountType", SqlDbType = SqlDbType.Int, Value = accountType},
                        new SqlParameter {ParameterName = "@_formatType", SqlDbType = SqlDbType.Int, Value = 0},
                        new SqlParameter {ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject},
                        new SqlParameter {ParameterName = "@_projectCode", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = projectList},
                        new SqlParameter {ParameterName = "@_includeZero", SqlDbType = SqlDbType.Int, Value = includeZero}
                    };
                    foreach (var param in parameters)
                        cmd.Parameters.Add(param);

                    conn.Open();

                    DataSet ds = new DataSet();
                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        return;
                    }

                    // Column names become the property names in each JSON row, so renaming a
                    // column in rpt18_tb changes what writeTB has to read.
                    var json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                    string script = "writeTB(" + json + ")";

                    _browser.EvaluateScriptAsync(script).ContinueWith(x =>
                    {
                        var response = x.Result;

                        if (response.Success && response.Result != null)
                        {
                            var result = response.Result;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs rpt18_pl over a from and to date range with a level, a chart-code flag and a
        /// group-total flag, then sends the first table to writePL; no timeout is set, so the
        /// 30-second default applies.
        /// </summary>
        public void getPL(int dateFrom, int dateTo, int allProject, string projectCode, int level, int showChartCode, int showGroupTotal, int includeZero)
        {
            using (SqlConnection conn = new SqlConnection(CONNECTION_STRING))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandText = "[dbo].[rpt18_pl]";
                    cmd.CommandType = CommandType.StoredProcedure;

                    DataTable projectList = CreateDataTable();
                    foreach (string t in projectCode.Trim().Split(','))
                        projectList.Rows.Add(t.Trim());

                    var parameters = new[]
                    {
                        new SqlParameter {ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom},
                        new SqlParameter {ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                        new SqlParameter {ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject},
                        new SqlParameter {ParameterName = "@_projectCode", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = projectList},
                        new SqlParameter {ParameterName = "@_level", SqlDbType = SqlDbType.Int, Value = level},
                        new SqlParameter {ParameterName = "@_showChartCode", SqlDbType = SqlDbType.Int, Value = showChartCode},
                        new SqlParameter {ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal},
                        new SqlParameter {ParameterName = "@_includeZero", SqlDbType = SqlDbType.Int, Value = includeZero}
                    };
                    foreach (var param in parameters)
                        cmd.Parameters.Add(param);

                    conn.Open();

                    DataSet ds = new DataSet();
                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        return;
                    }

                    // Formatting.None keeps the whole JSON on one line so the script stays a
                    // single call, and null cells from the database appear as JSON null.
                    var json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                    string script = "writePL(" + json + ")";

                    _browser.EvaluateScriptAsync(script).ContinueWith(x =>
                    {
                        var response = x.Result;

                        if (response.Success && response.Result != null)
                        {
                            var result = response.Result;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs rpt18_pl_2periods for two periods, each with its own title, date range, all-project
        /// flag and project list, and sends the combined first table to writePL_2periods.
        /// </summary>
        public void getPL_2periods(
            string title1, int dateFrom1, int dateTo1, int allProject1, string projectCode1,
            string title2, int dateFrom2, int dateTo2, int allProject2, string projectCode2,
            int showChartCode, int showChild, int includeZero)
        {
            using (SqlConnection conn = new SqlConnection(CONNECTION_STRING))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandText = "[dbo].[rpt18_pl_2periods]";
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The two lists are independent, so the periods may cover different projects.
                    DataTable projectList1 = CreateDataTable();
                    foreach (string t in projectCode1.Trim().Split(','))
                        projectList1.Rows.Add(t.Trim());

                    DataTable projectList2 = CreateDataTable();
                    foreach (string t in projectCode2.Trim().Split(','))
                        projectList2.Rows.Add(t.Trim());

                    // The titles go to the procedure as NVarChar parameters, not to the page;
                    // anything the page shows from them must come back in the result table.
                    var parameters = new[]
                    {
                        new SqlParameter {ParameterName = "@_title1", SqlDbType = SqlDbType.NVarChar, Value = title1},
                        new SqlParameter {ParameterName = "@_dateFrom1", SqlDbType = SqlDbType.Int, Value = dateFrom1},
                        new SqlParameter {ParameterName = "@_dateTo1", SqlDbType = SqlDbType.Int, Value = dateTo1},
                        new SqlParameter {ParameterName = "@_allProject1", SqlDbType = SqlDbType.Int, Value = allProject1},
                        new SqlParameter {ParameterName = "@_projectCode1", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = projectList1},

                        new SqlParameter {ParameterName = "@_title2", SqlDbType = SqlDbType.NVarChar, Value = title2},
                        new SqlParameter {ParameterName = "@_dateFrom2", SqlDbType = SqlDbType.Int, Value = dateFrom2},
                        new SqlParameter {ParameterName = "@_dateTo2", SqlDbType = SqlDbType.Int, Value = dateTo2},
                        new SqlParameter {ParameterName = "@_allProject2", SqlDbType = SqlDbType.Int, Value = allProject2},
                        new SqlParameter {ParameterName = "@_projectCode2", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = projectList2},

                        new SqlParameter {ParameterName = "@_showChartCode", SqlDbType = SqlDbType.Int, Value = showChartCode},
                        new SqlParameter {ParameterName = "@_showChild", SqlDbType = SqlDbType.Int, Value = showChild},
                        new SqlParameter {ParameterName = "@_includeZero", SqlDbType = SqlDbType.Int, Value = includeZero}
                    };
                    foreach (var param in parameters)
                        cmd.Parameters.Add(param);

                    conn.Open();

                    DataSet ds = new DataSet();
                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);
                    }
                    catch (Exception e)
                    {
                        // A procedure error shows a message box and writePL_2periods is not
                        // called, so the page is left as this method found it.
                        MessageBox.Show(e.Message);
                        return;
                    }

                    var json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                    string script = "writePL_2periods(" + json + ")";

                    // getPL_2periods returns as soon as the script is queued, before the page has
                    // finished writing the report.
                    _browser.EvaluateScriptAsync(script).ContinueWith(x =>
                    {
                        var response = x.Result;

                        if (response.Success && response.Result != null)
                        {
                            var result = response.Result;
                        }
                    });
                }
            }
        }
    }
}
