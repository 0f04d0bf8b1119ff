/*
 * Runs PowerShell and network checks for this machine and for SharePoint farms, and reports
 * results as strings or 1/0 flags instead of throwing. Several methods build a fresh local or
 * WS-Man runspace and pass it to runScript, which opens it, runs one script, then closes and
 * disposes it. runScript returns the output, or null if the pipeline reported errors. Every method
 * here catches its own exceptions, logs them and returns a fixed failure value.
 */
using System;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.NetworkInformation;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        public static string isSharePointAvailable(int check)
        {
            try
            {
                Collection<PSObject> output = runScript(RunspaceFactory.CreateRunspace(), snapInAndHelpers + "(Get-SPFarm).BuildVersion", "isSharePointAvailable");
                if (output != null && output.Count > 0 && output[0] != null)
                {
                    string buildVersion = output[0].ToString();
                    // Version.Parse throws on text that is not a version; the catch handles it and
                    // the method returns "false".
                    if (check == 0 || Version.Parse(buildVersion).Major == check)
                        return buildVersion;
                }
            }
            catch (Exception e)
            {
                log("isSharePointAvailable Exception : " + e);
            }
            return "false";
        }

        /// <summary>
        /// Runs the getScriptFor script for tableName and writes the output through
        /// printCollection. Returns "success", or the exception message on failure so the caller
        /// can show it.
        /// </summary>
        public static string sharePointFarmConfig(string serverAddress, string userName, string password, string columnSeparator, string tableName, bool isServerSide, bool is2010, bool useCredSSP)
        {
            try
            {
                Runspace runspace = getRunspace(userName, password, serverAddress, is2010 ? "sp2010" : "sp2013", useCredSSP, isServerSide);
                using (runspace)
                {
                    runspace.Open();
                    Pipeline pipeline = runspace.CreatePipeline();
                    pipeline.Commands.AddScript(getScriptFor(tableName, null, null, null, null));
                    var output = pipeline.Invoke();
                    printCollection(output, tableName, columnSeparator);
                    runspace.Close();
                }
                return "success";
            }
            catch (Exception e)
            {
                log("sharePointFarmConfig Exception : " + e);
                return e.Message;
            }
        }

        /// <summary>
        /// Returns 1 when the command ran with no pipeline errors, even with empty output. Returns
        /// 0 on errors or exceptions.
        /// </summary>
        public static int localPowerShellExecute(string command)
        {
            try
            {
                if (runScript(RunspaceFactory.CreateRunspace(), command, "localPowerShellExecute") != null)
                    return 1;
            }
            catch (Exception e)
            {
                log("localPowerShellExecute Exception : " + e);
            }
            return 0;
        }

        public static int remotePowerShellExecute(string remoteIpAddress, string userName, string password, string command)
        {
            try
            {
                // Same 1/0 contract as localPowerShellExecute, but the runspace connects through
                // openWsManConnection to the remote host.
                if (runScript(RunspaceFactory.CreateRunspace(openWsManConnection(userName, password, remoteIpAddress, false)), command, "remotePowerShellExecute") != null)
                    return 1;
            }
            catch (Exception e)
            {
                log("remotePowerShellExecute Exception : " + e);
            }
            return 0;
        }

        public static int localPowershellVersion()
        {
            try
            {
                // If runScript returns null or empty output, this indexing throws and is caught,
                // so 0 also means the version could not be read.
                return Convert.ToInt32(runScript(RunspaceFactory.CreateRunspace(), "$PSVersionTable.PSVersion.Major", "localPowershellVersion")[0].BaseObject);
            }
            catch (Exception e)
            {
                log("localPowershellVersion Exception : " + e);
            }
            return 0;
        }

        /// <summary>
        /// Returns the TrustedHosts value, an empty string when it is unset, or null when the
        /// script failed. A null output makes output.Count throw into the catch. remoteIpAddress
        /// appears only in log text.
        /// </summary>
        public static string getTrustedHosts(string remoteIpAddress)
        {
            try
            {
                Collection<PSObject> output = runScript(RunspaceFactory.CreateRunspace(), "(Get-Item WSMan:\\localhost\\Client\\TrustedHosts -ErrorAction Stop).Value", "getTrustedHosts " + remoteIpAddress);
                return output.Count > 0 && output[0] != null ? output[0].ToString() : "";
            }
            catch (Exception e)
            {
                log("getTrustedHosts " + remoteIpAddress + " Exception : " + e);
            }
            return null;
        }

        /// <summary>
        /// Takes ownership of the runspace: the using block disposes it, so callers must pass a new
        /// one on each call. When the pipeline had errors, only the first error record is logged
        /// and null is returned.
        /// </summary>
        public static Collection<PSObject> runScript(Runspace runspace, string script, string name)
        {
            try
            {
                using (runspace)
                {
                    runspace.Open();
                    Pipeline pipeline = runspace.CreatePipeline();
                    pipeline.Commands.AddScript(script);
                    Collection<PSObject> output = pipeline.Invoke();
                    runspace.Close();
                    if (!pipeline.HadErrors)
                        return output;
                    log(name + " Error : " + pipeline.Error.Read());
                }
            }
            catch (Exception e)
            {
                log(name + " Exception : " + e);
            }
            return null;
        }

        public static int pingTest(string ipAddressOrHostName)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    // Waits up to 5000 ms. Any status other than Success gives 0, and so does a
                    // name that cannot be resolved, since it throws.
                    if (ping.Send(ipAddressOrHostName, 5000).Status == IPStatus.Success)
                        return 1;
                }
            }
            catch (Exception e)
            {
                log("pingTest Exception : " + e);
            }
            return 0;
        }

        /// <summary>
        /// Compares the text after the first dot of both fully qualified names, ignoring case.
        /// "srv1.dept.local" and "pc7.dept.local" both give "dept.local", so the result is true. A
        /// single-label name gives an empty domain and the result is false.
        /// </summary>
        public static bool isSameDomain(string hostNameOrAddress)
        {
            try
            {
                string hostName = getFQDN(hostNameOrAddress);
                string machineName = getFQDN(Dns.GetHostName());
                string hostDomain = hostName.Contains(".") ? hostName.Substring(hostName.IndexOf('.') + 1) : "";
                string machineDomain = machineName.Contains(".") ? machineName.Substring(machineName.IndexOf('.') + 1) : "";
                return hostDomain.Length > 0 && hostDomain.Equals(machineDomain, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                log("isSameDomain Exception : " + e);
            }
            return false;
        }

        public static string getSystemRAMSizeInBytes()
        {
            try
            {
                // Returns the total memory the garbage collector reports as available, as a
                // decimal string, or null on failure.
                return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes.ToString();
            }
            catch (Exception e)
            {
                log("getSystemRAMSizeInBytes Exception : " + e);
            }
            return null;
        }
    }
}
