/*
 * Supports a disassembly-document screen at the operator's work point. Type-1 document lines are
 * paged with two flags: whether stock lots were chosen for them, from log rows with BusinessCode
 * '37' that CreateLogByKit writes, and whether lots were generated, from lot-detail rows that
 * CreateInventoryLot writes and DeleteInventoryLot removes. The read queries supply the type-2
 * lines and the candidate stock lots the user picks from. The two create methods build one
 * multi-statement SQL batch with parameters numbered per item and run it through
 * SqlHelper.CmdExecuteNonQueryLi. An empty returned string means success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data;

using AlviZo.Domain._03_Entity.SRM;

using AlviZo.Repository;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlviZo.Application.WMS
{
    public class LANTAVIADisassemblyDocApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// A non-empty queryJson must carry a DABDOCCode property, whose value is matched as a
        /// substring of the document code. Pagination is passed by ref so the paging helper can
        /// update it.
        /// </summary>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {

            DataTable dt = new DataTable();

            var queryParam = queryJson.ToJObject();




            List<DbParameter> parameter = new List<DbParameter>();
            // isInput becomes '已选' when a '37' log row matches the line's code, sequence and work
            // point. isCreate becomes '已生成' when any lot-detail row carries the document code,
            // whichever line it belongs to. Both subqueries are grouped so a line is not repeated
            // when several log or detail rows match, and e.* appends every extension column.
            string Strsql = @"
						select a.DABDOCType,
                        a.ExtensionID as ExtensionID,
                         a.DABDOCCode as Code,
                         a.Sequence as Seq,
                         a.Quantity as Qty,
                         a.InvCode,
                         a.WHCode,
                         b.InvName,
			             CASE WHEN c.TransSequence IS NOT NULL THEN '已选' ELSE '未选' END AS isInput,
						  CASE WHEN f.TransCode IS NOT NULL THEN '已生成' ELSE '未生成' END AS isCreate,e.*
                     from LANTAVIADisassemblyDoc a 
                     left join LANTAVIAInventory  b on a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
                     left join (select TransCode,TransSequence,WorkPoint FROM LANTAVIAWareHouseLotInfoLog WHERE  BusinessCode='37' group by  TransCode,TransSequence,WorkPoint)c 
                     ON a.DABDOCCode=c.TransCode AND a.Sequence=c.TransSequence AND a.WorkPoint=c.WorkPoint
					 left join (select TransCode,WorkPoint FROM LANTAVIAInventoryLotDetail  group by  TransCode,WorkPoint)f 
                     ON a.DABDOCCode=f.TransCode AND a.WorkPoint=f.WorkPoint
                     LEFT JOIN LANTAVIAWarehouse d ON a.WHCode=d.WarehouseCode AND a.WorkPoint=d.WorkPoint
                     left join LANTAVIAExtension e on a.ExtensionID=e.ID and a.WorkPoint=e.WorkPoint
                     where a.DABDOCType='1'";
            Strsql = string.Format(Strsql, DbHelper.GetErpIp(), DbHelper.GetErpName());

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["DABDOCCode"].ToString()))
                {
                    Strsql += " and a.DABDOCCode like @DABDOCCode ";
                    parameter.Add(new SqlParameter("@DABDOCCode", "%" + queryParam["DABDOCCode"].ToString() + "%"));

                }

            }

            // Operators whose role code is "admin" see every work point; all others see only their
            // own.
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode!= "admin")
            {
                Strsql += " and  a.WorkPoint=@WorkPoint";
                parameter.Add(new SqlParameter("@WorkPoint", OperatorProvider.Provider.GetCurrent().Location ?? string.Empty));

            }


            dt = this.Repository().FindTablePageBySql(Strsql.ToString(), parameter.ToArray(), ref jqgridparam);

            return dt;

        }

        /// <summary>
        /// 显示子表信息
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson(string Code)
        {
            DataTable dt = new DataTable();

          

           
            string sql2 = string.Empty;
            List<DbParameter> parameter = new List<DbParameter>();

            // Returns the type-2 lines of one document in sequence order. The lot-detail subquery
            // is also grouped by lot number, so a line with several lots appears once per lot, and
            // a line without lots appears once with a null LotNo.
            sql2 = @"select 
				    a.Sequence,
				    a.DABDOCType,
				    a.DABDOCCode as Code,
				    a.Quantity as Qty,
				    a.InvCode,
				    a.WHCode,
				    e.BatchCode,
				    b.InvName,
				    f.LotNo
			    from LANTAVIADisassemblyDoc a 
		        left join LANTAVIAInventory  b on a.InvCode=b.InvCode and a.WorkPoint=b.WorkPoint
			    left join (select TransCode,TransSequence,WorkPoint,LotNo FROM LANTAVIAInventoryLotDetail  group by  TransCode,TransSequence,WorkPoint,LotNo)f 
			    ON a.DABDOCCode=f.TransCode AND a.Sequence=f.TransSequence AND a.WorkPoint=f.WorkPoint
			    LEFT JOIN LANTAVIAWarehouse d ON a.WHCode=d.WarehouseCode AND a.WorkPoint=d.WorkPoint
			    left join LANTAVIAExtension e on a.ExtensionID=e.ID and a.WorkPoint=e.WorkPoint
			    where a.DABDOCType='2' and a.DABDOCCode=@Code
			    order by a.Sequence";

            parameter.Add(new SqlParameter("@Code", Code ?? string.Empty));


            dt = this.Repository().FindTableBySql(sql2.ToString(), parameter.ToArray());

            return dt;


        }


        /// <summary>
        /// 根据套料品获取库存条码数据
        /// </summary>
        /// <param name="InvCode">料品编码</param>
        /// <param name="WHCode">仓库编码</param>
        /// <param name="ExtensionID">自由项ID</param>
        /// <param name="jqgridparam">分页</param>     
        /// <returns></returns>
        public DataTable GetLotNoByKit(string InvCode, string WHCode, string ExtensionID, ref Pagination jqgridparam)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            List<DbParameter> parameter = new List<DbParameter>();
            DataTable dt = new DataTable();
            string Strsql = string.Empty;

            // Lists warehouse-lot rows of one item in one warehouse at the operator's work point
            // whose lot carries the given extension ID. Because the where clause tests
            // b.ExtensionID, stock rows without a matching lot record drop out despite the left
            // join. Quantity comes from the warehouse-lot row.
            Strsql = @"select a.LotNo,a.InvCode,a.WarehouseCode,a.LocationCode,c.BatchCode,a.Quantity from dbo.LANTAVIAWareHouseLotInfo a
								  left join dbo.LANTAVIAInventoryLot b on a.LotNo=b.LotNo and a.WorkPoint=b.WorkPoint
								  left join LANTAVIAExtension c on b.ExtensionID=c.ID and b.WorkPoint=c.WorkPoint
								  where a.InvCode=@InvCode and a.WarehouseCode=@WHCode and b.ExtensionID=@ExtensionID and a.WorkPoint=@WorkPoint";
            parameter.Add(new SqlParameter("@InvCode", InvCode ?? string.Empty));
            parameter.Add(new SqlParameter("@WHCode", WHCode ?? string.Empty));
            parameter.Add(new SqlParameter("@ExtensionID", ExtensionID ?? string.Empty));
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? string.Empty));

            dt = this.Repository().FindTablePageBySql(Strsql.ToString(), parameter.ToArray(), ref jqgridparam);

            return dt;
        }

        /// <summary>
        /// 套料品出库
        /// </summary>
        /// <param name="Code"></param>
        /// <param name="Parameter"></param>
        /// <returns></returns>
        public string CreateLogByKit(string Code,string Parameter)
        {
            string ModifyUser = OperatorProvider.Provider.GetCurrent().UserCode;
            string ModifyUserName = OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            string result = "";
            string sql = string.Empty;

            // Parameter must be a JSON array of objects, each with LotNo, InvCode, WHCode and
            // LocationCode. Each object must also have a Quantity property, since every one of
            // these is read with ToString.
            JArray ModelArray = (JArray)JsonConvert.DeserializeObject(Parameter);

 
            // One GUID is shared as Identification by all log rows of this call, while the
            // TransSequence column itself gets the literal '1'.
            string TransSequence= System.Guid.NewGuid().ToString();

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@TransSequence", TransSequence));
            parameters.Add(new SqlParameter("@Code", Code ?? string.Empty));
            parameters.Add(new SqlParameter("@MUSER", ModifyUser ?? string.Empty));
            parameters.Add(new SqlParameter("@MUSERName", ModifyUserName ?? string.Empty));
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? string.Empty));
            int index = 0;

            foreach (JToken item in ModelArray)
            {
                JObject ModelObject = (JObject)item;

                // For each chosen lot, LockQuantity is set to the given quantity, replacing any
                // earlier value rather than adding to it. A log row records the lot with its
                // warehouse and location as source, no destination, Lock 1, TransType '11' and
                // BusinessCode '37'.
                sql += @"update LANTAVIAWareHouseLotInfo set LockQuantity=@Quantity{0} where LotNo=@LotNo{0} and WorkPoint=@WorkPoint ";

                sql += @"INSERT INTO LANTAVIAWareHouseLotInfoLog(ID,Identification,TransCode,TransSequence,LotNo,InvCode,FromWarehouseCode,FromLocationCode,
																		            ToWarehouseCode,ToLocationCode,Quantity,Memo,Lock,TransType,BusinessCode,ERPUpload,
																		            ERPID,ERPDetailID,ERPCode,ERPSequence,MUSER,MUSERName,MTIME,WorkPoint,EATTRIBUTE1)
						Values(NEWID(),@TransSequence,@Code,'1',@LotNo{0},@InvCode{0},@WHCode{0},@LocationCode{0},'','',@Quantity{0},'',1,'11','37',0,'','','','',@MUSER,@MUSERName,getdate(),@WorkPoint,'') ";
                // string.Format runs over the whole accumulated batch, but the earlier statements
                // already had {0} replaced with their own index. Only the statements just appended
                // take the current index, so item 0 uses @LotNo0, item 1 uses @LotNo1, and so on,
                // matching the parameters added below.
                sql = string.Format(sql, index);
                parameters.Add(new SqlParameter("@LotNo" + index, ModelObject["LotNo"].ToString()));
                parameters.Add(new SqlParameter("@InvCode" + index, ModelObject["InvCode"].ToString()));
                parameters.Add(new SqlParameter("@WHCode" + index, ModelObject["WHCode"].ToString()));
                parameters.Add(new SqlParameter("@LocationCode" + index, ModelObject["LocationCode"].ToString()));
                parameters.Add(new SqlParameter("@Quantity" + index, ModelObject["Quantity"].ToString()));
                index++;
            }

            try
            {


             

                // The whole batch is one call. Any affected row counts as success, and a zero
                // count gives "绑定失败".
                if (SqlHelper.CmdExecuteNonQueryLi(sql.ToString(), parameters.ToArray()) > 0)
                {
                }
                else
                {
                    result = "绑定失败";                   
                }


            }
            catch (Exception ex)
            {
                // Errors are rethrown as a new exception carrying only the original message.
                throw new Exception(ex.Message);
            }


            return result;

        }

        /// <summary>
        /// 套料品生成条码
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public string CreateInventoryLot(string Code)
        {
            string ModifyUser = OperatorProvider.Provider.GetCurrent().UserCode;
            string ModifyUserName = OperatorProvider.Provider.GetCurrent().UserName;
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;


            string result = "";
            string sql = string.Empty;
            string Strsql = string.Empty;
            string Strsql1 = string.Empty;
           

            //获取当前单据表头和行信息
            Strsql = "select DABDOCCode,Sequence,InvCode,Quantity,Amount,ExtensionID from LANTAVIADisassemblyDoc where  DABDOCType='2' and DABDOCCode=@Code";
            // Each type-2 line of the document becomes exactly one lot.
            DataTable dt = this.Repository().FindTableBySql(Strsql.ToString(), new DbParameter[] { new SqlParameter("@Code", Code ?? string.Empty) });


            //获取已有的条码
            Strsql1 = @"SELECT A.LotNO AS LOTNO FROM LANTAVIAInventoryLot A WHERE A.LotNO LIKE @Code + '%'";
            // Reads all existing lots whose number starts with the document code, without a
            // work-point filter, once before the loop.
            DataTable dtmax = this.Repository().FindTableBySql(Strsql1.ToString(), new DbParameter[] { new SqlParameter("@Code", Code ?? string.Empty) });

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@MUSER", ModifyUser ?? string.Empty));
            parameters.Add(new SqlParameter("@MUSERName", ModifyUserName ?? string.Empty));
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? string.Empty));
            int index = 0;

            foreach (DataRow item in dt.Rows)
            {

                string lotno="";
                string DABDOCCode=item["DABDOCCode"].ToString();
                string Sequence = item["Sequence"].ToString();


                //获取最大数
                DataRow[] dr = dtmax.Select(string.Empty, "LOTNO DESC");
                if (dr.Length == 0)
                {

                    lotno = DABDOCCode + Sequence + "00001";

                }
                else
                {
                    string Lotno = dr[0]["LOTNO"].ToString();

                    lotno = DABDOCCode + Sequence + (Convert.ToInt64(Lotno.Substring(Lotno.Length - 5)) + 1).ToString().PadLeft(5, '0');

                   
                }


                // Each lot takes the line's item, quantity, amount and extension, with Type '100',
                // today as product date and 2999-12-31 as expiration. The detail row links the lot
                // to the document code and line sequence, which is what isCreate in GetGridJson
                // and LotNo in GetSubGridJson read.
                sql += @"INSERT INTO LANTAVIAInventoryLot(ID,LotNo,InvCode,ProductDate,ExpirationDate,Quantity,Amount,ExtensionID,Type,
						PrintTimes,LastPrintUser,LastPrintTime,MUSER,MUSERName,MTIME,WorkPoint)
						Values(NEWID(),@LotNo{0},@InvCode{0},getdate(),'2999-12-31',@Quantity{0},@Amount{0},@ExtensionID{0},'100','','','',@MUSER,@MUSERName,getdate(),@WorkPoint) ";
                sql += @"INSERT INTO LANTAVIAInventoryLotDetail( LotNo,TransCode,TransSequence,MUSER,MUSERName,MTIME,WorkPoint)
						Values(@LotNo{0},@TransCode{0},@TransSequence{0},@MUSER,@MUSERName,getdate(),@WorkPoint) ";


                // Same placeholder numbering as in CreateLogByKit: only the two statements just
                // appended receive the current index.
                sql = string.Format(sql, index);
                parameters.Add(new SqlParameter("@LotNo" + index, lotno));
                parameters.Add(new SqlParameter("@InvCode" + index, item["InvCode"].ToString()));
                parameters.Add(new SqlParameter("@Quantity" + index, item["Quantity"].ToString()));
                parameters.Add(new SqlParameter("@Amount" + index, item["Amount"].ToString()));
                parameters.Add(new SqlParameter("@ExtensionID" + index, item["ExtensionID"].ToString()));
                parameters.Add(new SqlParameter("@TransCode" + index, item["DABDOCCode"].ToString()));
                parameters.Add(new SqlParameter("@TransSequence" + index, item["Sequence"].ToString()));
                index++;
            }


          
            try
            {


                // Any affected row counts as success; a zero count returns "生成失败".
                if (SqlHelper.CmdExecuteNonQueryLi(sql.ToString(), parameters.ToArray()) > 0)
                {
                }
                else
                {
                    result = "生成失败";                
                }


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }


            return result;

        }

        /// <summary>
        /// 撤销套料品条码
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public string DeleteInventoryLot(string Code)
        {
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;

            string result = string.Empty;
            string sql = string.Empty;

            // If any lot of this document at this work point already has a warehouse-lot row, it
            // counts as stocked and nothing is deleted.
            string Strsql = @"select * from dbo.LANTAVIAInventoryLot a 
								 inner join dbo.LANTAVIAInventoryLotDetail b on a.LotNo=b.LotNo and a.WorkPoint=b.WorkPoint
								 inner join dbo.LANTAVIAWareHouseLotInfo c on a.LotNo=c.LotNo and a.WorkPoint=c.WorkPoint
								 where b.TransCode=@Code and a.WorkPoint=@WorkPoint";

            System.Data.DataTable dt = SqlHelper.GetDataTableBySql(Strsql, new SqlParameter[] { new SqlParameter("@Code", Code ?? string.Empty), new SqlParameter("@WorkPoint", WorkPoint ?? string.Empty) });

            if (dt != null && dt.Rows.Count > 0)
            {
                result = "该单据下的条码已入库,无法删除！";
            }


            if (string.IsNullOrEmpty(result))
            {

                // Lots are deleted first because they are found through their detail rows;
                // removing the details first would leave this join nothing to match.
                sql = @"delete a from  LANTAVIAInventoryLot a inner join LANTAVIAInventoryLotDetail b on a.LotNo=b.LotNo and a.WorkPoint=b.WorkPoint where b.TransCode=@Code and a.WorkPoint=@WorkPoint ";
                sql += "delete from LANTAVIAInventoryLotDetail where TransCode=@Code and WorkPoint=@WorkPoint";
                // The affected count is not checked, so an empty result is returned whether or not
                // any row was deleted.
                SqlHelper.CmdExecuteNonQueryLi(sql.ToString(), new SqlParameter[] { new SqlParameter("@Code", Code ?? string.Empty), new SqlParameter("@WorkPoint", WorkPoint ?? string.Empty) });


            }

            return result;

        }

    }
}
