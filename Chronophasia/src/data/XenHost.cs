/*
 * Holds a host's properties as read by HostUtil, plus Username and Password, which are settable
 * and filled from saved credentials. Identity rests solely on Uuid, which is what lets LunUtil's
 * dictionary treat separately built objects for the same host as one key.
 */
using System;
using System.Collections.Generic;

namespace Chronophasia.data
{
    public class XenHost
    {
        internal XenAPI.XenRef<XenAPI.Host> XenRef { get; private set; }
        public string Name { get; private set; }
        public string Address { get; private set; }
        public string Uuid { get; private set; }
        public string Version { get; private set; }
        public int CpuCount { get; private set; }
        public long Memory { get; private set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public bool Master { get; private set; }
        public List<StorageRepository> StorageRepositories { get; private set; }

        public XenHost(XenAPI.XenRef<XenAPI.Host> XenRef, string name, string address, string uuid, bool master, string version, 
            int cpuCount, long memory, List<StorageRepository> storageRepositories)
        {
            this.XenRef = XenRef;
            this.Name = name;
            this.Address = address;
            this.Uuid = uuid;
            this.Version = version;
            this.CpuCount = cpuCount;
            this.Memory = memory;
            this.StorageRepositories = storageRepositories;
            this.Master = master;
        }

        /// <summary>
        /// Requires an exact runtime type match, so an instance of a derived type never equals a
        /// XenHost.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (this.GetType() != obj.GetType()) return false;
            return Equals((XenHost)obj);
        }

        public bool Equals(XenHost obj)
        {
            if (obj == null) return false;
            if (object.ReferenceEquals(this, obj)) return true;
            return object.Equals(this.Uuid, obj.Uuid);
        }

        public override int GetHashCode()
        {
            // Hashes an anonymous object holding only Uuid. A null Uuid is allowed, which matches
            // object.Equals in Equals(XenHost).
            return new { Uuid }.GetHashCode();
        }
    }
}
