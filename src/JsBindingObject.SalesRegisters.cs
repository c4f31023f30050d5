/*
 * Runs five sales reports for the browser page. Each public method turns its filter strings into
 * table-valued parameters with SplitToDataTable, calls one stored procedure over a fresh
 * connection built from CONNECTION_STRING, and serializes the first result table to JSON. The rows
 * go back to the page by evaluating a page function whose name is the method name with get_
 * replaced by write_, so nothing is returned to the caller. Every method also sends the shared
 * _username field and a reportPos value. Any exception thrown while building or running the query
 * is serialized and passed to the page's ShowMsg function, and no method writes any field, so
 * calls can come in any order.
 */
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;

namespace allano
{
    public partial class JsBindingObject
    {
        /// <summary>
        /// Feeds rpt19_s_do_reg. The date bounds and integer switches are passed through unchanged,
        /// and the five filter strings (delivery, debtor, salesPerson, createdBy, project) each
        /// become a tp_codehelper table. The method returns nothing: the caller sees the rows only
        /// when write_s_do_reg runs in the page, or sees an error through ShowMsg.
        /// </summary>
        public void get_s_do_reg(
            int dateFrom,
            int dateTo,
            string delivery,
            string debtor,
            string salesPerson,
            string createdBy,
            int allProject,
            string project,
            int groupBy, int orderBy, int cancelled, int showGroupTotal, int reportPos
            )
        {

            // The try covers everything up to the script dispatch. A failed connection, a missing
            // procedure or parameter, or an empty DataSet therefore all end in the ShowMsg branch
            // instead of propagating to whoever invoked the method.
            try
            {

                // The connection and command live only for this call. The using blocks dispose
                // them on the way out, even when an exception is thrown, so the connection is
                // already closed by the time the catch below runs.
                using (SqlConnection sqlConnection = new SqlConnection(CONNECTION_STRING))
                using (SqlCommand cmd = sqlConnection.CreateCommand())
                {

                    cmd.Connection = sqlConnection;
                    // With CommandType.StoredProcedure the bracketed name is sent as the procedure
                    // to execute. If no procedure exists under that name, the resulting
                    // SqlException is caught below.
                    cmd.CommandText = "[dbo].[rpt19_s_do_reg]";
                    cmd.CommandType = CommandType.StoredProcedure;
                    // All filter strings are converted before any parameter is built or the
                    // connection is opened. An exception from SplitToDataTable therefore stops the
                    // call before the server is contacted. Structured values are matched to the
                    // table type's columns by position, so each table must line up with
                    // tp_codehelper's column layout.
                    DataTable tblDocument = SplitToDataTable(delivery);
                    DataTable tblDebtor = SplitToDataTable(debtor);
                    DataTable tblSalesPerson = SplitToDataTable(salesPerson);
                    DataTable tblCreatedBy = SplitToDataTable(createdBy);
                    DataTable tblProject = SplitToDataTable(project);
                    //parameter list
                    List<SqlParameter> param = new List<SqlParameter>{
                         new SqlParameter {
                            // Stored procedure parameters are bound by name. List order therefore
                            // does not matter, but each ParameterName must match one the procedure
                            // declares, and a required parameter that is left out fails at
                            // execution. The ints are sent as they are, so the meaning of the
                            // dates and switches is defined only by the procedure. If _username
                            // were null, SqlClient would send no value for @_userName, so the
                            // procedure's default would apply, or the call would fail if there is
                            // none.
                            ParameterName = "@_dateFrom",
                            SqlDbType = SqlDbType.Int,
                            Value = dateFrom
                        },
                          new SqlParameter {
                            ParameterName = "@_dateTo",
                            SqlDbType = SqlDbType.Int,
                            Value = dateTo
                        },
                        new SqlParameter {
                            ParameterName = "@_tblDocument",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblDocument
                        },
                        new SqlParameter {
                            ParameterName = "@_tblDebtor",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblDebtor
                        },
                        new SqlParameter {
                            ParameterName = "@_tblSalesPerson",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblSalesPerson
                        },
                         new SqlParameter {
                            ParameterName = "@_tblCreatedBy",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblCreatedBy
                        },
                          new SqlParameter {
                            ParameterName = "@_allProject",
                            SqlDbType = SqlDbType.Int,
                            Value = allProject
                        },
                        new SqlParameter {
                            ParameterName = "@_tblProject",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblProject
                        },
                         new SqlParameter {
                            ParameterName = "@_groupBy",
                            SqlDbType = SqlDbType.Int,
                            Value = groupBy
                        },
                        new SqlParameter {
                            ParameterName = "@_orderBy",
                            SqlDbType = SqlDbType.Int,
                            Value = orderBy
                        },
                        new SqlParameter {
                            ParameterName = "@_cancelled",
                            SqlDbType = SqlDbType.Int,
                            Value = cancelled
                        },
                        new SqlParameter {
                            ParameterName = "@_showGroupTotal",
                            SqlDbType = SqlDbType.Int,
                            Value = showGroupTotal
                        },
                         new SqlParameter {
                            ParameterName = "@_userName",
                            SqlDbType = SqlDbType.NVarChar,
                            Value = _username
                        },
                         new SqlParameter {
                            ParameterName = "@_reportPos",
                            SqlDbType = SqlDbType.Int,
                            Value = reportPos
                        }
                      };
                    //append the parameter list to cmd
                    foreach (SqlParameter p in param) cmd.Parameters.Add(p);
                    // The connection is opened explicitly. Fill sees that it is already open and
                    // leaves it that way, and the enclosing using closes it afterwards.
                    sqlConnection.Open();
                    DataSet ds = new DataSet();
                    // The command becomes the adapter's SelectCommand, so the stored procedure
                    // runs exactly once, inside Fill.
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    // Fill adds one DataTable per result set returned by the procedure, named
                    // Table, Table1 and so on. A procedure that returns no result set leaves ds
                    // with zero tables.
                    adapter.Fill(ds);
                    // Only the first result set is sent, and indexing an empty DataSet throws into
                    // the ShowMsg branch. Newtonsoft writes a DataTable as an array of row objects
                    // keyed by column name. For example, columns A and B over two rows become
                    // [{"A":1,"B":"x"},{"A":2,"B":"y"}], and zero rows become [].
                    string json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                    // The JSON is concatenated without quotes because a JSON array is already a
                    // valid JavaScript literal. The result is write_s_do_reg([...]) with the rows
                    // as its single argument; quotes and backslashes inside string values are
                    // escaped by the serializer.
                    string str = "write_s_do_reg(" + json + ")";
                    // The task from EvaluateScriptAsync is not awaited. The method returns and
                    // disposes the connection before the page function finishes, and the
                    // continuation touches only the script's response, so it does not depend on
                    // the disposed objects.
                    _browser.EvaluateScriptAsync(str).ContinueWith(x =>
                    {
                        // ContinueWith runs only after the task completes, so reading Result here
                        // does not block. If the task faulted, the exception is rethrown inside
                        // this continuation, not in the catch of the enclosing method, which has
                        // already exited.
                        var response = x.Result;
                        // Success is false when the script threw in the page. Result is null when
                        // the page function returns nothing.
                        if (response.Success && response.Result != null)
                        {
                            var data = response.Result;
                        }
                    });
                }//end using
            }//end try
            catch (Exception jbe)
            {

                // The exception object itself is serialized. This gives a JSON object with fields
                // such as ClassName, Message and StackTraceString, which ShowMsg receives as one
                // argument, again pasted in as a literal.
                string se_json = JsonConvert.SerializeObject(jbe, Formatting.None);
                // ExecuteScriptAsync sends the script without returning a response, so this method
                // learns nothing about whether ShowMsg ran.
                this._browser.ExecuteScriptAsync("ShowMsg(" + se_json + ");");

            }

        }//end method



