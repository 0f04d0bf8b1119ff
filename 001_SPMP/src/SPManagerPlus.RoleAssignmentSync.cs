/*
 * Syncs the role assignments of one site collection between two change tokens and writes them to
 * the delimited file for baseTableToFill. The method builds a credential, lets
 * siteRoleAssignmentsAndMemberHelper fill the list using the token range, then hands the list to
 * fileWrite. It returns nothing, so success or failure shows only in the log.
 */
using System;
using System.Collections.Generic;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        public static void syncingSPMPRoleAssignments(String siteUrl, String userName, String password, String baseTableToFill, String contentDatabaseId,
                                        String webAppId, String farmId, String version, Boolean isOnPremise, Boolean isServerSide,
                                        String lastChangeToken, String currentChangeToken, String columnSeparator)
        {
            SPMP.log("RoleAssignment Sync begins for " + siteUrl + " Last Token " + lastChangeToken + " Current token " + currentChangeToken);
            List<SPManagerPlus.SPMPRoleAssignment> roleAssignmentList = new List<SPManagerPlus.SPMPRoleAssignment>();
            try
            {
                SPManagerPlus.CredentialSharePoint credential = new SPManagerPlus.CredentialSharePoint();
                credential.setUserName(userName);
                credential.setPassword(password);
                // The last and current change tokens are passed through so the helper can limit
                // its work to that range.
                SPManagerPlus.siteRoleAssignmentsAndMemberHelper(siteUrl, contentDatabaseId, webAppId, farmId, credential, roleAssignmentList,
                                        isOnPremise, isServerSide, lastChangeToken, currentChangeToken);
                // Runs only if the helper returns without throwing; an exception skips writing the
                // file.
                SPManagerPlus.fileWrite(roleAssignmentList, baseTableToFill, columnSeparator);
            }
            catch (Exception ex)
            {
                SPMP.log("SPMP.SPManagerPlus.syncingSPMPRoleAssignments " + ex);
            }
        }
    }
}
