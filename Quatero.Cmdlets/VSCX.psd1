# The VSCX module: the Vscx cmdlets, with the storage toolkit nested so their scripts find the Na*/Nc* cmdlets.
@{
    RootModule = 'Quatero.Cmdlets.dll'
    NestedModules = @('DataONTAP\DataONTAP.psd1')
    ModuleVersion = '2.0.1'
    Description = 'Vscx cmdlets'
}
