using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using VMS;
using Xunit;

namespace VMS.Tests
{
    /// <summary>
    /// UserAccount.json is a UserAccountConfig written and read with fastJSON; the accounts cross
    /// to the SDK and back as CMSSDK_USER. Encoding and decoding the password (UIFunctions) and
    /// UserManagement itself need WPF and are not reached here.
    /// </summary>
    public class AccountFileTests
    {
        [Fact]
        public void DefaultAccountsReadBackWithTheirRightsAndOnlyTheEncodedPassword()
        {
            User guest = User.NewUserByType(UserType.Guest);
            User admin = User.NewUserByType(UserType.Admin);
            admin.SetPassword("secret1");
            admin.EncodedPWD = "NzY0MjE=";
            string file = fastJSON.JSON.ToJSON(new UserAccountConfig(new List<User> { guest, admin }, guest));

            var read = fastJSON.JSON.ToObject<UserAccountConfig>(file);

            Assert.DoesNotContain("secret1", file);
            Assert.Equal(new[] { "Guest", "Admin" }, read.ConfigUserList.Select(u => u.Account));
            User g = read.ConfigUserList[0], a = read.ConfigUserList[1];
            Assert.Equal(UserType.Guest, g._Type);
            Assert.False(g.Device || g.PTZ || g.Playback || g.Setup);
            Assert.Equal(UserType.Admin, a._Type);
            Assert.True(a.Device && a.PTZ && a.Playback && a.Setup);
            Assert.Equal("NzY0MjE=", a.EncodedPWD);
            Assert.Null(a.GetPassword());
            Assert.Equal("Guest", read.ConfigCurrentAcount.Account);
        }

        [Fact]
        public void AccountCrossesToTheSdkFormCutTo31Characters()
        {
            string name31 = new string('a', 31);
            var user = new CMSSDK_USER { Account = name31, Password = name31 + "b", IsPTZEnable = true, Type = UserType.NewCreated };

            // As CMSSDK_AddAcount hands the account on and SaveUserAccounts reads it back.
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(user));
            Marshal.StructureToPtr(user, p, false);
            var back = (CMSSDK_USER)Marshal.PtrToStructure(p, typeof(CMSSDK_USER));
            Marshal.FreeHGlobal(p);

            Assert.Equal(name31, back.Account);
            Assert.Equal(name31, back.Password);
            Assert.False(back.IsDeviceEnable);
            Assert.True(back.IsPTZEnable);
            Assert.Equal(UserType.NewCreated, back.Type);
        }
    }
}
