/*
 * Carries one vendor message. Attachment name, path and URL are three separate strings, so nothing
 * here keeps them consistent or requires all three once one is set.
 */
namespace AlviZo.Domain._03_Entity.SRM
{
    /// <summary>
    /// Message to vendors (table ICSSRMMESSAGE).
    /// </summary>
    public class ICSSRMMESSAGE
    {
        public string ATTACHMENTNAME { get; set; }
        public string ATTACHMENTPATH { get; set; }
        public string ATTACHMENTURL { get; set; }
        public string MessageContent { get; set; }
        public string MESSAGEID { get; set; }
        public string MessageTitle { get; set; }
        public string VENDORCODE { get; set; }
    }
}
