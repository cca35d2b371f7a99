namespace AlviZo.Domain.Entity.SystemManage
{
    /// <summary>
    /// System user (table Sys_SRM_User).
    /// </summary>
    public class UserEntity
    {
    }
}
