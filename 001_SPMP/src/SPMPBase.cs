/*
 * Static helpers shared through inheritance by the SharePoint readers: logging that forwards to
 * the adapter, small conversions of dates, account names and permission sets, and a credential
 * holder. Every conversion catches its own exceptions, logs them through log and returns a
 * fallback value instead of throwing.
 */
using System;
using System.Security;
using Microsoft.SharePoint.Client;
using SPMPAdapter;

namespace SPMP
{
    public class SPMP
    {
        public static void log(string message)
        {
            Adapter.log(message);
        }

        public static void log_mgmt(string message)
        {
            Adapter.log_mgmt(message);
        }

        /// <summary>
        /// Converts to UTC first, so a local or unspecified-kind value is shifted before
        /// subtracting the Unix epoch. For example, a UTC time exactly one day after the epoch
        /// gives 86400000.
        /// </summary>
        public static double ConvertToMilliseconds(DateTime date)
        {
            try
            {
                return (date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            }
            catch (Exception e)
            {
                log("ConvertToMilliseconds Exception : " + e);
                return 0;
            }
        }

        /// <summary>
        /// Copies the characters one by one into a new SecureString, so an empty string gives an
        /// empty one. A null password throws inside the loop, and the method then returns null.
        /// </summary>
        public static SecureString stringToSecureString(string password)
        {
            try
            {
                SecureString secure = new SecureString();
                foreach (char c in password)
                {
                    secure.AppendChar(c);
                }
                return secure;
            }
            catch (Exception e)
            {
                log("stringToSecureString Exception : " + e);
                return null;
            }
        }

        public static string getUserAlone(string userName)
        {
            try
            {
                return userName.Substring(userName.IndexOf('\\') + 1);
            }
            catch (Exception e)
            {
                log("getUserAlone Exception : " + e);
                return userName;
            }
        }

        public static string getDomainAlone(string userName)
        {
            try
            {
                int index = userName.IndexOf('\\');
                return index < 0 ? "" : userName.Substring(0, index);
            }
            catch (Exception e)
            {
                log("getDomainAlone Exception : " + e);
                return "";
            }
        }

        /// <summary>
        /// Sets bit n of the mask when PermissionKind n+1 is granted and returns the mask as a
        /// decimal string. For example, granting only kinds 1 and 2 sets bits 0 and 1 and gives
        /// "3". Kinds above 64 are not examined.
        /// </summary>
        public static string basePermissions(BasePermissions permissions)
        {
            try
            {
                ulong mask = 0;
                for (int bit = 0; bit < 64; bit++)
                    if (permissions.Has((PermissionKind)(bit + 1)))
                        mask |= 1UL << bit;
                return mask.ToString();
            }
            catch (Exception e)
            {
                log("basePermissions Exception : " + e);
                return null;
            }
        }

        /// <summary>
        /// Plain name and password pair; the inventory and document helpers read both through the
        /// getters when calling getClientContext.
        /// </summary>
        public class CredentialSharePoint
        {
            private string userName;
            private string password;

            public string getUserName()
            {
                return userName;
            }

            public void setUserName(string userName)
            {
                this.userName = userName;
            }

            public string getPassword()
            {
                return password;
            }

            public void setPassword(string password)
            {
                this.password = password;
            }
        }
    }
}
