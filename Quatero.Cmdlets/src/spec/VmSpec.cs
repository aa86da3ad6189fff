/*
 * Describes one VM to create: its name, whether to start it, and an optional string-to-string MAC
 * address map that stays null when not given.
 */
using System.Collections.Generic;

namespace Quatero.Cmdlets.spec
{
    public class VmSpec
    {
        public string Name { get; private set; }
        public bool PowerOn { get; private set; }
        public Dictionary<string, string> MacAddresses { get; private set; }

        public VmSpec(string name, bool powerOn, Dictionary<string, string> macAddresses = null)
        {
            Name = name;
            PowerOn = powerOn;
            MacAddresses = macAddresses;
        }
    }
}
