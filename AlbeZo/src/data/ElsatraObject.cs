/*
 * Serializable named data object with a last-update timestamp.
 */
using System;

namespace AlbeZo.data
{
	[Serializable]
	public class ElsatraObject
	{
		public string Name { get; set; }
		public DateTime LastUpdate { get; set; }

		public ElsatraObject()
		{
		}

		public ElsatraObject(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Stamps local time via DateTime.Now, not UTC.
		/// </summary>
		public void LastUpdatedNow()
		{
			LastUpdate = DateTime.Now;
		}

		public override string ToString()
		{
			return "ElsatraObject[name=" + Name + ", lastUpdate=" + LastUpdate + "]";
		}
	}
}