        /// <summary>
        /// Detail counterpart of get_s_do_reg. It adds five stock filters (stockLocation, stock,
        /// stockCategory, stockGroup, stockClass), so ten strings become tp_codehelper tables, and
        /// the rows go from rpt19_s_do_reg_detail to write_s_do_reg_detail. The connection,
        /// serialization and error flow are the same as in get_s_do_reg.
        /// </summary>
        public void get_s_do_reg_detail(
          int dateFrom,
          int dateTo,
          string delivery,
          string debtor,
          string salesPerson,
          string createdBy,
          int allProject,
          string project,
          string stockLocation,
          string stock,
          string stockCategory,
          string stockGroup,
          string stockClass,
          int groupBy, int orderBy, int cancelled, int showGroupTotal, int reportPos
          )
        {

            // A failure in any of the ten conversions, in the procedure call or in the script
            // dispatch lands in the same ShowMsg branch below.
            try
            {

                // Each call opens its own connection, so calls to this method and to get_s_do_reg
                // share no database state on the client side.
                using (SqlConnection sqlConnection = new SqlConnection(CONNECTION_STRING))
                using (SqlCommand cmd = sqlConnection.CreateCommand())
                {

                    cmd.Connection = sqlConnection;
                    // The procedure must accept all nineteen parameters built below: the fourteen
                    // sent by get_s_do_reg plus the five stock tables.
                    cmd.CommandText = "[dbo].[rpt19_s_do_reg_detail]";
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The delivery string still feeds @_tblDocument, the same parameter name used
                    // by the non-detail method, so both procedures receive the document filter
                    // under one name.
                    DataTable tblDocument = SplitToDataTable(delivery);
                    DataTable tblDebtor = SplitToDataTable(debtor);
                    DataTable tblSalesPerson = SplitToDataTable(salesPerson);
                    DataTable tblCreatedBy = SplitToDataTable(createdBy);
                    DataTable tblProject = SplitToDataTable(project);
                    // These stock locals are declared in a different order from the parameters
                    // below. Binding is by name, so the order has no effect on which table reaches
                    // which parameter.
                    DataTable tblStockLocation = SplitToDataTable(stockLocation);
                    DataTable tblStock = SplitToDataTable(stock);
                    DataTable tblCategory = SplitToDataTable(stockCategory);
                    DataTable tblGroup = SplitToDataTable(stockGroup);
                    DataTable tblClass = SplitToDataTable(stockClass);

                    //parameter list
                    List<SqlParameter> param = new List<SqlParameter>{
                         new SqlParameter {
                            // The parameter prefix is identical to get_s_do_reg. The five stock
                            // tables sit between @_tblProject and @_groupBy, and all five use the
                            // same tp_codehelper type as the other filters.
                            ParameterName = "@_dateFrom",
                            SqlDbType = SqlDbType.Int,
                            Value = dateFrom
                        },
                          new SqlParameter {
                            ParameterName = "@_dateTo",
                            SqlDbType = SqlDbType.Int,
                            Value = dateTo
                        },
                        new SqlParameter {
                            ParameterName = "@_tblDocument",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblDocument
                        },
                        new SqlParameter {
                            ParameterName = "@_tblDebtor",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblDebtor
                        },
                        new SqlParameter {
                            ParameterName = "@_tblSalesPerson",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblSalesPerson
                        },
                         new SqlParameter {
                            ParameterName = "@_tblCreatedBy",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblCreatedBy
                        },
                          new SqlParameter {
                            ParameterName = "@_allProject",
                            SqlDbType = SqlDbType.Int,
                            Value = allProject
                        },
                        new SqlParameter {
                            ParameterName = "@_tblProject",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblProject
                        },
                         new SqlParameter {
                            ParameterName = "@_tblStock",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblStock
                        },
                          new SqlParameter {
                            ParameterName = "@_tblStockLocation",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblStockLocation
                        },
                         new SqlParameter {
                            ParameterName = "@_tblCategory",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblCategory
                        },
                          new SqlParameter {
                            ParameterName = "@_tblGroup",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblGroup
                        },
                          new SqlParameter {
                            ParameterName = "@_tblClass",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblClass
                        },
                           new SqlParameter {
                            ParameterName = "@_groupBy",
                            SqlDbType = SqlDbType.Int,
                            Value = groupBy
                        },
                        new SqlParameter {
                            ParameterName = "@_orderBy",
                            SqlDbType = SqlDbType.Int,
                            Value = orderBy
                        },
                        new SqlParameter {
                            ParameterName = "@_cancelled",
                            SqlDbType = SqlDbType.Int,
                            Value = cancelled
                        },
                        new SqlParameter {
                            ParameterName = "@_showGroupTotal",
                            SqlDbType = SqlDbType.Int,
                            Value = showGroupTotal
                        },
                         new SqlParameter {
                            ParameterName = "@_userName",
                            SqlDbType = SqlDbType.NVarChar,
                            Value = _username
                        },
                         new SqlParameter {
                            ParameterName = "@_reportPos",
                            SqlDbType = SqlDbType.Int,
                            Value = reportPos
                        }
                      };
                    //append the parameter list to cmd
                    foreach (SqlParameter p in param) cmd.Parameters.Add(p);
                    // The connection is opened only after every parameter is attached, since none
                    // of the earlier steps needs the server.
                    sqlConnection.Open();
                    DataSet ds = new DataSet();
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    // Fill buffers the whole result in memory. The full report exists both in ds
                    // and then in the json string before anything reaches the page.
                    adapter.Fill(ds);
                    // As with the non-detail method, any second result set from the procedure is
                    // ignored.
                    string json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                    // This targets the detail page function rather than write_s_do_reg, so the
                    // page must define both functions for the two reports to display.
                    string str = "write_s_do_reg_detail(" + json + ")";
                    // Not awaited, so this method returns as soon as the script is queued, and any
                    // page-side failure is visible only inside the continuation.
                    _browser.EvaluateScriptAsync(str).ContinueWith(x =>
                    {
                        // A faulted script task rethrows at this read, inside the continuation,
                        // where the catch below cannot see it.
                        var response = x.Result;
                        if (response.Success && response.Result != null)
                        {
                            var data = response.Result;
                        }
                    });
                }//end using
            }//end try
            catch (Exception jbe)
            {

                // The same exception-to-JSON path as the non-detail method: ShowMsg receives the
                // serialized exception as its only argument.
                string se_json = JsonConvert.SerializeObject(jbe, Formatting.None);
                this._browser.ExecuteScriptAsync("ShowMsg(" + se_json + ");");

            }

        }//end method


