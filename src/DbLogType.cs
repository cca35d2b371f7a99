/*
 * Names the system log categories with fixed integer values from zero to eight, such as Login = 1
 * and Exception = 8. Each value carries a Chinese Description attribute.
 */
using System.ComponentModel;

namespace AlviZo.Application
{
    /// <summary>
    /// 系统日志类型
    /// </summary>
    public enum DbLogType
    {
        [Description("其他")]
        Other = 0,
        [Description("登录")]
        Login = 1,
        [Description("退出")]
        Exit = 2,
        [Description("访问")]
        Visit = 3,
        [Description("新增")]
        Create = 4,
        [Description("删除")]
        Delete = 5,
        [Description("修改")]
        Update = 6,
        [Description("提交")]
        Submit = 7,
        [Description("异常")]
        Exception = 8
    }
}
