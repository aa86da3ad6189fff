/*
 * Holds the values a controller wizard collects: discovery mode, addresses, credentials, port and
 * protocol, plus sets of usable interface, aggregate and volume names and the connection and edit
 * state.
 */
using System;
using System.Collections.Generic;
using AlbeZo.data;

namespace VSC.Wizard.Controller
{
	public class ControllerWizardModel : WizardModel
	{
		public enum DiscoveryType
		{
			Single = 0,
			Range = 1,
			Masked = 2
		}

		public enum ProtocolType
		{
			HTTPS = 0,
			HTTP = 1
		}

		/// <summary>
		/// Discovery panel values
		/// </summary>
		public DiscoveryType Discovery { get; set; }

		public String IpAddress { get; set; }

		public String OtherAddress { get; set; }

		public String Username { get; set; }

		public String Password { get; set; }

		public Int32 Port { get; set; }

		public ProtocolType Protocol { get; set; }

		/// <summary>
		/// The setter is private, so callers fill this set but cannot replace it; with the default
		/// comparer, names that differ only in case count as separate entries.
		/// </summary>
		public HashSet<String> UsableInterfaceNames { get; private set; }

		public HashSet<String> UsableAggregateNames { get; private set; }

		public HashSet<String> UsableVolumeNames { get; private set; }

		/// <summary>
		/// Connection values
		/// </summary>
		public ElsatraController controller { get; set; }

		public ElsatraConnectionInfo ConnectionInfo { get; set; }

		public Boolean EditMode { get; set; }

		public String ControllerId { get; set; }

		public ControllerWizardModel()
			: base()
		{
			// Creating the three sets here means they are empty rather than null when the model is
			// first used.
			UsableInterfaceNames = new HashSet<String>();
			UsableAggregateNames = new HashSet<String>();
			UsableVolumeNames = new HashSet<String>();
		}
	}
}
