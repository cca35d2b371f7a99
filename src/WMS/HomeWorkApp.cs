/*
 * Imports opening stock from a spreadsheet into the lot, warehouse-lot, movement-log, extension
 * and lot-detail tables for the current operator's work point. One batched query loads lookup
 * data, today's highest 13-character lot number and empty table shapes. Each sheet row is then
 * checked and expanded into as many lots as its whole-pallet count, with the new rows built in
 * memory in resultALL. Nothing is saved until the single ExecuteDataSet call after the loop, so a
 * row that fails its checks stops the import before anything is written. Success comes back as the
 * string "true" and any failure as the exception's message.
 */
using System;
using System.Linq;
using System.Data.Common;
using System.Data;
using AlviZo.Domain._03_Entity.SRM;

using AlviZo.Repository;
using AlviZo.Code;
using System.Data.SqlClient;

namespace AlviZo.Application.WMS
{
    /// <summary>
    /// Repository() from the RepositoryFactory base is used here only by GetNewid; every other
    /// database call goes through SqlHelper.
    /// </summary>
    public class HomeWorkApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// savePath is passed to FileToExcel.ExcelToTable. The columns 物料编码, 库位, 入库日期, 供应商,
        /// 库位数量或最小包装数量 and 整盘数 are read without a presence check, so the sheet must have them. The
        /// extension columns and 辅计量数量 are read only when present.
        /// </summary>
        public string SetData_PR(string savePath, string Year)
        {
            // Every exception is turned into its message by the catch below, including the row
            // checks thrown in the loop and any failure reading the file or saving. Callers must
            // therefore compare the result with "true" rather than expect an exception.
            try
            {
                // Work point, user code and user name come from the logged-in operator. The work
                // point scopes the lookups, and all three are stamped on each new row.
                string WorkPoint = OperatorProvider.Provider.GetCurrent().Location;
                string ModifyUser = OperatorProvider.Provider.GetCurrent().UserCode;
                string ModifyUserName = OperatorProvider.Provider.GetCurrent().UserName;

                SqlConnection erpconnection = Data.Extensions.SqlHelper.GetDataCenterConn();

                DataTable TemplateTable = FileToExcel.ExcelToTable(savePath);
                // rowindex is increased before each row is processed, so the first data row is
                // reported as row 2, counting the header as row 1.
                int rowindex = 1;//Excel旗标
                // DoNum counts across the whole file, not per sheet row, so serials keep rising
                // from one sheet row to the next.
                int DoNum = 1;//单号编号
                string lotno = "";
                string WarehouseCode = "";
                DateTime tdate = System.DateTime.Now;
                // sjdate, today in yyyyMMdd form, is the 8-character prefix of every lot created
                // here. Together with the 5-digit serial it gives the 13 characters the max-lot
                // query filters on.
                string sjdate = tdate.ToString("yyyyMMdd");
                string sql = string.Empty;
                // The statements appended below run as one batch, and their result sets are read
                // by position. They are: 0 item codes at this work point, 1 locations with their
                // warehouse (enabled warehouses only), 2 today's highest lot number, 3 to 5 empty
                // lot, warehouse-lot and log tables, 6 existing extension rows, 7 an empty
                // lot-detail table, and 8 every item's BatchEnable flag. Adding or reordering a
                // statement shifts all later indexes.
                sql = string.Format(@"select InvCode  FROM dbo.LANTAVIAInventory where  WorkPoint =@WorkPoint ");
                sql += string.Format(@"select LocationCode ,WarehouseCode FROM dbo.LANTAVIALocation a
                inner join LANTAVIAWarehouse b on a.WHID=b.ID and a.WorkPoint=b.WorkPoint where b.Enable='1' and a.WorkPoint =@WorkPoint ");
                // Only lots starting with today's date and exactly 13 characters long count toward
                // the serial, so lots of any other length cannot set it.
                sql += string.Format(@" SELECT MAX(A.LotNO) AS LOTNO FROM LANTAVIAInventoryLot A WHERE A.LotNO LIKE @LotPrefix + '%' and A.WorkPoint=@WorkPoint AND LEN(a.LotNO) = 13");

                // top 0 returns no rows but the full column set, giving the new rows a schema that
                // matches the database table.
                sql += string.Format(@" SELECT top 0 ID,LotNo,InvCode,ProductDate,ExpirationDate,Quantity,Amount,ExtensionID,Type,PrintTimes,LastPrintUser,LastPrintTime,MUSER,MUSERName,MTIME,WorkPoint,EATTRIBUTE1 FROM LANTAVIAInventoryLot ");
                sql += string.Format(@" SELECT top 0 ID,LotNo,WarehouseCode,LocationCode,InvCode,Quantity,InDate,LockQuantity,MUSER,MUSERName,MTIME,WorkPoint,EATTRIBUTE1 FROM LANTAVIAWareHouseLotInfo ");
                sql += string.Format(@" SELECT top 0 ID, Identification, TransCode, TransSequence, LotNo, InvCode, FromWarehouseCode, FromLocationCode, ToWarehouseCode, ToLocationCode, Quantity, Memo, Lock, TransType, BusinessCode, ERPUpload, ERPID, ERPDetailID, ERPCode, ERPSequence, LogID, MergeID, MUSER, MUSERName, MTIME, WorkPoint, EATTRIBUTE1, EATTRIBUTE2, EATTRIBUTE3 FROM dbo.LANTAVIAWareHouseLotInfoLog ");
                sql += string.Format(@" SELECT ID,Colspan,ProjectCode,BatchCode,Version,Brand,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,MTIME,MUSER,MUSERName,WorkPoint,EATTRIBUTE1,EATTRIBUTE2,EATTRIBUTE3,EATTRIBUTE4,EATTRIBUTE5 FROM LANTAVIAExtension where WorkPoint=@WorkPoint ");
                sql += string.Format(@" SELECT top 0 LotNo,TransCode,TransSequence,MUSER,MUSERName,MTIME,WorkPoint,EATTRIBUTE1 FROM LANTAVIAInventoryLotDetail");
                // This set has no WorkPoint filter, so any code that passed the table 0 check is
                // also found here.
                sql += string.Format(@" select InvCode,BatchEnable from LANTAVIAInventory");

                var result = Data.Extensions.SqlHelper.GetDataSetBySql(sql, new SqlParameter[] { new SqlParameter("@WorkPoint", WorkPoint ?? string.Empty), new SqlParameter("@LotPrefix", sjdate) });
                DataSet resultALL = new DataSet();

                // resultALL holds only the rows to be saved, in the order lot, warehouse lot, log,
                // extension, lot detail. The loop refers to these tables by index.
                resultALL.Tables.Add(result.Tables[3].Copy());
                resultALL.Tables.Add(result.Tables[4].Copy());
                resultALL.Tables.Add(result.Tables[5].Copy());
                // Clone keeps the columns of result set 6 but not its rows. Existing extensions
                // are therefore not saved again, and only the ones created below end up in this
                // table.
                resultALL.Tables.Add(result.Tables[6].Clone());
                resultALL.Tables.Add(result.Tables[7].Copy());

                // Each table is named after the database table its columns were read from.
                resultALL.Tables[0].TableName = "LANTAVIAInventoryLot";
                resultALL.Tables[1].TableName = "LANTAVIAWareHouseLotInfo";
                resultALL.Tables[2].TableName = "LANTAVIAWareHouseLotInfoLog";
                resultALL.Tables[3].TableName = "LANTAVIAExtension";
                resultALL.Tables[4].TableName = "LANTAVIAInventoryLotDetail";
                #region 单号

                // num is today's highest serial, or 0 when no lot exists yet today; the serials of
                // this import start at num + 1.
                long num = 0;
                //条码
                DataTable dtmax = result.Tables[2];
                if (dtmax != null && dtmax.Rows.Count > 0)
                {
                    string Lotno = dtmax.Rows[0]["LOTNO"].ToString();
                    // MAX over no matching rows still returns one row with a null LOTNO, so this
                    // check is what handles the first import of the day. Otherwise the last five
                    // characters are the serial: for a lot ending in 00042, num becomes 42.
                    if (!string.IsNullOrWhiteSpace(Lotno))
                        num = Convert.ToInt64(Lotno.Substring(Lotno.Length - 5));

                }

                #endregion
                // A null or row-less table skips saving and returns the no-data message.
                if (TemplateTable != null && TemplateTable.Rows.Count > 0)
                {
                    //数据列表
                    foreach (DataRow item in TemplateTable.Rows)
                    {
                        rowindex++;
                        //物料编码
                        var InvCode = item["物料编码"].ToString();
                        //库位
                        var LocationCode = item["库位"].ToString();

                        //出厂/外购日期
                        var IsDate = item["入库日期"].ToString();
                        //供应商
                        var SupCode = item["供应商"].ToString();



                        #region 自由项  项目号,批次,版本,厂牌,旧条码,自由项1~自由项10,  辅计量数量

                        decimal TQty = 0;

                        // 辅计量数量 is optional. A missing column or blank cell gives 0, while
                        // non-numeric text makes Convert.ToDecimal throw, which ends the import
                        // with that message.
                        if (TemplateTable.Columns.Contains("辅计量数量"))
                        {
                            TQty = string.IsNullOrWhiteSpace(item["辅计量数量"].ToString()) ? 0 : Convert.ToDecimal(item["辅计量数量"].ToString());
                        }


                        // Each extension field stays an empty string when its column is absent, so
                        // a sheet may carry any subset of these columns.
                        string ProjectCode = string.Empty;
                        string BatchCode = string.Empty;
                        string Version = string.Empty;
                        string Brand = string.Empty;
                        string OldLot = string.Empty;
                        string cFree1 = string.Empty;
                        string cFree2 = string.Empty;
                        string cFree3 = string.Empty;
                        string cFree4 = string.Empty;
                        string cFree5 = string.Empty;
                        string cFree6 = string.Empty;
                        string cFree7 = string.Empty;
                        string cFree8 = string.Empty;
                        string cFree9 = string.Empty;
                        string cFree10 = string.Empty;

                        if (TemplateTable.Columns.Contains("项目号"))
                        {
                            ProjectCode = item["项目号"].ToString();
                        }
                        if (TemplateTable.Columns.Contains("批次"))
                        {
                            BatchCode = item["批次"].ToString();
                        }

                        if (TemplateTable.Columns.Contains("版本"))
                        {
                            Version = item["版本"].ToString();
                        }
                        if (TemplateTable.Columns.Contains("厂牌"))
                        {
                            Brand = item["厂牌"].ToString();
                        }

                        if (TemplateTable.Columns.Contains("旧条码"))
                        {
                            OldLot = item["旧条码"].ToString();
                        }

                        if (TemplateTable.Columns.Contains("自由项1"))
                        {
                            cFree1 = item["自由项1"].ToString();
                        }
                        if (TemplateTable.Columns.Contains("自由项2"))
                        {
                            cFree2 = item["自由项2"].ToString();
                        }
                        if (TemplateTable.Columns.Contains("自由项3"))
                        {
                            cFree3 = item["自由项3"].ToString();
                        }
                        if (TemplateTable.Columns.Contains("自由项4"))
                        {
                            cFree4 = item["自由项4"].ToString();
                        }
                        if (TemplateTable.Columns.Contains("自由项5"))
                        {
                            cFree5 = item["自由项5"].ToString();
                        }
                        if (TemplateTable.Columns.Contains("自由项6"))
                        {
                            cFree6 = item["自由项6"].ToString();
                        }
                        if (TemplateTable.Columns.Contains("自由项7"))
                        {
                            cFree7 = item["自由项7"].ToString();
                        }
                        if (TemplateTable.Columns.Contains("自由项8"))
                        {
                            cFree8 = item["自由项8"].ToString();
                        }
                        if (TemplateTable.Columns.Contains("自由项9"))
                        {
                            cFree9 = item["自由项9"].ToString();
                        }
                        if (TemplateTable.Columns.Contains("自由项10"))
                        {
                            cFree10 = item["自由项10"].ToString();
                        }
                        #endregion
                        //拼自由项字段,判断下是否需要生成一个新的自由项ID
                        string Colspan = ProjectCode + "~" + BatchCode + "~" + Version + "~" + Brand + "~" + OldLot + "~" + cFree1 + "~" + cFree2 + "~" + cFree3 + "~" + cFree4 + "~" + cFree5 + "~" + cFree6 + "~" + cFree7 + "~" + cFree8 + "~" + cFree9 + "~" + cFree10;
                        // Despite its name, ExpirationDate holds the 入库日期 cell. It is saved as the
                        // lot's ProductDate and the warehouse-lot InDate, while the lot's own
                        // ExpirationDate is fixed to 2999-12-31. A blank cell means now; other
                        // text goes through Convert.ToDateTime, which throws when it cannot parse
                        // the value.
                        DateTime ExpirationDate;

                        if (IsDate == "")
                        {
                            ExpirationDate = System.DateTime.Now;
                        }
                        else
                        {
                            ExpirationDate = Convert.ToDateTime(IsDate);
                        }

                        //单行数量
                        decimal LotQTY = 0;

                        // The quantity must parse as a decimal and be zero or more; zero passes.
                        // The same text is parsed again into LQTY below, so both values are equal.
                        bool isSuccess = decimal.TryParse(item["库位数量或最小包装数量"].ToString(), out LotQTY);
                        if (!isSuccess)
                        {
                            throw new Exception("第 " + rowindex + " 行，" + "库位数量或最小包装数量:" + item["库位数量或最小包装数量"].ToString() + " 格式不正确！");
                        }
                        if (decimal.Parse(item["库位数量或最小包装数量"].ToString()) < 0)
                        {
                            throw new Exception("第 " + rowindex + " 行，" + "库位数量或最小包装数量:" + item["库位数量或最小包装数量"].ToString() + " 数量不正确，为负值！");
                        }

                        //拆分数量
                        int TQTY = 0;
                        // 整盘数 is how many lots this row produces, each carrying the full quantity.
                        // A count of 0 or less passes this check but creates no lots, though a new
                        // extension row may still be added.
                        isSuccess = int.TryParse(item["整盘数"].ToString(), out TQTY);
                        if (!isSuccess)
                        {
                            throw new Exception("第 " + rowindex + " 行，" + "整盘数:" + item["整盘数"].ToString() + " 格式不正确！");
                        }

                        // The item is looked up in memory in result set 0, so it must exist at the
                        // operator's work point.
                        DataRow[] dr1 = result.Tables[0].Select(string.Format("InvCode='{0}'", InvCode));
                        if (dr1 == null || dr1.Length == 0)
                        {
                            throw new Exception("第 " + rowindex + " 行，" + "物料编码:" + InvCode + " 不存在！");
                        }

                        // This is the only check that queries the database for each row. The 旧条码
                        // value must not already be a lot number at this work point; it is stored
                        // in EATTRIBUTE1 of every lot made from this row.
                        DataRow[] dr4 = Data.Extensions.SqlHelper.GetDataSetBySql("SELECT LotNo FROM LANTAVIAInventoryLot WHERE LotNo=@LotNo AND WorkPoint=@WorkPoint", new SqlParameter[] { new SqlParameter("@LotNo", OldLot ?? string.Empty), new SqlParameter("@WorkPoint", WorkPoint ?? string.Empty) }).Tables[0].Select();
                        if (dr4 != null && dr4.Length > 0)
                        {
                            throw new Exception("第 " + rowindex + " 行，" + "旧条码:" + OldLot + " 已存在！");
                        }
                        // The location must belong to an enabled warehouse at this work point. The
                        // first match supplies the warehouse code used for all of this row's lots.
                        DataRow[] dr3 = result.Tables[1].Select(string.Format("LocationCode='{0}'", LocationCode));
                        if (dr3 == null || dr3.Length == 0)
                        {
                            throw new Exception("第 " + rowindex + " 行，" + "库位:" + LocationCode + " 不存在！");
                        }
                        WarehouseCode = dr3[0]["WarehouseCode"].ToString();

                        DataRow[] dr5 = result.Tables[8].Select(string.Format("InvCode='{0}'", InvCode));
                        // dr5 always has a row here because result set 8 reads the same table as
                        // result set 0 without the work-point filter. A bit column turned into a
                        // string gives "True", and only then is a blank 批次 rejected.
                        if (dr5[0]["BatchEnable"].ToString() == "True")
                        {
                            if (BatchCode == "")
                            {
                                throw new Exception("第 " + rowindex + " 行，" + "料品:" + InvCode + " 已启用批次管理,请输入批次！");
                            }
                        }


                        string ExtensionID = "";
                        // Colspan is the fifteen extension fields joined by "~", so rows with
                        // identical values share one extension ID. When no match exists, the new
                        // row goes into resultALL to be saved. A copy also goes into result set 6,
                        // so later sheet rows with the same values find it and reuse the ID
                        // instead of adding another.
                        DataRow[] dr2 = result.Tables[6].Select(string.Format("Colspan='{0}'", Colspan));
                        if (dr2 == null || dr2.Length == 0)
                        {
                            DataRow dr = resultALL.Tables[3].NewRow();
                            ExtensionID = GetNewid();
                            dr["ID"] = ExtensionID;
                            dr["Colspan"] = Colspan;
                            dr["ProjectCode"] = ProjectCode;
                            dr["BatchCode"] = BatchCode;
                            dr["Version"] = Version;
                            dr["Brand"] = Brand;
                            dr["cFree1"] = cFree1;
                            dr["cFree2"] = cFree2;
                            dr["cFree3"] = cFree3;
                            dr["cFree4"] = cFree4;
                            dr["cFree5"] = cFree5;
                            dr["cFree6"] = cFree6;
                            dr["cFree7"] = cFree7;
                            dr["cFree8"] = cFree8;
                            dr["cFree9"] = cFree9;
                            dr["cFree10"] = cFree10;
                            dr["MUSER"] = ModifyUser;
                            dr["MUSERName"] = ModifyUserName;
                            dr["MTIME"] = DateTime.Now;
                            dr["WorkPoint"] = WorkPoint;
                            resultALL.Tables[3].Rows.Add(dr);


                            // Copying ItemArray works because resultALL.Tables[3] is a clone of
                            // result set 6 and so has the same column order.
                            DataRow dr0 = result.Tables[6].NewRow();
                            dr0.ItemArray = dr.ItemArray;
                            result.Tables[6].Rows.Add(dr0);


                        }
                        else
                        {
                            ExtensionID = dr2[0]["ID"].ToString();
                        }

                        decimal LQTY = Convert.ToDecimal(item["库位数量或最小包装数量"].ToString());
                        //生成拆分数量条码行
                        string TransSequence = GetNewid();
                        for (int i = TQTY; i > 0; i--)
                        {
                            // With num 42, the first pass uses DoNum 1, giving serial 00043 and
                            // leaving DoNum at 2. The next lot, in this row or the next one,
                            // therefore ends in 00044. PadLeft only adds zeros and never shortens
                            // the serial.
                            lotno = sjdate + (num + DoNum++).ToString().PadLeft(5, '0');
                            // Each lot gets four rows: the lot itself, a lot-detail row with empty
                            // TransCode and TransSequence, a warehouse-lot row placing the
                            // quantity at the location with nothing locked, and a log row for the
                            // move into that location. Every GetNewid call is its own database
                            // query.
                            DataRow dr8 = resultALL.Tables[0].NewRow();
                            dr8["ID"] = GetNewid();
                            dr8["LotNo"] = lotno;
                            dr8["InvCode"] = InvCode;
                            dr8["ProductDate"] = ExpirationDate;
                            dr8["ExpirationDate"] = Convert.ToDateTime("2999-12-31");
                            dr8["Quantity"] = LQTY;
                            // Amount takes TQty, the optional 辅计量数量 value, not the pallet count
                            // TQTY.
                            dr8["Amount"] = TQty;
                            dr8["Type"] = "0";
                            dr8["ExtensionID"] = ExtensionID;

                            dr8["MUSER"] = ModifyUser;
                            dr8["MUSERName"] = ModifyUserName;
                            dr8["MTIME"] = DateTime.Now;
                            dr8["WorkPoint"] = WorkPoint;
                            dr8["EATTRIBUTE1"] = OldLot;

                            resultALL.Tables[0].Rows.Add(dr8);

                            DataRow dr9 = resultALL.Tables[4].NewRow();
                            dr9["LotNo"] = lotno;
                            dr9["TransCode"] = "";
                            dr9["TransSequence"] = "";

                            dr9["MUSER"] = ModifyUser;
                            dr9["MUSERName"] = ModifyUserName;
                            dr9["MTIME"] = DateTime.Now;
                            dr9["WorkPoint"] = WorkPoint;
                            resultALL.Tables[4].Rows.Add(dr9);

                            DataRow dr10 = resultALL.Tables[1].NewRow();
                            dr10["ID"] = GetNewid();
                            dr10["LotNo"] = lotno;
                            dr10["WarehouseCode"] = WarehouseCode;
                            dr10["LocationCode"] = LocationCode;
                            dr10["InvCode"] = InvCode;
                            dr10["Quantity"] = LQTY;
                            dr10["InDate"] = ExpirationDate;
                            dr10["LockQuantity"] = 0;

                            dr10["MUSER"] = ModifyUser;
                            dr10["MUSERName"] = ModifyUserName;
                            dr10["MTIME"] = DateTime.Now;
                            dr10["WorkPoint"] = WorkPoint;
                            resultALL.Tables[1].Rows.Add(dr10);

                            DataRow dr1Log = resultALL.Tables[2].NewRow();
                            dr1Log["ID"] = GetNewid();
                            dr1Log["Identification"] = TransSequence;
                            dr1Log["LotNo"] = lotno;
                            dr1Log["InvCode"] = InvCode;
                            dr1Log["ToWarehouseCode"] = WarehouseCode;
                            dr1Log["ToLocationCode"] = LocationCode;
                            dr1Log["Quantity"] = LQTY;
                            dr1Log["Lock"] = 0;

                            // Every log row written by this import gets TransType "1",
                            // BusinessCode "39" and ERPUpload 0, with the From warehouse and
                            // location left unset.
                            dr1Log["TransType"] = "1";
                            dr1Log["BusinessCode"] = "39";
                            dr1Log["ERPUpload"] = 0;

                            dr1Log["MUSER"] = ModifyUser;
                            dr1Log["MUSERName"] = ModifyUserName;
                            dr1Log["MTIME"] = DateTime.Now;
                            dr1Log["WorkPoint"] = WorkPoint;

                            resultALL.Tables[2].Rows.Add(dr1Log);

                        }

                    }
                    // Runs once, after every sheet row has passed its checks.
                    Data.Extensions.SqlHelper.ExecuteDataSet(resultALL);
                }
                else
                {
                    return "无有效的导入数据。";

                }

                return "true";
            }
            catch (Exception ex)
            {
                return ex.Message;

            }


        }

        /// <summary>
        /// Asks SQL Server for NEWID() through the base repository and returns it as text; each
        /// call is a separate query.
        /// </summary>
        public string GetNewid()
        {
            string sql = "select newid() AS ID";
            return Repository().FindTableBySql(sql).Rows[0]["ID"].ToString();
        }





    }
}
