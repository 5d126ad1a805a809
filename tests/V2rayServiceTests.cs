/*
 * Checks that V2rayService hands xray its config path as one argument when the app folder's path
 * holds a space. The test swaps xray.exe for a shell script that records its arguments, connects,
 * disconnects, then compares the recorded lines.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using _VelbeVia;
using _VelbeVia.Service;
using Xunit;

namespace VelbeVia.Tests
{
    public class V2rayServiceTests
    {
        [Fact]
        public async Task XrayGetsTheConfigPathAsOneArgument()
        {
            // The tests run from a folder whose path holds a space, as an install under Program Files does.
            Assert.Contains(" ", Tools.AppDirectory);
            // Mono starts Assest\v2ray\xray.exe from Assest/v2ray/xray.exe.
            var xray = Path.Combine(Tools.AppDirectory, "Assest", "v2ray", "xray.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(xray));
            var arguments = Path.Combine(Tools.AppDirectory, "xray-arguments.txt");
            // Removing an earlier run's file keeps stale output from passing the test.
            File.Delete(arguments);
            // Each argument goes on its own line, so a path split at the space would give extra
            // lines.
            File.WriteAllText(xray, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + arguments + "'\n");
            Process.Start("chmod", "+x '" + xray + "'").WaitForExit();

            var vpn = new V2rayService();
            await vpn.Connect("{\"inbounds\":[{\"port\":0}]}", "ali", "secret", "Berlin", "v2ray");
            vpn.Disconnect();

            // Exactly two lines must come back.
            Assert.Equal(new[] { "run", Path.Combine(Tools.AppDirectory, @"Assest\v2ray\config.json") }, File.ReadAllLines(arguments));
        }
    }
}
