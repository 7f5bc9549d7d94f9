/*
 * Lists remote site states with explicit values 0 to 2; the enum is internal.
 */
namespace VMS.TabItems.Playback
{
    enum RemoteSiteStatus
    {
        InvalidBk = 0,          // 无效的回放通道
        AlreadyLogIn = 1,       // 远程服务器登录成功
        NeedToLogIn = 2         // 远程服务端显示未登录状态
    }
}
