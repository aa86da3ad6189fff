# The VSCX module that the program imports (Program.InitializePowershell): the Vscx cmdlets, with the storage
# toolkit nested so that its Na*/Nc* cmdlets resolve in the same runspace (the role checks and the scripts the
# cmdlets run inside themselves use them).
@{
    RootModule = 'Quatero.Cmdlets.dll'
    ModuleVersion = '1.0'
    NestedModules = @('DataONTAP\DataONTAP.psd1')
    Description = 'Provisions, resizes, deduplicates, destroys and clones storage repositories on storage controllers'
}
