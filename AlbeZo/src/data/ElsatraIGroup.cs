/*
 * Holds an initiator group's name, protocol, operating system type, initiator list and ALUA flag,
 * and renders them as one line of text. Only the ALUA flag can change after construction.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AlbeZo.data
{
	/// <summary>
	/// 
	/// Models a NetApp initiator group - a set of initiators (WWPNs or IQNs) that can be granted access to exported 
	/// LUNs via calls to the ELSATRA API  
	/// 
	/// </summary>
	[Serializable]
	public class ElsatraIGroup : ElsatraObject
	{
		public Protocols Protocol { get; private set; }
		public OperatingSystems OperatingSystem { get; private set; }
		public ICollection<string> Initiators { get; private set; }

		public bool IsAluaEnabled { get; set; }

		public enum Protocols
		{
			FCP,
			ISCSI,
			MIXED,
			UNKNOWN
		}

		public enum OperatingSystems
		{
			AIX,
			DEFAULT,
			HPUX,
			LINUX,
			NETWARE,
			OPENVMS,
			SOLARIS,
			UNKNOWN,
			VMWARE,
			HYPER_V,
			XEN,
			WINDOWS
		}

		public ElsatraIGroup(string name, Protocols protocol, OperatingSystems operatingSystem, ICollection<string> initiators, bool isAluaEnabled) : base(name)
		{
			Protocol = protocol;
			OperatingSystem = operatingSystem;
			// The caller's collection is stored as given, not copied, and ToString enumerates it,
			// so it must not be null.
			Initiators = initiators;

			IsAluaEnabled = isAluaEnabled;
		}

		public override string ToString()
		{
			StringBuilder b = new StringBuilder();

			b.Append("ElsatraIGroup[");
			b.Append("name=").Append(Name);
			b.Append(", ");
			b.Append("protocol=").Append(Protocol);
			b.Append(", ");
			b.Append("alua enabled=").Append(IsAluaEnabled);
			b.Append(", ");
			b.Append("initiators=[");
			// The first initiator is written bare and each later one gets a ", " prefix: {"a","b"}
			// gives "a, b", and an empty collection gives "[]".
			IEnumerator<string> initiatorEnumerator = Initiators.GetEnumerator();
			if (initiatorEnumerator.MoveNext())
			{
				b.Append(initiatorEnumerator.Current);
				while (initiatorEnumerator.MoveNext())
				{
					b.Append(", ");
					b.Append(initiatorEnumerator.Current);
				}
			}
			// The first bracket closes the initiator list and the second closes the whole
			// ElsatraIGroup[...] text.
			b.Append("]");
			b.Append("]");

			return (b.ToString());
		}
	}
}
