/*
 * Runs one of five reporting stored procedures per call and pushes the first result table into the
 * hosted browser page as JSON. Every public method follows the same path: each filter string goes
 * through SplitToDataTable into a table-valued parameter of type tp_codehelper, scalar filters and
 * the shared _username go in as plain parameters, the procedure is filled into a DataSet, and the
 * rows are serialized and passed to a page function named after the method with get_ replaced by
 * write_. The methods share only CONNECTION_STRING, _username, _browser and SplitToDataTable from
 * elsewhere in the partial class, and each call opens and disposes its own connection, so they
 * need no call order. Any exception thrown before the script is queued is serialized and shown
 * through the page's ShowMsg function instead.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using System.Data.SqlClient;
using System.Data;

namespace allano
{
    public partial class JsBindingObject
    {
        #region preturn
        /// <summary>
        /// Builds the register from five list filters and eight integer values, then hands the rows
        /// to write_p_preturn_reg in the page; it returns nothing to its caller, so the outcome is
        /// visible only as that script call or a ShowMsg call.
        /// </summary>
        public void get_p_preturn_reg(int dateFrom, int dateTo, string preturn, string creditor, string purchaser,
          string createdBy, int allProject, string project, int groupBy, int orderBy, int cancelled, int showGroupTotal, int reportPos)
        {
            // The try covers connecting, running the procedure and serializing, so a failed login,
            // a missing procedure or a parameter the server rejects all end in the catch below
            // instead of propagating to the caller.
            try
            {
                // The using blocks dispose the command and the connection when the block ends,
                // which also closes the connection opened below, even when Fill throws.
                using (SqlConnection mConnection = new SqlConnection(CONNECTION_STRING))
                {
                    using (SqlCommand mCommand = mConnection.CreateCommand())
                    {
                        mCommand.Connection = mConnection;
                        // With CommandType.StoredProcedure the text is only the procedure name;
                        // SqlClient sends the parameters by name, so their order in the list below
                        // does not have to match the procedure's declaration order.
                        mCommand.CommandText = "[dbo].[rpt19_p_preturn_reg]";
                        mCommand.CommandType = CommandType.StoredProcedure;

                        // Each filter string becomes its own DataTable passed as a structured
                        // parameter, and SQL Server matches its columns to the tp_codehelper table
                        // type by position, so the column layout SplitToDataTable produces must
                        // stay in step with that type.
                        DataTable doc = SplitToDataTable(preturn);
                        DataTable cre = SplitToDataTable(creditor);
                        DataTable pur = SplitToDataTable(purchaser);
                        DataTable cb = SplitToDataTable(createdBy);
                        DataTable proj = SplitToDataTable(project);

                        // Parameter names must match the procedure's declared names exactly;
                        // @_userName is filled from the shared _username field rather than from an
                        // argument, and @_reportPos is declared as NVarChar here although
                        // reportPos is an int, so the value reaches the server as text.
                        List<SqlParameter> spList = new List<SqlParameter>()
                        {
                            new SqlParameter(){ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom},
                            new SqlParameter(){ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                            new SqlParameter(){ParameterName = "@_tblDocument", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = doc},
                            new SqlParameter(){ParameterName = "@_tblCreditor", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = cre},
                            new SqlParameter(){ParameterName = "@_tblPurchaser", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = pur},
                            new SqlParameter(){ParameterName = "@_tblCreatedBy", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = cb},
                            new SqlParameter(){ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject},
                            new SqlParameter(){ParameterName = "@_tblProject", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = proj},
                            new SqlParameter(){ParameterName = "@_groupBy", SqlDbType = SqlDbType.Int, Value = groupBy},
                            new SqlParameter(){ParameterName = "@_orderBy", SqlDbType = SqlDbType.Int, Value = orderBy},
                            new SqlParameter(){ParameterName = "@_cancelled", SqlDbType = SqlDbType.Int, Value = cancelled},
                            new SqlParameter(){ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal},
                            new SqlParameter(){ParameterName = "@_userName", SqlDbType = SqlDbType.NVarChar, Value = _username},
                            new SqlParameter(){ParameterName = "@_reportPos", SqlDbType = SqlDbType.NVarChar, Value = reportPos}
                        };

                        // The parameters are created fresh on each call, so adding them to this
                        // command's collection cannot clash with any other command.
                        foreach (SqlParameter item in spList)
                        {
                            mCommand.Parameters.Add(item);
                        }

                        // Opening explicitly means Fill leaves the connection as it found it,
                        // open, and the using block closes it; without this line Fill would open
                        // and close the connection on its own.
                        mConnection.Open();

                        var ds = new DataSet();
                        var da = new SqlDataAdapter(mCommand);
                        // Fill adds one DataTable per result set the procedure returns, named
                        // Table, Table1 and so on.
                        da.Fill(ds);

                        // Only the first result set reaches the page. Json.NET writes a DataTable
                        // as an array of objects, one per row keyed by column name, for example
                        // [{"A":1},{"A":2}]; a procedure that returns no result set leaves Tables
                        // empty, so this index throws and the catch reports it.
                        string json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);

                        // The JSON is inserted directly as the argument, which works because a
                        // JSON array is also a valid JavaScript expression; the page must define
                        // write_p_preturn_reg for the call to do anything.
                        string script = $"write_p_preturn_reg({json})";


                        // EvaluateScriptAsync returns at once and the continuation runs later on a
                        // task thread, after this method and its using blocks have finished; its
                        // result is read into a local and not passed on, and anything raised
                        // inside it is outside the surrounding try.
                        _browser.EvaluateScriptAsync(script).ContinueWith(x =>
                        {
                            var response = x.Result;
                            if (response.Success && response.Result != null)
                            {
                                var resultValue = response.Result;
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception object itself is serialized, so the page receives an object
                // carrying its type name and message rather than a plain string, and ShowMsg is
                // queued with ExecuteScriptAsync without waiting for it.
                string exJson = JsonConvert.SerializeObject(ex, Formatting.None);
                _browser.ExecuteScriptAsync($"ShowMsg({exJson});");
            }
        }
        /// <summary>
        /// Same flow as get_p_preturn_reg with five more list filters for stock location, stock,
        /// category, group and class; the rows go to write_p_preturn_reg_detail.
        /// </summary>
        public void get_p_preturn_reg_detail(int dateFrom, int dateTo, string preturn, string creditor, string purchaser,
            string createdBy, int allProject, string project, string stockLocation, string stock, string stockCategory, string stockGroup, string stockClass, int groupBy, int orderBy, int cancelled,
            int showGroupTotal, int reportPos)
        {
            try
            {
                using (SqlConnection mConnection = new SqlConnection(CONNECTION_STRING))
                {
                    using (SqlCommand mCommand = mConnection.CreateCommand())
                    {
                        mCommand.Connection = mConnection;
                        // Runs rpt19_p_preturn_reg_detail, which takes ten table-valued parameters
                        // in total against the register's five.
                        mCommand.CommandText = "[dbo].[rpt19_p_preturn_reg_detail]";
                        mCommand.CommandType = CommandType.StoredProcedure;

                        DataTable doc = SplitToDataTable(preturn);
                        DataTable cre = SplitToDataTable(creditor);
                        DataTable pur = SplitToDataTable(purchaser);
                        DataTable cb = SplitToDataTable(createdBy);
                        DataTable proj = SplitToDataTable(project);
                        // The stock filters are split the same way as the document filters above;
                        // their parameter names (@_tblStock, @_tblStockLocation, @_tblCategory,
                        // @_tblGroup, @_tblClass) differ from the argument names, so the list
                        // below is what ties each argument to its filter.
                        DataTable sloc = SplitToDataTable(stockLocation);
                        DataTable sto = SplitToDataTable(stock);
                        DataTable scat = SplitToDataTable(stockCategory);
                        DataTable sgro = SplitToDataTable(stockGroup);
                        DataTable scla = SplitToDataTable(stockClass);

                        // Unlike get_p_preturn_reg, @_reportPos is sent here as Int; stock is
                        // listed before stock location, which has no effect because parameters
                        // bind by name.
                        List<SqlParameter> spList = new List<SqlParameter>()
                        {
                            new SqlParameter(){ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom},
                            new SqlParameter(){ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                            new SqlParameter(){ParameterName = "@_tblDocument", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = doc},
                            new SqlParameter(){ParameterName = "@_tblCreditor", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = cre},
                            new SqlParameter(){ParameterName = "@_tblPurchaser", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = pur},
                            new SqlParameter(){ParameterName = "@_tblCreatedBy", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = cb},
                            new SqlParameter(){ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject},
                            new SqlParameter(){ParameterName = "@_tblProject", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = proj},
                            new SqlParameter(){ParameterName = "@_tblStock", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = sto},
                            new SqlParameter(){ParameterName = "@_tblStockLocation", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = sloc},
                            new SqlParameter(){ParameterName = "@_tblCategory", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = scat},
                            new SqlParameter(){ParameterName = "@_tblGroup", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = sgro},
                            new SqlParameter(){ParameterName = "@_tblClass", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = scla},
                            new SqlParameter(){ParameterName = "@_groupBy", SqlDbType = SqlDbType.Int, Value = groupBy},
                            new SqlParameter(){ParameterName = "@_orderBy", SqlDbType = SqlDbType.Int, Value = orderBy},
                            new SqlParameter(){ParameterName = "@_cancelled", SqlDbType = SqlDbType.Int, Value = cancelled},
                            new SqlParameter(){ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal},
                            new SqlParameter(){ParameterName = "@_userName", SqlDbType = SqlDbType.NVarChar, Value = _username},
                            new SqlParameter(){ParameterName = "@_reportPos", SqlDbType = SqlDbType.Int, Value = reportPos}
                        };

                        foreach (SqlParameter item in spList)
                        {
                            mCommand.Parameters.Add(item);
                        }

                        mConnection.Open();

                        var ds = new DataSet();
                        var da = new SqlDataAdapter(mCommand);
                        da.Fill(ds);

                        // As in the register, only Tables[0] is serialized and passed on; any
                        // further result sets from the procedure are dropped.
                        string json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);

                        string script = $"write_p_preturn_reg_detail({json})";


                        // The evaluation is not awaited, so this method returns before the page
                        // has rendered the rows.
                        _browser.EvaluateScriptAsync(script).ContinueWith(x =>
                        {
                            var response = x.Result;
                            if (response.Success && response.Result != null)
                            {
                                var resultValue = response.Result;
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from any of the ten filter conversions or from the procedure call surface
                // here as a ShowMsg call in the page.
                string exJson = JsonConvert.SerializeObject(ex, Formatting.None);
                _browser.ExecuteScriptAsync($"ShowMsg({exJson});");
            }
        }
        #endregion preturn
        #region pr
        public void get_p_pr_reg(int dateFrom, int dateTo, string pr, string creditor, string purchaser,
          string createdBy, int allProject, string project, int groupBy, int orderBy, int cancelled, int showGroupTotal, int reportPos)
        {
            try
            {
                using (SqlConnection mConnection = new SqlConnection(CONNECTION_STRING))
                {
                    using (SqlCommand mCommand = mConnection.CreateCommand())
                    {
                        mCommand.Connection = mConnection;
                        // Only the procedure name and the page function differ from the preturn
                        // register; the parameter set is the same, including @_reportPos sent as
                        // NVarChar.
                        mCommand.CommandText = "[dbo].[rpt19_p_pr_reg]";
                        mCommand.CommandType = CommandType.StoredProcedure;

                        DataTable doc = SplitToDataTable(pr);
                        DataTable cre = SplitToDataTable(creditor);
                        DataTable pur = SplitToDataTable(purchaser);
                        DataTable cb = SplitToDataTable(createdBy);
                        DataTable proj = SplitToDataTable(project);

                        // This list must match the procedure's declaration; a name the procedure
                        // does not declare makes the server reject the call, which the catch turns
                        // into a ShowMsg call.
                        List<SqlParameter> spList = new List<SqlParameter>()
                        {
                            new SqlParameter(){ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom},
                            new SqlParameter(){ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                            new SqlParameter(){ParameterName = "@_tblDocument", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = doc},
                            new SqlParameter(){ParameterName = "@_tblCreditor", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = cre},
                            new SqlParameter(){ParameterName = "@_tblPurchaser", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = pur},
                            new SqlParameter(){ParameterName = "@_tblCreatedBy", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = cb},
                            new SqlParameter(){ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject},
                            new SqlParameter(){ParameterName = "@_tblProject", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = proj},
                            new SqlParameter(){ParameterName = "@_groupBy", SqlDbType = SqlDbType.Int, Value = groupBy},
                            new SqlParameter(){ParameterName = "@_orderBy", SqlDbType = SqlDbType.Int, Value = orderBy},
                            new SqlParameter(){ParameterName = "@_cancelled", SqlDbType = SqlDbType.Int, Value = cancelled},
                            new SqlParameter(){ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal},
                            new SqlParameter(){ParameterName = "@_userName", SqlDbType = SqlDbType.NVarChar, Value = _username},
                            new SqlParameter(){ParameterName = "@_reportPos", SqlDbType = SqlDbType.NVarChar, Value = reportPos}
                        };

                        foreach (SqlParameter item in spList)
                        {
                            mCommand.Parameters.Add(item);
                        }

                        mConnection.Open();

                        var ds = new DataSet();
                        var da = new SqlDataAdapter(mCommand);
                        da.Fill(ds);

                        // Same serialization as the other reports: one JSON object per row of the
                        // first result set.
                        string json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);

                        string script = $"write_p_pr_reg({json})";

                        // Not awaited, as in the other methods; the continuation keeps no
                        // reference to the rows or to the page's reply.
                        _browser.EvaluateScriptAsync(script).ContinueWith(x =>
                        {
                            var response = x.Result;
                            if (response.Success && response.Result != null)
                            {
                                var resultValue = response.Result;
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                string exJson = JsonConvert.SerializeObject(ex, Formatting.None);
                _browser.ExecuteScriptAsync($"ShowMsg({exJson});");
            }
        }
        /// <summary>
        /// Detail counterpart of get_p_pr_reg, taking the same five stock list filters as
        /// get_p_preturn_reg_detail; rows go to write_p_pr_reg_detail.
        /// </summary>
        public void get_p_pr_reg_detail(int dateFrom, int dateTo, string pr, string creditor, string purchaser,
            string createdBy, int allProject, string project, string stockLocation, string stock, string stockCategory, string stockGroup, string stockClass, int groupBy, int orderBy, int cancelled,
            int showGroupTotal, int reportPos)
        {
            try
            {
                using (SqlConnection mConnection = new SqlConnection(CONNECTION_STRING))
                {
                    using (SqlCommand mCommand = mConnection.CreateCommand())
                    {
                        mCommand.Connection = mConnection;
                        // The parameter list below matches get_p_preturn_reg_detail name for name,
                        // with @_reportPos as Int.
                        mCommand.CommandText = "[dbo].[rpt19_p_pr_reg_detail]";
                        mCommand.CommandType = CommandType.StoredProcedure;

                        DataTable doc = SplitToDataTable(pr);
                        DataTable cre = SplitToDataTable(creditor);
                        DataTable pur = SplitToDataTable(purchaser);
                        DataTable cb = SplitToDataTable(createdBy);
                        DataTable proj = SplitToDataTable(project);
                        DataTable sloc = SplitToDataTable(stockLocation);
                        DataTable sto = SplitToDataTable(stock);
                        DataTable scat = SplitToDataTable(stockCategory);
                        DataTable sgro = SplitToDataTable(stockGroup);
                        DataTable scla = SplitToDataTable(stockClass);

                        // All ten structured parameters use tp_codehelper, so every filter string
                        // goes through the same SplitToDataTable routine whichever kind of code it
                        // holds.
                        List<SqlParameter> spList = new List<SqlParameter>()
                        {
                            new SqlParameter(){ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom},
                            new SqlParameter(){ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                            new SqlParameter(){ParameterName = "@_tblDocument", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = doc},
                            new SqlParameter(){ParameterName = "@_tblCreditor", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = cre},
                            new SqlParameter(){ParameterName = "@_tblPurchaser", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = pur},
                            new SqlParameter(){ParameterName = "@_tblCreatedBy", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = cb},
                            new SqlParameter(){ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject},
                            new SqlParameter(){ParameterName = "@_tblProject", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = proj},
                            new SqlParameter(){ParameterName = "@_tblStock", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = sto},
                            new SqlParameter(){ParameterName = "@_tblStockLocation", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = sloc},
                            new SqlParameter(){ParameterName = "@_tblCategory", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = scat},
                            new SqlParameter(){ParameterName = "@_tblGroup", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = sgro},
                            new SqlParameter(){ParameterName = "@_tblClass", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = scla},
                            new SqlParameter(){ParameterName = "@_groupBy", SqlDbType = SqlDbType.Int, Value = groupBy},
                            new SqlParameter(){ParameterName = "@_orderBy", SqlDbType = SqlDbType.Int, Value = orderBy},
                            new SqlParameter(){ParameterName = "@_cancelled", SqlDbType = SqlDbType.Int, Value = cancelled},
                            new SqlParameter(){ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal},
                            new SqlParameter(){ParameterName = "@_userName", SqlDbType = SqlDbType.NVarChar, Value = _username},
                            new SqlParameter(){ParameterName = "@_reportPos", SqlDbType = SqlDbType.Int, Value = reportPos}
                        };

                        foreach (SqlParameter item in spList)
                        {
                            mCommand.Parameters.Add(item);
                        }

                        mConnection.Open();

                        var ds = new DataSet();
                        var da = new SqlDataAdapter(mCommand);
                        da.Fill(ds);

                        string json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);

                        // The page function name must match exactly: a call to an undefined
                        // function fails inside the page, which shows up only as an unsuccessful
                        // response in the continuation, not in the catch below.
                        string script = $"write_p_pr_reg_detail({json})";


                        _browser.EvaluateScriptAsync(script).ContinueWith(x =>
                        {
                            var response = x.Result;
                            if (response.Success && response.Result != null)
                            {
                                var resultValue = response.Result;
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                string exJson = JsonConvert.SerializeObject(ex, Formatting.None);
                _browser.ExecuteScriptAsync($"ShowMsg({exJson});");
            }
        }
        #endregion pr
        #region scn
        /// <summary>
        /// Sales-side counterpart of the register methods: the list filters are document, debtor,
        /// sales person, created-by and project, and the rows go to write_s_cn_reg.
        /// </summary>
        public void get_s_cn_reg(int dateFrom, int dateTo, string scn, string debtor, string salesPerson,
          string createdBy, int allProject, string project, int groupBy, int orderBy, int cancelled, int showGroupTotal, int reportPos)
        {
            try
            {
                using (SqlConnection mConnection = new SqlConnection(CONNECTION_STRING))
                {
                    using (SqlCommand mCommand = mConnection.CreateCommand())
                    {
                        mCommand.Connection = mConnection;
                        // Runs rpt19_s_cn_reg; @_tblDebtor and @_tblSalesPerson take the place of
                        // the creditor and purchaser parameters of the purchase reports.
                        mCommand.CommandText = "[dbo].[rpt19_s_cn_reg]";
                        mCommand.CommandType = CommandType.StoredProcedure;

                        // The local named sp holds the sales-person table and is separate from
                        // spList, the parameter list built next.
                        DataTable doc = SplitToDataTable(scn);
                        DataTable deb = SplitToDataTable(debtor);
                        DataTable sp = SplitToDataTable(salesPerson);
                        DataTable cb = SplitToDataTable(createdBy);
                        DataTable proj = SplitToDataTable(project);

                        // @_reportPos is sent as Int here, as in the detail methods, while the
                        // other shared parameters keep the same names and types as in the purchase
                        // registers.
                        List<SqlParameter> spList = new List<SqlParameter>()
                        {
                            new SqlParameter(){ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom},
                            new SqlParameter(){ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                            new SqlParameter(){ParameterName = "@_tblDocument", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = doc},
                            new SqlParameter(){ParameterName = "@_tblDebtor", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = deb},
                            new SqlParameter(){ParameterName = "@_tblSalesPerson", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = sp},
                            new SqlParameter(){ParameterName = "@_tblCreatedBy", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = cb},
                            new SqlParameter(){ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject},
                            new SqlParameter(){ParameterName = "@_tblProject", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = proj},
                            new SqlParameter(){ParameterName = "@_groupBy", SqlDbType = SqlDbType.Int, Value = groupBy},
                            new SqlParameter(){ParameterName = "@_orderBy", SqlDbType = SqlDbType.Int, Value = orderBy},
                            new SqlParameter(){ParameterName = "@_cancelled", SqlDbType = SqlDbType.Int, Value = cancelled},
                            new SqlParameter(){ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal},
                            new SqlParameter(){ParameterName = "@_userName", SqlDbType = SqlDbType.NVarChar, Value = _username},
                            new SqlParameter(){ParameterName = "@_reportPos", SqlDbType = SqlDbType.Int, Value = reportPos}
                        };

                        foreach (SqlParameter item in spList)
                        {
                            mCommand.Parameters.Add(item);
                        }

                        mConnection.Open();

                        var ds = new DataSet();
                        var da = new SqlDataAdapter(mCommand);
                        da.Fill(ds);

                        // Serializes the first result set only, in the same one-object-per-row
                        // shape as the other reports.
                        string json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);

                        string script = $"write_s_cn_reg({json})";

                        _browser.EvaluateScriptAsync(script).ContinueWith(x =>
                        {
                            var response = x.Result;
                            if (response.Success && response.Result != null)
                            {
                                var resultValue = response.Result;
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                string exJson = JsonConvert.SerializeObject(ex, Formatting.None);
                // The page shows the serialized exception through ShowMsg; by the time this runs
                // the using blocks have ended, so the connection is already disposed.
                _browser.ExecuteScriptAsync($"ShowMsg({exJson});");
            }
        }
        #endregion scn
    }
}
