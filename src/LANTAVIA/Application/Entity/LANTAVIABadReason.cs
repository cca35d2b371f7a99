/*
 * Holds one bad-reason record as four settable string properties with no validation, so any of
 * them, ID included, may be null.
 */
namespace LANTAVIA.Application.Entity

{
    public class LANTAVIABadReason
    {
        //不良原因编号
        public string ID
        {
            get;
            set;
        }

        public string BadReasonCode
        {
            get;
            set;
        }
        //不良原因描述
        public string BadReasonDesc
        {
            get;
            set;
        }

        public string arrayShellFabricItem
        {
            get;
            set;
        }

    }
}
