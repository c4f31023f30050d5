/*
 * Serves requests from the embedded browser page. Each public method runs SQL Server stored
 * procedures, turns the result tables into JSON with Json.NET, and pushes them back into the page
 * by running a JavaScript call that takes the JSON as its argument. getBoundleData sends several
 * lookup procedures in one batch and hands each returned table to its own binder function.
 * getProject and getReportCenter each fetch a single table. The get_c_* and get_p_* methods run
 * report procedures, passing multi-code filters as table-valued parameters. Every query opens its
 * own connection from CONNECTION_STRING and passes the shared _username field where the procedure
 * takes it; getRawHtml and back do not touch the database.
 */
using CefSharp.WinForms;
using CefSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace allano
{
    public partial class JsBindingObject
    {
        /// <summary>
        /// Takes a comma-separated list of lookup names and builds one text batch of exec
        /// statements in list order. It fills a DataSet from that batch so that result set i lines
        /// up with list entry i. The second loop depends on that alignment: it reads
        /// dataSet.Tables[i] and passes it to the binder for entry i. For example, "account,
        /// report_column" runs two procedures, then calls bindAccount with table 0 and
        /// bindReportColumn with table 1, both in a single script.
        /// </summary>
        public void getBoundleData(String reportName, int reportPos, String boundleValue)
        {
            // Entries are split on commas only. Each entry is trimmed below, so "so, do" and
            // "so,do" produce the same two statements.
            String[] boundleList = boundleValue.Split(',');
            String boundleString = "";
            String boundle = "";

            // The switch matches names case-sensitively and exactly. An entry that matches no case
            // adds no statement to the batch.
            for (int i = 0; i < boundleList.Length; i++)
            {
                boundle = boundleList[i].Trim();
                switch (boundle)
                {
                    case "account":
                        boundleString += "exec [dbo].[rpt19_get_account];\r\n";
                        break;
                    case "arreceipt":
                        boundleString += "exec [dbo].[rpt19_get_arreceipt];\r\n";
                        break;
                    case "pr":
                        boundleString += "exec [dbo].[rpt19_get_pr];\r\n";
                        break;
                    case "grn":
                        boundleString += "exec [dbo].[rpt19_get_grn];\r\n";
                        break;
                    case "qt":
                        boundleString += "exec [dbo].[rpt19_get_qt];\r\n";
                        break;
                    case "so":
                        boundleString += "exec [dbo].[rpt19_get_so];\r\n";
                        break;
                    case "do":
                        boundleString += "exec [dbo].[rpt19_get_do];\r\n";
                        break;
                    case "sinv":
                        boundleString += "exec [dbo].[rpt19_get_sinv];\r\n";
                        break;
                    case "sdn":
                        boundleString += "exec [dbo].[rpt19_get_sdn];\r\n";
                        break;
                    case "scn":
                        boundleString += "exec [dbo].[rpt19_get_scn];\r\n";
                        break;
                    case "cs":
                        boundleString += "exec [dbo].[rpt19_get_cs];\r\n";
                        break;
                    case "po":
                        boundleString += "exec [dbo].[rpt19_get_po];\r\n";
                        break;
                    case "pinv":
                        boundleString += "exec [dbo].[rpt19_get_pinv];\r\n";
                        break;
                    case "preturn":
                        boundleString += "exec [dbo].[rpt19_get_preturn];\r\n";
                        break;
                    case "debtor":
                        boundleString += "exec [dbo].[rpt19_get_debtor];\r\n";
                        break;
                    case "creditor":
                        boundleString += "exec [dbo].[rpt19_get_creditor];\r\n";
                        break;
                    case "salesperson":
                        boundleString += "exec [dbo].[rpt19_get_salesperson];\r\n";
                        break;
                    case "purchaser":
                        boundleString += "exec [dbo].[rpt19_get_purchaser];\r\n";
                        break;
                    case "userprofile":
                        boundleString += "exec [dbo].[rpt19_get_userprofile];\r\n";
                        break;
                    // All three project slots run the same procedure. The slot number only appears
                    // later, when the JavaScript call is built for each entry.
                    case "project1":
                    case "project2":
                    case "project3":
                        boundleString += "exec [dbo].[rpt19_get_project1];\r\n";
                        break;
                    case "stocklocation":
                        boundleString += "exec [dbo].[rpt19_get_stocklocation];\r\n";
                        break;
                    case "stock":
                        boundleString += "exec [dbo].[rpt19_get_stock];\r\n";
                        break;
                    case "stockitem":
                        boundleString += "exec [dbo].[rpt19_get_stockitem];\r\n";
                        break;
                    case "stockfa":
                        boundleString += "exec [dbo].[rpt19_get_stockfa];\r\n";
                        break;
                    case "category":
                        boundleString += "exec [dbo].[rpt19_get_stockcategory];\r\n";
                        break;
                    case "group":
                        boundleString += "exec [dbo].[rpt19_get_stockgroup];\r\n";
                        break;
                    case "class":
                        boundleString += "exec [dbo].[rpt19_get_stockclass];\r\n";
                        break;
                    // Only the report column and report parameter procedures take arguments. The
                    // three named parameters added below are bound once for the whole batch, and
                    // the other exec statements do not reference them.
                    case "report_column":
                        boundleString += "exec [dbo].[rpt19_get_report_column] @_reportname, @_reportpos, @_username;\r\n";
                        break;
                    case "report_param":
                        boundleString += "exec [dbo].[rpt19_get_report_param] @_reportname, @_reportpos, @_username;";
                        break;
                }
            }

            // The adapter adds one DataTable per result set, in the order the exec statements ran,
            // which is what the index lookup in the second loop relies on.
            var dataSet = new DataSet();
            using (var connection = new SqlConnection(CONNECTION_STRING))
            {
                using (var command = connection.CreateCommand())
                {
                    command.Connection = connection;
                    // The batch is sent as plain text rather than as a stored procedure call, so
                    // several exec statements share one command and one round trip.
                    command.CommandText = boundleString;
                    command.CommandType = CommandType.Text;

                    // The user name comes from the shared _username field, not from the page. The
                    // report name and position come from the caller's arguments.
                    List<SqlParameter> parameters = new List<SqlParameter>
                    {
                        new SqlParameter { ParameterName = "@_reportname", SqlDbType = SqlDbType.NVarChar, Value = reportName },
                        new SqlParameter { ParameterName = "@_reportpos", SqlDbType = SqlDbType.Int, Value = reportPos},
                        new SqlParameter { ParameterName = "@_username", SqlDbType = SqlDbType.NVarChar, Value = _username }
                    };
                    foreach (SqlParameter param in parameters)
                        command.Parameters.Add(param);

                    // Open sits outside the try block. A failure to connect is therefore not shown
                    // in a message box; it propagates out of this method instead.
                    connection.Open();

                    try
                    {
                        SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(command);
                        sqlDataAdapter.Fill(dataSet);
                    }
                    catch (Exception ex)
                    {
                        // When the query fails, the error text appears in a WinForms message box
                        // and the method returns before any script is sent to the page.
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                        return;
                    }
                }
            }

            String script = "";
            // Walks the same list a second time, so one index i selects both the result table and
            // the binder name for that entry.
            for (int i = 0; i < boundleList.Length; i++)
            {
                // Json.NET writes each DataTable as a JSON array of row objects keyed by column
                // name. That text is pasted straight into the script as a JavaScript literal.
                var data = JsonConvert.SerializeObject(dataSet.Tables[i]);
                boundle = boundleList[i].Trim();
                switch (boundle)
                {
                    case "account":
                        script += "bindAccount(" + data + ");\r\n";
                        break;
                    case "arreceipt":
                        script += "bindArReceipt(" + data + ");\r\n";
                        break;
                    case "pr":
                        script += "bindPr(" + data + ");\r\n";
                        break;
                    case "grn":
                        script += "bindGrn(" + data + ");\r\n";
                        break;
                    case "qt":
                        script += "bindQt(" + data + ");\r\n";
                        break;
                    case "so":
                        script += "bindSo(" + data + ");\r\n";
                        break;
                    case "do":
                        script += "bindDo(" + data + ");\r\n";
                        break;
                    case "sinv":
                        script += "bindSinv(" + data + ");\r\n";
                        break;
                    case "sdn":
                        script += "bindSdn(" + data + ");\r\n";
                        break;
                    case "scn":
                        script += "bindScn(" + data + ");\r\n";
                        break;
                    case "cs":
                        script += "bindCS(" + data + ");\r\n";
                        break;
                    case "po":
                        script += "bindPo(" + data + ");\r\n";
                        break;
                    case "pinv":
                        script += "bindPinv(" + data + ");\r\n";
                        break;
                    case "preturn":
                        script += "bindPreturn(" + data + ");\r\n";
                        break;
                    case "debtor":
                        script += "bindDebtor(" + data + ");\r\n";
                        break;
                    case "creditor":
                        script += "bindCreditor(" + data + ");\r\n";
                        break;
                    case "salesperson":
                        script += "bindSalesPerson(" + data + ");\r\n";
                        break;
                    case "purchaser":
                        script += "bindPurchaser(" + data + ");\r\n";
                        break;
                    case "userprofile":
                        script += "bindUserProfile(" + data + ");\r\n";
                        break;
                    // The three project entries send the same shape of data and differ only in the
                    // second argument, which tells bindProject which slot to fill.
                    case "project1":
                        script += "bindProject(" + data + ", 1);\r\n";
                        break;
                    case "project2":
                        script += "bindProject(" + data + ", 2);\r\n";
                        break;
                    case "project3":
                        script += "bindProject(" + data + ", 3);\r\n";
                        break;
                    case "stocklocation":
                        script += "bindStockLocation(" + data + ");\r\n";
                        break;
                    case "stock":
                        script += "bindStock(" + data + ");\r\n";
                        break;
                    case "stockitem":
                        script += "bindStockItem(" + data + ");\r\n";
                        break;
                    case "stockfa":
                        script += "bindStockFa(" + data + ");\r\n";
                        break;
                    case "category":
                        script += "bindStockCategory(" + data + ");\r\n";
                        break;
                    case "group":
                        script += "bindStockGroup(" + data + ");\r\n";
                        break;
                    case "class":
                        script += "bindStockClass(" + data + ");\r\n";
                        break;
                    case "report_column":
                        script += "bindReportColumn(" + data + ");\r\n";
                        break;
                    case "report_param":
                        script += "setReportParam(" + data + ");";
                        break;
                }
            }

            // All binder calls reach the page as one script. ExecuteScriptAsync neither waits for
            // the script nor reports its result, so this method returns before the page has bound
            // anything.
            if (!String.IsNullOrEmpty(script))
                _browser.ExecuteScriptAsync(script);
        }
        /// <summary>
        /// Asks the page to run its exportExcel function and attaches a continuation to the
        /// evaluation task. This method returns before the script finishes and passes nothing back
        /// to its caller.
        /// </summary>
        public void exportExcel()
        {
            String script = "exportExcel()";
            _browser.EvaluateScriptAsync(script).ContinueWith(x =>
            {
                var response = x.Result;

                if (response.Success && response.Result != null)
                {
                    var result = response.Result;


                }
            });
        }

        /// <summary>
        /// Loads the project list on its own, outside the getBoundleData batch. It passes the list
        /// to the page's bindProjectCode together with modalCount as the second argument.
        /// </summary>
        public void getProject(int modalCount)
        {
            var dataSet = new DataSet();
            String data = String.Empty;
            using (var connection = new SqlConnection(CONNECTION_STRING))
            {
                using (var command = connection.CreateCommand())
                {
                    command.Connection = connection;
                    // The procedure name is the command text with CommandType.StoredProcedure. No
                    // parameters are added, so the procedure runs with none.
                    command.CommandText = "[dbo].[rpt19_get_project1]";
                    command.CommandType = CommandType.StoredProcedure;

                    // As in getBoundleData, Open is outside the try, so connection failures
                    // propagate instead of reaching the message box.
                    connection.Open();

                    try
                    {
                        SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(command);
                        sqlDataAdapter.Fill(dataSet);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                        return;
                    }
                }
            }

            // Only the first result set is serialized; any further sets the procedure returns are
            // filled but not sent.
            data = JsonConvert.SerializeObject(dataSet.Tables[0]);

            // String.Format inserts the JSON text and the integer exactly as given. For example,
            // modalCount 2 produces a call like bindProjectCode([{...},{...}], 2).
            String script = String.Format("bindProjectCode({0}, {1})", data, modalCount);

            // The continuation only looks at the evaluation response. Nothing from the page flows
            // back into this method or its caller.
            _browser.EvaluateScriptAsync(script).ContinueWith(x =>
            {
                var response = x.Result;

                if (response.Success && response.Result != null)
                {
                    var result = response.Result;


                }
            });
        }
        /// <summary>
        /// Fetches the report list for the current user through rpt19_get_reportcenter and renders
        /// it in the page through writeReportCenter.
        /// </summary>
        public void getReportCenter()
        {
            var dataSet = new DataSet();
            using (var connection = new SqlConnection(CONNECTION_STRING))
            {
                using (var command = connection.CreateCommand())
                {
                    command.Connection = connection;
                    command.CommandText = "[dbo].[rpt19_get_reportcenter]";
                    command.CommandType = CommandType.StoredProcedure;
                    // The only parameter is the shared _username, so the procedure decides which
                    // reports this user sees.
                    List<SqlParameter> parameters = new List<SqlParameter>
                    {
                        new SqlParameter { ParameterName = "@_username", SqlDbType = SqlDbType.NVarChar, Value = _username }
                    };
                    foreach (SqlParameter param in parameters)
                        command.Parameters.Add(param);
                    // Open is again outside the try, so only failures during Fill are turned into
                    // a message box.
                    connection.Open();

                    try
                    {
                        SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(command);
                        sqlDataAdapter.Fill(dataSet);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                        return;
                    }
                }
            }

            // Only the first result table is sent to the page.
            var data = JsonConvert.SerializeObject(dataSet.Tables[0]);
            var script = "writeReportCenter(" + data + ")";
            _browser.EvaluateScriptAsync(script).ContinueWith(x =>
            {
                var response = x.Result;

                if (response.Success && response.Result != null)
                {
                    var result = response.Result;

                }
            });
        }
        /// <summary>
        /// Writes HTML received from the page to a temporary file and opens that file in Chrome as
        /// a separate process. The method does not wait for Chrome or delete the file.
        /// </summary>
        public void getRawHtml(String rawHtml)
        {
            try
            {
                // GetTempFileName creates a new empty .tmp file in the user's temp folder and
                // returns its path. The file therefore already exists when its attributes are set
                // and the text is written.
                string tempPath = Path.GetTempFileName();
                FileInfo fileInfo = new FileInfo(tempPath);
                // Assigning Attributes replaces the file's existing attributes with just
                // Temporary, which marks the file for Windows as short-lived.
                fileInfo.Attributes = FileAttributes.Temporary;

                // WriteAllText overwrites the empty temp file with the HTML, encoded as UTF-8.
                File.WriteAllText(tempPath, rawHtml.ToString());

                // Chrome is started by its executable name with the temp file path as its only
                // argument.
                System.Diagnostics.Process.Start("chrome.exe", tempPath);
            }
            catch (SystemException ex)
            {
                // The handler catches SystemException, which includes IO and access errors from
                // the file steps and the Win32Exception raised when the process cannot start. The
                // message is shown in a WinForms message box.
                System.Windows.Forms.MessageBox.Show("An error occured: " + ex.Message);
            }
        }
        /// <summary>
        /// Navigates the embedded browser one step back in its history; no data is loaded or sent.
        /// </summary>
        public void back()
        {
            _browser.Back();
        }
        /// <summary>
        /// Runs the rpt19_c_arreceipt report procedure with the page's filters and passes its first
        /// result table to the page's write_c_arreceipt. Filters that can hold several codes arrive
        /// as strings and are turned into DataTables by SplitToDataTable for table-valued
        /// parameters. Scalar options go through as Int or NVarChar values, together with the
        /// shared _username.
        /// </summary>
        public void get_c_arreceipt(int dateFrom, int dateTo, String arReceipt, String debtor, String salesPerson, String createdBy, int allProject, String project, String filterText, int groupBy, int orderBy, int cancelled, int showGroupTotal, int reportPos)
        {
            // Unlike the lookup methods, the whole body, including Open, is inside the try. Any
            // failure is reported inside the page through ShowMsg rather than in a WinForms
            // message box.
            try
            {
                using (var connection = new SqlConnection(CONNECTION_STRING))
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.Connection = connection;
                        command.CommandText = "[dbo].[rpt19_c_arreceipt]";
                        command.CommandType = CommandType.StoredProcedure;

                        // Every multi-code filter is converted before any parameter is built. A
                        // failure during conversion is caught by the same outer handler as a query
                        // failure.
                        DataTable arreceiptTable = SplitToDataTable(arReceipt);
                        DataTable debtorTable = SplitToDataTable(debtor);
                        DataTable salesPersonTable = SplitToDataTable(salesPerson);
                        DataTable createdByTable = SplitToDataTable(createdBy);
                        DataTable projectTable = SplitToDataTable(project);

                        // Every structured parameter names the same server table type,
                        // tp_codehelper. Each DataTable's columns must match that type's columns,
                        // or the call fails when executed.
                        List<SqlParameter> parameters = new List<SqlParameter>
                        {
                            new SqlParameter { ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom },
                            new SqlParameter { ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo },
                            new SqlParameter { ParameterName = "@_tblDocument", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = arreceiptTable },
                            new SqlParameter { ParameterName = "@_tblDebtor", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = debtorTable },
                            new SqlParameter { ParameterName = "@_tblSalesPerson", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = salesPersonTable },
                            new SqlParameter { ParameterName = "@_tblCreatedBy", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = createdByTable },
                            new SqlParameter { ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject },
                            new SqlParameter { ParameterName = "@_tblProject", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = projectTable },
                            new SqlParameter { ParameterName = "@_filterText", SqlDbType = SqlDbType.NVarChar, Value = filterText },
                            new SqlParameter { ParameterName = "@_groupBy", SqlDbType = SqlDbType.Int, Value = groupBy },
                            new SqlParameter { ParameterName = "@_orderBy", SqlDbType = SqlDbType.Int, Value = orderBy },
                            new SqlParameter { ParameterName = "@_cancelled", SqlDbType = SqlDbType.Int, Value = cancelled },
                            new SqlParameter { ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal },
                            new SqlParameter { ParameterName = "@_userName", SqlDbType = SqlDbType.NVarChar, Value = _username },
                            new SqlParameter { ParameterName = "@_reportPos", SqlDbType = SqlDbType.Int, Value = reportPos}
                        };
                        foreach (SqlParameter param in parameters)
                            command.Parameters.Add(param);

                        connection.Open();

                        // The adapter runs the procedure on the connection that is already open
                        // and leaves it open. The enclosing using blocks close it once the script
                        // has been queued.
                        DataSet dataSet = new DataSet();
                        SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(command);
                        sqlDataAdapter.Fill(dataSet);

                        // Only the first result set is serialized and sent, as a JSON array of row
                        // objects.
                        String data = JsonConvert.SerializeObject(dataSet.Tables[0]);
                        String script = "write_c_arreceipt(" + data + ")";

                        // The continuation only inspects the evaluation response. The result is
                        // neither returned nor acted on, and this method may finish before the
                        // page has rendered the report.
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
            catch (Exception ex)
            {
                // The exception object itself is serialized with Json.NET, so the page's ShowMsg
                // receives a JSON object with fields such as Message rather than a plain string.
                String script = JsonConvert.SerializeObject(ex);
                this._browser.ExecuteScriptAsync("ShowMsg(" + script + ");");
            }
        }
        /// <summary>
        /// Follows the same flow, parameters and error handling as get_c_arreceipt, but calls the
        /// rpt19_c_arreceipt_detail procedure and renders through write_c_arreceipt_detail. The two
        /// parameter lists are separate copies, so a change to one procedure's signature has to be
        /// made in its own method.
        /// </summary>
        public void get_c_arreceipt_detail(int dateFrom, int dateTo, String arReceipt, String debtor, String salesPerson, String createdBy, int allProject, String project, String filterText, int groupBy, int orderBy, int cancelled, int showGroupTotal, int reportPos)
        {
            try
            {
                using (var connection = new SqlConnection(CONNECTION_STRING))
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.Connection = connection;
                        command.CommandText = "[dbo].[rpt19_c_arreceipt_detail]";
                        command.CommandType = CommandType.StoredProcedure;

                        // The same five filter strings are converted as in get_c_arreceipt, in the
                        // same order, before the parameters are built.
                        DataTable arreceiptTable = SplitToDataTable(arReceipt);
                        DataTable debtorTable = SplitToDataTable(debtor);
                        DataTable salesPersonTable = SplitToDataTable(salesPerson);
                        DataTable createdByTable = SplitToDataTable(createdBy);
                        DataTable projectTable = SplitToDataTable(project);

                        List<SqlParameter> parameters = new List<SqlParameter>
                        {
                            new SqlParameter { ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom },
                            new SqlParameter { ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo },
                            new SqlParameter { ParameterName = "@_tblDocument", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = arreceiptTable },
                            new SqlParameter { ParameterName = "@_tblDebtor", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = debtorTable },
                            new SqlParameter { ParameterName = "@_tblSalesPerson", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = salesPersonTable },
                            new SqlParameter { ParameterName = "@_tblCreatedBy", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = createdByTable },
                            new SqlParameter { ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject },
                            new SqlParameter { ParameterName = "@_tblProject", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = projectTable },
                            new SqlParameter { ParameterName = "@_filterText", SqlDbType = SqlDbType.NVarChar, Value = filterText },
                            new SqlParameter { ParameterName = "@_groupBy", SqlDbType = SqlDbType.Int, Value = groupBy },
                            new SqlParameter { ParameterName = "@_orderBy", SqlDbType = SqlDbType.Int, Value = orderBy },
                            new SqlParameter { ParameterName = "@_cancelled", SqlDbType = SqlDbType.Int, Value = cancelled },
                            new SqlParameter { ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal },
                            new SqlParameter { ParameterName = "@_userName", SqlDbType = SqlDbType.NVarChar, Value = _username },
                            new SqlParameter { ParameterName = "@_reportPos", SqlDbType = SqlDbType.Int, Value = reportPos}
                        };
                        foreach (SqlParameter param in parameters)
                            command.Parameters.Add(param);

                        connection.Open();

                        DataSet dataSet = new DataSet();
                        SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(command);
                        // Fill runs the detail procedure; any exception from here on is reported
                        // through ShowMsg by the outer handler.
                        sqlDataAdapter.Fill(dataSet);

                        // Only the first result set is sent to the page.
                        String data = JsonConvert.SerializeObject(dataSet.Tables[0]);
                        String script = "write_c_arreceipt_detail(" + data + ")";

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
            catch (Exception ex)
            {
                String script = JsonConvert.SerializeObject(ex);
                this._browser.ExecuteScriptAsync("ShowMsg(" + script + ");");
            }
        }
        /// <summary>
        /// Runs rpt19_p_grn_reg with creditor, purchaser, created-by and project filters as
        /// table-valued parameters, and passes its first result table to write_p_grn_reg. Unlike
        /// the two receipt reports it takes no filter text parameter, so its argument list is one
        /// shorter.
        /// </summary>
        public void get_p_grn_reg(int dateFrom, int dateTo, String grn, String creditor, String purchaser, String createdBy, int allProject, String project, int groupBy, int orderBy, int cancelled, int showGroupTotal, int reportPos)
        {
            try
            {
                using (var connection = new SqlConnection(CONNECTION_STRING))
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.Connection = connection;
                        command.CommandText = "[dbo].[rpt19_p_grn_reg]";
                        command.CommandType = CommandType.StoredProcedure;

                        // The grn codes go into @_tblDocument, the same parameter name the receipt
                        // reports use for their own document codes.
                        DataTable grnTable = SplitToDataTable(grn);
                        DataTable creditorTable = SplitToDataTable(creditor);
                        DataTable purchaserTable = SplitToDataTable(purchaser);
                        DataTable createdByTable = SplitToDataTable(createdBy);
                        DataTable projectTable = SplitToDataTable(project);

                        List<SqlParameter> parameters = new List<SqlParameter>
                        {
                            new SqlParameter { ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom },
                            new SqlParameter { ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo },
                            new SqlParameter { ParameterName = "@_tblDocument", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = grnTable },
                            new SqlParameter { ParameterName = "@_tblCreditor", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = creditorTable },
                            new SqlParameter { ParameterName = "@_tblPurchaser", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = purchaserTable },
                            new SqlParameter { ParameterName = "@_tblCreatedBy", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = createdByTable },
                            new SqlParameter { ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject },
                            new SqlParameter { ParameterName = "@_tblProject", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = projectTable },
                            new SqlParameter { ParameterName = "@_groupBy", SqlDbType = SqlDbType.Int, Value = groupBy },
                            new SqlParameter { ParameterName = "@_orderBy", SqlDbType = SqlDbType.Int, Value = orderBy },
                            new SqlParameter { ParameterName = "@_cancelled", SqlDbType = SqlDbType.Int, Value = cancelled },
                            new SqlParameter { ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal },
                            new SqlParameter { ParameterName = "@_userName", SqlDbType = SqlDbType.NVarChar, Value = _username },
                            new SqlParameter { ParameterName = "@_reportPos", SqlDbType = SqlDbType.NVarChar, Value = reportPos}
                        };
                        foreach (SqlParameter param in parameters)
                            command.Parameters.Add(param);

                        // Open sits inside the try, so a connection failure is reported through
                        // ShowMsg like any other error here.
                        connection.Open();

                        DataSet dataSet = new DataSet();
                        SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(command);
                        sqlDataAdapter.Fill(dataSet);

                        // The first result table is serialized and wrapped in a write_p_grn_reg
                        // call for the page.
                        String data = JsonConvert.SerializeObject(dataSet.Tables[0]);
                        String script = "write_p_grn_reg(" + data + ")";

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
            catch (Exception ex)
            {
                // Errors reach the page in the same form as in the receipt reports: a serialized
                // exception passed to ShowMsg.
                String script = JsonConvert.SerializeObject(ex);
                this._browser.ExecuteScriptAsync("ShowMsg(" + script + ");");
            }
        }
    }
}