        /// <summary>
        /// Yearly report. A single year replaces the date range, an item filter replaces the
        /// document and creator filters, and there are no groupBy, orderBy, cancelled or
        /// showGroupTotal switches. Eight parameters go to rpt19_s_yearly, and the rows go to
        /// write_s_yearly.
        /// </summary>
        public void  get_s_yearly(
           int year,
           string debtor,
           string salesPerson,
           string item,
           int allProject,
           string project, 
           int reportPos
           )
        {

            // As in the other methods, errors up to the script dispatch are turned into a ShowMsg
            // call instead of reaching the caller.
            try
            {

                using (SqlConnection sqlConnection = new SqlConnection(CONNECTION_STRING))
                using (SqlCommand cmd = sqlConnection.CreateCommand())
                {

                    cmd.Connection = sqlConnection;
                    // rpt19_s_yearly must declare @_year, @_tblDebtor, @_tblSalesPerson,
                    // @_tblItem, @_allProject, @_tblProject, @_userName and @_reportPos, the eight
                    // names built below.
                    cmd.CommandText = "[dbo].[rpt19_s_yearly]";
                    cmd.CommandType = CommandType.StoredProcedure;
                    DataTable tblDebtor = SplitToDataTable(debtor);
                    DataTable tblSalesPerson = SplitToDataTable(salesPerson);
                    // The item string becomes @_tblItem. The local's spelling differs in case from
                    // the other tables, but only ParameterName reaches the server.
                    DataTable tblitem = SplitToDataTable(item);
                    DataTable tblProject = SplitToDataTable(project);
                    //parameter list
                    List<SqlParameter> param = new List<SqlParameter>{
                         new SqlParameter {
                            // @_year is the only period input. How it maps to a range of rows is
                            // decided entirely inside the procedure.
                            ParameterName = "@_year",
                            SqlDbType = SqlDbType.Int,
                            Value = year
                        },
                        new SqlParameter {
                            ParameterName = "@_tblDebtor",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblDebtor
                        },
                        new SqlParameter {
                            ParameterName = "@_tblSalesPerson",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblSalesPerson
                        },
                         new SqlParameter {
                            ParameterName = "@_tblItem",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblitem
                        },
                          new SqlParameter {
                            ParameterName = "@_allProject",
                            SqlDbType = SqlDbType.Int,
                            Value = allProject
                        },
                        new SqlParameter {
                            ParameterName = "@_tblProject",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblProject
                        },
                         new SqlParameter {
                            ParameterName = "@_userName",
                            SqlDbType = SqlDbType.NVarChar,
                            Value = _username
                        },
                         new SqlParameter {
                            ParameterName = "@_reportPos",
                            SqlDbType = SqlDbType.Int,
                            Value = reportPos
                        }
                      };
                    //append the parameter list to cmd
                    foreach (SqlParameter p in param) cmd.Parameters.Add(p);
                    // The connection is opened after the eight parameters are attached, and the
                    // using blocks close it again.
                    sqlConnection.Open();
                    DataSet ds = new DataSet();
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    // A procedure returning several result sets still adds all of them to ds, but
                    // only the first is used below.
                    adapter.Fill(ds);
                    // A year with no matching rows serializes to [], so write_s_yearly is still
                    // called, with an empty array.
                    string json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                    // The page function receives the JSON array as a literal argument, for example
                    // write_s_yearly([]) when nothing matched.
                    string str = "write_s_yearly(" + json + ")";
                    _browser.EvaluateScriptAsync(str).ContinueWith(x =>
                    {
                        // The continuation runs after this method has returned. At this point the
                        // connection from the using block has already been disposed, and the
                        // continuation does not use it.
                        var response = x.Result;
                        if (response.Success && response.Result != null)
                        {
                            var data = response.Result;
                        }
                    });
                }//end using
            }//end try
            catch (Exception jbe)
            {

                // The exception is serialized whole and shown through ShowMsg, the same as in the
                // register methods.
                string se_json = JsonConvert.SerializeObject(jbe, Formatting.None);
                this._browser.ExecuteScriptAsync("ShowMsg(" + se_json + ");");

            }

        }//end method

