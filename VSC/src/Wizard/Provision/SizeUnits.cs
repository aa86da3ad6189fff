namespace VSC.Wizard.Provision
{
    /// <summary>
    /// The resize panel's size units, as indexes of its unit combo box (MB, GB, TB).
    /// </summary>
    static class SizeUnits
    {
        public const int MB = 0;
        public const int GB = 1;
        public const int TB = 2;
    }
}
