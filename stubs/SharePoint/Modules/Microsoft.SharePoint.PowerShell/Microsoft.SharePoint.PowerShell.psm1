# Stand-in for SharePoint's farm PowerShell (the Microsoft.SharePoint.PowerShell snap-in): the commands the
# project's farm scripts call, returning the server types of the SharePoint.StandIn assembly over its world.
# PowerShell 7 has no snap-ins, so Get-PSSnapin/Add-PSSnapin are answered here once the module is loaded.
if (-not ([AppDomain]::CurrentDomain.GetAssemblies() | Where-Object { $_.GetName().Name -eq 'SharePoint.StandIn' })) {
    [void][Reflection.Assembly]::Load('SharePoint.StandIn')
}

function Get-PSSnapin { [CmdletBinding()] param($Name) [pscustomobject]@{ Name = 'Microsoft.SharePoint.PowerShell' } }

function Add-PSSnapin { [CmdletBinding()] param($Name) }

function Select-Limit($items, $Limit) { if ("$Limit" -in 'All', '') { $items } else { $items | Select-Object -First ([int]$Limit) } }

function Get-SPFarm { [Microsoft.SharePoint.Administration.SPFarm]::GetAll() }

function Get-SPWebApplication {
    [CmdletBinding()] param([switch]$IncludeCentralAdministration)
    (Get-SPFarm).WebApplications | Where-Object { $IncludeCentralAdministration -or -not $_.IsAdministrationWebApplication }
}

function Get-SPContentDatabase { (Get-SPWebApplication -IncludeCentralAdministration).ContentDatabases }

function Get-SPSite {
    [CmdletBinding()] param([Parameter(Position = 0)]$Identity, $Limit = 20, [Parameter(ValueFromPipeline = $true)]$WebApplication)
    begin { $sites = @() }
    process {
        if ($Identity) {
            $site = (Get-SPWebApplication -IncludeCentralAdministration).Sites | Where-Object { $_.Url -eq "$Identity".TrimEnd('/') }
            if ($site) { $sites += $site } else { Write-Error "Cannot find an SPSite object with Id or Url: $Identity." }
        }
        elseif ($WebApplication) { $sites += $WebApplication.Sites }
        else { $sites += (Get-SPWebApplication -IncludeCentralAdministration).Sites }
    }
    end { Select-Limit $sites $Limit }
}

function Get-SPWeb {
    [CmdletBinding()] param([Parameter(Position = 0)]$Identity, $Limit = 20, [Parameter(ValueFromPipeline = $true)]$Site)
    begin { $webs = @() }
    process {
        if ($Identity) {
            $web = (Get-SPSite -Limit All).AllWebs | Where-Object { $_.Url -eq "$Identity".TrimEnd('/') }
            if ($web) { $webs += $web } else { Write-Error "Cannot find an SPWeb object with Id or Url: $Identity." }
        }
        else { $webs += $Site.AllWebs }
    }
    end { Select-Limit $webs $Limit }
}

function Get-SPDeletedSite { (Get-SPFarm).DeletedSites }

function Get-SPEnterpriseSearchServiceApplication { New-Object Microsoft.Office.Server.Search.Administration.SearchServiceApplication }
