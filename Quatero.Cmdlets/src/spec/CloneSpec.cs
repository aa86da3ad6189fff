/*
 * Bundles the inputs of one clone run: the source VM reference, the clones to make keyed by string
 * with a VmSpec each, and the destination storage spec. Memory, CPU count and pool name are
 * settable after construction.
 */
using System.Collections.Generic;
using XenAPI;

namespace Quatero.Cmdlets.spec
{
    public class CloneSpec
    {
        public XenRef<VM> Source { get; private set; }
        public Dictionary<string, VmSpec> Clones { get; private set; }
        public StorageRepositorySpec DestinationSrSpec { get; private set; }
        public string XenDesktopPoolName { get; set; }
        public long Memory { get; set; }
        public int NumberOfCPUs { get; set; }

        public CloneSpec(XenRef<VM> source, Dictionary<string, VmSpec> clones, StorageRepositorySpec destinationSrSpec)
        {
            Source = source;
            Clones = clones;
            DestinationSrSpec = destinationSrSpec;
        }

        public override string ToString()
        {
            // A missing Clones dictionary prints as -1 clones, which tells it apart from an empty
            // one.
            return string.Format("CloneSpec({0}, {1} clones, {2}, {3}, {4}", 
                Source != null ? Source.opaque_ref : "null", 
                Clones != null ? Clones.Count : -1,
                DestinationSrSpec != null ? DestinationSrSpec.ToString() : "null",
                Memory,
                NumberOfCPUs);
        }
    }
}
