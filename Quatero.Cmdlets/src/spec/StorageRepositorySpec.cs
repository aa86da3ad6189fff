/*
 * Describes a storage repository target, either an existing SR given by reference or volumes to
 * create, with names, container, size, space reserve, growth settings, protocol and port names.
 * Each constructor fills a different subset of the properties. Properties a constructor does not
 * set keep their default value, so the form used decides which values mean anything.
 */
using XenAPI;
using System.Collections;
using System.Collections.Generic;
using Quatero.Cmdlets.data;

namespace Quatero.Cmdlets.spec
{
    public class StorageRepositorySpec
    {
        public string GoldVolumeName { get; private set; }
        public List<string> Names { get; private set; }
        public string Container { get; private set; }
        public string Size { get; private set; }
        public string SpaceReserve { get; private set; }
        public bool AutoGrow { get; set; }
        public string IncrementSize { get; set; }
        public string MaximumSize { get; set; }
        /// <summary>
        /// Built from the Hashtable only by the two growth-aware constructors; the SR constructor
        /// and both protocol constructors leave it null.
        /// </summary>
        internal VolumeOptions VolOptions { get; set; }
        public XenRef<SR> Sr { get; private set; }
        public bool IsCreateVolumeWrapper { get; set; }
        public SrProtocols Protocol { get; set; }
        public string[] WorldWidePortNames { get; set; }

        /// <summary>
        /// Wraps an existing SR: only Sr and an empty Names list are set, so Names is not null on
        /// this path.
        /// </summary>
        public StorageRepositorySpec(XenRef<SR> sr) 
        { 
            Sr = sr; 
            Names = new List<string>();
        }

        /// <summary>
        /// Single-volume form: the name becomes the only entry of a new Names list, and the
        /// protocol is fixed to NFS.
        /// </summary>
        public StorageRepositorySpec(
            string name,
            string container,
            string size,
            string spaceReserve,
            bool autoGrow,
            string incrementSize,
            string maximumSize,
            Hashtable volumeOptions)
        {
            Names = new List<string>();
            Names.Add(name);
            Container = container;
            Size = size;
            SpaceReserve = spaceReserve;
            AutoGrow = autoGrow;
            IncrementSize = incrementSize;
            MaximumSize = maximumSize;
            VolOptions = new VolumeOptions(volumeOptions);
            Protocol = SrProtocols.NFS;
        }

        /// <summary>
        /// Many-volume form with a gold volume name. The caller's list is stored by reference, not
        /// copied, so later changes to it show through Names.
        /// </summary>
        public StorageRepositorySpec(
            string goldVolumeName,
            List<string> names,
            string container,
            string size,
            string spaceReserve,
            bool autoGrow,
            string incrementSize,
            string maximumSize,
            Hashtable volumeOptions)
        {
            GoldVolumeName = goldVolumeName;
            Names = names;
            Container = container;
            Size = size;
            SpaceReserve = spaceReserve;
            AutoGrow = autoGrow;
            IncrementSize = incrementSize;
            MaximumSize = maximumSize;
            VolOptions = new VolumeOptions(volumeOptions);
            Protocol = SrProtocols.NFS;
        }

        /// <summary>
        /// The caller chooses the protocol here; growth settings, VolOptions and GoldVolumeName are
        /// not set.
        /// </summary>
        public StorageRepositorySpec(
            string name, 
            string container, 
            string size, 
            string spaceReserve, 
            SrProtocols protocol)
        {
            Names = new List<string>();
            Names.Add(name);
            Container = container;
            Size = size;
            SpaceReserve = spaceReserve;
            Protocol = protocol;
        }

        public StorageRepositorySpec(
            List<string> names,
            string container,
            string size,
            string spaceReserve,
            SrProtocols protocol)
        {
            Names = names;
            Container = container;
            Size = size;
            SpaceReserve = spaceReserve;
            Protocol = protocol;
        }
    }
}
