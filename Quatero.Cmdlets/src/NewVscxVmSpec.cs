using System.Management.Automation;
using log4net;
using Quatero.Cmdlets.spec;

namespace Quatero.Cmdlets
{
    /// <summary>
    /// Create a new virtual machine spec.
    /// </summary>
    /// <example>
    /// PS> $vmspec = New-VscxVmSpec 3
    /// 
    /// This will create three VM specs with default modifiers. This is the same as doing:
    /// 
    /// PS> $vmspec = New-VscxVmSpec -Count 3 -PowerOn:$false -NamePrefix "clone"
    /// </example>
    [Cmdlet(VerbsCommon.New, "VscxVmSpec")]
    public class NewVscxVmSpec : PSCmdlet
    {
        private static readonly ILog logger = CmdletsLogManager.GetLogger(typeof(NewVscxVmSpec));
        
        /// <summary>
        /// The number of virtual machine clones to create. Required.
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, HelpMessage = "The number of new VM clones to create.")]
        public int Count
        { get; set; }

        /// <summary>
        /// Whether to automatically power on the virtual machines once they have been cloned.
        /// </summary>
        [Parameter(Position = 1, HelpMessage = "Power on each of the new VMs after it is created.")]
        public SwitchParameter PowerOn
        { get; set; }

        /// <summary>
        /// The prefix to prepend to each virtual machine name. Optional.
        /// </summary>
        [Parameter(Position = 2, HelpMessage = "The prefix to prepend to each VM name. Defaults to \"clone\".")]
        public string Prefix
        { get; set; }

        /// <summary>
        /// The suffix to append to each virtual machine name. Optional.
        /// </summary>
        [Parameter(Position = 3, HelpMessage = "The suffix to append to each VM name. Defaults to blank.")]
        public string Suffix
        { get; set; }

        /// <summary>
        /// Zero pad all the numbers. Optional
        /// </summary>
        [Parameter(Position = 4, HelpMessage = "Pad the number with zeroes. E.g. for 100 VMs: 001,002,...,100")]
        public SwitchParameter ZeroPadded
        { get; set; }

        /// <summary>
        /// The number to start from. Optional, defaults to 1
        /// </summary>
        [Parameter(Position = 5, HelpMessage = "Create the first VM with this number, and increment by 1 for successive VMs. Defaults to 1.")]
        public string StartNumber
        { get; set; }
        
        /// <summary>
        /// Writes Count VmSpec objects named Prefix + number + Suffix, with numbers from
        /// StartNumber upward.
        /// </summary>
        protected override void ProcessRecord()
        {
            logger.Info("New-VscxVmSpec");

            // Make sure the inputs are valid.
            if (Count <= 0)
            {
                // Invalid number of instances.
                logger.ErrorFormat("Invalid number {0}", Count);
                this.WriteError(new ErrorRecord(new System.ArgumentException("Number must be a positive number"), "", ErrorCategory.InvalidArgument, Count));

                return;
            }
            // A StartNumber that is missing or not an integer quietly becomes 1, with no error
            // written.
            int startnum;
            if (string.IsNullOrEmpty(StartNumber) || !int.TryParse(StartNumber, out startnum))
            {
                startnum = 1;
            }
            // Zero is allowed, so "-StartNumber 0 -Count 3" gives clone0, clone1, clone2.
            if (startnum < 0)
            {
                // Invalid start number.
                logger.ErrorFormat("invalid startnum {0}", StartNumber);
                this.WriteError(new ErrorRecord(new System.ArgumentException("StartNumber must be >= 0"), "", ErrorCategory.InvalidArgument, StartNumber));

                return;
            }

            // Use default prefix if not specified.
            if (Prefix == null)
            {
                logger.Debug("No prefix specified, setting it to 'clone'");
                Prefix = "clone";
            }
            // Width of the largest number, used as the pad length. For example, startnum 1 and
            // Count 100 give the last number 100, a width of 3, and names clone001 to clone100.
            // With startnum 98 and Count 5 the width is 3, so the first name is clone098.
            int maxLength = 0;
            if (ZeroPadded.IsPresent)
            {
                logger.Debug("Zero padded");
                maxLength = (startnum + Count - 1).ToString().Length;
            }

            // Loops up to but not including startnum + Count, which gives exactly Count names. A
            // very large StartNumber plus Count can overflow int.
            for (int i = startnum, n = startnum + Count; i < n; i++)
            {
                string name;
                if (ZeroPadded.IsPresent)
                {
                    // A null Suffix adds nothing, because string concatenation treats null as
                    // empty.
                    name = Prefix + i.ToString().PadLeft(maxLength, '0') + Suffix;
                }
                else
                {
                    name = Prefix + i.ToString() + Suffix;
                }

                logger.InfoFormat("  {0}, poweron={1}", name, PowerOn);
                this.WriteObject(new VmSpec(name, PowerOn, null));
            }
            logger.Info("Done with New-VscxVmSpec");
        }
    }
}
