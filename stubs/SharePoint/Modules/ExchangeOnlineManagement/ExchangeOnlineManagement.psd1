# Stand-in for the ExchangeOnlineManagement module (Exchange Online PowerShell): see ExchangeOnlineManagement.psm1.
@{
    RootModule        = 'ExchangeOnlineManagement.psm1'
    ModuleVersion     = '3.0.0'
    GUID              = '6a4c1b2e-3d5f-4e7a-9b8c-0d1e2f3a4b5c'
    Description       = 'Stand-in for Exchange Online PowerShell over the SharePoint stand-in world'
    FunctionsToExport = @('Connect-ExchangeOnline', 'Search-UnifiedAuditLog')
    CmdletsToExport   = @()
    VariablesToExport = @()
    AliasesToExport   = @()
}
