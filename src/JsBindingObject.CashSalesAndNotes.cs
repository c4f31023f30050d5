/*
 * Runs five sales-register stored procedures and pushes each result set into the embedded browser
 * page as JSON. Every public method follows the same path: each filter string goes through
 * SplitToDataTable and becomes a tp_codehelper table-valued parameter, the int options, the
 * current _username and reportPos are added, a DataSet is filled, its first table is serialized
 * with Json.NET, and the JSON is passed to a page function whose name is "write_" plus the
 * method's suffix. Any exception along the way is serialized and handed to the page's ShowMsg
 * function, so the caller gets no return value or exception either way. The methods share only
 * CONNECTION_STRING, _username and _browser, and each opens and disposes its own connection, so
 * they need no order of calls.
 */
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using CefSharp;
using CefSharp.WinForms;
using System.Collections.Generic;
using System.Windows.Forms;

namespace allano {
    public partial class JsBindingObject
    {
        /// <summary>
        /// Runs rpt19_s_cn_reg_detail with the widest filter set in this file: the document,
        /// debtor, sales person, creator and project lists plus five stock lists (location, stock,
        /// category, group, class), giving ten table parameters, eight ints and the user name.
        /// dateFrom and dateTo pass through unchecked, so a dateFrom later than dateTo still goes
        /// to the server as is. The rows reach the page through write_s_cn_reg_detail.
        /// </summary>
        public void get_s_cn_reg_detail(
            int dateFrom,
			int dateTo,
            string scn,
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
			int groupBy,
            int orderBy,
            int cancelled,
            int showGroupTotal,
            int reportPos
        ) {
            // The try covers the helper calls, the database work and the script call, so a SQL
            // error, a failure inside SplitToDataTable or an empty result all end in ShowMsg
            // rather than reaching the caller.
            try
            {
                // Both usings dispose their objects on every exit from the block, including when
                // Fill throws, so the connection is closed before the catch block runs.
                using (var cn = new SqlConnection(this.CONNECTION_STRING))
                using (var cm = cn.CreateCommand())
                {
                    cm.Connection = cn;
                    // With CommandType.StoredProcedure the text must be just the procedure name,
                    // schema-qualified here, not an EXEC statement.
                    cm.CommandText = "[dbo].[rpt19_s_cn_reg_detail]";
                    cm.CommandType = System.Data.CommandType.StoredProcedure;

                    // The same helper builds every list table, so all ten share one shape. That
                    // shape must match the server's tp_codehelper table type, or the call fails
                    // only when it runs.
                    var tblDocument = SplitToDataTable(scn);
                    var tblDebtor = SplitToDataTable(debtor);
                    var tblSalesPerson = SplitToDataTable(salesPerson);
                    var tblCreatedBy = SplitToDataTable(createdBy);
                    var tblProject = SplitToDataTable(project);
                    var tblStockLocation = SplitToDataTable(stockLocation);
                    var tblStock = SplitToDataTable(stock);
                    var tblCategory = SplitToDataTable(stockCategory);
                    var tblGroup = SplitToDataTable(stockGroup);
                    var tblClass = SplitToDataTable(stockClass);

                    // For a stored procedure, SqlClient binds parameters by name, so list order
                    // does not matter; here @_tblStock comes before @_tblStockLocation although
                    // the tables were built the other way round. A Structured parameter needs
                    // TypeName to name the server table type. The NVarChar user name has no Size
                    // set, so its size is taken from the value.
                    List<SqlParameter> parameters = new List<SqlParameter>{
                        new SqlParameter { ParameterName = "@_dateFrom",                SqlDbType = SqlDbType.Int,         Value = dateFrom},
                        new SqlParameter { ParameterName = "@_dateTo",                  SqlDbType = SqlDbType.Int,         Value = dateTo},
                        new SqlParameter { ParameterName = "@_tblDocument",             SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblDocument},
                        new SqlParameter { ParameterName = "@_tblDebtor",               SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblDebtor},
                        new SqlParameter { ParameterName = "@_tblSalesPerson",          SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblSalesPerson},
                        new SqlParameter { ParameterName = "@_tblCreatedBy",            SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblCreatedBy},
                        new SqlParameter { ParameterName = "@_allProject",              SqlDbType = SqlDbType.Int,         Value = allProject},
                        new SqlParameter { ParameterName = "@_tblProject",              SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblProject},
                        new SqlParameter { ParameterName = "@_tblStock",                SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblStock},
                        new SqlParameter { ParameterName = "@_tblStockLocation",        SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblStockLocation},
                        new SqlParameter { ParameterName = "@_tblCategory",             SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblCategory},
                        new SqlParameter { ParameterName = "@_tblGroup",                SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblGroup},
                        new SqlParameter { ParameterName = "@_tblClass",                SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblClass},
                        new SqlParameter { ParameterName = "@_groupBy",                 SqlDbType = SqlDbType.Int,         Value = groupBy},
                        new SqlParameter { ParameterName = "@_orderBy",                 SqlDbType = SqlDbType.Int,         Value = orderBy},
                        new SqlParameter { ParameterName = "@_cancelled",               SqlDbType = SqlDbType.Int,         Value = cancelled},
                        new SqlParameter { ParameterName = "@_showGroupTotal",          SqlDbType = SqlDbType.Int,         Value = showGroupTotal},
                        new SqlParameter { ParameterName = "@_userName",                SqlDbType = SqlDbType.NVarChar,    Value = _username},
                        new SqlParameter { ParameterName = "@_reportPos",               SqlDbType = SqlDbType.Int,         Value = reportPos}
                    };

                    // A SqlParameter can belong to only one parameter collection at a time. The
                    // list is built fresh on each call, so adding its items here never clashes
                    // with an earlier command.
                    foreach (var item in parameters)
                    {
                        cm.Parameters.Add(item);
                    }

                    // Fill leaves an already open connection open and closes one it opened itself.
                    // Opening it here keeps it open until the using block disposes it.
                    cn.Open();

                    DataSet ds = new DataSet();

                    // The adapter takes cm as its SelectCommand, with the parameters and procedure
                    // type set above.
                    SqlDataAdapter da = new SqlDataAdapter(cm);

                    // Fill adds one DataTable per result set the procedure returns, named Table,
                    // Table1 and so on. Only the first is used below.
                    da.Fill(ds);

                    // If the procedure returns no result set, Tables[0] throws and the catch
                    // reports it to the page. Json.NET writes a DataTable as an array with one
                    // object per row, keyed by column name, e.g. [{…},{…}] for two rows and [] for
                    // none.
                    string json = JsonConvert.SerializeObject(ds.Tables[0], Newtonsoft.Json.Formatting.None);

                    // The JSON is placed unquoted as the argument, so the page function receives
                    // an array literal, not a string.
                    string query = $"write_s_cn_reg_detail({json})";

                    // EvaluateScriptAsync returns a task at once. The continuation runs once the
                    // page has run the call, which may be after this method and the using block
                    // have finished; by then the data is already in the JSON string.
                    _browser.EvaluateScriptAsync(query).ContinueWith(x =>
                    {
                        // The task has completed when the continuation runs, so reading Result
                        // does not block here.
                        var response = x.Result;
                        // Success is false when the script could not be evaluated. A function that
                        // returns nothing gives a null Result even on success.
                        if (response.Success && response.Result != null)
                        {
                            var result = response.Result;
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // The whole exception object is serialized, so ShowMsg receives a JSON object with
                // its message, stack trace and other serialized fields rather than a plain string.
                string json = JsonConvert.SerializeObject(e, Newtonsoft.Json.Formatting.None);

                // ExecuteScriptAsync queues the call without waiting for it or returning a result,
                // so this method returns straight after reporting the error.
                _browser.ExecuteScriptAsync($"ShowMsg({json});");
            }
		}

        /// <summary>
        /// Summary counterpart of the detail methods: rpt19_s_cs_reg gets only the document,
        /// debtor, sales person, creator and project lists, with no stock filters, and its rows go
        /// to write_s_cs_reg. It returns nothing; results and errors both reach the page through
        /// script calls.
        /// </summary>
        public void get_s_cs_reg(
			int dateFrom,
			int dateTo,
			string cs,
			string debtor,
			string salesPerson,
			string createdBy,
			int allProject,
			string project,
			int groupBy,
			int orderBy,
			int cancelled,
			int showGroupTotal,
            int reportPos
        ) {
            // As in the other methods, every failure from here on is turned into a ShowMsg call
            // instead of an exception for the caller.
            try
            {
                // A new connection per call means concurrent report requests do not share any
                // connection state.
                using (var cn = new SqlConnection(this.CONNECTION_STRING))
                using (var cm = cn.CreateCommand())
                {
                    cm.Connection = cn;
                    // Only the procedure name and the parameter list set this method apart from
                    // get_s_dn_reg; the steps after them are the same.
                    cm.CommandText = "[dbo].[rpt19_s_cs_reg]";
                    cm.CommandType = System.Data.CommandType.StoredProcedure;

                    // System.Data.DataTable is the same type the detail methods declare with var;
                    // the explicit name changes nothing.
                    System.Data.DataTable tblDocument = SplitToDataTable(cs);
                    System.Data.DataTable tblDebtor = SplitToDataTable(debtor);
                    System.Data.DataTable tblSalesPerson = SplitToDataTable(salesPerson);
                    System.Data.DataTable tblCreatedBy = SplitToDataTable(createdBy);
                    System.Data.DataTable tblProject = SplitToDataTable(project);

                    // Fourteen parameters: the detail list without its five stock tables. If the
                    // procedure declares a parameter that is neither sent nor given a default on
                    // the server, execution fails and ShowMsg reports it.
                    List<SqlParameter> parameters = new List<SqlParameter>{
                        new SqlParameter { ParameterName = "@_dateFrom",                SqlDbType = SqlDbType.Int,         Value = dateFrom},
                        new SqlParameter { ParameterName = "@_dateTo",                  SqlDbType = SqlDbType.Int,         Value = dateTo},
                        new SqlParameter { ParameterName = "@_tblDocument",             SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblDocument},
                        new SqlParameter { ParameterName = "@_tblDebtor",               SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblDebtor},
                        new SqlParameter { ParameterName = "@_tblSalesPerson",          SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblSalesPerson},
                        new SqlParameter { ParameterName = "@_tblCreatedBy",            SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblCreatedBy},
                        new SqlParameter { ParameterName = "@_allProject",              SqlDbType = SqlDbType.Int,         Value = allProject},
                        new SqlParameter { ParameterName = "@_tblProject",              SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblProject},
                        new SqlParameter { ParameterName = "@_groupBy",                 SqlDbType = SqlDbType.Int,         Value = groupBy},
                        new SqlParameter { ParameterName = "@_orderBy",                 SqlDbType = SqlDbType.Int,         Value = orderBy},
                        new SqlParameter { ParameterName = "@_cancelled",               SqlDbType = SqlDbType.Int,         Value = cancelled},
                        new SqlParameter { ParameterName = "@_showGroupTotal",          SqlDbType = SqlDbType.Int,         Value = showGroupTotal},
                        new SqlParameter { ParameterName = "@_userName",                SqlDbType = SqlDbType.NVarChar,    Value = _username},
                        new SqlParameter { ParameterName = "@_reportPos",               SqlDbType = SqlDbType.Int,         Value = reportPos}  
                    };

                    // Each parameter is added once to this command's collection; the objects are
                    // not reused by any other call.
                    foreach (var item in parameters)
                    {
                        cm.Parameters.Add(item);
                    }

                    // Opened before Fill so the adapter leaves it open; the using block closes it.
                    cn.Open();

                    DataSet ds = new DataSet();

                    SqlDataAdapter da = new SqlDataAdapter(cm);

                    // Fill runs the procedure and reads every result set it returns into ds.
                    da.Fill(ds);

                    // An empty first table still serializes, as [], so the page is called even
                    // when nothing matches the filters.
                    string json = JsonConvert.SerializeObject(ds.Tables[0], Newtonsoft.Json.Formatting.None);

                    // The page function name follows the procedure suffix, cs_reg, so the rows
                    // reach the page function written for this report.
                    string query = $"write_s_cs_reg({json})";

                    // The continuation only inspects the response; nothing from the page flows
                    // back to the caller of this method.
                    _browser.EvaluateScriptAsync(query).ContinueWith(x =>
                    {
                        var response = x.Result;
                        if (response.Success && response.Result != null)
                        {
                            var result = response.Result;
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // The exception is serialized whole, so the page receives its message and stack
                // trace as a JSON object.
                string json = JsonConvert.SerializeObject(e, Newtonsoft.Json.Formatting.None);

                // The error call is not awaited, so this method returns before the page has shown
                // the message.
                _browser.ExecuteScriptAsync($"ShowMsg({json});");
            }
		}

        public void get_s_cs_reg_detail(
            int dateFrom,
            int dateTo,
            string cs,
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
            int groupBy,
            int orderBy,
            int cancelled,
            int showGroupTotal,
            int reportPos)
        {
            // Errors anywhere below, including in the script call setup, are reported through
            // ShowMsg.
            try
            {
                // Connection and command live only for this call and are disposed when the block
                // ends.
                using (var cn = new SqlConnection(this.CONNECTION_STRING))
                using (var cm = cn.CreateCommand())
                {
                    cm.Connection = cn;
                    // The procedure name decides which report runs; the parameter names below must
                    // match that procedure's declarations.
                    cm.CommandText = "[dbo].[rpt19_s_cs_reg_detail]";
                    cm.CommandType = System.Data.CommandType.StoredProcedure;

                    // Ten filter strings become ten tables through the same helper, each sent with
                    // the tp_codehelper type.
                    var tblDocument = SplitToDataTable(cs);
                    var tblDebtor = SplitToDataTable(debtor);
                    var tblSalesPerson = SplitToDataTable(salesPerson);
                    var tblCreatedBy = SplitToDataTable(createdBy);
                    var tblProject = SplitToDataTable(project);
                    var tblStockLocation = SplitToDataTable(stockLocation);
                    var tblStock = SplitToDataTable(stock);
                    var tblCategory = SplitToDataTable(stockCategory);
                    var tblGroup = SplitToDataTable(stockGroup);
                    var tblClass = SplitToDataTable(stockClass);

                    // Bound by name, so the stock tables may appear in any order in this list;
                    // TypeName is required on each Structured entry.
                    List<SqlParameter> parameters = new List<SqlParameter>{
                        new SqlParameter { ParameterName = "@_dateFrom",                SqlDbType = SqlDbType.Int,         Value = dateFrom},
                        new SqlParameter { ParameterName = "@_dateTo",                  SqlDbType = SqlDbType.Int,         Value = dateTo},
                        new SqlParameter { ParameterName = "@_tblDocument",             SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblDocument},
                        new SqlParameter { ParameterName = "@_tblDebtor",               SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblDebtor},
                        new SqlParameter { ParameterName = "@_tblSalesPerson",          SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblSalesPerson},
                        new SqlParameter { ParameterName = "@_tblCreatedBy",            SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblCreatedBy},
                        new SqlParameter { ParameterName = "@_allProject",              SqlDbType = SqlDbType.Int,         Value = allProject},
                        new SqlParameter { ParameterName = "@_tblProject",              SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblProject},
                        new SqlParameter { ParameterName = "@_tblStock",                SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblStock},
                        new SqlParameter { ParameterName = "@_tblStockLocation",        SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblStockLocation},
                        new SqlParameter { ParameterName = "@_tblCategory",             SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblCategory},
                        new SqlParameter { ParameterName = "@_tblGroup",                SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblGroup},
                        new SqlParameter { ParameterName = "@_tblClass",                SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblClass},
                        new SqlParameter { ParameterName = "@_groupBy",                 SqlDbType = SqlDbType.Int,         Value = groupBy},
                        new SqlParameter { ParameterName = "@_orderBy",                 SqlDbType = SqlDbType.Int,         Value = orderBy},
                        new SqlParameter { ParameterName = "@_cancelled",               SqlDbType = SqlDbType.Int,         Value = cancelled},
                        new SqlParameter { ParameterName = "@_showGroupTotal",          SqlDbType = SqlDbType.Int,         Value = showGroupTotal},
                        new SqlParameter { ParameterName = "@_userName",                SqlDbType = SqlDbType.NVarChar,    Value = _username},
                        new SqlParameter { ParameterName = "@_reportPos",               SqlDbType = SqlDbType.Int,         Value = reportPos}
                    };

                    // The fresh list is copied into this command's collection.
                    foreach (var item in parameters)
                    {
                        cm.Parameters.Add(item);
                    }

                    // Opened before Fill so the adapter leaves it open; the using block closes it.
                    cn.Open();

                    DataSet ds = new DataSet();

                    SqlDataAdapter da = new SqlDataAdapter(cm);

                    // Only the first result set is used, even if the procedure returns more.
                    da.Fill(ds);

                    // A missing first result set makes this line throw, which sends the error to
                    // ShowMsg instead of calling the page function.
                    string json = JsonConvert.SerializeObject(ds.Tables[0], Newtonsoft.Json.Formatting.None);

                    // The JSON array goes in unquoted as the function argument.
                    string query = $"write_s_cs_reg_detail({json})";

                    // Not awaited: the method returns while the page is still processing the rows.
                    _browser.EvaluateScriptAsync(query).ContinueWith(x =>
                    {
                        var response = x.Result;
                        if (response.Success && response.Result != null)
                        {
                            var result = response.Result;
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // Reports the full serialized exception, as in the other methods.
                string json = JsonConvert.SerializeObject(e, Newtonsoft.Json.Formatting.None);

                // The call is queued and not awaited.
                _browser.ExecuteScriptAsync($"ShowMsg({json});");
            }
        }

        public void get_s_dn_reg(
            int dateFrom,
            int dateTo,
            string sdn,
            string debtor,
            string salesPerson,
            string createdBy,
            int allProject,
            string project,
            int groupBy,
            int orderBy,
            int cancelled,
            int showGroupTotal,
            int reportPos
        )
        {
            // Any failure below is reported to the page and not rethrown.
            try
            {
                // One connection per call, disposed by the using block even on failure.
                using (var cn = new SqlConnection(this.CONNECTION_STRING))
                using (var cm = cn.CreateCommand())
                {
                    cm.Connection = cn;
                    // This and the page function name are the only lines that set it apart from
                    // get_s_cs_reg.
                    cm.CommandText = "[dbo].[rpt19_s_dn_reg]";
                    cm.CommandType = System.Data.CommandType.StoredProcedure;

                    // Five tables, one per list filter, each built by the same helper.
                    System.Data.DataTable tblDocument = SplitToDataTable(sdn);
                    System.Data.DataTable tblDebtor = SplitToDataTable(debtor);
                    System.Data.DataTable tblSalesPerson = SplitToDataTable(salesPerson);
                    System.Data.DataTable tblCreatedBy = SplitToDataTable(createdBy);
                    System.Data.DataTable tblProject = SplitToDataTable(project);

                    // Same fourteen parameters as get_s_cs_reg, so both procedures take the same
                    // filter interface.
                    List<SqlParameter> parameters = new List<SqlParameter>{
                        new SqlParameter { ParameterName = "@_dateFrom",                SqlDbType = SqlDbType.Int,         Value = dateFrom},
                        new SqlParameter { ParameterName = "@_dateTo",                  SqlDbType = SqlDbType.Int,         Value = dateTo},
                        new SqlParameter { ParameterName = "@_tblDocument",             SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblDocument},
                        new SqlParameter { ParameterName = "@_tblDebtor",               SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblDebtor},
                        new SqlParameter { ParameterName = "@_tblSalesPerson",          SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblSalesPerson},
                        new SqlParameter { ParameterName = "@_tblCreatedBy",            SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblCreatedBy},
                        new SqlParameter { ParameterName = "@_allProject",              SqlDbType = SqlDbType.Int,         Value = allProject},
                        new SqlParameter { ParameterName = "@_tblProject",              SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblProject},
                        new SqlParameter { ParameterName = "@_groupBy",                 SqlDbType = SqlDbType.Int,         Value = groupBy},
                        new SqlParameter { ParameterName = "@_orderBy",                 SqlDbType = SqlDbType.Int,         Value = orderBy},
                        new SqlParameter { ParameterName = "@_cancelled",               SqlDbType = SqlDbType.Int,         Value = cancelled},
                        new SqlParameter { ParameterName = "@_showGroupTotal",          SqlDbType = SqlDbType.Int,         Value = showGroupTotal},
                        new SqlParameter { ParameterName = "@_userName",                SqlDbType = SqlDbType.NVarChar,    Value = _username},
                        new SqlParameter { ParameterName = "@_reportPos",               SqlDbType = SqlDbType.Int,         Value = reportPos}
                    };

                    // Each parameter joins only this command's collection.
                    foreach (var item in parameters)
                    {
                        cm.Parameters.Add(item);
                    }

                    // Opening here keeps the connection open across Fill until disposal.
                    cn.Open();

                    DataSet ds = new DataSet();

                    SqlDataAdapter da = new SqlDataAdapter(cm);

                    // Fill reads every result set the procedure returns into ds.
                    da.Fill(ds);

                    // The first table becomes a row-per-object JSON array.
                    string json = JsonConvert.SerializeObject(ds.Tables[0], Newtonsoft.Json.Formatting.None);

                    // The dn_reg suffix routes the rows to the page function for this report.
                    string query = $"write_s_dn_reg({json})";

                    // The response is checked in a continuation that may run after this method has
                    // returned.
                    _browser.EvaluateScriptAsync(query).ContinueWith(x =>
                    {
                        var response = x.Result;
                        if (response.Success && response.Result != null)
                        {
                            var result = response.Result;
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // The whole exception object, with its message and stack trace, is serialized for
                // the page.
                string json = JsonConvert.SerializeObject(e, Newtonsoft.Json.Formatting.None);

                // The page shows the error; the caller sees a normal return.
                _browser.ExecuteScriptAsync($"ShowMsg({json});");
            }
        }

        /// <summary>
        /// Detail register for the dn documents: rpt19_s_dn_reg_detail with all ten table filters,
        /// rows going to write_s_dn_reg_detail. Apart from the procedure and function names, the
        /// steps match get_s_cs_reg_detail exactly.
        /// </summary>
        public void get_s_dn_reg_detail(
            int dateFrom,
            int dateTo,
            string sdn,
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
            int groupBy,
            int orderBy,
            int cancelled,
            int showGroupTotal,
            int reportPos
        )
        {
            // Every failure from here to the script call ends in ShowMsg.
            try
            {
                // Connection and command are disposed when this block ends, on success or on
                // error.
                using (var cn = new SqlConnection(this.CONNECTION_STRING))
                using (var cm = cn.CreateCommand())
                {
                    cm.Connection = cn;
                    // This procedure must accept all nineteen parameters named below.
                    cm.CommandText = "[dbo].[rpt19_s_dn_reg_detail]";
                    cm.CommandType = System.Data.CommandType.StoredProcedure;

                    // The sdn list fills @_tblDocument; the other nine strings fill their matching
                    // tables.
                    var tblDocument = SplitToDataTable(sdn);
                    var tblDebtor = SplitToDataTable(debtor);
                    var tblSalesPerson = SplitToDataTable(salesPerson);
                    var tblCreatedBy = SplitToDataTable(createdBy);
                    var tblProject = SplitToDataTable(project);
                    var tblStockLocation = SplitToDataTable(stockLocation);
                    var tblStock = SplitToDataTable(stock);
                    var tblCategory = SplitToDataTable(stockCategory);
                    var tblGroup = SplitToDataTable(stockGroup);
                    var tblClass = SplitToDataTable(stockClass);

                    // By-name binding lets the stock tables appear in a different order than they
                    // were built.
                    List<SqlParameter> parameters = new List<SqlParameter>{
                        new SqlParameter { ParameterName = "@_dateFrom",                SqlDbType = SqlDbType.Int,         Value = dateFrom},
                        new SqlParameter { ParameterName = "@_dateTo",                  SqlDbType = SqlDbType.Int,         Value = dateTo},
                        new SqlParameter { ParameterName = "@_tblDocument",             SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblDocument},
                        new SqlParameter { ParameterName = "@_tblDebtor",               SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblDebtor},
                        new SqlParameter { ParameterName = "@_tblSalesPerson",          SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblSalesPerson},
                        new SqlParameter { ParameterName = "@_tblCreatedBy",            SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblCreatedBy},
                        new SqlParameter { ParameterName = "@_allProject",              SqlDbType = SqlDbType.Int,         Value = allProject},
                        new SqlParameter { ParameterName = "@_tblProject",              SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblProject},
                        new SqlParameter { ParameterName = "@_tblStock",                SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblStock},
                        new SqlParameter { ParameterName = "@_tblStockLocation",        SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblStockLocation},
                        new SqlParameter { ParameterName = "@_tblCategory",             SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblCategory},
                        new SqlParameter { ParameterName = "@_tblGroup",                SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblGroup},
                        new SqlParameter { ParameterName = "@_tblClass",                SqlDbType = SqlDbType.Structured,  TypeName = "tp_codehelper", Value = tblClass},
                        new SqlParameter { ParameterName = "@_groupBy",                 SqlDbType = SqlDbType.Int,         Value = groupBy},
                        new SqlParameter { ParameterName = "@_orderBy",                 SqlDbType = SqlDbType.Int,         Value = orderBy},
                        new SqlParameter { ParameterName = "@_cancelled",               SqlDbType = SqlDbType.Int,         Value = cancelled},
                        new SqlParameter { ParameterName = "@_showGroupTotal",          SqlDbType = SqlDbType.Int,         Value = showGroupTotal},
                        new SqlParameter { ParameterName = "@_userName",                SqlDbType = SqlDbType.NVarChar,    Value = _username},
                        new SqlParameter { ParameterName = "@_reportPos",               SqlDbType = SqlDbType.Int,         Value = reportPos}
                    };

                    // The new parameters are added to this command's collection.
                    foreach (var item in parameters)
                    {
                        cm.Parameters.Add(item);
                    }

                    // Opened before Fill so the adapter leaves it open; the using block closes it.
                    cn.Open();

                    DataSet ds = new DataSet();

                    SqlDataAdapter da = new SqlDataAdapter(cm);

                    // Only ds.Tables[0] is read after this.
                    da.Fill(ds);

                    // A procedure that returns no result set makes this line throw, so the error
                    // goes to ShowMsg.
                    string json = JsonConvert.SerializeObject(ds.Tables[0], Newtonsoft.Json.Formatting.None);

                    // The JSON array literal becomes the argument of write_s_dn_reg_detail.
                    string query = $"write_s_dn_reg_detail({json})";

                    // Fire-and-forget from the caller's view: the continuation only reads the
                    // page's response.
                    _browser.EvaluateScriptAsync(query).ContinueWith(x =>
                    {
                        var response = x.Result;
                        if (response.Success && response.Result != null)
                        {
                            var result = response.Result;
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // The full exception is serialized so the page can show its details.
                string json = JsonConvert.SerializeObject(e, Newtonsoft.Json.Formatting.None);

                // As elsewhere, the message call is queued and this method then returns normally.
                _browser.ExecuteScriptAsync($"ShowMsg({json});");
            }
        }

    }
}
