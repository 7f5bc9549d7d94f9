/*
 * Holds one user's account and permission flags in marshal-ready form. Account and Password are
 * inline 32-byte buffers, each bool takes 4 bytes, and Type resolves to VMS.UserType.
 */
using System;
using System.Runtime.InteropServices;

namespace VMS
{
    public struct CMSSDK_USER
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public String Account;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public String Password;
        public bool IsDeviceEnable;
        public bool IsPTZEnable;
        public bool IsPlaybackEnable;
        public bool IsSetupEnable;
        public UserType Type;
    }
}
