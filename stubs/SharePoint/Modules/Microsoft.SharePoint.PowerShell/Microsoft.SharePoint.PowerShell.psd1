# Stand-in for SharePoint's farm PowerShell (the Microsoft.SharePoint.PowerShell snap-in) over the stand-in's world.
@{
    RootModule = 'Microsoft.SharePoint.PowerShell.psm1'
    ModuleVersion = '15.0'
    GUID = '7c3b8a52-3f0e-4d52-9a57-1f4cb2e0a6d1'
    FunctionsToExport = @('Get-PSSnapin', 'Add-PSSnapin', 'Get-SPFarm', 'Get-SPWebApplication', 'Get-SPContentDatabase', 'Get-SPSite', 'Get-SPWeb',
        'Get-SPDeletedSite', 'Get-SPEnterpriseSearchServiceApplication')
    CmdletsToExport = @()
    VariablesToExport = @()
    AliasesToExport = @()
}
