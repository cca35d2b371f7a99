/*
 * Saves a request-for-quotation header with its item lines and vendor lines, and keeps an
 * in-memory staging table of item lines that are edited before they reach the database. AddRFQ
 * runs inside one SQL transaction. It upserts the header, upserts each item line, adds lines
 * marked 手工 to ICSINVENTORY, then upserts each vendor line. The staging table Invmes is filled by
 * AddinvtoTemp and edited by UpdateInvRow. GetInvTable, GetInvRow and DeleteInvTab each work on
 * the stored rows of lantaviaSORRFQ2NORMALITEM and on the staged rows together, and ClearTempTab
 * empties the staged rows. Getinv and GetSup return paged lookup lists of inventory items and
 * vendors.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Domain._04_ViewEntity.SRM;
using AlviZo.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace AlviZo.Application.SRM
{
    public partial class RFQManagerApp : RepositoryFactory<LANTAVIAVendor>
    {

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted T-SQL literal; for
            // example O'Brien becomes O''Brien. A null becomes the empty string, so null fields
            // are stored as '' rather than NULL.
            return value == null ? string.Empty : value.Replace("'", "''");
        }


        #region 新询价单

        /// <summary>
        /// 询价单
        /// </summary>
        /// <param name="details">询价单基本信息 objSORRFQ</param>
        public void AddRFQ(ICSSORRFQ details)
        {

            // Holds the statement being built; it is reassigned for every step and loop pass
            // below.
            string sql = string.Empty;

            // Any failure, including JSON or connection errors, reaches the caller as a plain
            // Exception that carries only the original message text.
            try
            {



                // arrayBidDocBD and arrayBidDocGYS carry the item lines and vendor lines as JSON
                // arrays. A JSON text of null gives a null list, and the foreach loops below then
                // throw and roll back.
                List<ICSSORRFQ2NORMALITEM> lstitem = JsonConvert.DeserializeObject<List<ICSSORRFQ2NORMALITEM>>(details.arrayBidDocBD);
                List<ICSSORRFQ2VENDOR> lstven = JsonConvert.DeserializeObject<List<ICSSORRFQ2VENDOR>>(details.arrayBidDocGYS);

                // Reads the "connstr" entry from the configuration; if that entry is missing, the
                // lookup throws before any connection opens.
                string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["connstr"].ConnectionString;
                SqlConnection Cn = new SqlConnection(connectionString);         //创建连接。
                Cn.Open();                                                      //打开连接。
                // Every statement below runs through Cmd, which is bound to this transaction. The
                // header, item lines, inventory rows and vendor lines therefore commit or roll
                // back together.
                SqlTransaction Tx = Cn.BeginTransaction();                      //开始事务。
                SqlCommand Cmd = new SqlCommand();                              //创建命令。
                Cmd.Transaction = Tx;                                           //将Connection对象赋予命令创建需要的事务。
                Cmd.Connection = Cn;
                try
                {

                    // UserName is written as the create and log user on the header, the item lines
                    // and the vendor lines. UserCode is used only for the MUSER column of the
                    // inventory rows.
                    string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
                    string UserName = OperatorProvider.Provider.GetCurrent().UserName;

                    // Status "2" is treated as a new order, and an existing header with the same
                    // code and work point is rejected. With any other status the check is skipped,
                    // and the upsert below updates the existing header.
                    if (details.RFQstatus == "2")
                    {
                        sql = "select * from ICSSORRFQ where RFQCODE='" + EscapeSql(details.RFQCODE) + "' and WorkPoint='" + EscapeSql(details.WorkPoint) + "'";

                        DataTable dtcheck = SqlCommandHelper.SQlReturnData(sql, Cmd);
                        if (dtcheck != null && dtcheck.Rows.Count > 0)
                        {
                            throw new Exception("询价单已存在！");
                        }
                    }

                    // Upsert keyed on RFQCODE and WorkPoint. The UPDATE branch leaves poct,
                    // status, companycode and the create fields untouched. For example, resaving
                    // an order changes its name, memo and dates, but its status stays at the value
                    // from the first insert.
                    sql = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSORRFQ WHERE RFQCODE=@RFQCODE and WorkPoint=@workpoint)
                                BEGIN
                                INSERT INTO dbo.ICSSORRFQ( 
                                    begindate,COSTANALYSISTEMPLATE,costtype,createdate,createtime,
                                    createuser,ISUNIFYANALYSISTEMPLATE,logdate,logtime,loguser,
                                    poct,purchugcode,rfqname,status,purteam,
                                    workpoint,companycode,rfqcode,memo,HASCOSTDETAILS,FileName
                                    )
                            VALUES (@begindate,@COSTANALYSISTEMPLATE,@costtype,getdate(),getdate() ,
                                    @createuser,@ISUNIFYANALYSISTEMPLATE,getdate(),getdate(),@loguser,
                                    @poct,@purchugcode,@rfqname,@status,@purteam,
                                    @workpoint,@companycode,@rfqcode,@memo,@HASCOSTDETAILS,@FileName)
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.ICSSORRFQ SET
                                    begindate=@begindate ,
                                    COSTANALYSISTEMPLATE=@COSTANALYSISTEMPLATE ,
                                    costtype=@costtype, 
                                    ISUNIFYANALYSISTEMPLATE=@ISUNIFYANALYSISTEMPLATE , 
                                    logdate=getdate() , 
                                    logtime=getdate() ,
                                    loguser=@loguser, 
                                    purchugcode=@purchugcode , 
                                    rfqname=@rfqname ,
                                    purteam=@purteam,
                                    memo=@memo, 
                                    HASCOSTDETAILS=@HASCOSTDETAILS,
                                    FileName=@FileName
                                    WHERE RFQCODE=@RFQCODE AND WorkPoint=@workpoint
                                    
                                END";

                    // A C# null value in a SqlParameter is not sent as NULL by SqlClient. SQL
                    // Server then reports a parameter that was not supplied, and the catch below
                    // rolls everything back.
                    SqlParameter[] parameter =
                    {
                    new SqlParameter("@begindate", details.BEGINDATE),
                    new SqlParameter("@COSTANALYSISTEMPLATE", details.COSTANALYSISTEMPLATE),
                    new SqlParameter("@costtype", details.COSTTYPE),
                    new SqlParameter("@createuser", UserName),
                    new SqlParameter("@ISUNIFYANALYSISTEMPLATE", details.ISUNIFYANALYSISTEMPLATE),
                    new SqlParameter("@loguser", UserName),
                    new SqlParameter("@poct", details.POCT),
                    new SqlParameter("@purchugcode", details.PURCHUGCODE),
                    new SqlParameter("@rfqname", details.RFQNAME),
                    new SqlParameter("@status", "New"),//公司一直询价单状态没有保存功能，只有新单的情况，所以状态固定为新单
                    new SqlParameter("@PURTeam", details.PURTeam),
                    new SqlParameter("@workpoint", details.WorkPoint),
                    new SqlParameter("@companycode", details.WorkPoint), //公司代码为站点代码
                    new SqlParameter("@rfqcode", details.RFQCODE),                  
                    new SqlParameter("@memo", details.MEMO),
                    new SqlParameter("@HASCOSTDETAILS", details.HASCOSTDETAILS),
                    new SqlParameter("@FileName", details.FileName)

                };

                    // The header is written before any line so that a failed header stops the save
                    // before lines are touched.
                    SqlCommandHelper.CmdExecuteNonQuery(sql, parameter, Cmd);

                    //插入询价单物料行
                    foreach (ICSSORRFQ2NORMALITEM items in lstitem)
                    {



                        // Item upsert keyed on the line's own ID and WorkPoint, while inserted
                        // rows take the header's WorkPoint. An empty ID inserts a fresh NewID().
                        // The UPDATE branch changes only memo, requirements, quantity, cost flag,
                        // reference code, manufacturer fields and log fields. Convert.ToDecimal
                        // turns null into 0 and throws on text that is not a number, which rolls
                        // back the whole save.
                        sql = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSORRFQ2NORMALITEM WHERE ID='" + EscapeSql(items.ID) + @"' and WorkPoint='" + EscapeSql(items.WorkPoint) + @"')
                                BEGIN
                                INSERT INTO dbo.ICSSORRFQ2NORMALITEM( 
                                COMPANYCODE,COSTANALYSISTEMPLATE,CREATEDATE,CREATETIME,CREATEUSER,
                                HASCOSTDETAILS,ISINCLUDETAX,ITEMCLASSID,ITEMCODE,ITEMNAME,
                                ITEMTYPE,LOGDATE,LOGTIME,LOGUSER,MEMO,
                                PRINCINGITEMCODE,REFERPRICE,CURRENCY,REQUESTQUANTITY,RFQCODE,
                                RFQITEMREFERCODE,UNIT,ID,workpoint,
                                Requirements,ManuFacturer,ManuFacturerInvCode)
                                VALUES  ( 
                                '" + EscapeSql(details.WorkPoint) + @"','" + EscapeSql(items.COSTANALYSISTEMPLATE) + @"',getdate(),getdate(),'" + EscapeSql(UserName) + @"',
                                '" + EscapeSql(items.HASCOSTDETAILS) + @"','" + EscapeSql(items.ISINCLUDETAX) + @"','" + EscapeSql(items.ITEMCLASSID) + @"','" + EscapeSql(items.ITEMCODE) + @"','" + EscapeSql(items.ITEMNAME) + @"',
                                '" + EscapeSql(items.ITEMTYPE) + @"',getdate(),getdate(),'" + EscapeSql(UserName) + @"','" + EscapeSql(items.MEMO) + @"',
                                '" + EscapeSql(items.PRINCINGITEMCODE) + @"', " + Convert.ToDecimal(items.REFERPRICE) + @",'" + EscapeSql(items.CURRENCY) + @"'," + Convert.ToDecimal(items.REQUESTQUANTITY) + @",'" + EscapeSql(details.RFQCODE) + @"',
                                 '" + EscapeSql(items.RFQITEMREFERCODE) + "','" + EscapeSql(items.UNIT) + "'," + (string.IsNullOrEmpty(items.ID) ? "NewID()" : "'" + EscapeSql(items.ID) + "'") + ",'" + EscapeSql(details.WorkPoint) + @"',
                                 '" + EscapeSql(items.Requirements) + "','" + EscapeSql(items.ManuFacturer) + "','" + EscapeSql(items.ManuFacturerInvCode) + @"'
                                )
                                END 
                                ELSE
                                BEGIN
                                	UPDATE dbo.ICSSORRFQ2NORMALITEM SET
                                    MEMO='" + EscapeSql(items.MEMO) + @"' ,
                                    Requirements='" + EscapeSql(items.Requirements) + @"' ,
                                    REQUESTQUANTITY=" + Convert.ToDecimal(items.REQUESTQUANTITY) + @", 
                                    HASCOSTDETAILS='" + EscapeSql(items.HASCOSTDETAILS) + @"' , 
                                    RFQITEMREFERCODE='" + EscapeSql(items.RFQITEMREFERCODE) + @"' , 
                                    LOGDATE=getdate() ,
                                    LOGTIME=getdate(), 
                                    LOGUSER='" + EscapeSql(UserName) + @"' ,
                                    ManuFacturer='" + EscapeSql(items.ManuFacturer) + @"',
                                    ManuFacturerInvCode='" + EscapeSql(items.ManuFacturerInvCode) + @"'
                                    WHERE ID='" + EscapeSql(items.ID) + @"' AND WorkPoint='" + EscapeSql(items.WorkPoint) + @"'
                                END
                              ";

                        // This statement carries its values inline, so it is run without a
                        // parameter array.
                        SqlCommandHelper.CmdExecuteNonQuery(sql, Cmd);

                    }


                    //如果存在手工极品定义，则将这些物料插入到物料表：
                    foreach (ICSSORRFQ2NORMALITEM items in lstitem)
                    {
                        // Only lines whose Source is 手工 are copied into ICSINVENTORY. No existence
                        // check precedes this insert, so every save runs it again for each such
                        // line.
                        if (items.Source == "手工")
                        {
                            sql = @"INSERT INTO dbo.ICSINVENTORY
                                ( 
                                    ID
                                  ,INVCODE
                                  ,INVNAME
                                  ,INVUOM
                                  ,INVSTD
								  ,INVTYPE
								  ,INVCLASS
								  ,INVEXPORTIMPORT
								  ,MUSER
								  ,MUSERName
								  ,MTIME
								  ,WorkPoint
                                )
                                 VALUES  ( 
                                    @ID
                                  ,@INVCODE
                                  ,@INVNAME
                                  ,@INVUOM
                                  ,@INVSTD
								  ,@INVTYPE
								  ,@INVCLASS
								  ,@INVEXPORTIMPORT
								  ,@MUSER
								  ,@MUSERName
								  ,Getdate()
								  ,@WorkPoint
                                    )
                               ";

                            // The line's ID becomes the inventory row ID. INVTYPE, INVCLASS and
                            // INVEXPORTIMPORT all receive the same fixed text.
                            SqlParameter[] par =
                            {
                                new SqlParameter("@ID", items.ID),
                                new SqlParameter("@INVCODE", items.ITEMCODE),
                                new SqlParameter("@INVNAME", items.ITEMNAME),
                                new SqlParameter("@INVUOM", items.UNIT),
                                new SqlParameter("@INVSTD", items.InvStd),
                                new SqlParameter("@INVTYPE", "生产类型"),
                                new SqlParameter("@INVCLASS", "生产类型"),
                                new SqlParameter("@INVEXPORTIMPORT", "生产类型"),
                                new SqlParameter("@WorkPoint", details.WorkPoint),
                                new SqlParameter("@MUSER", UserCode),
                                new SqlParameter("@MUSERName", UserName)
                            };


                            SqlCommandHelper.CmdExecuteNonQuery(sql, par, Cmd);
                        }
                    }


         

                    //插入供应商信息
                    foreach (ICSSORRFQ2VENDOR items in lstven)
                    {
                        // Vendor upsert keyed on the vendor line's ID and WorkPoint. Unlike the
                        // item lines, an empty ID is inserted as '' with no NewID() fallback. The
                        // header's ADDITION2 goes into every vendor row. The UPDATE branch changes
                        // only payment condition, show-price flag and log fields.
                        sql = @"IF NOT EXISTS(SELECT * FROM dbo.ICSSORRFQ2VENDOR WHERE ID='" + EscapeSql(items.ID) + @"' and WorkPoint='" + EscapeSql(items.WorkPoint) + @"')
                                BEGIN
                                INSERT INTO dbo.ICSSORRFQ2VENDOR
                                (COMPANYCODE,CREATEDATE,CREATETIME,CREATEUSER,CURRENCY,
                                ISCLOSED,ISSHOWPRICE,LOCATIONCODE,LOGDATE,LOGTIME,
                                LOGUSER,PAYMENTCONDITION,PRINCINGVENDORCODE,RFQCODE,TAXRATE
                                ,VENDORCODE,VENDORTYPE,ADDITION1,ID,workpoint,addition2)
                                 VALUES 
                                ('" + EscapeSql(details.WorkPoint) + @"',getdate(),getdate(),'" + EscapeSql(UserName) + @"','" + EscapeSql(items.CURRENCY) + @"',
                                '" + EscapeSql(items.ISCLOSED) + @"','" + EscapeSql(items.ISSHOWPRICE) + @"','" + EscapeSql(items.LOCATIONCODE) + @"',getdate(),getdate(),
                               '" + EscapeSql(UserName) + @"','" + EscapeSql(items.PAYMENTCONDITION) + @"','" + EscapeSql(items.PRINCINGVENDORCODE) + @"','" + EscapeSql(details.RFQCODE) + "','" + EscapeSql(Convert.ToString(items.TAXRATE)) + @"'
                                ,'" + EscapeSql(items.VENDORCODE) + "','" + EscapeSql(items.VENDORTYPE) + @"','" + EscapeSql(items.ADDITION1) + @"','" + EscapeSql(items.ID) + @"','" + EscapeSql(details.WorkPoint) + "','" + EscapeSql(details.ADDITION2) + @"')
                                END
                                ELSE
                                BEGIN
                                	UPDATE dbo.ICSSORRFQ2VENDOR SET
                                    PAYMENTCONDITION='" + EscapeSql(items.PAYMENTCONDITION) + @"' ,
                                    ISSHOWPRICE='" + EscapeSql(items.ISSHOWPRICE) + @"',
                                    LOGDATE=getdate() ,
                                    LOGTIME=getdate(), 
                                    LOGUSER='" + EscapeSql(UserName) + @"'
                                    WHERE ID='" + EscapeSql(items.ID) + @"' AND WorkPoint='" + EscapeSql(items.WorkPoint) + @"'
                                END
                                ";
                        SqlCommandHelper.CmdExecuteNonQuery(sql, Cmd);

                    }


                    // Commit happens only after the header and all three loops have succeeded.
                    Cmd.Transaction.Commit();


                }
                catch (Exception ex)
                {


                    // Rolls back every statement run so far. The rethrown exception is caught by
                    // the outer catch and wrapped once more, keeping only the message.
                    Cmd.Transaction.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs on both success and failure, so the connection is released either way.
                    if (Cn.State == ConnectionState.Open) { Cn.Close(); }
                    Cn.Dispose();
                }


            }
            catch (Exception ex)
            {

                throw new Exception(ex.Message);
            }
        }

        public void Upload(string filepath)
        {



        }



        #endregion



        /// <summary>
        /// Lists inventory items of one work point, one page at a time; jqgridparam is passed by
        /// reference so the repository can update the paging state. Empty code or name filters are
        /// skipped. For example, invcode "A1" adds " and invcode like '%A1%'". Because only quotes
        /// are escaped, % and _ in the input still act as LIKE wildcards.
        /// </summary>
        public DataTable Getinv(string invcode, ref AlviZo.Code.Pagination jqgridparam, string workpoint, string InvName)
        {
            List<DbParameter> par = new List<DbParameter>();
            DataTable dt = new DataTable();


            string strwhere = "";

            if (!string.IsNullOrEmpty(invcode))
            {
                strwhere += " and invcode like '%" + EscapeSql(invcode) + "%'";
            }
            if (!string.IsNullOrEmpty(InvName))
            {
                strwhere += " and invname like '%" + EscapeSql(InvName) + "%'";
            }


            string strsql = @"select invcode,invname,invstd,InvUnit invuom,ClassName invclass  from icsinventory where workpoint='" + EscapeSql(workpoint) + "'" + strwhere;
            dt = this.Repository().FindTablePageBySql(strsql.ToString(), par.ToArray(), ref jqgridparam);
            return dt;
        }

        /// <summary>
        /// 获取newid
        /// </summary>
        /// <returns></returns>
        public string GetNewid()
        {
            // Asks SQL Server for a NEWID() so staged rows get a GUID in the same form as stored
            // IDs. The value is read from the ID column of the first returned row, at the cost of
            // one database round trip per call.
            string sql = "select newid() AS ID";
            return ((System.Data.DataRowView)(base.Repository().FindTableBySql(sql, null).AsDataView()[0])).Row["ID"].ToString();

        }

        /// <summary>
        /// 将修改了的筛选出来暂存到datatable中
        /// </summary>
        /// <param name="json"></param>
        public void AddinvtoTemp(string json)
        {
            {

                // The JSON must contain an "id" key: a missing key yields a null JToken, and the
                // ToString call below throws.
                JObject jo = Json.ToJObject(json);
                // Columns are built only on the first call, while the table has none. Their
                // captions equal the column aliases in GetInvTable's query, so stored and staged
                // rows line up by column name when they are merged.
                if (Invmes.Columns.Count <= 0)
                {

                    Invmes.Columns.Add("公司代码", typeof(string));
                    Invmes.Columns.Add("成本分析模板", typeof(string));
                    Invmes.Columns.Add("创建日期", typeof(string));
                    Invmes.Columns.Add("创建时间", typeof(string));
                    Invmes.Columns.Add("创建用户", typeof(string));
                    Invmes.Columns.Add("成本明细", typeof(string));
                    Invmes.Columns.Add("是否含税", typeof(string));
                    Invmes.Columns.Add("物料分类代码", typeof(string));
                    Invmes.Columns.Add("物料代码", typeof(string));
                    Invmes.Columns.Add("物料名称", typeof(string));
                    Invmes.Columns.Add("物料类型", typeof(string));
                    Invmes.Columns.Add("物料规格", typeof(string));
                    Invmes.Columns.Add("更新日期", typeof(string));
                    Invmes.Columns.Add("更新时间", typeof(string));
                    Invmes.Columns.Add("更新用户", typeof(string));
                    Invmes.Columns.Add("备注", typeof(string));
                    Invmes.Columns.Add("定价物料编码", typeof(string));
                    Invmes.Columns.Add("参考价格", typeof(string));
                    Invmes.Columns.Add("币种", typeof(string));
                    Invmes.Columns.Add("预计需求量", typeof(string));
                    Invmes.Columns.Add("询价单编码", typeof(string));
                    Invmes.Columns.Add("文件路径", typeof(string));
                    Invmes.Columns.Add("有效期开始", typeof(string));
                    Invmes.Columns.Add("单位", typeof(string));
                    Invmes.Columns.Add("ID", typeof(string));
                    Invmes.Columns.Add("workpoint", typeof(string));
                    Invmes.Columns.Add("技术要求", typeof(string));
                }


                // A non-empty id sends the edit to UpdateInvRow. That method updates the stored
                // row when one exists and otherwise edits the staged row.
                if (!string.IsNullOrEmpty(jo["id"].ToString()))
                {
                    //不为空则表示是修改已有行
                    UpdateInvRow(jo["id"].ToString(), json);
                }
                else
                {
                    string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;

                    DataRow dr = Invmes.NewRow();
                    dr["公司代码"] = jo["companycode"];

                    dr["成本分析模板"] = jo["COSTANALYSISTEMPLATE"];
                    dr["创建日期"] = jo["CREATEDATE"];
                    dr["创建时间"] = jo["CreateTime"];
                    // The creator and updater of staged rows are set to UserCode, whereas AddRFQ
                    // writes UserName.
                    dr["创建用户"] = UserCode;
                    dr["成本明细"] = jo["HASCOSTDETAILS"];
                    dr["是否含税"] = jo["ISINCLUDETAX"];
                    dr["物料分类代码"] = jo["itemclass"];
                    dr["物料代码"] = jo["itemcode"];
                    dr["物料名称"] = jo["itemname"];
                    dr["物料类型"] = jo["invtype"];
                    dr["物料规格"] = jo["itemstd"];
                    dr["更新日期"] = jo["logdate"];
                    dr["更新时间"] = jo["logtime"];
                    dr["更新用户"] = UserCode;
                    dr["备注"] = jo["memo"];
                    dr["定价物料编码"] = jo["PRINCINGITEMCODE"];
                    dr["参考价格"] = jo["REFERPRICE"];
                    dr["币种"] = jo["currency"];
                    dr["预计需求量"] = jo["REQUESTQUANTITY"];
                    dr["询价单编码"] = jo["RFQCODE"];
                    // The 文件路径 column holds the RFQITEMREFERCODE value, matching the alias used in
                    // the read queries.
                    dr["文件路径"] = jo["RFQITEMREFERCODE"];
                    dr["有效期开始"] = jo["startdate"];
                    dr["单位"] = jo["unit"];

                    // The ID comes from GetNewid, not from the JSON, so later calls to GetInvRow,
                    // UpdateInvRow and DeleteInvTab find this staged row by that ID.
                    dr["ID"] = GetNewid();
                    dr["workpoint"] = jo["workpoint"];
                    dr["技术要求"] = jo["Requirements"];
                    Invmes.Rows.Add(dr);
                }


            }
        }


        /// <summary>
        /// 删除指定ID的物料
        /// </summary>
        public string DeleteInvTab(string keyValue)
        {
            string result = string.Empty;
            try
            {
                // keyValue holds IDs joined by "','", for example a','b. Each piece is escaped and
                // rejoined, then wrapped as IN ('a','b'). A null keyValue becomes IN (''). Success
                // returns an empty string; a failure returns the message followed by 删除失败！
                string ids = string.Join("','", (keyValue ?? string.Empty).Split(new[] { "','" }, StringSplitOptions.None).Select(EscapeSql));
                string sqlstr = "delete  from  lantaviaSORRFQ2NORMALITEM where id in ('" + ids + "')";
                int num = DbHelper.ExecuteNonQuery(CommandType.Text, sqlstr);
                // The staged table is searched only once it has an ID column, that is, after
                // AddinvtoTemp has built its columns. Each ID is matched with a DataTable filter
                // expression that escapes quotes the same way as the SQL.
                if (Invmes.Columns.Contains("ID"))
                {
                    foreach (string id in (keyValue ?? string.Empty).Split(new[] { "','" }, StringSplitOptions.None))
                    {
                        // Select returns an array copy, so removing rows inside this loop does not
                        // disturb the enumeration.
                        foreach (DataRow tempRow in Invmes.Select("ID='" + EscapeSql(id) + "'"))
                        {
                            Invmes.Rows.Remove(tempRow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                result = ex.Message + "  删除失败！";
            }
            return result;
        }


        /// <summary>
        /// Tab切换清空保存的表格
        /// </summary>
        public void ClearTempTab()
        {
            // Only rows are cleared and the columns stay, so AddinvtoTemp does not rebuild its
            // schema after this call.
            Invmes.Rows.Clear();
            Supplier.Rows.Clear();
        }


        /// <summary>
        /// 获取物料表格记录
        /// </summary>
        /// <returns></returns>
        public DataTable GetInvTable(string rfqno)
        {

            // Aliases match the staged column captions. ITEMTYPE 'Real' maps to 正式物料 and any other
            // value maps to 临时物料. The spec comes from a left join on ICSINVENTORY by item code and
            // work point, so it is null when no inventory row matches. RFQITEMREFERCODE is exposed
            // twice, as 文件路径 and as HiddenFile.
            string sqlString = @"select companycode as 公司代码,COSTANALYSISTEMPLATE as 成本分析模板 ,CREATEDATE as 创建日期,
                            CreateTime as 创建时间,CREATEUSER as 创建用户,HASCOSTDETAILS as 成本明细,ISINCLUDETAX as 是否含税,
                            ITEMCLASSID as 物料分类代码,b.itemcode as 物料代码,b.itemname as 物料名称,
                            CASE b.ITEMTYPE WHEN 'Real' then '正式物料' else '临时物料' end as 物料类型,a.invstd as 物料规格,
                            logdate as 更新日期,logtime as 更新时间,LOGUSER as 更新用户,memo as 备注,PRINCINGITEMCODE as 定价物料编码,
                            REFERPRICE as 参考价格,CURRENCY as 币种,REQUESTQUANTITY as 预计需求量,RFQCODE as 询价单编码,
                            RFQITEMREFERCODE as 文件路径,startdate as 有效期开始,Requirements as 技术要求,RFQITEMREFERCODE as HiddenFile,
                            unit as 单位,B.ID,b.workpoint,ManuFacturer AS 制造商,ManuFacturerInvCode AS 制造商编码 from lantaviaSORRFQ2NORMALITEM b
                            left  join ICSINVENTORY a on a.invcode=b.itemcode and a.workpoint=b.workpoint
                           where RFQCODE='" + EscapeSql(rfqno) + @"'
                            ";


            //数据库中数据
            DataTable dt = this.Repository().FindDataSetBySql(sqlString.ToString()).Tables[0];

            //将全部修改为string类型
            DataTable dtproject = dt.Clone();
            // A column's DataType can only be changed while its table holds no data, so the types
            // are switched on the empty clone before any row is copied in.
            foreach (DataColumn dcol in dtproject.Columns)
            {
                dcol.DataType = typeof(System.String);
            }


            // Each value is copied as text. DBNull gives the empty string, and dates and numbers
            // are formatted with the current culture.
            foreach (DataRow dr in dt.Rows)
            {
                var drproject = dtproject.NewRow();
                foreach (DataColumn dcol in dtproject.Columns)
                {
                    drproject[dcol.ColumnName] = dr[dcol.ColumnName].ToString();
                }
                dtproject.Rows.Add(drproject);
            }






            // Every staged row is merged, whatever its 询价单编码, because the staged table is not
            // filtered by rfqno. Staged rows carry no HiddenFile, 制造商 or 制造商编码 values, so those
            // cells stay null for them.
            if (Invmes.Rows.Count > 0)
            {
                //合并 
                dtproject.Merge(Invmes, false, MissingSchemaAction.Add);

            }



            return dtproject;  //返回合并后的dt   
        }

        /// <summary>
        /// 根据id获得指定物料信息
        /// </summary>
        /// <returns></returns>
        public DataRow GetInvRow(string id)
        {
            // Looks in the database first and falls back to the staged table. A stored row keeps
            // its database column types, unlike the all-text table from GetInvTable. Single throws
            // when no staged row has the ID or when more than one does.
            string sqlString = @"select companycode as 公司代码,COSTANALYSISTEMPLATE as 成本分析模板 ,CREATEDATE as 创建日期,CreateTime as 创建时间,CREATEUSER as 创建用户,HASCOSTDETAILS as 成本明细,ISINCLUDETAX as 是否含税,ITEMCLASSID as 物料分类代码,
                b.itemcode as 物料代码,b.itemname as 物料名称,CASE b.ITEMTYPE WHEN 'Real' then '正式物料' else '临时物料' end as 物料类型,a.invstd as 物料规格,logdate as 更新日期,logtime as 更新时间,LOGUSER as 更新用户,memo as 备注,PRINCINGITEMCODE as 定价物料编码,REFERPRICE as 参考价格,CURRENCY as 币种,REQUESTQUANTITY as 预计需求量,RFQCODE as 询价单编码,RFQITEMREFERCODE as 文件路径,startdate as 有效期开始,Requirements as 技术要求,
               unit as 单位,B.ID,b.workpoint from lantaviaSORRFQ2NORMALITEM b
                left  join ICSINVENTORY a on a.invcode=b.itemcode and a.workpoint=b.workpoint
               where B.id='" + EscapeSql(id) + @"'";

            DataTable dt = this.Repository().FindDataSetBySql(sqlString.ToString()).Tables[0];

            if (dt.Rows.Count > 0)
            {
                //说明是查询数据库得到的数据
                return dt.Rows[0];
            }
            else
            {
                return Invmes.Select("ID='" + EscapeSql(id) + "'").Single();
            }

        }


        /// <summary>
        /// 根据id更新指定物料信息
        /// </summary>
        /// <returns></returns>
        public void UpdateInvRow(string id, string json)
        {

            // Most JSON keys are read with a plain ToString, so each must be present. Only memo
            // and unit use ?., and a missing value for either becomes ''. REQUESTQUANTITY and
            // REFERPRICE are sent as quoted text, so SQL Server converts them. itemclass and
            // itemstd reach only the staged row, not the database.
            JObject jo = Json.ToJObject(json);

            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;


            string strsql = @"update lantaviaSORRFQ2NORMALITEM set COSTANALYSISTEMPLATE='" + EscapeSql(jo["COSTANALYSISTEMPLATE"].ToString()) + @"',
                HASCOSTDETAILS='" + EscapeSql(jo["HASCOSTDETAILS"].ToString()) + @"',ISINCLUDETAX='" + EscapeSql(jo["ISINCLUDETAX"].ToString()) + @"',itemcode='" + EscapeSql(jo["itemcode"].ToString()) + @"',
         itemname='" + EscapeSql(jo["itemname"].ToString()) + @"',ITEMTYPE='" + EscapeSql(jo["invtype"].ToString()) + @"',logdate='" + EscapeSql(jo["logdate"].ToString()) + @"',logtime='" + EscapeSql(jo["logtime"].ToString()) + @"',
         LOGUSER='" + EscapeSql(UserCode.ToString()) + @"',memo='" + EscapeSql(jo["memo"]?.ToString()) + @"',PRINCINGITEMCODE='" + EscapeSql(jo["PRINCINGITEMCODE"].ToString()) + @"',REQUESTQUANTITY='" + EscapeSql(jo["REQUESTQUANTITY"].ToString()) + @"',
         RFQCODE='" + EscapeSql(jo["RFQCODE"].ToString()) + @"',RFQITEMREFERCODE='" + EscapeSql(jo["RFQITEMREFERCODE"].ToString()) + @"',STARTDATE='" + EscapeSql(jo["startdate"].ToString()) + @"',unit='" + EscapeSql(jo["unit"]?.ToString()) + @"',CURRENCY='" + EscapeSql(jo["currency"].ToString()) + @"',REFERPRICE='" + EscapeSql(jo["REFERPRICE"].ToString()) + @"' 
         WHERE ID='" + EscapeSql(id) + @"'
      ";

            // Zero affected rows means the ID is not stored yet, so the edit is applied to the
            // staged row instead. Single throws if the ID is not staged either.
            int num = DbHelper.ExecuteNonQuery(CommandType.Text, strsql);
            if (num <= 0)
            {

                DataRow dr = Invmes.Select("ID ='" + EscapeSql(id) + @"'").Single();

                dr["成本分析模板"] = jo["COSTANALYSISTEMPLATE"];
                dr["成本明细"] = jo["HASCOSTDETAILS"];
                dr["是否含税"] = jo["ISINCLUDETAX"];
                dr["物料分类代码"] = jo["itemclass"];
                dr["物料代码"] = jo["itemcode"];
                dr["物料名称"] = jo["itemname"];
                dr["物料类型"] = jo["invtype"];
                dr["物料规格"] = jo["itemstd"];
                dr["更新日期"] = jo["logdate"];
                dr["更新时间"] = jo["logtime"];
                dr["更新用户"] = UserCode;
                dr["备注"] = jo["memo"];
                dr["定价物料编码"] = jo["PRINCINGITEMCODE"];
                dr["参考价格"] = jo["REFERPRICE"];
                dr["币种"] = jo["currency"];
                dr["预计需求量"] = jo["REQUESTQUANTITY"];
                dr["询价单编码"] = jo["RFQCODE"];
                dr["文件路径"] = jo["RFQITEMREFERCODE"];
                dr["有效期开始"] = jo["startdate"];
                dr["单位"] = jo["unit"];


            }






        }


        /// <summary>
        /// 获取供应商
        /// </summary>
        /// <returns></returns>
        public DataTable GetSup(string queryJson,ref Code.Pagination jqgridparam)
        {
            

            // queryJson must contain the keys supcode, suppliername and WorkPoint, or the ToString
            // calls below throw. A blank value skips its filter.
            string strwhere = "";
            JObject search = Json.ToJObject(queryJson);



            List<DbParameter> parameter = new List<DbParameter>();
            string sql = @"SELECT DISTINCT a.VenCode cvencode,a.VenName cvenname, VenExch_name as currency,a.VenPerson cvenperson, a.VenHand cvenhand,a.VenAddress cvenaddress,
                           VenDisRate iVenTaxRate, VCName cVenType from LANTAVIAVendor a
			               LEFT JOIN  dbo.Sys_SRM_User b ON a.VenCode=b.F_VenCode AND a.WorkPoint=b.F_Location
			               where 1=1  ";




            if (!string.IsNullOrWhiteSpace(search["supcode"].ToString()))
            {
                sql += " and a.vencode  like '%" + EscapeSql(search["supcode"].ToString()) + "%'";
            }
            if (!string.IsNullOrWhiteSpace(search["suppliername"].ToString()))
            {
                sql += " and a.venname  like '%" + EscapeSql(search["suppliername"].ToString()) + "%'";
            }

            if (!string.IsNullOrWhiteSpace(search["WorkPoint"].ToString()))
            {
                sql += " and a.WorkPoint ='" + EscapeSql(search["WorkPoint"].ToString()) + "'";
            }
            // For every user code other than admin, the SQL accumulated so far is rewritten by
            // SqlHelper.OrganizeByVendor_F_ParentId before the second branch is appended.
            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                sql = SqlHelper.OrganizeByVendor_F_ParentId(sql, OperatorProvider.Provider.GetCurrent().UserCode);
            }


            // The second branch lists users of one fixed role ID, with empty strings for the
            // vendor-only columns so that both column lists match for UNION ALL. The WorkPoint
            // filter is not applied here. DISTINCT works only within each branch, so a code found
            // in both branches appears twice.
            sql += @"  union all

                           select distinct a.F_VenCode cvencode, a.F_NickName cvenname, '' as currency,'' cvenperson, '' cvenhand,'' cvenaddress,
                           '' iVenTaxRate, '' cVenType from Sys_SRM_User a

                           inner join  dbo.Sys_SRM_Role b on a.F_RoleId = b.F_Id  and a.F_RoleId = 'eefea641-5e0a-4633-9d0e-c864176aaf10'  where 1=1  ";


            if (!string.IsNullOrWhiteSpace(search["supcode"].ToString()))
            {
                sql += " and a.F_VenCode  like '%" + EscapeSql(search["supcode"].ToString()) + "%'";
            }
            if (!string.IsNullOrWhiteSpace(search["suppliername"].ToString()))
            {
                sql += " and a.F_NickName  like '%" + EscapeSql(search["suppliername"].ToString()) + "%'";
            }
            if (OperatorProvider.Provider.GetCurrent().UserCode != "admin")
            {
                // This second rewrite receives the whole union text, including the first branch
                // that was already rewritten above.
                sql = SqlHelper.OrganizeByVendor_F_ParentId(sql, OperatorProvider.Provider.GetCurrent().UserCode);
            }

            // The parameter list is empty because every filter value is inlined in the SQL text;
            // paging state is passed by reference to the repository.
            return Repository().FindTablePageBySql(sql.ToString(), parameter.ToArray(),ref jqgridparam);
        }


    }
}
