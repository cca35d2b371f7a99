namespace LANTAVIA.Application.Entity

{
    /// <summary>
    /// Same fields as LANTAVIAInspectionList but a separate type, so a change to one is never
    /// applied to the other.
    /// </summary>
    public class LANTAVIAInventoryInspectionGroup
    {
        //检验项ID
        public string ID
        {
            get;
            set;
        }

        //检验项目代码
        public string ListCode
        {
            get;
            set;
        }
        //检验项名称
        public string ListName
        {
            get;
            set;
        }

        //检验单位
        public string Unit
        {
            get;
            set;
        }

        //检验规格上限
        public string SetValueMax
        {
            get;
            set;
        }

        //检验规格下限
        public string SetValueMin
        {
            get;
            set;
        }
        //是否启用
        public string Enable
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
