# Stands in for the storage vendor's PowerShell toolkit: the module manifest the program imports.
@{
    RootModule = 'DataONTAP.dll'
    ModuleVersion = '1.0'
    Description = 'Storage controller cmdlets over the lab'
}
