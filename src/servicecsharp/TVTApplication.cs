/*
 * Groups public, mutable fields with no logic of their own, so callers read and change these
 * collections directly.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Web.Security;
using QuaviZo.sources;

namespace servicecsharp
{
	/// <summary>
	/// Runtime state keyed by int id; synchroPullModeDate starts at construction time.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public class TVTApplication
	{
		/// <summary>
		/// Starts empty; reading an id not yet added through the indexer throws, so callers need
		/// ContainsKey or TryGetValue first.
		/// </summary>
		public Dictionary<int, PPCState> s_PPCState = new Dictionary<int, PPCState>();
		public Dictionary<int, ClientState> services = new Dictionary<int, ClientState>();
		
		public List<synchronizeClass> syncL = new List<synchronizeClass>();
		public string synchroPullModeName = "";
		public DateTime synchroPullModeDate = DateTime.Now;

	}
}
