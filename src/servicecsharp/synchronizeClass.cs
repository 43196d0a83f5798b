/*
 * Plain serializable record that holds a name, a start time, a list of integer ids and a counter.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Data.OleDb;
using System.Web.Security;

namespace servicecsharp
{
	[System.Reflection.Obfuscation(Exclude=true)]
	public class synchronizeClass
	{
		public string name;
		public DateTime start;
		public List<int> ids = new List<int>();
		public int count=0;
	}
	
}
