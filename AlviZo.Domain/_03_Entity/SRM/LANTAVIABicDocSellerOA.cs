/*
 * Models a nested payload. The root holds appName and data, and data holds the form body together
 * with draft, relateDoc, subject and templateCode. The body holds one formmain_0031 record plus
 * lists of formson_0032, formson_0033 and thirdAttachments. Its shape follows LANTAVIABidDocOA:
 * formmain_0031 has the same fields as formmain_0021, formson_0032 adds one string field to
 * formson_0022, and formson_0033 adds a decimal and an int to formson_0023.
 */
using System.Collections.Generic;

namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Bid award form posted to the OA process start (template SRM02); no table.
    /// </summary>
    public class LANTAVIABicDocSellerOA
    {
        public string appName { get; set; }
        public datadetail data { get; set; }

        public class attachments
        {
            public string ID { get; set; }
        }

        public class formson_0033
        {
            /// <summary>
            /// These property names are valid C# identifiers. Under a name-based serializer they
            /// become the payload keys exactly as written, so renaming one changes which form field
            /// it fills.
            /// </summary>
            public decimal 中标报价 { get; set; }
            /// <summary>
            /// An int rather than a bool, so this value is sent as a number and is 0 when unset.
            /// </summary>
            public int 是否中标 { get; set; }
            public string 邀标供应商名称 { get; set; }
            public string 邀标供应商备注 { get; set; }
            public string 邀标供应商税号 { get; set; }
            public string 邀标供应商编码 { get; set; }
        }

        public class formson_0032
        {
            public string 中标供应商报价 { get; set; }
            public string 交期 { get; set; }
            public string 备注 { get; set; }
            public string 物料单位 { get; set; }
            public string 物料名称 { get; set; }
            public string 物料编码 { get; set; }
            public string 规格型号 { get; set; }
            /// <summary>
            /// The only non-string field of this row type, and it defaults to 0.
            /// </summary>
            public decimal 采购数量 { get; set; }
        }

        public class formmain_0031
        {
            public string 保证金额 { get; set; }
            public string 公司 { get; set; }
            public string 备注说明 { get; set; }
            public string 姓名 { get; set; }
            public string 岗位 { get; set; }
            public string 招标公司 { get; set; }
            public string 招标开始时间 { get; set; }
            public string 招标结束时间 { get; set; }
            public string 招标编号 { get; set; }
            public string 招标负责人 { get; set; }
            public string 日期 { get; set; }
            public string 是否缴纳保证金 { get; set; }
            public string 标案名称 { get; set; }
            public string 编号 { get; set; }
            public string 部门 { get; set; }
            /// <summary>
            /// An int, so it is 0 when the form is built without setting it.
            /// </summary>
            public int 附件 { get; set; }
        }

        public class thirdAttachments
        {
            public string fileUrl { get; set; }
            /// <summary>
            /// sort and subReference default to 0, so attachments added without them all share the
            /// same values.
            /// </summary>
            public int sort { get; set; }
            public int subReference { get; set; }
        }

        public class datadetail
        {
            public datass data { get; set; }
            public string draft { get; set; }
            public string relateDoc { get; set; }
            public string subject { get; set; }
            public string templateCode { get; set; }
        }

        public class datass
        {
            public formmain_0031 formmain_0031 { get; set; }
            /// <summary>
            /// The three lists start empty, so rows can be added at once, and an empty list
            /// serializes as an empty array rather than null.
            /// </summary>
            public List<formson_0032> formson_0032 { get; set; } = new List<formson_0032>();
            public List<formson_0033> formson_0033 { get; set; } = new List<formson_0033>();
            public List<thirdAttachments> thirdAttachments { get; set; } = new List<thirdAttachments>();
        }
    }
}
