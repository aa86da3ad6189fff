using System.Collections.Generic;

namespace AlbeZo.data
{
	/// <summary>
	/// Models the export rules we need for the current netapp encapsulation, mirroring:
	/// 
	/// Enable-NcExportPolicyRule -PolicyName $ExportPolicyName -ClientMatch doesn't matter -RuleIndex 0 -AnonUser $anonUser -ReadOnlySecurityFlavors @() -Controller $controller 
	/// 
	/// </summary>
	public class ElsatraExportRule : ElsatraObject
	{
		/// <summary>
		/// The policy name is stored as the object's Name.
		/// </summary>
		public string PolicyName { get { return(Name); } }
		public long RuleIndex { get; private set; }
		public string ClientMatch { get; private set; }
		public string AnonymousUserId { get; private set; }
		public HashSet<string> ReadOnlyRules { get; private set; }
		
		/// <summary>
		/// The read only set is stored as given, not copied. The constructor is internal, so rules
		/// are only built inside this assembly.
		/// </summary>
		internal ElsatraExportRule(long ruleIndex, string policyName, string clientMatch, string anonymousUserId, HashSet<string> readOnlyRules) : base(policyName)
		{
			this.RuleIndex = ruleIndex;
			this.ClientMatch = clientMatch;
			this.AnonymousUserId = anonymousUserId;
			this.ReadOnlyRules = readOnlyRules;
		}
	}
}
