/*
 * Reverses logged warehouse transactions, with one public method for each kind of transaction.
 * Each method takes a JSON string holding Quantity, LotNo, TransCode, TransSequence and ID, and
 * reads the current operator's code, name and location. It then builds a three-statement SQL
 * batch, binds the same eight parameters and runs the batch through
 * SqlHelper.CmdExecuteNonQueryLi. The batch adjusts or removes the lot row, lowers the quantity on
 * the source document line, and sets EATTRIBUTE1 to '1' on the LANTAVIAWareHouseLotInfoLog row
 * named by ID. The methods share no state and need no call order; each returns an empty string
 * when the helper reports a positive count and the failure text otherwise.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using AlviZo.Code;
using AlviZo.Data;
using AlviZo.Data.Extensions;
using AlviZo.Domain._03_Entity.SRM;
using AlviZo.Repository;
using Newtonsoft.Json.Linq;

namespace AlviZo.Application.WMS
{
    /// <summary>
    /// Each method gets the operator from OperatorProvider and reaches the database only through
    /// SqlHelper with raw SQL; no member of the base repository is called by the shown code.
    /// </summary>
    public class RevokeBusinessApp : RepositoryFactory<LANTAVIAVendor>
    {
        /// <summary>
        /// 采购退货撤销
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string RevocationPurchase(string keyValue)
        {
            // Each GetCurrent call reads the logged-in operator. UserCode and UserName stamp MUSER
            // and MUSERName, and Location becomes @WorkPoint, which limits every statement in the
            // batch to rows of the operator's own work point.
            var userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            var userName = OperatorProvider.Provider.GetCurrent().UserName;
            var Location = OperatorProvider.Provider.GetCurrent().Location;
            // Stays empty on success, so a caller can treat an empty return as "revoked" and any
            // other text as a failure message.
            string code = "";
            var sql = String.Empty;
            // keyValue must carry Quantity, LotNo, TransCode, TransSequence and ID. A missing key
            // makes obj[...] null, so the ToString calls below throw NullReferenceException before
            // the try block, and that error is not rewrapped.
            JObject obj = keyValue.ToJObject();
            // Purchase revocation deletes the whole lot row instead of subtracting from it, so the
            // lot's entire stock record at this work point goes, whatever Quantity says.
            sql += " delete from LANTAVIAWareHouseLotInfo where LotNo=@LotNo and WorkPoint=@WorkPoint ";
            // Quantity is bound as a string and SQL Server converts it for the subtraction. For
            // example, Quantity "5" against InQuantity 20 on the PO line (POCode = TransCode,
            // Sequence = TransSequence) leaves 15. Nothing here stops the value going below zero.
            sql += "update LANTAVIAPurchaseOrder set InQuantity =InQuantity-@Quantity  where POCode=@TransCode and Sequence=@TransSequence  and WorkPoint=@WorkPoint ";
            // The log row is found by its ID, flagged with EATTRIBUTE1 = '1' and stamped with the
            // operator and getdate(); its other columns keep their values.
            sql += "update LANTAVIAWareHouseLotInfoLog set EATTRIBUTE1 ='1' , MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where ID=@ID  and WorkPoint=@WorkPoint";

            // The parameter list is identical in every method of this class, and only the SQL text
            // differs, so a new kind of revocation can reuse this block as is.
            SqlParameter[] parameters = {
                new SqlParameter("@Quantity", obj["Quantity"].ToString()),
                new SqlParameter("@UserCode", userCode),
                new SqlParameter("@UserName", userName),
                new SqlParameter("@LotNo", obj["LotNo"].ToString()),
                new SqlParameter("@TransCode", obj["TransCode"].ToString()),
                new SqlParameter("@TransSequence", obj["TransSequence"].ToString()),
                new SqlParameter("@ID", obj["ID"].ToString()),
                new SqlParameter("@WorkPoint", Location)
            };
            try
            {
                // All three statements go to the server as one batch in a single call, separated
                // only by spaces, which T-SQL accepts. Whether they run in one transaction is up
                // to the helper, not this code.
                var result = SqlHelper.CmdExecuteNonQueryLi(sql, parameters);
                // Any positive count is taken as success. If the helper returns ADO.NET's
                // ExecuteNonQuery total, that is the sum over all three statements, so a single
                // matching statement is enough even when the others change no row.
                if (result > 0)
                {
                    //OK
                }
                else
                {
                    // Reached when the helper's count is zero or below, meaning it reports no
                    // changed rows for the batch.
                    code = "撤销失败";
                }


            }
            catch (Exception ex)
            {

                // The new Exception carries only the message, so the caller loses the SqlException
                // type, its error number and the original stack trace.
                throw (new Exception(ex.Message));
            }
            return code;
        }

        /// <summary>
        /// 第三方采购退料撤销
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string RevocationDeliveryNotice(string keyValue)
        {
            var userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            var userName = OperatorProvider.Provider.GetCurrent().UserName;
            var Location = OperatorProvider.Provider.GetCurrent().Location;
            string code = "";
            var sql = String.Empty;
            // Same contract as RevocationPurchase; the document line lives in
            // LANTAVIADeliveryNotice instead of the purchase order table.
            JObject obj = keyValue.ToJObject();
            // As with purchases, the received lot row is deleted outright rather than reduced.
            sql += " delete from LANTAVIAWareHouseLotInfo where LotNo=@LotNo and WorkPoint=@WorkPoint ";
            // Only delivery-notice lines with DNType '1' are lowered. A line with the same DNCode
            // and Sequence but another DNType keeps its RCVQuantity, while the lot delete and the
            // log flag still run.
            sql += "update LANTAVIADeliveryNotice set RCVQuantity =RCVQuantity-@Quantity  where DNCode=@TransCode and Sequence=@TransSequence  and WorkPoint=@WorkPoint and DNType='1'";
            sql += "update LANTAVIAWareHouseLotInfoLog set EATTRIBUTE1 ='1' , MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where ID=@ID  and WorkPoint=@WorkPoint";

            SqlParameter[] parameters = {
                new SqlParameter("@Quantity", obj["Quantity"].ToString()),
                new SqlParameter("@UserCode", userCode),
                new SqlParameter("@UserName", userName),
                new SqlParameter("@LotNo", obj["LotNo"].ToString()),
                new SqlParameter("@TransCode", obj["TransCode"].ToString()),
                new SqlParameter("@TransSequence", obj["TransSequence"].ToString()),
                new SqlParameter("@ID", obj["ID"].ToString()),
                new SqlParameter("@WorkPoint", Location)
            };
            try
            {
                // Same batch call and success rule as RevocationPurchase: a positive count from
                // any of the three statements returns an empty string.
                var result = SqlHelper.CmdExecuteNonQueryLi(sql, parameters);
                if (result > 0)
                {
                    //OK
                }
                else
                {
                    code = "撤销失败";
                }


            }
            catch (Exception ex)
            {

                // As above, callers get a plain Exception with the original message only.
                throw (new Exception(ex.Message));
            }
            return code;
        }
        /// <summary>
        /// 第三方领料拒收撤销
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string RevocationPicking(string keyValue)
        {
            var userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            var userName = OperatorProvider.Provider.GetCurrent().UserName;
            var Location = OperatorProvider.Provider.GetCurrent().Location;
            string code = "";
            var sql = String.Empty;
            // Picking revocation puts stock back instead of removing the lot, so the lot row named
            // by LotNo must already exist; if it does not, nothing is inserted.
            JObject obj = keyValue.ToJObject();
            // Quantity is added back onto the lot. For example, a lot holding 40 with a logged
            // Quantity of 10 returns to 50, and MTIME, MUSER and MUSERName are refreshed.
            sql += "update LANTAVIAWareHouseLotInfo set Quantity=Quantity+@Quantity,MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where LotNo=@LotNo and WorkPoint=@WorkPoint ";
            // TransSequence must be the MO line sequence and the pick line sequence joined by '~'.
            // For example, ICSMO.Sequence '2' with ICSMOPick.Sequence '5' matches only "2~5". The
            // filter on b.MOCode drops pick rows with no joined ICSMO row, so the left join acts
            // as an inner join here.
            sql += "update a set IssueQuantity =IssueQuantity-@Quantity  from ICSMOPick a left join ICSMO b on a.MODetailID=b.MODetailID and a.WorkPoint=b.WorkPoint\r\n\t\t             where b.MOCode=@TransCode and b.Sequence+'~'+a.Sequence=@TransSequence and a.WorkPoint=@WorkPoint ";
            sql += "update LANTAVIAWareHouseLotInfoLog set EATTRIBUTE1 ='1' , MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where ID=@ID  and WorkPoint=@WorkPoint";

            SqlParameter[] parameters = {
                new SqlParameter("@Quantity", obj["Quantity"].ToString()),
                new SqlParameter("@UserCode", userCode),
                new SqlParameter("@UserName", userName),
                new SqlParameter("@LotNo", obj["LotNo"].ToString()),
                new SqlParameter("@TransCode", obj["TransCode"].ToString()),
                new SqlParameter("@TransSequence", obj["TransSequence"].ToString()),
                new SqlParameter("@ID", obj["ID"].ToString()),
                new SqlParameter("@WorkPoint", Location)
            };
            try
            {
                // The success check counts rows from all three statements together, so a lot
                // update alone can make the method report success even if no pick line matched.
                var result = SqlHelper.CmdExecuteNonQueryLi(sql, parameters);
                if (result > 0)
                {
                    //OK
                }
                else
                {
                    code = "撤销失败";
                }


            }
            catch (Exception ex)
            {

                throw (new Exception(ex.Message));
            }
            return code;
        }
        /// <summary>
        /// 工单需求申请撤销
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string RevocationMOApply(string keyValue)
        {
            var userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            var userName = OperatorProvider.Provider.GetCurrent().UserName;
            var Location = OperatorProvider.Provider.GetCurrent().Location;
            string code = "";
            var sql = String.Empty;
            JObject obj = keyValue.ToJObject();
            // Like picking, the lot keeps its row and regains Quantity; for example, 8 on hand
            // plus 4 gives 12.
            sql += "update LANTAVIAWareHouseLotInfo set Quantity=Quantity+@Quantity,MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where LotNo=@LotNo and WorkPoint=@WorkPoint ";
            // The application line is matched directly on ApplyCode and Sequence, with no join or
            // status filter, and its IssueQuantity drops by the same Quantity added to the lot.
            sql += "update ICSMOApply set IssueQuantity =IssueQuantity-@Quantity  where ApplyCode=@TransCode and Sequence=@TransSequence  and WorkPoint=@WorkPoint ";
            sql += "update LANTAVIAWareHouseLotInfoLog set EATTRIBUTE1 ='1' , MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where ID=@ID  and WorkPoint=@WorkPoint";

            SqlParameter[] parameters = {
                new SqlParameter("@Quantity", obj["Quantity"].ToString()),
                new SqlParameter("@UserCode", userCode),
                new SqlParameter("@UserName", userName),
                new SqlParameter("@LotNo", obj["LotNo"].ToString()),
                new SqlParameter("@TransCode", obj["TransCode"].ToString()),
                new SqlParameter("@TransSequence", obj["TransSequence"].ToString()),
                new SqlParameter("@ID", obj["ID"].ToString()),
                new SqlParameter("@WorkPoint", Location)
            };
            try
            {
                // Same single-call batch and positive-count rule as the other revocations.
                var result = SqlHelper.CmdExecuteNonQueryLi(sql, parameters);
                if (result > 0)
                {
                    //OK
                }
                else
                {
                    code = "撤销失败";
                }


            }
            catch (Exception ex)
            {

                throw (new Exception(ex.Message));
            }
            return code;
        }

        /// <summary>
        /// 车间退料撤销
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string RevocationMOIssue(string keyValue)
        {
            var userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            var userName = OperatorProvider.Provider.GetCurrent().UserName;
            var Location = OperatorProvider.Provider.GetCurrent().Location;
            string code = "";
            var sql = String.Empty;
            JObject obj = keyValue.ToJObject();
            // The workshop return revocation also adds Quantity back to the existing lot row
            // rather than deleting it.
            sql += "update LANTAVIAWareHouseLotInfo set Quantity=Quantity+@Quantity,MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where LotNo=@LotNo and WorkPoint=@WorkPoint ";
            // Only issue lines with Type '1' and Status '2' are lowered; lines with the same
            // IssueCode and Sequence but other Type or Status values stay as they are.
            sql += "update ICSMOIssue set IssueQuantity =IssueQuantity-@Quantity  where IssueCode=@TransCode and Sequence=@TransSequence  and WorkPoint=@WorkPoint and Type='1' and Status='2'";
            sql += "update LANTAVIAWareHouseLotInfoLog set EATTRIBUTE1 ='1' , MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where ID=@ID  and WorkPoint=@WorkPoint";

            SqlParameter[] parameters = {
                new SqlParameter("@Quantity", obj["Quantity"].ToString()),
                new SqlParameter("@UserCode", userCode),
                new SqlParameter("@UserName", userName),
                new SqlParameter("@LotNo", obj["LotNo"].ToString()),
                new SqlParameter("@TransCode", obj["TransCode"].ToString()),
                new SqlParameter("@TransSequence", obj["TransSequence"].ToString()),
                new SqlParameter("@ID", obj["ID"].ToString()),
                new SqlParameter("@WorkPoint", Location)
            };
            try
            {
                // A row change in any of the three statements satisfies the check below.
                var result = SqlHelper.CmdExecuteNonQueryLi(sql, parameters);
                if (result > 0)
                {
                    //OK
                }
                else
                {
                    code = "撤销失败";
                }


            }
            catch (Exception ex)
            {

                throw (new Exception(ex.Message));
            }
            return code;
        }

        /// <summary>
        /// 工单完工撤销
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string RevocationFinished(string keyValue)
        {
            var userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            var userName = OperatorProvider.Provider.GetCurrent().UserName;
            var Location = OperatorProvider.Provider.GetCurrent().Location;
            string code = "";
            var sql = String.Empty;
            // Completion revocation follows the receipt pattern: the lot created by the completion
            // is removed, not reduced.
            JObject obj = keyValue.ToJObject();
            // The delete matches on LotNo and WorkPoint only, so every lot row with this number at
            // the operator's work point is removed.
            sql += "delete from LANTAVIAWareHouseLotInfo  where LotNo=@LotNo and WorkPoint=@WorkPoint ";

            // The MO line's RCVQuantity drops by Quantity. For example, RCVQuantity 100 with
            // Quantity 30 leaves 70, matched on MOCode and Sequence.
            sql += "update ICSMO set RCVQuantity =RCVQuantity-@Quantity where MOCode=@TransCode and Sequence=@TransSequence  and WorkPoint=@WorkPoint ";
            sql += "update LANTAVIAWareHouseLotInfoLog set EATTRIBUTE1 ='1' , MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where ID=@ID  and WorkPoint=@WorkPoint";

            SqlParameter[] parameters = {
                new SqlParameter("@Quantity", obj["Quantity"].ToString()),
                new SqlParameter("@UserCode", userCode),
                new SqlParameter("@UserName", userName),
                new SqlParameter("@LotNo", obj["LotNo"].ToString()),
                new SqlParameter("@TransCode", obj["TransCode"].ToString()),
                new SqlParameter("@TransSequence", obj["TransSequence"].ToString()),
                new SqlParameter("@ID", obj["ID"].ToString()),
                new SqlParameter("@WorkPoint", Location)
            };
            try
            {
                // Same execution and success rule as the other methods.
                var result = SqlHelper.CmdExecuteNonQueryLi(sql, parameters);
                if (result > 0)
                {
                    //OK
                }
                else
                {
                    code = "撤销失败";
                }


            }
            catch (Exception ex)
            {

                throw (new Exception(ex.Message));
            }
            return code;
        }

        /// <summary>
        /// 车间收料撤消
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string RevocationManufactureReceive(string keyValue)
        {
            var userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            var userName = OperatorProvider.Provider.GetCurrent().UserName;
            var Location = OperatorProvider.Provider.GetCurrent().Location;
            string code = "";
            var sql = String.Empty;
            JObject obj = keyValue.ToJObject();
            // Workshop receipt revocation removes the lot row entirely, like the completion and
            // purchase revocations.
            sql += "delete from LANTAVIAWareHouseLotInfo  where LotNo=@LotNo and WorkPoint=@WorkPoint ";
            // The leading tabs are only whitespace inside the batch. Only receive lines with Type
            // '1' and Status '2' are lowered, so other lines with the same RCVCode and Sequence
            // keep their RCVQuantity.
            sql += "\t\t\t\t\t update LANTAVIAManufactureReceive set RCVQuantity =RCVQuantity-@Quantity where RCVCode=@TransCode and Sequence=@TransSequence  and WorkPoint=@WorkPoint and  Type='1' and Status='2'";
            sql += "update LANTAVIAWareHouseLotInfoLog set EATTRIBUTE1 ='1' , MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where ID=@ID  and WorkPoint=@WorkPoint";

            SqlParameter[] parameters = {
                new SqlParameter("@Quantity", obj["Quantity"].ToString()),
                new SqlParameter("@UserCode", userCode),
                new SqlParameter("@UserName", userName),
                new SqlParameter("@LotNo", obj["LotNo"].ToString()),
                new SqlParameter("@TransCode", obj["TransCode"].ToString()),
                new SqlParameter("@TransSequence", obj["TransSequence"].ToString()),
                new SqlParameter("@ID", obj["ID"].ToString()),
                new SqlParameter("@WorkPoint", Location)
            };
            try
            {
                // Same call and positive-count rule as the other methods.
                var result = SqlHelper.CmdExecuteNonQueryLi(sql, parameters);
                if (result > 0)
                {
                    //OK
                }
                else
                {
                    code = "撤销失败";
                }


            }
            catch (Exception ex)
            {

                throw (new Exception(ex.Message));
            }
            return code;
        }

        /// <summary>
        /// 客户退货撤消
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string RevocationSalesReturn(string keyValue)
        {
            // Sends the same ICSSDN and log statements as RevocationMarket. The only difference is
            // the lot update, which subtracts Quantity here and adds it there.
            var userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            var userName = OperatorProvider.Provider.GetCurrent().UserName;
            var Location = OperatorProvider.Provider.GetCurrent().Location;
            string code = "";
            var sql = String.Empty;
            JObject obj = keyValue.ToJObject();
            // The lot loses the logged quantity, and the SDN line's SDNQuantity drops by the
            // same amount. Both rows are stamped with the operator and the time.
            sql += "update LANTAVIAWareHouseLotInfo set Quantity=Quantity-@Quantity,MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where LotNo=@LotNo and WorkPoint=@WorkPoint ";
            // The ICSSDN line is matched on SDNCode and Sequence. The updates on ICSSDN in this
            // method and in RevocationMarket are the only document-line updates in this class that
            // also stamp MTIME, MUSER and MUSERName.
            sql += "update ICSSDN set SDNQuantity =SDNQuantity-@Quantity , MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where SDNCode=@TransCode and Sequence=@TransSequence  and WorkPoint=@WorkPoint ";
            sql += "update LANTAVIAWareHouseLotInfoLog set EATTRIBUTE1 ='1' , MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where ID=@ID  and WorkPoint=@WorkPoint";

            SqlParameter[] parameters = {
                new SqlParameter("@Quantity", obj["Quantity"].ToString()),
                new SqlParameter("@UserCode", userCode),
                new SqlParameter("@UserName", userName),
                new SqlParameter("@LotNo", obj["LotNo"].ToString()),
                new SqlParameter("@TransCode", obj["TransCode"].ToString()),
                new SqlParameter("@TransSequence", obj["TransSequence"].ToString()),
                new SqlParameter("@ID", obj["ID"].ToString()),
                new SqlParameter("@WorkPoint", Location)
            };
            try
            {
                // Same batch execution and success rule as the rest of the class.
                var result = SqlHelper.CmdExecuteNonQueryLi(sql, parameters);
                if (result > 0)
                {
                    //OK
                }
                else
                {
                    code = "撤销失败";
                }


            }
            catch (Exception ex)
            {

                throw (new Exception(ex.Message));
            }
            return code;
        }

        /// <summary>
        /// 客户销货撤消
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        public string RevocationMarket(string keyValue)
        {
            var userCode = OperatorProvider.Provider.GetCurrent().UserCode;
            var userName = OperatorProvider.Provider.GetCurrent().UserName;
            var Location = OperatorProvider.Provider.GetCurrent().Location;
            string code = "";
            var sql = String.Empty;
            // Sales revocation returns stock to the lot: the lot row is kept and regains Quantity.
            JObject obj = keyValue.ToJObject();
            // For example, a lot left at 0 after a sale of 12 goes back to 12, and the operator
            // stamp is refreshed.
            sql += "update LANTAVIAWareHouseLotInfo set Quantity=Quantity+@Quantity,MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where LotNo=@LotNo and WorkPoint=@WorkPoint ";
            // The same ICSSDN line update as in RevocationSalesReturn, lowering SDNQuantity by
            // Quantity for the line named by TransCode and TransSequence.
            sql += "update ICSSDN set SDNQuantity =SDNQuantity-@Quantity , MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where SDNCode=@TransCode and Sequence=@TransSequence  and WorkPoint=@WorkPoint ";
            sql += "update LANTAVIAWareHouseLotInfoLog set EATTRIBUTE1 ='1' , MTIME=getdate(),MUSER=@UserCode,MUSERName=@UserName where ID=@ID  and WorkPoint=@WorkPoint";

            SqlParameter[] parameters = {
                new SqlParameter("@Quantity", obj["Quantity"].ToString()),
                new SqlParameter("@UserCode", userCode),
                new SqlParameter("@UserName", userName),
                new SqlParameter("@LotNo", obj["LotNo"].ToString()),
                new SqlParameter("@TransCode", obj["TransCode"].ToString()),
                new SqlParameter("@TransSequence", obj["TransSequence"].ToString()),
                new SqlParameter("@ID", obj["ID"].ToString()),
                new SqlParameter("@WorkPoint", Location)
            };
            try
            {
                // As in every method here, a positive count means success and an empty string is
                // returned.
                var result = SqlHelper.CmdExecuteNonQueryLi(sql, parameters);
                if (result > 0)
                {
                    //OK
                }
                else
                {
                    code = "撤销失败";
                }


            }
            catch (Exception ex)
            {

                throw (new Exception(ex.Message));
            }
            // Returns an empty string after a positive count, or the failure text set in the else
            // branch.
            return code;
        }
    }
}
