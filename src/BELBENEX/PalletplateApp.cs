/*
 * Lists, creates, edits and deletes pallet records in LANTAVIAContainer. In this table a pallet is
 * a row with ContainerType 'ContainerType04', and a carton is a row with ContainerType
 * 'ContainerType01' whose ContainerID holds its pallet's ID, or an empty string when it is on no
 * pallet. The grid methods build SQL text and a list of SqlParameter objects, then hand both to
 * the repository's paged query with the caller's Pagination. The save and update methods turn a
 * JSON array into one batch of INSERT and UPDATE statements run as a single command, and return an
 * empty string on success or a message otherwise. The delete methods expand comma-separated keys
 * into numbered parameters through BuildInParameters.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using AlviZo.Code;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Data.SqlClient;
using AlviZo.Application.SystemManage;
using Newtonsoft.Json;

namespace AlviZo.Application.BELBENEX
{
    /// <summary>
    /// Inherits Repository(), through which every grid method here runs its raw SQL as a paged
    /// query with FindTablePageBySql.
    /// </summary>
    public class PalletplateApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// 获取主窗体数据集合
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetGridJson(string queryJson, ref Pagination jqgridparam)
        {
            DataTable dt = new DataTable();
            // The keys Type, CartonNo, VenCode, VenName, TimeFrom and TimeTo are each read with
            // ToString(), so all of them must be present in the JSON. A missing key yields null,
            // and the call on it throws.
            var queryParam = queryJson.ToJObject();

            List<DbParameter> parameter = new List<DbParameter>();
            //查询条件
            StringBuilder strSql = new StringBuilder(@"SELECT a.ID,a.ContainerCode,a.MUSERName, CONVERT(NVARCHAR(50),a.MTIME,23) as MTIME,b.VenName,w.WorkPointName,w.WorkPointCode,a.EATTRIBUTE8
                            FROM dbo.LANTAVIAContainer a 
                            LEFT JOIN Sys_WorkPoint w on a.WorkPoint=w.WorkPointCode
                            LEFT JOIN dbo.LANTAVIAVendor b ON a.EATTRIBUTE8=b.VenCode  AND a.WorkPoint=b.WorkPoint
                            WHERE 1=1 and a.EATTRIBUTE3='SRM' and a.ContainerType='ContainerType04' ");
            // A Type of "1" or "2" limits rows to that EATTRIBUTE1 value. Any other Type leaves
            // EATTRIBUTE1 unfiltered.
            if (queryParam["Type"].ToString() == "2")
            {
                strSql.Append(@"and a.EATTRIBUTE1='2' ");
            }            
            else if (queryParam["Type"].ToString() == "1")
            {
                strSql.Append(@"and a.EATTRIBUTE1='1' ");
            }
            else
            {
                strSql.Append(@"");
            }

            if (!string.IsNullOrWhiteSpace(queryJson))
            {
                if (!string.IsNullOrWhiteSpace(queryParam["CartonNo"].ToString()))
                {
                    strSql.Append(" and ContainerCode like @CartonNo ");
                    // The value is wrapped in % signs for a contains match, so "A12" becomes
                    // "%A12%" and matches any ContainerCode with A12 anywhere in it.
                    parameter.Add(new SqlParameter("@CartonNo", "%" + queryParam["CartonNo"].ToString() + "%"));
                }

                if (!string.IsNullOrWhiteSpace(queryParam["VenCode"].ToString()))
                {
                    strSql.Append(" and a.EATTRIBUTE8 like @VenCode ");
                    parameter.Add(new SqlParameter("@VenCode", "%" + queryParam["VenCode"].ToString() + "%"));
                }
                if (!string.IsNullOrWhiteSpace(queryParam["VenName"].ToString()))
                {
                    strSql.Append(" and b.VenName like @VenName ");
                    parameter.Add(new SqlParameter("@VenName", "%" + queryParam["VenName"].ToString() + "%"));
                }
                //建立单据日期开始
                if (!string.IsNullOrWhiteSpace(queryParam["TimeFrom"].ToString()))
                {
                    // Both sides are compared as text because MTIME is converted to yyyy-mm-dd.
                    // Inputs must therefore use that same zero-padded form. The time of day is
                    // dropped, so a TimeTo bound includes its whole day.
                    strSql.Append(" and CONVERT(NVARCHAR(50),a.MTIME,23) >= @TimeFrom ");
                    parameter.Add(new SqlParameter("@TimeFrom", queryParam["TimeFrom"].ToString()));
                }
                //建立单据日期开束
                if (!string.IsNullOrWhiteSpace(queryParam["TimeTo"].ToString()))
                {
                    strSql.Append(" and CONVERT(NVARCHAR(50),a.MTIME,23) <= @TimeTo ");
                    parameter.Add(new SqlParameter("@TimeTo", queryParam["TimeTo"].ToString()));
                }
            }
            //非admin只能看自己相应组织的
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql.Append(" and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")");
            }
            //供应商只能看到自己的
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode == "Vendor")
            {
                strSql.Append(" and a.EATTRIBUTE8=@UserCode");
                parameter.Add(new SqlParameter("@UserCode", OperatorProvider.Provider.GetCurrent().UserCode ?? ""));
            }
            // jqgridparam is passed by ref, which lets the paged query write back into the
            // caller's Pagination.
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

        }
        /// <summary>
        /// 获取从窗体体数据集合
        /// </summary>
        /// <param name="ContainerID">栈板ID</param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson(string ContainerID, ref Pagination jqgridparam)
        {
            string WorkPointX = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            DataTable dt = new DataTable();
            List<DbParameter> parameter = new List<DbParameter>();
            //查询条件
            StringBuilder strSql = new StringBuilder(@"

					select a.ID, a.ContainerCode,a.ContainerName,a.Memo,a.ContainerType,a.MTIME,a.MUSER,a.MUSERName from LANTAVIAContainer a
                            WHERE a.ContainerType='ContainerType01' and a.EATTRIBUTE3='SRM' and a.ContainerID=@ContainerID ");
            // Lists the cartons whose ContainerID equals the given pallet ID. A null ContainerID
            // is sent as an empty string, which matches cartons that are on no pallet.
            parameter.Add(new SqlParameter("@ContainerID", ContainerID ?? ""));
            //非admin只能看自己相应组织的
            if (OperatorProvider.Provider.GetCurrent().RoleEnCode != "admin")
            {
                strSql.Append(" and a.WorkPoint in (" + OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',') + ")");
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

        }

        /// <summary>
        /// 获取新增子窗体数据
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson_Add(string queryJson, ref Pagination jqgridparam)
        {
            string WorkPointX = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            DataTable dt = new DataTable();
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();
            //查询条件
            StringBuilder strSql = new StringBuilder(@" select a.ID, a.ContainerCode,a.ContainerName,a.Memo,a.ContainerType,a.MUSERName,a.MTIME from LANTAVIAContainer a

 where a.ContainerType='ContainerType01' and a.EATTRIBUTE3='SRM' 
                            and a.ContainerID=@CartonNo and a.WorkPoint=@WorkPoint");
            // The CartonNo key is compared with ContainerID, so the caller supplies a pallet ID
            // under that name. The CartonNo and WorkPoint keys must both be present. No role or
            // Location filter applies here.
            parameter.Add(new SqlParameter("@CartonNo", queryParam["CartonNo"].ToString()));
            parameter.Add(new SqlParameter("@WorkPoint", queryParam["WorkPoint"].ToString()));
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

        }

        /// <summary>
        /// 根据送货单获取卡通数据集合
        /// </summary>
        /// <param name="queryJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSubGridJson_AddByASN(string queryJson, ref Pagination jqgridparam)
        {
            string WorkPointX = OperatorProvider.Provider.GetCurrent().Location.TrimEnd(',');
            DataTable dt = new DataTable();
            var queryParam = queryJson.ToJObject();
            List<DbParameter> parameter = new List<DbParameter>();

            //查询条件

            StringBuilder strSql = new StringBuilder(@" SELECT DISTINCT c.id,c.ContainerCode,c.MUSERName,c.MTIME FROM dbo.ICSASNDETAIL a 
                            inner JOIN dbo.LANTAVIAContainerLot b ON a.LotNO =b.LotNO AND a.WorkPoint=b.WorkPoint
                            LEFT JOIN LANTAVIAContainer c ON b.ContainerID=c.id AND c.WorkPoint=b.WorkPoint AND  c.ContainerType='ContainerType01'
                            LEFT JOIN LANTAVIAContainer d ON d.id=c.ContainerID AND d.WorkPoint=c.WorkPoint AND  d.ContainerType='ContainerType04'
                            LEFT JOIN LANTAVIAInventoryLot e ON b.LotNO=e.LotNO AND b.WorkPoint=e.WorkPoint
                            WHERE c.id IS NOT  NULL 
                            AND  d.id IS NULL 
                            and a.ASNCode=@ASNCode and a.WorkPoint=@WorkPoint");
            // ASNCode and WorkPoint are always used. InvCode and LotNo must also be present as
            // keys, but they filter on the inventory lot only when they are not blank.
            parameter.Add(new SqlParameter("@ASNCode", queryParam["ASNCode"].ToString()));
            parameter.Add(new SqlParameter("@WorkPoint", queryParam["WorkPoint"].ToString()));
            if (!string.IsNullOrWhiteSpace(queryParam["InvCode"].ToString()))
            {
                strSql.Append(" and e.InvCode like @InvCode ");
                parameter.Add(new SqlParameter("@InvCode", "%" + queryParam["InvCode"].ToString() + "%"));
            }
            if (!string.IsNullOrWhiteSpace(queryParam["LotNo"].ToString()))
            {
                strSql.Append(" and e.LotNo like @LotNo ");
                parameter.Add(new SqlParameter("@LotNo", "%" + queryParam["LotNo"].ToString() + "%"));
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 获取单据单号
        /// </summary>
        /// <param name="RoleEnCode"></param>
        /// <returns></returns>
        public string GetContainerCode(string RoleEnCode, string WorkPoint)
        {
            DataTable dt = new DataTable();
            // The code prefix is "Z", then RoleEnCode, then the date as six digits in yyMMdd form.
            // GetSerialCode is asked for a three-digit running number after that prefix, counted
            // over LANTAVIAContainer.ContainerCode in the given work point.
            string year = DateTime.Now.ToString("yyMMdd");
            string Pre = "Z" + RoleEnCode + year;
            string code = GetSerialCode(WorkPoint, "LANTAVIAContainer", "ContainerCode", Pre, 3);
            return code;
        }

        /// <summary>
        /// 获取单据单号
        /// </summary>
        /// <param name="workPointCode">组织代码</param>
        /// <param name="tbName">表名</param>
        /// <param name="colName">字段名</param>
        /// <param name="Pre">单号的自定义规则前缀</param>
        /// <param name="numLen">单号流水长度</param>
        /// <returns></returns>
        public string GetSerialCode(string workPointCode, string tbName, string colName, string Pre, int numLen)
        {
            // The table, the column and the prefix go to the stored procedure Addins_GetSerialCode
            // as parameters, and any null string is sent as empty. The scalar the call returns is
            // turned into the code with ToString().
            var SqlStr = @"EXEC Addins_GetSerialCode @WorkPointCode,@TbName,@ColName,@Pre,@NumLen";
            DbParameter[] serialParameters = new DbParameter[]
            {
                new SqlParameter("@WorkPointCode", workPointCode ?? ""),
                new SqlParameter("@TbName", tbName ?? ""),
                new SqlParameter("@ColName", colName ?? ""),
                new SqlParameter("@Pre", Pre ?? ""),
                new SqlParameter("@NumLen", numLen)
            };
            return DbHelper.ExecuteScalar(CommandType.Text, SqlStr, serialParameters).ToString();
        }

        public DataTable GetContainerForBox(string invcode, string Code, string LotNo, string VenCode, string WorkPoint, string Type, ref Pagination jqgridparam)
        {

            List<DbParameter> parameter = new List<DbParameter>();
            DataTable dt = new DataTable();
            string sqlStr = "";


            // The optional filters are collected first as text and added to the end of the WHERE
            // clause. An empty or null argument skips its filter. Each filter that is used does a
            // contains match using % wrapping.
            if (!string.IsNullOrEmpty(invcode))
            {
                sqlStr += " and c.InvCode like @InvCode";
                parameter.Add(new SqlParameter("@InvCode", "%" + invcode + "%"));
            }
            if (!string.IsNullOrEmpty(Code))
            {
                sqlStr += " and a.ContainerCode like @ContainerCode";
                parameter.Add(new SqlParameter("@ContainerCode", "%" + Code + "%"));
            }
            if (!string.IsNullOrEmpty(LotNo))
            {
                sqlStr += " and c.LotNo like @LotNo";
                parameter.Add(new SqlParameter("@LotNo", "%" + LotNo + "%"));
            }


            // Lists cartons that are free to put on a pallet. These are cartons with an empty
            // ContainerID, whose lots appear on no ASN detail row, in one work point, for one
            // vendor (EATTRIBUTE8) and one Type (EATTRIBUTE1). Dil supplies a display name for
            // ContainerType from an item list. The joins per lot can repeat a carton, and DISTINCT
            // removes those repeats.
            string sql = @" SELECT DISTINCT a.ContainerCode,a.ID,
a.MUSERName, a.MTIME,Dil.F_ItemName,d.InvCode,d.InvName,d.InvStd
FROM LANTAVIAContainer a
LEFT JOIN  dbo.LANTAVIAContainerLot c ON a.ID=c.ContainerID and a.WorkPoint=c.WorkPoint
LEFT join dbo.LANTAVIAInventoryLot lot on c.LotNo=lot.LotNo  and a.WorkPoint=lot.WorkPoint 
left join Sys_SRM_ItemsDetail Dil on F_ItemId='6230217e-4413-4427-9bec-c67ba789eca9' and F_EnabledMark='1' and a.ContainerType=Dil.F_ItemCode
LEFT JOIN LANTAVIAInventory d ON d.InvCode=lot.InvCode AND d.WorkPoint=lot.WorkPoint
WHERE 
 a.ID not IN
 (SELECT b.ContainerID FROM dbo.ICSASNDETAIL a inner JOIN dbo.LANTAVIAContainerLot b ON a.LotNO =b.LotNO AND a.WorkPoint=b.WorkPoint)
and   a.ContainerID=''  and  a.ContainerType='ContainerType01' 
and a.WorkPoint = @WorkPoint and a.EATTRIBUTE8 = @VenCode and a.EATTRIBUTE1=@Type " + sqlStr + "";
            // These parameters are added after the optional ones. Order does not matter because
            // each SqlParameter is bound by name. Null values are sent as empty strings.
            parameter.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            parameter.Add(new SqlParameter("@VenCode", VenCode ?? ""));
            parameter.Add(new SqlParameter("@Type", Type ?? ""));

            //查询
            StringBuilder strSql = new StringBuilder(sql);

            return Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        //保存
        public string SaveLANTAVIAContainerForPalletplate(string ICSASN)
        {
            
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string UserName = OperatorProvider.Provider.GetCurrent().UserName;
            string Result = "";
            string strSql = string.Empty;
            String MODManager = "";
            // @MUSER and @MUSERName are added once and shared by every INSERT in the batch.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@MUSER", UserCode ?? ""));
            parameters.Add(new SqlParameter("@MUSERName", UserName ?? ""));
            int index = 0;
            int detailIndex = 0;
            // The JSON is an array of pallets. Each pallet has ContainerCode, WorkPoint, VenCode,
            // Type and a Detail array of objects that each carry a CartonNo.
            JArray attry = (JArray)JsonConvert.DeserializeObject(ICSASN);
            foreach (JToken jToken in attry)
            {
                JObject _object = (JObject)jToken;
                // Each pallet gets its own INSERT with parameters numbered by index. ContainerName
                // repeats ContainerCode, the four mixed flags are set to '1', and ContainerID is
                // empty because a pallet sits on nothing.
                strSql += string.Format(@" INSERT INTO dbo.LANTAVIAContainer
                            ( ID  ,ContainerCode  ,ContainerName,InventoryMixed,ProjectMixed,BatchMixed,Multiplex,
                              MUSER ,MUSERName ,MTIME,WorkPoint,EATTRIBUTE8,EATTRIBUTE3,ContainerType,ContainerID,EATTRIBUTE1)
                    VALUES  ( @ID{0},@ContainerCode{0},@ContainerCode{0},'1','1','1','1',@MUSER,@MUSERName,getdate(),@WorkPoint{0},@VenCode{0},'SRM','ContainerType04','',@Type{0})", index);
                // The new pallet ID is a fresh GUID. Its @ID parameter is what the carton UPDATEs
                // below point to.
                parameters.Add(new SqlParameter("@ID" + index, System.Guid.NewGuid().ToString()));
                parameters.Add(new SqlParameter("@ContainerCode" + index, _object["ContainerCode"].ToString()));
                parameters.Add(new SqlParameter("@WorkPoint" + index, _object["WorkPoint"].ToString()));
                parameters.Add(new SqlParameter("@VenCode" + index, _object["VenCode"].ToString()));
                parameters.Add(new SqlParameter("@Type" + index, _object["Type"].ToString()));
                // index is increased before the details are read, so index - 1 inside the inner
                // loop names this pallet's @ID.
                index++;
                JArray detailattry = (JArray)JsonConvert.DeserializeObject(_object["Detail"].ToString());
                foreach (JToken detailjToken in detailattry)
                {
                    JObject detail_object = (JObject)detailjToken;
                    // detailIndex runs across all pallets, so no @CartonNo name repeats. For
                    // example, pallet 0 with two cartons uses @CartonNo0 and @CartonNo1 with @ID0,
                    // and the first carton of pallet 1 uses @CartonNo2 with @ID1.
                    strSql += string.Format("update LANTAVIAContainer set ContainerID=@ID{1} where ContainerCode=@CartonNo{0} and EATTRIBUTE3='SRM' and ContainerType='ContainerType01'", detailIndex, index - 1);
                    parameters.Add(new SqlParameter("@CartonNo" + detailIndex, detail_object["CartonNo"].ToString()));
                    detailIndex++;
                }

           }
            //事务
            try
            {
                // All the INSERTs and UPDATEs are sent as one command. If the affected count is
                // zero, the result is "新增失败". If an exception is thrown, its message becomes the
                // result. A positive count leaves an empty string.
                if (SqlHelper.CmdExecuteNonQueryLi(strSql, parameters.ToArray()) > 0)
                {
                }
                else
                {
                    Result = "新增失败";
                }
            }
            catch (Exception ex)
            {
                Result = ex.Message;
            }
            return Result;
        }


        public string SaveLANTAVIAContainerForPalletplateByASN(string ICSASN)
        {
            // Builds and runs the same batch as SaveLANTAVIAContainerForPalletplate, so the same
            // JSON shape, parameter numbering and result strings apply.
            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string UserName = OperatorProvider.Provider.GetCurrent().UserName;
            string Result = "";
            string strSql = string.Empty;            
            String MODManager = "";
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@MUSER", UserCode ?? ""));
            parameters.Add(new SqlParameter("@MUSERName", UserName ?? ""));
            int index = 0;
            int detailIndex = 0;
            JArray attry = (JArray)JsonConvert.DeserializeObject(ICSASN);
            foreach (JToken jToken in attry)
            {
                JObject _object = (JObject)jToken;
                strSql += string.Format(@" INSERT INTO dbo.LANTAVIAContainer
                            ( ID  ,ContainerCode  ,ContainerName,InventoryMixed,ProjectMixed,BatchMixed,Multiplex,
                              MUSER ,MUSERName ,MTIME,WorkPoint,EATTRIBUTE8,EATTRIBUTE3,ContainerType,ContainerID,EATTRIBUTE1)
                    VALUES  ( @ID{0},@ContainerCode{0},@ContainerCode{0},'1','1','1','1',@MUSER,@MUSERName,getdate(),@WorkPoint{0},@VenCode{0},'SRM','ContainerType04','',@Type{0})", index);
                parameters.Add(new SqlParameter("@ID" + index, System.Guid.NewGuid().ToString()));
                parameters.Add(new SqlParameter("@ContainerCode" + index, _object["ContainerCode"].ToString()));
                parameters.Add(new SqlParameter("@WorkPoint" + index, _object["WorkPoint"].ToString()));
                parameters.Add(new SqlParameter("@VenCode" + index, _object["VenCode"].ToString()));
                parameters.Add(new SqlParameter("@Type" + index, _object["Type"].ToString()));
                index++;
                JArray detailattry = (JArray)JsonConvert.DeserializeObject(_object["Detail"].ToString());
                foreach (JToken detailjToken in detailattry)
                {
                    JObject detail_object = (JObject)detailjToken;
                    strSql += string.Format("update LANTAVIAContainer set ContainerID=@ID{1} where ContainerCode=@CartonNo{0} and EATTRIBUTE3='SRM' and ContainerType='ContainerType01'", detailIndex, index - 1);
                    parameters.Add(new SqlParameter("@CartonNo" + detailIndex, detail_object["CartonNo"].ToString()));
                    detailIndex++;
                }

            }
            //事务
            try
            {
                if (SqlHelper.CmdExecuteNonQueryLi(strSql, parameters.ToArray()) > 0)
                {
                }
                else
                {
                    Result = "新增失败";
                }
            }
            catch (Exception ex)
            {
                Result = ex.Message;
            }
            return Result;
        }

        public string UpdateLANTAVIAContainerForPalletplate(string ICSASN)
        {

            string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
            string UserCode = OperatorProvider.Provider.GetCurrent().UserCode;
            string UserName = OperatorProvider.Provider.GetCurrent().UserName;

            string Result = "";
            string strSql = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            int index = 0;
             //修改
            JArray attry = (JArray)JsonConvert.DeserializeObject(ICSASN);
            // Each element names an existing pallet in ContainerID and lists its cartons in
            // Detail. Every carton's ContainerID is set to that pallet. No pallet row is inserted.
            foreach (JToken jToken in attry)
            {
                JObject _object = (JObject)jToken;
                JArray detailattry = (JArray)JsonConvert.DeserializeObject(_object["Detail"].ToString());
                foreach (JToken detailjToken in detailattry)
                {
                    JObject detail_object = (JObject)detailjToken;
                    string cartonguid = System.Guid.NewGuid().ToString();
                    // A single index numbers both @ContainerID and @CartonNo for each carton, so
                    // two pallets with two cartons each produce parameter suffixes 0 to 3.
                    strSql += string.Format(@"	update LANTAVIAContainer set ContainerID=@ContainerID{0} where ContainerCode=@CartonNo{0} and EATTRIBUTE3='SRM' and ContainerType='ContainerType01'", index);
                    parameters.Add(new SqlParameter("@ContainerID" + index, _object["ContainerID"].ToString()));
                    parameters.Add(new SqlParameter("@CartonNo" + index, detail_object["CartonNo"].ToString()));
                    index++;
                }

            }

          
            //事务
            try
            {
                // If no rows change, the result is "修改失败". An exception returns its message, and
                // an empty string means success.
                if (SqlHelper.CmdExecuteNonQueryLi(strSql, parameters.ToArray()) > 0)
                {
                    
                }
                else
                {
                    Result = "修改失败";
                }
            }
            catch (Exception ex)
            {
                Result = ex.Message;
            }
            return Result;
        }

        /// <summary>
        /// 解除卡通与栈板的关联
        /// </summary>
        /// <param name="keyValue"></param>
        public string DeleteInfo(string keyValue,string WorkPoint)
        {
            string Result = "";

            List<SqlParameter> parameters = new List<SqlParameter>();
            // keyValue is a comma-separated list of carton codes. After the trailing comma is
            // trimmed, "C1,C2," becomes the list "@Code0,@Code1" with values C1 and C2.
            string codeList = BuildInParameters(keyValue.TrimEnd(','), "Code", parameters);
            parameters.Add(new SqlParameter("@WorkPoint", WorkPoint ?? ""));
            // Clearing ContainerID detaches the cartons from their pallet while keeping the carton
            // rows. The change is limited to one work point.
            string strSql = string.Format("update LANTAVIAContainer set ContainerID='' where ContainerCode in ({0}) and EATTRIBUTE3='SRM' and ContainerType='ContainerType01' and WorkPoint=@WorkPoint", codeList)  ;
                
            //事务
            try
            {
                // The affected count is not checked, so an empty string is returned even when no
                // carton matched. Only an exception produces a message.
                SqlHelper.ExecuteNonQuery(strSql, parameters.ToArray());
            }
            catch (Exception ex)
            {
                Result = ex.Message;
            }
            return Result;
        }

        /// <summary>
        /// 删除栈板
        /// </summary>
        /// <param name="keyValue"></param>
        public string DeleteContainer(string keyValue, string WorkPoint)
        {
            // The first and last characters of both arguments are removed, so a wrapped value such
            // as "'X1,X2'" becomes X1,X2. Each argument needs at least two characters, or
            // Substring throws.
            WorkPoint = WorkPoint.Substring(1, WorkPoint.Length - 2);
            string Result = "";
            keyValue = keyValue.Substring(1, keyValue.Length - 2);
            string strSql = string.Empty;
            List<SqlParameter> selParameters = new List<SqlParameter>();
            string selIdList = BuildInParameters(keyValue.TrimEnd(','), "ID", selParameters);
            string selWorkPointList = BuildInParameters(WorkPoint.TrimEnd(','), "WorkPoint", selParameters);
            // This is a guard query. It finds ASN detail rows whose lot lies in a carton placed on
            // any of the chosen pallets, within the chosen work points.
            string selSql = string.Format(@"SELECT * FROM dbo.ICSASNDETAIL 
                             WHERE LOTNO IN (
                            SELECT LotNO FROM dbo.LANTAVIAContainer a
							LEFT JOIN  LANTAVIAContainerLot b ON a.ID=b.ContainerID WHERE a.ContainerID in ({0}) and a.WorkPoint in ({1}))", selIdList, selWorkPointList);

            DataTable dt = SqlHelper.GetDataTableBySql(selSql, selParameters.ToArray());

            // The pallets are deleted only when no ASN detail refers to their cartons. Otherwise
            // the method stops with a message.
            if (dt == null || dt.Rows.Count <= 0)
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                // The parameters are rebuilt into a new list because the guard query's list was
                // already used. The same names @ID0… and @WorkPoint0… recur.
                string idList = BuildInParameters(keyValue.TrimEnd(','), "ID", parameters);
                string workPointList = BuildInParameters(WorkPoint.TrimEnd(','), "WorkPoint", parameters);
                // The pallet rows are deleted, and then their cartons are detached by clearing
                // ContainerID, both in one command. ID and WorkPoint are matched as two separate
                // IN lists, so a row qualifies when its ID is in one list and its WorkPoint is in
                // the other.
                strSql += string.Format(@" DELETE LANTAVIAContainer  
							           WHERE ID in ({0})  AND WorkPoint in ({1})", idList, workPointList);
                strSql += string.Format(@" update  LANTAVIAContainer   set ContainerID=''
							           WHERE ContainerID in ({0})  AND WorkPoint in ({1})", idList, workPointList);


                // The affected count is ignored, and Result stays an empty string after this call.
                SqlHelper.CmdExecuteNonQueryLi(strSql, parameters.ToArray());

            }
            else
            {

                Result = "所选栈板中已有加入送货单中，请先在送单号中删除！";

            }


            return Result;
        }

        private static string BuildInParameters(string values, string prefix, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            foreach (string item in (values ?? "").Split(','))
            {
                string trimmed = item.Trim();
                if (trimmed.Length == 0)
                {
                    continue;
                }
                string name = "@" + prefix + names.Count;
                names.Add(name);
                parameters.Add(new SqlParameter(name, trimmed.Trim('\'', '"')));
            }
            return names.Count > 0 ? string.Join(",", names) : "NULL";
        }

    }
}
