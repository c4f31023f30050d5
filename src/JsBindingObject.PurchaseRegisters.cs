/*
 * Runs purchase register reports for a page in a CefSharp browser. Each public method takes
 * filters from the page and turns every list filter string into a DataTable with SplitToDataTable.
 * It then calls a stored procedure, passing those tables as tp_codehelper table-valued parameters
 * along with scalar options and the current user name. The first result table goes back as JSON
 * through a page function named after the method. The five methods follow the same steps with
 * their own procedure and callback, and the detail ones also send five stock filters. They share
 * CONNECTION_STRING, _username and _browser, and report failures in their try blocks through
 * ShowMsg rather than rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using CefSharp.WinForms;
using CefSharp;

namespace allano
{
    public partial class JsBindingObject
    {
        /*=======================================PURCHASE REPORT STARTED===================================================*/
        public void get_p_grn_reg_detail(int dateFrom , int dateTo , string grn, string creditor, string purchaser, string createdBy, int allProject, string project ,string stockLocation, string stock,string stockCategory ,
          string stockGroup ,string stockClass ,int groupBy , int orderBy , int cancelled, int showGroupTotal , int reportPos )
            {
                            
            // Detail register for the grn documents. Ten filter strings become table-valued
            // parameters, the remaining arguments go as scalars, and the first result table is
            // sent to the page's write_p_grn_reg_detail function. The method returns nothing to
            // its JavaScript caller: report data arrives only through that later script call, and
            // errors only through ShowMsg.
            try
            {
                
                // Each call opens its own connection, and the using block disposes it on every
                // exit, including when an exception jumps to the catch. No connection is left open
                // between report runs.
                using (SqlConnection con = new SqlConnection(CONNECTION_STRING))
                {
                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        cmd.Connection = con;
                        cmd.CommandText = "[dbo].[rpt19_p_grn_reg_detail]";
                        // With StoredProcedure, CommandText is read as a procedure name and
                        // SqlClient binds parameters by name rather than position. The order of
                        // the list below does not matter, but every ParameterName must match a
                        // parameter the procedure declares.
                        cmd.CommandType = CommandType.StoredProcedure;

                        //---------table value parameter------
                        DataTable tblGRNDocument = SplitToDataTable(grn);
                        // Every list filter goes through SplitToDataTable and is later sent with
                        // TypeName tp_codehelper. The returned table's columns must line up with
                        // that server table type, or the call fails when it executes rather than
                        // here.
                        DataTable tblCreditor = SplitToDataTable(creditor);
                        DataTable tblPurchaser = SplitToDataTable(purchaser);
                        DataTable tblCreatedBy = SplitToDataTable(createdBy);
                        DataTable tblProject = SplitToDataTable(project);
                        DataTable tblStockLocation = SplitToDataTable(stockLocation);
                        DataTable tblStock = SplitToDataTable(stock);
                        DataTable tblCategory = SplitToDataTable(stockCategory);
                        DataTable tblGroup = SplitToDataTable(stockGroup);
                        // The five stock tables (location, stock, category, group, class) are sent
                        // only by the detail registers. The summary invoice and order methods
                        // below build just the first five tables.
                        DataTable tblClass = SplitToDataTable(stockClass);


                    //***************************
                    //      SET PARAMETER
                    //****************************
 




                    List<SqlParameter> parms = new List<SqlParameter>{
                            //Stored Procedure Parameter Names, DataTypes and Value     
                            new SqlParameter() { ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom },
                            new SqlParameter() { ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                            //table value parameter
                            new SqlParameter() { ParameterName = "@_tblDocument", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblGRNDocument},
                            new SqlParameter() { ParameterName = "@_tblCreditor", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblCreditor},
                            new SqlParameter() { ParameterName = "@_tblPurchaser", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblPurchaser},
                            new SqlParameter() { ParameterName = "@_tblCreatedBy", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblCreatedBy},
                            new SqlParameter() { ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject },
                            new SqlParameter() { ParameterName = "@_tblProject", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblProject},
                            new SqlParameter() { ParameterName = "@_tblStock", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblStock},
                            new SqlParameter() { ParameterName = "@_tblStockLocation", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblStockLocation},
                            new SqlParameter() { ParameterName = "@_tblCategory", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblCategory},
                            new SqlParameter() { ParameterName = "@_tblGroup", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblGroup},
                            new SqlParameter() { ParameterName = "@_tblClass", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblClass},

                            new SqlParameter() { ParameterName = "@_groupBy", SqlDbType = SqlDbType.Int, Value = groupBy },
                            new SqlParameter() { ParameterName = "@_orderBy", SqlDbType = SqlDbType.Int, Value = orderBy },
                            new SqlParameter() { ParameterName = "@_cancelled", SqlDbType = SqlDbType.Int, Value = cancelled },
                            new SqlParameter() { ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal },
                            new SqlParameter() { ParameterName = "@_userName", SqlDbType = SqlDbType.NVarChar, Value = _username },
                            new SqlParameter() { ParameterName = "@_reportPos", SqlDbType = SqlDbType.Int, Value = reportPos },
                        };
                    

                    // The list is copied onto the command one parameter at a time. The
                    // SqlParameter objects are created fresh on each call, which matters because a
                    // parameter already in one command's collection cannot be added to another's.
                    foreach (var parm in parms)
                        cmd.Parameters.Add(parm);

                        // Because the connection is opened before Fill, the adapter leaves it open
                        // after filling, and it closes only when the using block disposes it. The
                        // @_userName value in the list above comes from the _username field, not
                        // from the page.
                        con.Open();

                        DataSet ds = new DataSet();
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        // Fill adds one DataTable for each result set the procedure returns, in
                        // order. If the procedure returns no result set, ds.Tables is empty and
                        // ds.Tables[0] below throws, which ends in ShowMsg rather than a page
                        // update.
                        da.Fill(ds);

                        // Only the first result set reaches the page; any later ones are filled
                        // but not sent. Newtonsoft writes a DataTable as an array of row objects
                        // keyed by column name. For example, two rows with columns Doc and Qty
                        // become [{"Doc":"A1","Qty":5},{"Doc":"A2","Qty":3}], and Formatting.None
                        // keeps the output on one line.
                        string jsonP = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                        // The JSON is inserted as a JavaScript literal, not a quoted string, so
                        // the page function receives the array itself. write_p_grn_reg_detail must
                        // be reachable from the page's global scope when this runs.
                        string script = "write_p_grn_reg_detail(" + jsonP + ")";

                        // EvaluateScriptAsync only queues the script and this method does not wait
                        // for it, so the method can return and dispose the connection while the
                        // page is still handling the rows. The continuation runs when the script
                        // finishes, outside the try, so a failure there is not passed to ShowMsg.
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
                // This catch is reached from any failure before the script is queued: splitting
                // filters, opening the connection, running the procedure or serializing. The
                // entire Exception object is serialized, so ShowMsg receives an object with fields
                // such as Message and InnerException rather than a plain string.
                string json = JsonConvert.SerializeObject(ex, Formatting.None);
                string script = "ShowMsg(" + json + ");";
                // ExecuteScriptAsync does not report back, and the method then returns normally.
                // The JavaScript caller therefore cannot tell success from failure by the call
                // itself; only what the page functions display shows the outcome.
                _browser.ExecuteScriptAsync(script);
            }
        }


        /*=======================================PURCHASE REPORT ENDED===================================================*/

        /*=======================================PURCHASE INVOICE REPORT STARTED===================================================*/
        public void get_p_inv_reg(int dateFrom , int dateTo , string pinv, string creditor, string purchaser, string createdBy, int allProject, string project , int groupBy , int orderBy , int cancelled, int showGroupTotal , int reportPos )
            {
                            
            // Summary register for the pinv documents. It follows the same steps as the detail
            // method above but sends only five filter tables and no stock filters, runs through
            // rpt19_p_inv_reg and answers through write_p_inv_reg. It keeps the same groupBy,
            // orderBy, cancelled and showGroupTotal options.
            try
            {
                
                using (SqlConnection con = new SqlConnection(CONNECTION_STRING))
                {
                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        cmd.Connection = con;
                        // Here @_tblDocument carries the pinv list; the same name holds the grn
                        // and po lists in the other methods, so each procedure must declare it
                        // under that name.
                        cmd.CommandText = "[dbo].[rpt19_p_inv_reg]";
                        cmd.CommandType = CommandType.StoredProcedure;

                        //---------table value parameter------
                        DataTable tblPInvDocument = SplitToDataTable(pinv);
                        // A filter table with no rows is still sent. SQL Server receives an empty
                        // table-valued parameter as an empty table, not as NULL, so the procedure
                        // sees zero rows for that filter.
                        DataTable tblCreditor = SplitToDataTable(creditor);
                        DataTable tblPurchaser = SplitToDataTable(purchaser);
                        DataTable tblCreatedBy = SplitToDataTable(createdBy);
                        DataTable tblProject = SplitToDataTable(project);

                    //***************************
                    //      SET PARAMETER
                    //****************************
 




                    List<SqlParameter> parms = new List<SqlParameter>{
                            //Stored Procedure Parameter Names, DataTypes and Value     
                            new SqlParameter() { ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom },
                            new SqlParameter() { ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                            //table value parameter
                            new SqlParameter() { ParameterName = "@_tblDocument", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblPInvDocument},
                            new SqlParameter() { ParameterName = "@_tblCreditor", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblCreditor},
                            new SqlParameter() { ParameterName = "@_tblPurchaser", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblPurchaser},
                            new SqlParameter() { ParameterName = "@_tblCreatedBy", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblCreatedBy},
                            new SqlParameter() { ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject },
                            new SqlParameter() { ParameterName = "@_tblProject", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblProject},

                            new SqlParameter() { ParameterName = "@_groupBy", SqlDbType = SqlDbType.Int, Value = groupBy },
                            new SqlParameter() { ParameterName = "@_orderBy", SqlDbType = SqlDbType.Int, Value = orderBy },
                            new SqlParameter() { ParameterName = "@_cancelled", SqlDbType = SqlDbType.Int, Value = cancelled },
                            new SqlParameter() { ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal },
                            new SqlParameter() { ParameterName = "@_userName", SqlDbType = SqlDbType.NVarChar, Value = _username },
                            new SqlParameter() { ParameterName = "@_reportPos", SqlDbType = SqlDbType.NVarChar, Value = reportPos },
                        };
                    

                    foreach (var parm in parms)
                        cmd.Parameters.Add(parm);

                        con.Open();

                        DataSet ds = new DataSet();
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        // The procedure runs inside Fill. Any SQL error it raises surfaces here as
                        // a SqlException and goes to the catch below.
                        da.Fill(ds);

                        string jsonP = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                        // This callback is named for the summary register; the detail version
                        // below calls write_p_inv_reg_detail instead. Each page function therefore
                        // receives only the rows shaped by its own procedure.
                        string script = "write_p_inv_reg(" + jsonP + ")";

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
                // Same error path as the other reports: the serialized exception goes to the
                // page's ShowMsg and the method returns normally.
                string json = JsonConvert.SerializeObject(ex, Formatting.None);
                string script = "ShowMsg(" + json + ");";
                _browser.ExecuteScriptAsync(script);
            }
        }

        /// <summary>
        /// Detail register for the pinv documents. It sends the same ten filter tables and
        /// parameter set as the grn detail method to rpt19_p_inv_reg_detail, and returns rows
        /// through write_p_inv_reg_detail.
        /// </summary>
        public void get_p_inv_reg_detail(int dateFrom , int dateTo , string pinv, string creditor, string purchaser, string createdBy, int allProject, string project ,string stockLocation, string stock,string stockCategory ,
          string stockGroup ,string stockClass ,int groupBy , int orderBy , int cancelled, int showGroupTotal , int reportPos )
            {
                            
            try
            {
                
                using (SqlConnection con = new SqlConnection(CONNECTION_STRING))
                {
                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        cmd.Connection = con;
                        cmd.CommandText = "[dbo].[rpt19_p_inv_reg_detail]";
                        cmd.CommandType = CommandType.StoredProcedure;

                        //---------table value parameter------
                        DataTable tblPInvDocument = SplitToDataTable(pinv);
                        DataTable tblCreditor = SplitToDataTable(creditor);
                        DataTable tblPurchaser = SplitToDataTable(purchaser);
                        DataTable tblCreatedBy = SplitToDataTable(createdBy);
                        DataTable tblProject = SplitToDataTable(project);
                        // From here on the stock filters are built, which the summary invoice
                        // method does not send. rpt19_p_inv_reg_detail must therefore declare
                        // @_tblStockLocation, @_tblStock, @_tblCategory, @_tblGroup and
                        // @_tblClass.
                        DataTable tblStockLocation = SplitToDataTable(stockLocation);
                        DataTable tblStock = SplitToDataTable(stock);
                        DataTable tblCategory = SplitToDataTable(stockCategory);
                        DataTable tblGroup = SplitToDataTable(stockGroup);
                        DataTable tblClass = SplitToDataTable(stockClass);


                    //***************************
                    //      SET PARAMETER
                    //****************************
 




                    List<SqlParameter> parms = new List<SqlParameter>{
                            //Stored Procedure Parameter Names, DataTypes and Value     
                            new SqlParameter() { ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom },
                            new SqlParameter() { ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                            //table value parameter
                            new SqlParameter() { ParameterName = "@_tblDocument", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblPInvDocument},
                            new SqlParameter() { ParameterName = "@_tblCreditor", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblCreditor},
                            new SqlParameter() { ParameterName = "@_tblPurchaser", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblPurchaser},
                            new SqlParameter() { ParameterName = "@_tblCreatedBy", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblCreatedBy},
                            new SqlParameter() { ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject },
                            new SqlParameter() { ParameterName = "@_tblProject", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblProject},
                            new SqlParameter() { ParameterName = "@_tblStock", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblStock},
                            new SqlParameter() { ParameterName = "@_tblStockLocation", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblStockLocation},
                            new SqlParameter() { ParameterName = "@_tblCategory", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblCategory},
                            new SqlParameter() { ParameterName = "@_tblGroup", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblGroup},
                            new SqlParameter() { ParameterName = "@_tblClass", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblClass},

                            new SqlParameter() { ParameterName = "@_groupBy", SqlDbType = SqlDbType.Int, Value = groupBy },
                            new SqlParameter() { ParameterName = "@_orderBy", SqlDbType = SqlDbType.Int, Value = orderBy },
                            new SqlParameter() { ParameterName = "@_cancelled", SqlDbType = SqlDbType.Int, Value = cancelled },
                            new SqlParameter() { ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal },
                            new SqlParameter() { ParameterName = "@_userName", SqlDbType = SqlDbType.NVarChar, Value = _username },
                            new SqlParameter() { ParameterName = "@_reportPos", SqlDbType = SqlDbType.Int, Value = reportPos },
                        };
                    

                    // Every parameter is attached by name. A new filter needs both a SqlParameter
                    // here and a matching parameter declared in the procedure, or SQL Server
                    // rejects the call for an unknown or surplus argument.
                    foreach (var parm in parms)
                        cmd.Parameters.Add(parm);

                        con.Open();

                        DataSet ds = new DataSet();
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);

                        string jsonP = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                        // The callback name must match a function in the page. If that function is
                        // missing, the script fails inside the page and nothing is raised on the
                        // C# side.
                        string script = "write_p_inv_reg_detail(" + jsonP + ")";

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
                // A failure here, including a missing first result table, reaches the page only as
                // a ShowMsg call.
                string json = JsonConvert.SerializeObject(ex, Formatting.None);
                string script = "ShowMsg(" + json + ");";
                _browser.ExecuteScriptAsync(script);
            }
        }


        /*=======================================PURCHASE INVOICE REPORT ENDED===================================================*/

        /*=======================================PURCHASE ORDER REPORT STARTED===================================================*/
        public void get_p_po_reg(int dateFrom , int dateTo , string po, string creditor, string purchaser, string createdBy, int allProject, string project , int groupBy , int orderBy , int cancelled, int showGroupTotal , int reportPos )
            {
                            
            // Summary register for the po documents. It sends five filter tables and no stock
            // filters to rpt19_p_po_reg, with rows going to write_p_po_reg. Its flow matches the
            // summary invoice method step for step.
            try
            {
                
                using (SqlConnection con = new SqlConnection(CONNECTION_STRING))
                {
                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        cmd.Connection = con;
                        // This procedure is for the po summary register and receives the po list
                        // through @_tblDocument.
                        cmd.CommandText = "[dbo].[rpt19_p_po_reg]";
                        cmd.CommandType = CommandType.StoredProcedure;

                        //---------table value parameter------
                        DataTable tblPODocument = SplitToDataTable(po);
                        // The creditor, purchaser, created-by and project filters are split the
                        // same way as in the other registers, so the page can pass them in one
                        // format across all five reports.
                        DataTable tblCreditor = SplitToDataTable(creditor);
                        DataTable tblPurchaser = SplitToDataTable(purchaser);
                        DataTable tblCreatedBy = SplitToDataTable(createdBy);
                        DataTable tblProject = SplitToDataTable(project);

                    //***************************
                    //      SET PARAMETER
                    //****************************
 




                    List<SqlParameter> parms = new List<SqlParameter>{
                            //Stored Procedure Parameter Names, DataTypes and Value     
                            new SqlParameter() { ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom },
                            new SqlParameter() { ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                            //table value parameter
                            new SqlParameter() { ParameterName = "@_tblDocument", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblPODocument},
                            new SqlParameter() { ParameterName = "@_tblCreditor", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblCreditor},
                            new SqlParameter() { ParameterName = "@_tblPurchaser", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblPurchaser},
                            new SqlParameter() { ParameterName = "@_tblCreatedBy", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblCreatedBy},
                            new SqlParameter() { ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject },
                            new SqlParameter() { ParameterName = "@_tblProject", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblProject},

                            new SqlParameter() { ParameterName = "@_groupBy", SqlDbType = SqlDbType.Int, Value = groupBy },
                            new SqlParameter() { ParameterName = "@_orderBy", SqlDbType = SqlDbType.Int, Value = orderBy },
                            new SqlParameter() { ParameterName = "@_cancelled", SqlDbType = SqlDbType.Int, Value = cancelled },
                            new SqlParameter() { ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal },
                            new SqlParameter() { ParameterName = "@_userName", SqlDbType = SqlDbType.NVarChar, Value = _username },
                            new SqlParameter() { ParameterName = "@_reportPos", SqlDbType = SqlDbType.NVarChar, Value = reportPos },
                        };
                    

                    foreach (var parm in parms)
                        cmd.Parameters.Add(parm);

                        // The connection is opened after all parameters are attached. Fill would
                        // open a closed connection itself, but opening it here keeps it open until
                        // the using block disposes it.
                        con.Open();

                        DataSet ds = new DataSet();
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);

                        string jsonP = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                        // write_p_po_reg receives the first result table as an array of row
                        // objects, one for each row returned by rpt19_p_po_reg.
                        string script = "write_p_po_reg(" + jsonP + ")";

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
                string json = JsonConvert.SerializeObject(ex, Formatting.None);
                string script = "ShowMsg(" + json + ");";
                _browser.ExecuteScriptAsync(script);
            }
        }

        /// <summary>
        /// Detail register for the po documents. It sends the same filter set as the other detail
        /// methods, including the five stock tables, to rpt19_p_po_reg_detail and returns rows
        /// through write_p_po_reg_detail.
        /// </summary>
        public void get_p_po_reg_detail(int dateFrom , int dateTo , string po, string creditor, string purchaser, string createdBy, int allProject, string project ,string stockLocation, string stock,string stockCategory ,
          string stockGroup ,string stockClass ,int groupBy , int orderBy , int cancelled, int showGroupTotal , int reportPos )
            {
                            
            try
            {
                
                using (SqlConnection con = new SqlConnection(CONNECTION_STRING))
                {
                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        cmd.Connection = con;
                        // This procedure is for the po detail register; besides the document list
                        // in @_tblDocument, it takes the five stock filter tables.
                        cmd.CommandText = "[dbo].[rpt19_p_po_reg_detail]";
                        cmd.CommandType = CommandType.StoredProcedure;

                        //---------table value parameter------
                        DataTable tblPODocument = SplitToDataTable(po);
                        DataTable tblCreditor = SplitToDataTable(creditor);
                        DataTable tblPurchaser = SplitToDataTable(purchaser);
                        DataTable tblCreatedBy = SplitToDataTable(createdBy);
                        DataTable tblProject = SplitToDataTable(project);
                        // The stock filter tables are built in the same order as in the other
                        // detail methods. The order only aids reading, since each table is bound
                        // by parameter name.
                        DataTable tblStockLocation = SplitToDataTable(stockLocation);
                        DataTable tblStock = SplitToDataTable(stock);
                        DataTable tblCategory = SplitToDataTable(stockCategory);
                        DataTable tblGroup = SplitToDataTable(stockGroup);
                        DataTable tblClass = SplitToDataTable(stockClass);


                    //***************************
                    //      SET PARAMETER
                    //****************************
 




                    List<SqlParameter> parms = new List<SqlParameter>{
                            //Stored Procedure Parameter Names, DataTypes and Value     
                            new SqlParameter() { ParameterName = "@_dateFrom", SqlDbType = SqlDbType.Int, Value = dateFrom },
                            new SqlParameter() { ParameterName = "@_dateTo", SqlDbType = SqlDbType.Int, Value = dateTo},
                            //table value parameter
                            new SqlParameter() { ParameterName = "@_tblDocument", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblPODocument},
                            new SqlParameter() { ParameterName = "@_tblCreditor", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblCreditor},
                            new SqlParameter() { ParameterName = "@_tblPurchaser", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblPurchaser},
                            new SqlParameter() { ParameterName = "@_tblCreatedBy", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblCreatedBy},
                            new SqlParameter() { ParameterName = "@_allProject", SqlDbType = SqlDbType.Int, Value = allProject },
                            new SqlParameter() { ParameterName = "@_tblProject", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblProject},
                            new SqlParameter() { ParameterName = "@_tblStock", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblStock},
                            new SqlParameter() { ParameterName = "@_tblStockLocation", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblStockLocation},
                            new SqlParameter() { ParameterName = "@_tblCategory", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblCategory},
                            new SqlParameter() { ParameterName = "@_tblGroup", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblGroup},
                            new SqlParameter() { ParameterName = "@_tblClass", SqlDbType = SqlDbType.Structured, TypeName = "tp_codehelper", Value = tblClass},

                            new SqlParameter() { ParameterName = "@_groupBy", SqlDbType = SqlDbType.Int, Value = groupBy },
                            new SqlParameter() { ParameterName = "@_orderBy", SqlDbType = SqlDbType.Int, Value = orderBy },
                            new SqlParameter() { ParameterName = "@_cancelled", SqlDbType = SqlDbType.Int, Value = cancelled },
                            new SqlParameter() { ParameterName = "@_showGroupTotal", SqlDbType = SqlDbType.Int, Value = showGroupTotal },
                            new SqlParameter() { ParameterName = "@_userName", SqlDbType = SqlDbType.NVarChar, Value = _username },
                            new SqlParameter() { ParameterName = "@_reportPos", SqlDbType = SqlDbType.Int, Value = reportPos },
                        };
                    

                    foreach (var parm in parms)
                        cmd.Parameters.Add(parm);

                        con.Open();

                        DataSet ds = new DataSet();
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        da.Fill(ds);

                        // As in every report, only ds.Tables[0] is sent. Column names in that
                        // table become the property names the page function reads, so renaming a
                        // column in the procedure changes the JSON keys.
                        string jsonP = JsonConvert.SerializeObject(ds.Tables[0], Formatting.None);
                        string script = "write_p_po_reg_detail(" + jsonP + ")";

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
                // Any exception in this report, including a missing result table, goes to ShowMsg
                // as a serialized object, and the method returns normally.
                string json = JsonConvert.SerializeObject(ex, Formatting.None);
                string script = "ShowMsg(" + json + ");";
                _browser.ExecuteScriptAsync(script);
            }
        }


        /*=======================================PURCHASE ORDER REPORT ENDED===================================================*/



    }
}
