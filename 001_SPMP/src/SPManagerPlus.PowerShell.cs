/*
 * Builds PowerShell runspaces (local in-process, out-of-process for a given PowerShell version, or
 * remote over WinRM), writes PowerShell output to delimited text files and resolves host names.
 * getRunspace chooses the kind of runspace from isServerSide and version and uses
 * openWsManConnection for the remote case. Runspaces are returned unopened, so callers must open
 * and dispose them. Failures are logged and give null.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        /// <summary>
        /// Writes one line per output object to ../temp/&lt;baseTableToFill&gt;.txt, relative to
        /// the working directory; CreateText replaces any existing file. Every property value
        /// except one named exactly "exception" is written in property order, joined by
        /// columnSeparator, with null written as empty. CR and LF become spaces so a value with
        /// line breaks cannot split a row. Example: Title "A\r\nB", Url "u", an empty exception and
        /// separator "|" give "A  B|u". A non-empty exception value is logged instead of written.
        /// </summary>
        public static void printCollection(Collection<PSObject> output, string baseTableToFill, string columnSeparator)
        {
            try
            {
                using (StreamWriter sw = System.IO.File.CreateText("../temp/" + baseTableToFill + ".txt"))
                {
                    foreach (PSObject obj in output)
                    {
                        List<string> values = new List<string>();
                        foreach (PSPropertyInfo psPropertyInfo in obj.Properties)
                        {
                            if (!psPropertyInfo.Name.Equals("exception"))
                                values.Add(Convert.ToString(psPropertyInfo.Value));
                            else if (!String.IsNullOrEmpty(Convert.ToString(psPropertyInfo.Value)))
                                log("printCollection " + baseTableToFill + " Exception " + psPropertyInfo.Value);
                        }
                        sw.WriteLine(String.Join(columnSeparator, values).Replace("\r", " ").Replace("\n", " "));
                    }
                }
            }
            catch (Exception e)
            {
                log("printCollection Exception " + e);
            }
        }

        public static WSManConnectionInfo openWsManConnection(string userName, string password, string computerName, bool useCredSSP)
        {
            try
            {
                PSCredential credential = new PSCredential(userName, stringToSecureString(password));
                // Port 5985 over http is WinRM's default HTTP listener, and the shell URI selects
                // the default Microsoft.PowerShell endpoint.
                WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri("http://" + computerName + ":5985/wsman"),
                    "http://schemas.microsoft.com/powershell/Microsoft.PowerShell", credential);
                // CredSSP lets the remote session pass these credentials on to a further server;
                // otherwise WinRM negotiates its default mechanism.
                connInfo.AuthenticationMechanism = useCredSSP ? AuthenticationMechanism.Credssp : AuthenticationMechanism.Default;
                return connInfo;
            }
            catch (Exception e)
            {
                log("openWsManConnection Exception " + e);
            }
            return null;
        }

        public static Runspace getRunspace(string userName, string password, string computerName, string version, bool useCredSSP, bool isServerSide)
        {
            try
            {
                // Client side always means a remote runspace on computerName. If
                // openWsManConnection returned null, CreateRunspace throws and this method returns
                // null.
                if (!isServerSide)
                    return RunspaceFactory.CreateRunspace(openWsManConnection(userName, password, computerName, useCredSSP));
                // On the server, "sp2016", "sp2013" and "online" (case-sensitive) get an
                // in-process runspace of the current host. Any other version string gets an
                // out-of-process PowerShell 2.0 runspace, and a null version throws and returns
                // null.
                if (version.Equals("sp2016") || version.Equals("sp2013") || version.Equals("online"))
                    return RunspaceFactory.CreateRunspace();
                return getRunspaceForPowerShellVersion(2);
            }
            catch (Exception e)
            {
                log("getRunspace Exception " + e);
            }
            return null;
        }

        public static Runspace getRunspaceForPowerShellVersion(int version)
        {
            try
            {
                // Starts a separate PowerShell process asking for the given major version, for
                // example 2 gives 2.0, with no type table and no WOW64 redirection.
                return RunspaceFactory.CreateOutOfProcessRunspace(null, new PowerShellProcessInstance(new Version(version, 0), null, null, false));
            }
            catch (Exception e)
            {
                log("getRunspaceForPowerShellVersion Exception " + e);
            }
            return null;
        }

        public static string getFQDN(string hostNameOrAddress)
        {
            try
            {
                // Resolves a short name to the host name DNS reports for it; an IP address goes
                // through a reverse lookup.
                return Dns.GetHostEntry(hostNameOrAddress).HostName;
            }
            catch (Exception e)
            {
                log("getFQDN Exception " + e);
            }
            return null;
        }
    }
}
