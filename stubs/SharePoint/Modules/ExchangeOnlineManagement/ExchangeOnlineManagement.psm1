# Stand-in for the ExchangeOnlineManagement module (Exchange Online PowerShell): Connect-ExchangeOnline checks the
# credentials against the accounts of the SharePoint stand-in world (SharePointWorld.World, assembly SharePoint.StandIn,
# data file SPMP_STANDIN_DATA) and Search-UnifiedAuditLog returns the connected tenant's unified audit records.

$script:TenantName = $null

function Get-StandInWorld
{
    $type = [AppDomain]::CurrentDomain.GetAssemblies() | ForEach-Object { $_.GetType('SharePointWorld.World') } | Where-Object { $_ } | Select-Object -First 1
    if (-not $type) { $type = [Reflection.Assembly]::Load('SharePoint.StandIn').GetType('SharePointWorld.World') }
    $type::Current
}

function Connect-ExchangeOnline
{
    [CmdletBinding()]
    param([Parameter(Mandatory = $true)][pscredential] $Credential)

    $world = Get-StandInWorld
    $account = $world.FindAccount($Credential.UserName)
    if (-not $account -or $account.Password -ne $Credential.GetNetworkCredential().Password)
    {
        throw "AADSTS50126: Error validating credentials due to invalid username or password."
    }
    $tenant = $world.Tenants | Where-Object {
        ($_.Profiles | Where-Object { $world.FindAccount($_.AccountName) -eq $account }) -or
        ($_.Sites | Where-Object { $_.FindUser($account.LoginName) })
    } | Select-Object -First 1
    if (-not $tenant)
    {
        throw "User $($account.LoginName) belongs to no Exchange Online organization."
    }
    $script:TenantName = $tenant.Name
}

function Search-UnifiedAuditLog
{
    [CmdletBinding()]
    param(
        [Parameter(Mandatory = $true)][datetime] $StartDate,
        [Parameter(Mandatory = $true)][datetime] $EndDate,
        [string] $RecordType,
        [string] $SessionCommand,
        [string] $SessionId,
        [int] $ResultSize = 100
    )

    if (-not $script:TenantName)
    {
        throw "Search-UnifiedAuditLog: run Connect-ExchangeOnline first."
    }
    $tenant = (Get-StandInWorld).Tenants | Where-Object { $_.Name -eq $script:TenantName }
    $records = @($tenant.AuditRecords | Where-Object {
        $_.CreationDate -ge $StartDate -and $_.CreationDate -le $EndDate -and (-not $RecordType -or $_.RecordType -eq $RecordType)
    } | Sort-Object CreationDate -Descending)

    # A session's pages follow each other across calls (and runspaces) of the process.
    $sessions = [AppDomain]::CurrentDomain.GetData('ExchangeOnlineStandIn.Sessions')
    if (-not $sessions)
    {
        $sessions = [hashtable]::Synchronized(@{})
        [AppDomain]::CurrentDomain.SetData('ExchangeOnlineStandIn.Sessions', $sessions)
    }
    $start = 0
    if ($SessionId)
    {
        if ($sessions.ContainsKey($SessionId)) { $start = $sessions[$SessionId] }
        $sessions[$SessionId] = $start + $ResultSize
    }

    $index = $start
    foreach ($record in ($records | Select-Object -Skip $start -First $ResultSize))
    {
        $index++
        [pscustomobject]@{
            RecordType   = $record.RecordType
            CreationDate = $record.CreationDate
            UserIds      = $record.UserIds
            Operations   = $record.Operations
            AuditData    = $record.AuditData
            ResultIndex  = $index
            ResultCount  = $records.Count
            Identity     = if ((ConvertFrom-Json $record.AuditData).Id) { (ConvertFrom-Json $record.AuditData).Id }
                           else { [guid]::new([Security.Cryptography.MD5]::HashData([Text.Encoding]::UTF8.GetBytes($record.AuditData))) }
        }
    }
}
