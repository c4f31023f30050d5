/*
 * Runs reporting and report-settings stored procedures on SQL Server for an embedded Chromium
 * page, and pushes the results back into that page as JavaScript calls. Each method opens its own
 * connection from CONNECTION_STRING and builds a stored-procedure command. Comma-separated code
 * lists are turned into single-column tables and sent as tp_codehelper table-valued parameters. A
 * DataSet is filled, a result table is serialized with Json.NET, and a named page function is
 * called with that JSON as its argument. Nothing is returned to the caller: results and save
 * confirmations reach the page only through _browser. Failures caught during execution appear in a
 * WinForms message box, except in getSLAB, which hands them to the page.
 */
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace allano
{
    public partial class JsBindingObject
    {
        /// <summary>
        /// Runs rpt18_pl_12months with the year, the project filter and the display flags, and
        /// hands its first result table to the page function writePL_12months. The int flags pass
        /// through unchanged, so their meaning is decided by the procedure. The method returns
        /// before the page script has run.
        /// </summary>
        public void getPL_12months(int year, int allProject, string projectCode, int showChartCode, int showChild, int includeZero)
        {

            using (SqlConnection con = new SqlConnection(CONNECTION_STRING))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.Connection = con;
                    cmd.CommandText = "[dbo].[rpt18_pl_12months]";
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Unlike getSLAB, blank entries are kept here. A projectCode of "A, B" becomes
                    // rows "A" and "B", while an empty string becomes one blank row. A null
                    // projectCode throws at Trim before the connection is opened.
                    DataTable pCode = CreateDataTable();
                    foreach (string value in projectCode.Trim().Split(','))
                        pCode.Rows.Add(value.Trim());

                    // For a stored-procedure command, SqlClient binds these by name, so each name
                    // must match the procedure's declared parameter, but the order of the list
                    // does not matter.
                    var parameters = new List<SqlParameter>()
                    {
                        new SqlParameter { ParameterName = "@_year", SqlDbType=SqlDbType.Int, Value= year },
                        new SqlParameter { ParameterName = "@_allProject", SqlDbType=SqlDbType.Int, Value= allProject },
                        new SqlParameter { ParameterName = "@_projectCode", SqlDbType=SqlDbType.Structured, TypeName = "tp_codehelper", Value= pCode },
                        new SqlParameter { ParameterName = "@_showChartCode", SqlDbType=SqlDbType.Int, Value= showChartCode },
                        new SqlParameter { ParameterName = "@_showChild", SqlDbType=SqlDbType.Int, Value= showChild },
                        new SqlParameter { ParameterName = "@_includeZero", SqlDbType=SqlDbType.Int, Value= includeZero },
                    };
                    foreach (var item in parameters)
                        cmd.Parameters.Add(item);

                    // Opening here, outside the try, means a connection failure propagates to the
                    // caller instead of reaching the message box. The adapter reuses the already
                    // open connection and leaves it open until the using block disposes it.
                    con.Open();
                    DataSet ds = new DataSet();
                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);
                    }
                    catch (Exception er)
                    {
                        // On failure the page function is never called, so the page receives
                        // nothing from this request.
                        MessageBox.Show(er.Message);
                        return;
                    }

                    // Json.NET writes a DataTable as an array of row objects keyed by column name.
                    // For example, a row with Code=A and Amount=5 becomes
                    // [{"Code":"A","Amount":5}], which is a valid JavaScript literal and is
                    // spliced in as the call's argument. This relies on the procedure returning at
                    // least one result set; with none, Tables[0] throws outside the try.
                    string tojson = Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables[0]);
                    string javascript = "writePL_12months(" + tojson + ")";
                    // EvaluateScriptAsync returns a task that nothing here waits on. The
                    // continuation only inspects the response, so an error raised by the page
                    // script never reaches this method.
                    _browser.EvaluateScriptAsync(javascript).ContinueWith(x =>
                    {
                        var response = x.Result;
                        if (response.Success && response.Result != null)
                        {
                            var o = response.Result;
                        }
                    });
                }
            }

            
        }

        /// <summary>
        /// Runs rpt19_getslab with six code-list filters and the option flags, then sends the first
        /// result table to writeSLAB. A failure during fill, serialization or the script call is
        /// reported to the page through ShowMsg rather than in a desktop dialog.
        /// </summary>
        public void getSLAB(int dateTo, int includeStockItem, string stockItemCodes, int includeStockFa, string stockFaCodes
            , string locationCodes, string categoryCodes, string groupCodes, string classCodes
            , int costingMethod, int groupBy, int showGroupTotal, int seperateLocation, int includeZero, string filterText, string title)
        {

            using (SqlConnection con = new SqlConnection(CONNECTION_STRING))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.Connection = con;
                    cmd.CommandText = "[dbo].[rpt19_getslab]";
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Each list is trimmed, split on commas and trimmed per entry, and blank
                    // entries are skipped. So "A01,,B02," yields rows A01 and B02, and an empty
                    // string yields a table with no rows. A null list throws at Trim, outside the
                    // try.
                    DataTable tblStockItemCodes = CreateDataTable();
                    foreach (string value in stockItemCodes.Trim().Split(','))
                        if (!string.IsNullOrWhiteSpace(value.Trim()))
                            tblStockItemCodes.Rows.Add(value.Trim());
                    
                    DataTable tblStockFa = CreateDataTable();
                    foreach (string value in stockFaCodes.Trim().Split(','))
                        if (!string.IsNullOrWhiteSpace(value.Trim()))
                            tblStockFa.Rows.Add(value.Trim());

                    DataTable tblLocation = CreateDataTable();
                    foreach (string value in locationCodes.Trim().Split(','))
                        if (!string.IsNullOrWhiteSpace(value.Trim()))
                            tblLocation.Rows.Add(value.Trim());
                    
                    DataTable tblCategory = CreateDataTable();
                    foreach (string value in categoryCodes.Trim().Split(','))
                        if (!string.IsNullOrWhiteSpace(value.Trim()))
                            tblCategory.Rows.Add(value.Trim());
                    
                    DataTable tblGroup = CreateDataTable();
                    foreach (string value in groupCodes.Trim().Split(','))
                        if (!string.IsNullOrWhiteSpace(value.Trim()))
                            tblGroup.Rows.Add(value.Trim());
                    
                    DataTable tblClass = CreateDataTable();
                    foreach (string value in classCodes.Trim().Split(','))
                        if (!string.IsNullOrWhiteSpace(value.Trim()))
                            tblClass.Rows.Add(value.Trim());

                    // Each tp_codehelper parameter gets its own DataTable from CreateDataTable, so
                    // the six lists never share rows. filterText and title are NVarChar with no
                    // explicit size, so SqlClient infers the size from each value.
                    var parameters = new List<SqlParameter>()
                    {
                        new SqlParameter { ParameterName = "@_dateTo", SqlDbType=SqlDbType.Int, Value= dateTo },
                        new SqlParameter { ParameterName = "@_includeStockItem", SqlDbType=SqlDbType.Int, Value= includeStockItem },
                        new SqlParameter { ParameterName = "@_tblStockItemCodes", SqlDbType=SqlDbType.Structured, TypeName = "tp_codehelper", Value= tblStockItemCodes },
                        new SqlParameter { ParameterName = "@_includeStockFa", SqlDbType=SqlDbType.Int, Value= includeStockFa },
                        new SqlParameter { ParameterName = "@_tblStockFaCodes", SqlDbType=SqlDbType.Structured, TypeName = "tp_codehelper", Value= tblStockFa },
                        new SqlParameter { ParameterName = "@_tblLocationCodes", SqlDbType=SqlDbType.Structured, TypeName = "tp_codehelper", Value= tblLocation },
                        new SqlParameter { ParameterName = "@_tblCategoryCodes", SqlDbType=SqlDbType.Structured, TypeName = "tp_codehelper", Value= tblCategory },
                        new SqlParameter { ParameterName = "@_tblGroupCodes", SqlDbType=SqlDbType.Structured, TypeName = "tp_codehelper", Value= tblGroup },
                        new SqlParameter { ParameterName = "@_tblClassCodes", SqlDbType=SqlDbType.Structured, TypeName = "tp_codehelper", Value= tblClass },
                        new SqlParameter { ParameterName = "@_costingMethod", SqlDbType=SqlDbType.Int, Value= costingMethod },
                        new SqlParameter { ParameterName = "@_groupBy", SqlDbType=SqlDbType.Int, Value= groupBy },
                        new SqlParameter { ParameterName = "@_showGroupTotal", SqlDbType=SqlDbType.Int, Value= showGroupTotal },
                        new SqlParameter { ParameterName = "@_seperateLocation", SqlDbType=SqlDbType.Int, Value= seperateLocation },
                        new SqlParameter { ParameterName = "@_includeZero", SqlDbType=SqlDbType.Int, Value= includeZero },
                        new SqlParameter { ParameterName = "@_filterText", SqlDbType=SqlDbType.NVarChar, Value= filterText },
                        new SqlParameter { ParameterName = "@_title", SqlDbType=SqlDbType.NVarChar, Value= title },
                    };
                    foreach (var item in parameters)
                        cmd.Parameters.Add(item);

                    // Opened outside the try, so a connection failure is not routed to ShowMsg and
                    // propagates to the caller instead.
                    con.Open();
                    DataSet ds = new DataSet();
                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);
                        // Serialization and the script call sit inside the try here. A missing
                        // result set, where Tables[0] throws, is therefore also reported through
                        // ShowMsg.
                        string tojson = Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables[0]);
                        string javascript = "writeSLAB(" + tojson + ")";
                        _browser.EvaluateScriptAsync(javascript).ContinueWith(x =>
                        {
                            var response = x.Result;
                            if (response.Success && response.Result != null)
                            {
                                var o = response.Result;
                            }
                        });
                    }
                    catch (Exception er)
                    {
                        // The whole exception object is serialized, so the page receives its
                        // properties, such as Message, as a JSON object literal passed straight
                        // into ShowMsg. ExecuteScriptAsync gives no result back, so whether
                        // ShowMsg ran is never known here.
                        string tojson = Newtonsoft.Json.JsonConvert.SerializeObject(er);
                        _browser.ExecuteScriptAsync("ShowMsg("+tojson+");");
                    }
                }
            }


        }

        /// <summary>
        /// Runs rpt19_s_analysis_by_item_summary with a date range, the project filter, the include
        /// and total flags, the report position and the current _username. The first result table
        /// goes to writeS_analysis_by_item_summary, together with a fixed second argument.
        /// </summary>
        public void getS_analysis_by_item_summary(int dateFrom, int dateTo, int allProject, string projectCode
            , int includeSINV, int includeSDN, int includeSCN, int includeCS, int includeGD, int showGroupTotal, int showTotal, int reportPos)
        {
            using (SqlConnection con = new SqlConnection(CONNECTION_STRING))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.Connection = con;
                    cmd.CommandText = "[dbo].[rpt19_s_analysis_by_item_summary]";
                    cmd.CommandType = CommandType.StoredProcedure;
                    // A timeout of 0 removes the command time limit. A long-running summary
                    // therefore blocks this call until the server finishes, instead of failing
                    // after the default 30 seconds.
                    cmd.CommandTimeout = 0;

                    // As in getPL_12months, blank entries are kept, so an empty projectCode sends
                    // one blank row.
                    DataTable pCode = CreateDataTable();
                    foreach (string value in projectCode.Trim().Split(','))
                        pCode.Rows.Add(value.Trim());
                    
                    // @_costingMethod, @_transactionMethod and @_costOption are fixed here rather
                    // than taken from the caller, so the page cannot change them. @_username comes
                    // from the object's _username field.
                    var parameters = new List<SqlParameter>()
                    {
                        new SqlParameter { ParameterName = "@_dateFrom", SqlDbType=SqlDbType.Int, Value= dateFrom },
                        new SqlParameter { ParameterName = "@_dateTo", SqlDbType=SqlDbType.Int, Value= dateTo },
                        new SqlParameter { ParameterName = "@_costingMethod", SqlDbType=SqlDbType.VarChar, Value= "WA" },
                        new SqlParameter { ParameterName = "@_transactionMethod", SqlDbType=SqlDbType.Int, Value= 0 },
                        new SqlParameter { ParameterName = "@_costOption", SqlDbType=SqlDbType.Int, Value= 8 },
                        new SqlParameter { ParameterName = "@_allProject", SqlDbType=SqlDbType.Int, Value= allProject },
                        new SqlParameter { ParameterName = "@_projectCode", SqlDbType=SqlDbType.Structured, TypeName = "tp_codehelper", Value= pCode },
                        new SqlParameter { ParameterName = "@_includeSINV", SqlDbType=SqlDbType.Int, Value= includeSINV },
                        new SqlParameter { ParameterName = "@_includeSDN", SqlDbType=SqlDbType.Int, Value= includeSDN },
                        new SqlParameter { ParameterName = "@_includeSCN", SqlDbType=SqlDbType.Int, Value= includeSCN },
                        new SqlParameter { ParameterName = "@_includeCS", SqlDbType=SqlDbType.Int, Value= includeCS },
                        new SqlParameter { ParameterName = "@_includeGlobalDiscount", SqlDbType=SqlDbType.Int, Value= includeGD },
                        new SqlParameter { ParameterName = "@_showGroupTotal", SqlDbType=SqlDbType.Int, Value= showGroupTotal },
                        new SqlParameter { ParameterName = "@_showTotal", SqlDbType=SqlDbType.Int, Value= showTotal },
                        new SqlParameter { ParameterName = "@_reportpos", SqlDbType=SqlDbType.Int, Value= reportPos },
                        new SqlParameter { ParameterName = "@_username", SqlDbType=SqlDbType.VarChar, Value= _username },
                    };
                    foreach (var item in parameters)
                        cmd.Parameters.Add(item);

                    con.Open();
                    DataSet ds = new DataSet();
                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);
                    }
                    catch (Exception er)
                    {
                        MessageBox.Show(er.Message);
                        return;
                    }

                    string tojson = Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables[0]);
                    // The page function always receives 0 as its second argument from this method.
                    int startWith0 = 0;
                    // string.Format puts the JSON and the integer side by side, producing for
                    // example writeS_analysis_by_item_summary([{...}], 0). The braces inside the
                    // JSON belong to an argument, not to the format string, so they are not read
                    // as placeholders.
                    string javascript = string.Format("writeS_analysis_by_item_summary({0}, {1})", tojson, startWith0);
                    _browser.EvaluateScriptAsync(javascript).ContinueWith(x =>
                    {
                        var response = x.Result;
                        if (response.Success && response.Result != null)
                        {
                            var o = response.Result;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs rpt19_get_account with no parameters and passes its first result table to
        /// bindAccountCode.
        /// </summary>
        public void getAccount()
        {

            // Declared outside the using blocks so it survives after the connection is disposed. A
            // filled DataSet is disconnected, so serializing it after the connection closes works.
            DataSet ds = new DataSet();

            using (SqlConnection con = new SqlConnection(CONNECTION_STRING))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.Connection = con;
                    cmd.CommandText = "[dbo].[rpt19_get_account]";
                    cmd.CommandType = CommandType.StoredProcedure;

                    con.Open();
                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);
                    }
                    catch (Exception er)
                    {
                        MessageBox.Show(er.Message);
                        // Returning from inside the using blocks still disposes the command and
                        // the connection, and the page receives no call.
                        return;
                    }
                }
            }

            string tojson = Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables[0]);
            string javascript = "bindAccountCode(" + tojson + ")";
            _browser.EvaluateScriptAsync(javascript).ContinueWith(x =>
            {
                var response = x.Result;
                if (response.Success && response.Result != null)
                {
                    var o = response.Result;
                }
            });
        }

        /// <summary>
        /// Same flow as getAccount, run against rpt19_get_stockitem, with the first result table
        /// delivered to bindStockItem.
        /// </summary>
        public void getStockItem()
        {

            DataSet ds = new DataSet();

            using (SqlConnection con = new SqlConnection(CONNECTION_STRING))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.Connection = con;
                    cmd.CommandText = "[dbo].[rpt19_get_stockitem]";
                    cmd.CommandType = CommandType.StoredProcedure;

                    con.Open();
                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);
                    }
                    catch (Exception er)
                    {
                        MessageBox.Show(er.Message);
                        return;
                    }
                }
            }

            string tojson = Newtonsoft.Json.JsonConvert.SerializeObject(ds.Tables[0]);
            string javascript = "bindStockItem(" + tojson + ")";
            _browser.EvaluateScriptAsync(javascript).ContinueWith(x =>
            {
                var response = x.Result;
                if (response.Success && response.Result != null)
                {
                    var o = response.Result;
                }
            });
        }

        /// <summary>
        /// Stores the reportColumn string for the report name, position and current _username
        /// through rpt19_save_report_column, then shows a browser alert. Everything, including
        /// opening the connection, sits inside one try, so any failure ends in a message box and no
        /// alert.
        /// </summary>
        public void saveReportColumn(string reportName, int reportPos, string reportColumn)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(CONNECTION_STRING))
                {
                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        cmd.Connection = con;
                        cmd.CommandText = "[dbo].[rpt19_save_report_column]";
                        cmd.CommandType = CommandType.StoredProcedure;

                        var parameters = new List<SqlParameter>()
                    {
                        new SqlParameter { ParameterName = "@_reportname", SqlDbType=SqlDbType.NVarChar, Value= reportName },
                        new SqlParameter { ParameterName = "@_reportpos", SqlDbType=SqlDbType.Int, Value= reportPos },
                        new SqlParameter { ParameterName = "@_username", SqlDbType=SqlDbType.NVarChar, Value= _username },
                        new SqlParameter { ParameterName = "@_column", SqlDbType=SqlDbType.NVarChar, Value= reportColumn },
                    };
                        foreach (var item in parameters)
                            cmd.Parameters.Add(item);

                        con.Open();
                        cmd.ExecuteNonQuery();
                        // The alert is queued only after ExecuteNonQuery returns without throwing,
                        // so it confirms that the procedure ran. It does not look at the affected
                        // row count.
                        _browser.ExecuteScriptAsync("alert('Saved column done.')");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void saveReportParam(string reportName, int reportPos, string reportParam)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(CONNECTION_STRING))
                {
                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        cmd.Connection = con;
                        cmd.CommandText = "[dbo].[rpt19_save_report_param]";
                        cmd.CommandType = CommandType.StoredProcedure;

                        var parameters = new List<SqlParameter>()
                    {
                        new SqlParameter { ParameterName = "@_reportname", SqlDbType=SqlDbType.NVarChar, Value= reportName },
                        new SqlParameter { ParameterName = "@_reportpos", SqlDbType=SqlDbType.NVarChar, Value= reportPos },
                        new SqlParameter { ParameterName = "@_username", SqlDbType=SqlDbType.NVarChar, Value= _username },
                        new SqlParameter { ParameterName = "@_param", SqlDbType=SqlDbType.NVarChar, Value= reportParam },
                    };
                        foreach (var item in parameters)
                            cmd.Parameters.Add(item);

                        con.Open();
                        cmd.ExecuteNonQuery();
                        _browser.ExecuteScriptAsync("alert('Saved param done.')");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the saved settings for a report name, position and _username from
        /// rpt19_get_report_column. The procedure must return two result sets: the first goes to
        /// bindReportColumn and the second to setReportParam.
        /// </summary>
        public void getReportColumn(string reportName, int reportPos)
        {

            DataSet ds = new DataSet();

            using (SqlConnection con = new SqlConnection(CONNECTION_STRING))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.Connection = con;
                    cmd.CommandText = "[dbo].[rpt19_get_report_column]";
                    cmd.CommandType = CommandType.StoredProcedure;

                    var parameters = new List<SqlParameter>()
                    {
                        new SqlParameter { ParameterName = "@_reportname", SqlDbType=SqlDbType.NVarChar, Value= reportName },
                        new SqlParameter { ParameterName = "@_reportpos", SqlDbType=SqlDbType.NVarChar, Value= reportPos },
                        new SqlParameter { ParameterName = "@_username", SqlDbType=SqlDbType.NVarChar, Value= _username },
                    };
                    foreach (var item in parameters)
                        cmd.Parameters.Add(item);

                    // Opened outside the try, so a connection failure propagates to the caller
                    // rather than showing the message box.
                    con.Open();
                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);
                    }
                    catch (Exception er)
                    {
                        MessageBox.Show(er.Message);
                        return;
                    }
                }
            }

            // Both tables are serialized before either script is sent. If the procedure returns
            // fewer than two result sets, Tables[1] throws here, outside the try, and neither page
            // function is called.
            var toColumn = JsonConvert.SerializeObject(ds.Tables[0]);
            var toParam = JsonConvert.SerializeObject(ds.Tables[1]);

            string javascript = "bindReportColumn(" + toColumn + ")";
            _browser.EvaluateScriptAsync(javascript).ContinueWith(x =>
            {
                var response = x.Result;
                if (response.Success && response.Result != null)
                {
                    var o = response.Result;
                }
            });

            // The second script is sent right after the first without awaiting it, so this method
            // does not wait for bindReportColumn to finish before dispatching setReportParam.
            string javascript2 = "setReportParam(" + toParam + ")";
            _browser.EvaluateScriptAsync(javascript2).ContinueWith(x =>
            {
                var response = x.Result;
                if (response.Success && response.Result != null)
                {
                    var o = response.Result;
                }
            });
        }

        /// <summary>
        /// Runs rpt19_save_report_template with the template's name, position, remark and an action
        /// string. On success it hides the modalReportTemplate dialog in the page and then reloads
        /// the browser.
        /// </summary>
        public void saveReportTemplate(string name, string pos, string remark, string action)
        {
            DataSet ds = new DataSet();
            using (SqlConnection con = new SqlConnection(CONNECTION_STRING))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.Connection = con;
                    cmd.CommandText = "[dbo].[rpt19_save_report_template]";
                    cmd.CommandType = CommandType.StoredProcedure;

                    // pos arrives as a string but is declared Int, so SqlClient converts it when
                    // the command runs. A value such as "3" works, while a non-numeric value fails
                    // inside Fill and is shown in the message box.
                    var parameters = new List<SqlParameter>()
                    {
                        new SqlParameter { ParameterName = "@_reportname", SqlDbType=SqlDbType.NVarChar, Value= name },
                        new SqlParameter { ParameterName = "@_reportpos", SqlDbType=SqlDbType.Int, Value= pos },
                        new SqlParameter { ParameterName = "@_username", SqlDbType=SqlDbType.NVarChar, Value= _username },
                        new SqlParameter { ParameterName = "@_remark", SqlDbType=SqlDbType.NVarChar, Value= remark },
                        new SqlParameter { ParameterName = "@_action", SqlDbType=SqlDbType.NVarChar, Value= action },
                    };
                    foreach (var item in parameters)
                        cmd.Parameters.Add(item);

                    // Opened outside the try, so a connection failure skips both the message box
                    // and the page update and propagates to the caller.
                    con.Open();
                    try
                    {
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);
                        // The hide is queued before Reload. Neither runs if Fill throws, so on
                        // failure the dialog stays open and only the message box appears.
                        _browser.ExecuteScriptAsync("$('#modalReportTemplate').modal('hide');");
                        _browser.Reload();
                    }
                    catch (Exception er)
                    {
                        MessageBox.Show(er.Message);
                    }
                }
            }
        }

    }
}
