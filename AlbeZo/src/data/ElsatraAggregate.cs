using System;
using System.Collections.Generic;
using System.Text;

namespace AlbeZo.data
{
	/// <summary>
	/// 
	/// Models a NetApp Aggregate  -  the collection of (usually) RAID 4 drives that provide physical protected block
	/// storage for the overlying volumes
	/// 
	/// </summary>
	[Serializable]
	public class ElsatraAggregate : ElsatraObject
	{
		public string Uuid { get; private set; }

		public Types Type { get; private set; }

		public States State { get; private set; }

		/// <summary>
		/// The sizes are in kb, per the constructor docs.
		/// </summary>
		public Int64 UsedSize { get; private set; }

		public Int64 TotalSize { get; private set; }

		/// <summary>
		/// This is the only size with a public setter, so it can be updated after construction
		/// while UsedSize and TotalSize stay fixed.
		/// </summary>
		public Int64 AvailableSize { get; set; }

		public BlockTypes BlockType { get; private set; }

		/// <summary>
		/// volumes that intersect this aggregate - only volume names, because the object is also available independently
		/// (and we don't want to rely on the data/cluster vserver at construction time)
		/// </summary>
		public HashSet<string> VolumeNames
		{
			get
			{
				return (volumeNames);
			}

			set
			{
				volumeNames = value;
			}
		}
		/// <summary>
		/// Defaults to an empty set so the three argument constructor paths never leave this null.
		/// The nine argument constructor stores the caller's set as given, so a null passed there
		/// stays null.
		/// </summary>
		private HashSet<string> volumeNames = new HashSet<string>();

		/// <summary>
		/// is this aggregate striped - a property from select/get
		/// </summary>
		public bool IsStriped { get; set; }

		/// <summary>
		/// home node name of this aggregate
		/// </summary>
		public string HomeNodeName { get; set; }

		public enum Types
		{
			AGGR,
			TRAD
		}

		public enum States
		{
			UNKNOWN,
			CREATING,
			DESTROYING,
			FAILED,
			FROZEN,
			INCONSISTENT,
			IRON_RESTRICTED,
			MOUNTING,
			OFFLINE,
			ONLINE,
			PARTIAL,
			QUIESCED,
			QUIESCING,
			RESTRICTED,
			REVERTED,
			UNMOUNTED,
			UNMOUNTING
		}

		public enum BlockTypes
		{
			BLOCK_TYPE_32_BIT,
			BLOCK_TYPE_64_BIT
		}

		/// <summary>
		/// A parameterless constructor leaves Name, Uuid and the sizes at their defaults. Type,
		/// State and BlockType then hold their first enum members: AGGR, UNKNOWN and
		/// BLOCK_TYPE_32_BIT.
		/// </summary>
		public ElsatraAggregate()
        {
        }

		/// <summary>
		/// Constructs a ElsatraAggregate object with the specified parameters
		/// </summary>
		/// <param name="name">the name of the aggregate</param>
		/// <param name="availableSize">the available (free) size of the aggregate in kb</param>
		public ElsatraAggregate(string name, Int64 availableSize) : base(name)
		{
			AvailableSize = availableSize;
		}

		/// <summary>
		/// Constructs a ElsatraAggregate object with the specified parameters
		/// </summary>
		/// <param name="name">the name of the aggregate</param>
		/// <param name="uuid">the unique identifier of the aggregate</param>
		/// <param name="type">the aggregate type (one of AGGR, TRAD)</param>
		/// <param name="state">the state of the aggregate (one of the ElsatraAggregate.States enum)</param>
		/// <param name="usedSize">the used size of the aggregate in kb</param>
		/// <param name="totalSize">the total size of the aggregate in kb</param>
		/// <param name="availableSize">the available (free) size of the aggregate in kb</param>
		/// <param name="blockType">the file system block-type of the aggregate (one of the ElsatraAggregate.BlockTypes enum)</param>
		public ElsatraAggregate(string name, string uuid, Types type, States state, Int64 usedSize, Int64 totalSize, Int64 availableSize, BlockTypes blockType) : this(name, availableSize)
		{
			Uuid = uuid;
			Type = type;
			State = state;
			UsedSize = usedSize;
			TotalSize = totalSize;
			AvailableSize = availableSize;
			BlockType = blockType;
		}

		public ElsatraAggregate(string name, string uuid, Types type, States state, Int64 usedSize, Int64 totalSize, Int64 availableSize, BlockTypes blockType, HashSet<string> volumeNames) : this(name, uuid, type, state, usedSize, totalSize, availableSize, blockType)
		{
			// The caller's set is kept, not copied, so later changes to it show through here.
			this.volumeNames = volumeNames;
		}

		public override string ToString()
		{
			StringBuilder b = new StringBuilder();

			b.Append("ElsatraAggregate[");
			b.Append("name=").Append(Name);
			b.Append(", ");
			b.Append("type=").Append(Type);
			b.Append(", ");
			b.Append("used size=").Append(UsedSize);
			b.Append(", ");
			b.Append("total size=").Append(TotalSize);
			b.Append(", ");
			b.Append("available size=").Append(AvailableSize);
			b.Append(", ");
			b.Append("block type=").Append(BlockType);
			b.Append("]");

			return (b.ToString());
		}

		public override bool Equals(object obj)
		{
			return ((obj is ElsatraAggregate) && this == (ElsatraAggregate)obj);
		}

		public override int GetHashCode()
		{
			// Only Name and Uuid are hashed, the same pair operator == compares, so size and state
			// changes never alter the hash while the object sits in a set or dictionary.
			int hash = 17;

			if (Name != null)
			{
				hash = (hash * 23) + Name.GetHashCode();
			}

			if (Uuid != null)
			{
				hash = (hash * 23) + Uuid.GetHashCode();
			}

			return (hash);
		}

		public static bool operator ==(ElsatraAggregate x, ElsatraAggregate y)
		{
			if (Object.ReferenceEquals(x, y))
			{
				return (true);
			}

			if (((object)x == null) || ((object)y == null))
			{
				return (false);
			}

			// Identity is name plus uuid only. Two snapshots of the same aggregate with different
			// sizes or states compare equal.
			return (x.Name == y.Name && x.Uuid == y.Uuid);
		}

		public static bool operator !=(ElsatraAggregate x, ElsatraAggregate y)
		{
			return (! (x == y));
		}
	}
}
