/*
 * Runs Tools' registry helpers and CurrentId against the current user's real registry. A saved
 * login reads back until DeleteSubKey clears it, SetProxy writes the Windows proxy values, and the
 * device id ignores the user name.
 */
using _VelbeVia;
using Microsoft.Win32;
using Xunit;

namespace VelbeVia.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void SavedLoginIsReadBackUntilLogoutDeletesIt()
        {
            Tools.SavePasswordToRegistry("ali", "secret");
            var saved = Tools.GetPasswordFromRegistry();
            Assert.Equal("ali", saved.UserName);
            Assert.Equal("secret", saved.Password);

            Tools.DeleteSubKey();
            Assert.Null(Tools.GetPasswordFromRegistry());
        }

        [Fact]
        public void SystemProxyIsTurnedOnAndOff()
        {
            const string settings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
            // The address ends in a colon because SetProxy appends the port directly.
            Tools.SetProxy("socks=127.0.0.1:", 10808, 1);
            using (var key = Registry.CurrentUser.OpenSubKey(settings))
            {
                Assert.Equal("socks=127.0.0.1:10808", key.GetValue("ProxyServer"));
                // SetProxy stores an int, which reads back as the boxed int 1, so it equals 1.
                Assert.Equal(1, key.GetValue("ProxyEnable"));
            }

            Tools.SetProxy("127.0.0.1:", 0, 0);
            using (var key = Registry.CurrentUser.OpenSubKey(settings))
            {
                Assert.Equal(0, key.GetValue("ProxyEnable"));
            }
        }

        [Fact]
        public void DeviceIdDoesNotDependOnTheUser()
        {
            Assert.Equal(Tools.CurrentId("ali"), Tools.CurrentId(""));
        }
    }
}