        /// <summary>
        /// Same shape as get_s_do_reg, except that the document filter comes from sinv and the rows
        /// go from rpt19_s_inv_reg to write_s_inv_reg. The parameter names are identical to
        /// get_s_do_reg, so both procedures must declare the same fourteen names.
        /// </summary>
        public void get_s_inv_reg(
          int dateFrom,
          int dateTo,
          string sinv,
          string debtor,
          string salesPerson,
          string createdBy,
          int allProject,
          string project,
          int groupBy, int orderBy, int cancelled, int showGroupTotal, int reportPos
          )
        {

            // Errors from conversion, connection, execution or script dispatch are reported
            // through ShowMsg rather than thrown.
            try
            {

                // A new connection per call, closed by the using block before the catch runs on
                // failure.
                using (SqlConnection sqlConnection = new SqlConnection(CONNECTION_STRING))
                using (SqlCommand cmd = sqlConnection.CreateCommand())
                {

                    cmd.Connection = sqlConnection;
                    // A missing or misnamed procedure fails here only when Fill executes, since
                    // nothing is sent to the server before that.
                    cmd.CommandText = "[dbo].[rpt19_s_inv_reg]";
                    cmd.CommandType = CommandType.StoredProcedure;
                    // sinv feeds @_tblDocument, the same parameter name the other register gives
                    // to the delivery filter.
                    DataTable tblDocument = SplitToDataTable(sinv);
                    DataTable tblDebtor = SplitToDataTable(debtor);
                    DataTable tblSalesPerson = SplitToDataTable(salesPerson);
                    DataTable tblCreatedBy = SplitToDataTable(createdBy);
                    DataTable tblProject = SplitToDataTable(project);
                    //parameter list
                    List<SqlParameter> param = new List<SqlParameter>{
                         new SqlParameter {
                            // Integer switches such as groupBy, orderBy, cancelled and
                            // showGroupTotal are forwarded unchecked, so out-of-range values are
                            // left for the procedure to handle.
                            ParameterName = "@_dateFrom",
                            SqlDbType = SqlDbType.Int,
                            Value = dateFrom
                        },
                          new SqlParameter {
                            ParameterName = "@_dateTo",
                            SqlDbType = SqlDbType.Int,
                            Value = dateTo
                        },
                        new SqlParameter {
                            ParameterName = "@_tblDocument",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblDocument
                        },
                        new SqlParameter {
                            ParameterName = "@_tblDebtor",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblDebtor
                        },
                        new SqlParameter {
                            ParameterName = "@_tblSalesPerson",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblSalesPerson
                        },
                         new SqlParameter {
                            ParameterName = "@_tblCreatedBy",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblCreatedBy
                        },
                          new SqlParameter {
                            ParameterName = "@_allProject",
                            SqlDbType = SqlDbType.Int,
                            Value = allProject
                        },
                        new SqlParameter {
                            ParameterName = "@_tblProject",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblProject
                        },
                         new SqlParameter {
                            ParameterName = "@_groupBy",
                            SqlDbType = SqlDbType.Int,
                            Value = groupBy
                        },
                        new SqlParameter {
                            ParameterName = "@_orderBy",
                            SqlDbType = SqlDbType.Int,
                            Value = orderBy
                        },
                        new SqlParameter {
                            ParameterName = "@_cancelled",
                            SqlDbType = SqlDbType.Int,
                            Value = cancelled
                        },
                        new SqlParameter {
                            ParameterName = "@_showGroupTotal",
                            SqlDbType = SqlDbType.Int,
                            Value = showGroupTotal
                        },
                         new SqlParameter {
                            ParameterName = "@_userName",
                            SqlDbType = SqlDbType.NVarChar,
                            Value = _username
                        },
                         new SqlParameter {
                            ParameterName = "@_reportPos",
                            SqlDbType = SqlDbType.Int,
                            Value = reportPos
                        }
                      };
                    //append the parameter list to cmd
                    foreach (SqlParameter p in param) cmd.Parameters.Add(p);
                    // Opened explicitly, so Fill leaves it open and the using block closes it.
                    sqlConnection.Open();
                    DataSet ds = new DataSet();
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    // Executes rpt19_s_inv_reg once and buffers every returned result set into ds.
                    adapter.Fill(ds);
                    // Only the first result set is serialized. With no result set at all, the
                    // indexing throws and the error goes to ShowMsg.
                    string json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                    // Builds write_s_inv_reg([...]) with the JSON row array as the one argument.
                    string str = "write_s_inv_reg(" + json + ")";
                    // The script result is examined only inside the continuation, after this
                    // method has returned.
                    _browser.EvaluateScriptAsync(str).ContinueWith(x =>
                    {
                        // A faulted task throws at this read inside the continuation, outside the
                        // reach of the catch below.
                        var response = x.Result;
                        if (response.Success && response.Result != null)
                        {
                            var data = response.Result;
                        }
                    });
                }//end using
            }//end try
            catch (Exception jbe)
            {

                // The serialized exception is passed to ShowMsg as a single JSON argument.
                string se_json = JsonConvert.SerializeObject(jbe, Formatting.None);
                this._browser.ExecuteScriptAsync("ShowMsg(" + se_json + ");");

            }

        }//end method



