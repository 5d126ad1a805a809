/*
 * Tests the PptpL2tpService connection lifecycle through DotRas. A connect must raise IsConnect
 * within ten seconds and leave an entry named AdapterName in the user phone book, and Disconnect
 * must remove that entry. A second service must then fail to connect while another service's entry
 * remains.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using _VelbeVia.Service;
using DotRas;
using Xunit;

namespace VelbeVia.Tests
{
    public class PptpL2tpServiceTests
    {
        private static bool InPhoneBook(string name)
        {
            // A fresh phone book opened at the user path sees the entries the service added,
            // because entries are shared per path.
            using (var phoneBook = new RasPhoneBook())
            {
                phoneBook.Open(RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User));
                return phoneBook.Entries.Contains(name);
            }
        }

        private static async Task<bool> ConnectAndWait(PptpL2tpService vpn)
        {
            var connected = new ManualResetEventSlim();
            vpn.ConnectionStateChanged += (sender, e) => { if (e.IsConnect) connected.Set(); };
            await vpn.Connect("vpn.example:shared", "ali", "secret", "Berlin", "l2tp");
            // Blocks the test thread and returns false if no IsConnect event arrives within ten
            // seconds.
            return connected.Wait(TimeSpan.FromSeconds(10));
        }

        [Fact]
        public async Task ConnectsThenDisconnectRemovesTheEntry()
        {
            var vpn = new PptpL2tpService();
            Assert.True(await ConnectAndWait(vpn));
            Assert.True(InPhoneBook(vpn.AdapterName));

            vpn.Disconnect();
            Assert.False(InPhoneBook(vpn.AdapterName));

            // An entry left over from an earlier connection fails the next attempt and is removed.
            var first = new PptpL2tpService();
            Assert.True(await ConnectAndWait(first));
            Assert.False(await new PptpL2tpService().Connect("vpn.example:shared", "ali", "secret", "Berlin", "l2tp"));
            // The removal may happen after Connect returns, so the test polls for up to ten
            // seconds.
            Assert.True(SpinWait.SpinUntil(() => !InPhoneBook(first.AdapterName), TimeSpan.FromSeconds(10)));
        }
    }
}
