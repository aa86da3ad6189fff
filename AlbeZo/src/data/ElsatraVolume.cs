/*
 * Describes a storage volume. The full constructor fixes the main facts: uuid, type, state, space
 * settings, snapshot reserve, sizes, and the names of the containing aggregate and parent volume.
 * Snapshot totals, autosize, Sis, mirroring, export, junction and consistency details have public
 * setters and are filled in afterwards. The name-only constructor leaves everything except Name at
 * its default. Equality and hashing go by Name alone, so two volume objects with the same name
 * count as one in sets and dictionaries whatever their other values.
 */
using System;
using System.Linq;
using System.Text;

namespace AlbeZo.data
{
    [Serializable]
    public class ElsatraVolume : ElsatraObject
    {
        #region Enums

        /// <summary>
        /// The class is [Serializable], so these enums are stored by numeric value, and reordering
        /// their members changes what stored data means.
        /// </summary>
        public enum Types
        {
            TRAD,
            FLEX
        }

        public enum States
        {
            OFFLINE,
            ONLINE,
            RESTRICTED
        }

        public enum SpaceGuarantees
        {
            NONE,
            VOLUME,
            FILE,
            PARTIAL
        }

        public enum SisStatuses
        {
            IDLE,
            ACTIVE,
            PENDING,
            UNDOING
        }

        #endregion

        #region Properties

        /// <summary>
        /// Properties from here down to ParentVolumeName can only be set by the full constructor.
        /// </summary>
        public String Uuid { get; private set; }

        public Types Type { get; private set; }

        public States State { get; private set; }

        public bool IsSpaceReserveEnabled { get; private set; }

        public SpaceGuarantees SpaceGuarantee { get; private set; }

        public int SnapshotReservePercentage { get; private set; }

        public long SnapshotReserveSize { get; private set; }

        public long UsedSize { get; private set; }

        public long TotalSize { get; private set; }

        public long AvailableSize { get; private set; }

        public String ContainingAggregateName { get; private set; }

        public String ParentVolumeName { get; private set; }

        /// <summary>
        /// From here on the setters are public, so these values can change after construction.
        /// </summary>
        public long TotalSnapshotSize { get; set; }

        public int UsedSizePercentage { get; set; }

        public int FractionalReservePercentage { get; set; }

        public long CloneChildCount { get; set; }

        public long AutoSizeIncrement { get; set; }

        public long AutoSizeMaximum { get; set; }

        public bool IsAutoSizeEnabled { get; set; }

        public bool IsSisEnabled { get; set; }

        public SisStatuses SisStatus { get; set; }

        public long SisSavedSize { get; set; }

        public int SisSavedPercentage { get; set; }

        /// <summary>
        /// Left at DateTime.MinValue when never set, as are the other date below.
        /// </summary>
        public DateTime LastSisBeginDate { get; set; }

        public DateTime LastSisEndDate { get; set; }

        public bool IsSnapMirrorSource { get; set; }

        public bool IsSnapMirrorDestination { get; set; }

        public String ExportPolicyName { get; set; }

        public String JunctionPath { get; set; }

        public bool IsVServerRoot { get; set; }

        public bool IsInconsistent { get; set; }
        #endregion

        /// <summary>
        /// Properties are left at null, 0 or false, and the enums at their 0 members: TRAD,
        /// OFFLINE, NONE and IDLE.
        /// </summary>
        public ElsatraVolume(String name) : base(name)
        {
        }

        public ElsatraVolume(String name, String uuid, Types type, States state, bool isSpaceReserveEnabled,
            SpaceGuarantees spaceGuarantee, int snapshotReservePercentage, long snapshotReserveSize, long usedSize,
            long totalSize, long availableSize, String containingAggregateName, String parentVolumeName)
            : base(name)
        {
            Uuid = uuid;
            Type = type;
            State = state;
            IsSpaceReserveEnabled = isSpaceReserveEnabled;
            SpaceGuarantee = spaceGuarantee;
            SnapshotReservePercentage = snapshotReservePercentage;
            SnapshotReserveSize = snapshotReserveSize;
            UsedSize = usedSize;
            TotalSize = totalSize;
            AvailableSize = availableSize;
            ContainingAggregateName = containingAggregateName;
            ParentVolumeName = parentVolumeName;
        }

        /// <summary>
        /// Sizes print as raw bytes here, unlike ElsatraLun, which prints gigabytes.
        /// </summary>
        public override String ToString()
        {
            // State and space guarantee print by enum member name, for example ONLINE.
            StringBuilder b = new StringBuilder();

            b.Append("ElsatraVolume[");
            b.Append("name=");
            b.Append(Name);
            b.Append(", ");
            b.Append("state=");
            b.Append(State);
            b.Append(", ");
            b.Append("space guarantee=");
            b.Append(SpaceGuarantee);
            b.Append(", ");
            b.Append("used size=");
            b.Append(UsedSize);
            b.Append(", ");
            b.Append("total size=");
            b.Append(TotalSize);
            b.Append(", ");
            b.Append("available size=");
            b.Append(AvailableSize);
            b.Append(", ");
            b.Append("containing aggregate name=");
            b.Append(ContainingAggregateName);
            b.Append("]");

            return b.ToString();
        }

        public override bool Equals(object obj)
        {
            // The cast makes == resolve to this class's operator, so only Name is compared and the
            // other properties are ignored.
            return obj is ElsatraVolume && this == (ElsatraVolume)obj;
        }

        public override int GetHashCode()
        {
            // Hashes only the name, matching ==; every volume with a null name hashes to 17, and
            // == also treats two null names as equal.
            int hash = 17;
            if (Name != null)
                hash = hash * 23 + Name.GetHashCode();
            return hash;
        }

        public static bool operator ==(ElsatraVolume x, ElsatraVolume y)
        {
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (((object)x == null) || ((object)y == null))
            {
                return false;
            }
            // String == is ordinal and case-sensitive, so "vol1" and "VOL1" are different volumes.
            return x.Name == y.Name;
        }

        public static bool operator !=(ElsatraVolume x, ElsatraVolume y)
        {
            // Negates == so that != and == always agree.
            return !(x == y);
        }

    }

}
