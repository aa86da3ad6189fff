/*
 * Describes a storage repository; its values cannot change after construction. Each constructor
 * chains to the shorter one and adds fields, so Type and the mount fields stay null when a shorter
 * form is used. Equality and hashing use only Uuid, so instances built by different queries
 * compare equal.
 */
using System;
using XenAPI;

namespace Chronophasia.data
{
    public class StorageRepository
    {
        internal XenRef<SR> XenRef { get; private set; }
        public string Name { get; private set; }

        public string Uuid { get; private set; }

        public string Type { get; private set; }

        public string MountServer { get; private set; }

        public string MountPath { get; private set; }

        internal StorageRepository(XenRef<SR> xenRef, string name, string uuid)
        {
            XenRef = xenRef;
            Name = name;
            Uuid = uuid;
        }

        internal StorageRepository(XenRef<SR> xenRef, string name, string uuid, string type)
            : this(xenRef, name, uuid)
        {
            Type = type;
        }

        internal StorageRepository(XenRef<SR> xenRef, string name, string uuid, string type, string mountServer, string mountPath)
            : this(xenRef, name, uuid, type)
        {
            MountServer = mountServer;
            MountPath = mountPath;
        }

        /// <summary>
        /// Uuid must be non-null here and in GetHashCode, since both call methods on it.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool e = false;
            if (obj is StorageRepository)
            {
                StorageRepository other = (StorageRepository)obj;
                e = this.Uuid.Equals(other.Uuid);
            }
            return e;
        }

        public override int GetHashCode()
        {
            return Uuid.GetHashCode();
        }
    }
}
