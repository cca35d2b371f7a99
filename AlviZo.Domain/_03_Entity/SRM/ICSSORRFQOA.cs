/*
 * Models a nested payload. The root holds appName and data, and data holds the form body together
 * with draft, relateDoc, subject and templateCode. The body holds one formmain_0136 record and a
 * list of formson_0137 rows. Under a name-based serializer the names of properties and nested
 * members become the payload keys, so renaming one changes the payload.
 */
using System;
using System.Collections.Generic;

namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Quotation approval form posted to the OA process start (template gysbj); no table.
    /// </summary>
    public class ICSSORRFQOA
    {
        public string appName { get; set; }
        public datadetail data { get; set; }

        public class datadetail
        {
            public datass data { get; set; }
            /// <summary>
            /// draft is a string, not a bool, so the text it must carry is set by the calling code.
            /// </summary>
            public string draft { get; set; }
            public string relateDoc { get; set; }
            public string subject { get; set; }
            public string templateCode { get; set; }
        }

        public class datass
        {
            public formmain_0136 formmain_0136 { get; set; }
            /// <summary>
            /// Starts as an empty list, so rows can be added at once, and a form with no rows
            /// serializes as an empty array rather than null.
            /// </summary>
            public List<formson_0137> formson_0137 { get; set; } = new List<formson_0137>();
        }

        public class formmain_0136
        {
            public string field0001 { get; set; }
            /// <summary>
            /// Non-nullable, so an unset date holds DateTime.MinValue and is serialized with that
            /// value rather than left out.
            /// </summary>
            public DateTime field0002 { get; set; }
            public string field0011 { get; set; }
        }

        public class formson_0137
        {
            public string field0003 { get; set; }
            public string field0004 { get; set; }
            public string field0005 { get; set; }
            public string field0006 { get; set; }
            /// <summary>
            /// The decimal fields default to 0, so a row built without them carries zeros.
            /// </summary>
            public decimal field0007 { get; set; }
            public decimal field0008 { get; set; }
            public DateTime field0009 { get; set; }
            public decimal field0012 { get; set; }
            public string field0013 { get; set; }
            public string field0014 { get; set; }
            public decimal field0015 { get; set; }
            public decimal field0016 { get; set; }
            public decimal field0017 { get; set; }
            public decimal field0018 { get; set; }
            public decimal field0019 { get; set; }
            public decimal field0020 { get; set; }
            public decimal field0021 { get; set; }
            public string field0022 { get; set; }
            public string field0024 { get; set; }
            public decimal field0026 { get; set; }
        }
    }
}