        /// <summary>
        /// Pairs the sinv document filter with the five stock filters, mirroring
        /// get_s_do_reg_detail. Ten strings become tp_codehelper tables, nineteen parameters go to
        /// rpt19_s_inv_reg_detail, and the rows reach write_s_inv_reg_detail.
        /// </summary>
        public void get_s_inv_reg_detail(
          int dateFrom,
          int dateTo,
          string sinv,
          string debtor,
          string salesPerson,
          string createdBy,
          int allProject,
          string project,
          string stockLocation,
          string stock,
          string stockCategory,
          string stockGroup,
          string stockClass,
          int groupBy, int orderBy, int cancelled, int showGroupTotal, int reportPos
          )
        {

            // Any failure up to the script dispatch ends in ShowMsg instead of propagating.
            try
            {

                using (SqlConnection sqlConnection = new SqlConnection(CONNECTION_STRING))
                using (SqlCommand cmd = sqlConnection.CreateCommand())
                {

                    cmd.Connection = sqlConnection;
                    // rpt19_s_inv_reg_detail must accept the same nineteen parameter names as
                    // rpt19_s_do_reg_detail, since the list below matches it name for name.
                    cmd.CommandText = "[dbo].[rpt19_s_inv_reg_detail]";
                    cmd.CommandType = CommandType.StoredProcedure;
                    // sinv again maps to @_tblDocument, so the document filter has one parameter
                    // name across all four register reports.
                    DataTable tblDocument = SplitToDataTable(sinv);
                    DataTable tblDebtor = SplitToDataTable(debtor);
                    DataTable tblSalesPerson = SplitToDataTable(salesPerson);
                    DataTable tblCreatedBy = SplitToDataTable(createdBy);
                    DataTable tblProject = SplitToDataTable(project);
                    // The order of the stock locals does not matter, because each table reaches
                    // the server under its ParameterName below.
                    DataTable tblStockLocation = SplitToDataTable(stockLocation);
                    DataTable tblStock = SplitToDataTable(stock);
                    DataTable tblCategory = SplitToDataTable(stockCategory);
                    DataTable tblGroup = SplitToDataTable(stockGroup);
                    DataTable tblClass = SplitToDataTable(stockClass);

                    //parameter list
                    List<SqlParameter> param = new List<SqlParameter>{
                         new SqlParameter {
                            // The parameters below repeat get_s_do_reg_detail's list exactly, so a
                            // change to the shared contract must be made in both methods and both
                            // procedures.
                            ParameterName = "@_dateFrom",
                            SqlDbType = SqlDbType.Int,
                            Value = dateFrom
                        },
                          new SqlParameter {
                            ParameterName = "@_dateTo",
                            SqlDbType = SqlDbType.Int,
                            Value = dateTo
                        },
                        new SqlParameter {
                            ParameterName = "@_tblDocument",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblDocument
                        },
                        new SqlParameter {
                            ParameterName = "@_tblDebtor",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblDebtor
                        },
                        new SqlParameter {
                            ParameterName = "@_tblSalesPerson",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblSalesPerson
                        },
                         new SqlParameter {
                            ParameterName = "@_tblCreatedBy",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblCreatedBy
                        },
                          new SqlParameter {
                            ParameterName = "@_allProject",
                            SqlDbType = SqlDbType.Int,
                            Value = allProject
                        },
                        new SqlParameter {
                            ParameterName = "@_tblProject",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblProject
                        },
                         new SqlParameter {
                            ParameterName = "@_tblStock",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblStock
                        },
                          new SqlParameter {
                            ParameterName = "@_tblStockLocation",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblStockLocation
                        },
                         new SqlParameter {
                            ParameterName = "@_tblCategory",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblCategory
                        },
                          new SqlParameter {
                            ParameterName = "@_tblGroup",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblGroup
                        },
                          new SqlParameter {
                            ParameterName = "@_tblClass",
                            SqlDbType = SqlDbType.Structured,
                            TypeName = "tp_codehelper",
                            Value = tblClass
                        },
                           new SqlParameter {
                            ParameterName = "@_groupBy",
                            SqlDbType = SqlDbType.Int,
                            Value = groupBy
                        },
                        new SqlParameter {
                            ParameterName = "@_orderBy",
                            SqlDbType = SqlDbType.Int,
                            Value = orderBy
                        },
                        new SqlParameter {
                            ParameterName = "@_cancelled",
                            SqlDbType = SqlDbType.Int,
                            Value = cancelled
                        },
                        new SqlParameter {
                            ParameterName = "@_showGroupTotal",
                            SqlDbType = SqlDbType.Int,
                            Value = showGroupTotal
                        },
                         new SqlParameter {
                            ParameterName = "@_userName",
                            SqlDbType = SqlDbType.NVarChar,
                            Value = _username
                        },
                         new SqlParameter {
                            ParameterName = "@_reportPos",
                            SqlDbType = SqlDbType.Int,
                            Value = reportPos
                        }
                      };
                    //append the parameter list to cmd
                    foreach (SqlParameter p in param) cmd.Parameters.Add(p);
                    // All parameters are in place before the connection opens. The using block
                    // closes it after Fill, or after an exception.
                    sqlConnection.Open();
                    DataSet ds = new DataSet();
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    // The whole result is buffered in memory in ds before serialization.
                    adapter.Fill(ds);
                    // The first result set only, written as an array of column-keyed row objects,
                    // with [] for zero rows.
                    string json = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                    // This targets write_s_inv_reg_detail, which the page must define separately
                    // from write_s_inv_reg.
                    string str = "write_s_inv_reg_detail(" + json + ")";
                    // Not awaited, so the method finishes, and disposes the connection, before the
                    // page function completes.
                    _browser.EvaluateScriptAsync(str).ContinueWith(x =>
                    {
                        // Reading Result is safe here because the continuation starts only after
                        // the task finishes. A faulted task rethrows here instead.
                        var response = x.Result;
                        if (response.Success && response.Result != null)
                        {
                            var data = response.Result;
                        }
                    });
                }//end using
            }//end try
            catch (Exception jbe)
            {

                // The exception is serialized whole and passed to the page, not logged or
                // rethrown.
                string se_json = JsonConvert.SerializeObject(jbe, Formatting.None);
                // Sent without waiting for a response, so the method ends right after queueing
                // ShowMsg.
                this._browser.ExecuteScriptAsync("ShowMsg(" + se_json + ");");

            }

        }//end method
    }



}
