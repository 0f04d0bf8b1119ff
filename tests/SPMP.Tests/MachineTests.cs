/*
 * Checks the adapter's machine probes against the current host: SharePoint build lookup, farm
 * configuration export, PowerShell execution, name resolution and memory size. Each test runs
 * inside a Work scope that is disposed at its end. Wrong passwords and the unresolvable name must
 * give a failure value, not an exception.
 */
using System.IO;
using System.Linq;
using System.Net;
using SPMPAdapter;
using Xunit;

namespace SPMP.Tests
{
    public class MachineTests
    {
        private const string Admin = "CONTOSO\\spadmin";
        private const string Password = "P@ssw0rd";
        /// <summary>
        /// The reserved .invalid top-level domain never resolves, so every lookup of this name
        /// fails.
        /// </summary>
        private const string Nowhere = "no-such-host.invalid";

        [Fact]
        public void isSharePointAvailableTellsTheFarmBuildOfTheAskedMajorVersion()
        {
            using (new Work())
            {
                // Major version 0 gives the same build as 15, and an absent major version yields
                // the string "false", not null.
                Assert.Equal("15.0.5023.1000", Adapter.isSharePointAvailable(0));
                Assert.Equal("15.0.5023.1000", Adapter.isSharePointAvailable(15));
                Assert.Equal("false", Adapter.isSharePointAvailable(16));
            }
        }

        [Fact]
        public void sharePointFarmConfigWritesTheFarmRowOnTheServerAndTheErrorRemotely()
        {
            using (var work = new Work())
            {
                Assert.Equal("success", Adapter.sharePointFarmConfig("localhost", Admin, Password, "~", "Farms", true, false, false));
                string[] farm = Assert.Single(work.Rows("Farms", "~"));
                Assert.Equal("47d91449-dba9-5358-95bc-c685b37d7239~SharePoint_Config~15.0.5023.1000", string.Join("~", farm.Take(3)));
                // Cells 6 to 10 of the farm row, joined with the separator, must match this
                // sequence exactly.
                Assert.Equal("1~2~2~2~4", string.Join("~", farm.Skip(6).Take(5)));
                // A wrong password against the loopback address must return error text instead of
                // "success".
                string remote = Adapter.sharePointFarmConfig("127.0.0.1", Admin, "wrong", "~", "Farms", false, false, false);
                Assert.NotNull(remote);
                Assert.NotEqual("success", remote);
            }
        }

        [Fact]
        public void powerShellExecuteTellsWhetherTheCommandRanWithoutErrors()
        {
            using (new Work())
            {
                // The call returns 1 when the command runs cleanly and 0 when it reports an error,
                // such as listing a path that does not exist.
                Assert.Equal(1, Adapter.localPowerShellExecute("Get-Date | Out-Null"));
                Assert.Equal(0, Adapter.localPowerShellExecute("Get-ChildItem " + Nowhere));
                Assert.Equal(0, Adapter.remotePowerShellExecute("127.0.0.1", Admin, "wrong", "Get-Date"));
                Assert.Equal(7, Adapter.localPowershellVersion());
                Assert.Null(Adapter.getTrustedHosts("127.0.0.1"));
            }
        }

        [Fact]
        public void networkChecksAnswerForThisMachineAndFailForAnUnresolvableName()
        {
            using (new Work())
            {
                Assert.Equal(1, Adapter.pingTest("127.0.0.1"));
                Assert.Equal(0, Adapter.pingTest(Nowhere));
                string fqdn = Dns.GetHostEntry(Dns.GetHostName()).HostName;
                Assert.Equal(fqdn, Adapter.getFQDN(Dns.GetHostName()));
                Assert.Null(Adapter.getFQDN(Nowhere));
                // isSameDomain must be true exactly when this host's fully qualified name contains
                // a dot.
                Assert.Equal(fqdn.Contains('.'), Adapter.isSameDomain(Dns.GetHostName()));
                Assert.False(Adapter.isSameDomain(Nowhere));
            }
        }

        [Fact]
        public void getSystemRAMSizeInBytesTellsThePhysicalMemory()
        {
            using (new Work())
            {
                long ram = long.Parse(Adapter.getSystemRAMSizeInBytes());
                // The first line of /proc/meminfo is MemTotal in kB, so 16384000 kB gives
                // 16777216000 bytes, and the adapter's figure must lie between half of that and
                // the whole.
                long total = long.Parse(File.ReadLines("/proc/meminfo").First().Split(' ', System.StringSplitOptions.RemoveEmptyEntries)[1]) * 1024;
                Assert.InRange(ram, total / 2, total);
            }
        }
    }
}
