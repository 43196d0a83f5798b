/*
 * Two data holders: MasterDBVersion pairs a count with a current value, both given at
 * construction, and has no parameterless constructor; synchronizeClass holds a name, a start time,
 * a count and an id list, starting with an empty name, a zero count, an empty list and start at
 * its default.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Reflection;                    // Для чтения атрибутов [Obfuscation(Exclude=true)]

namespace QuaviZo.sources
{
	[Obfuscation(Feature = "encrypt symbol names", Exclude = true)]
	[Obfuscation(Exclude = true)]
	public class MasterDBVersion
	{
		public int count { get; set; }
		public int cur { get; set; }
		public MasterDBVersion(int count1, int cur1)
		{
			this.count = count1;
			this.cur = cur1;
		} 
	}

	[Obfuscation(Exclude = true)]
	[Obfuscation(Feature = "encrypt symbol names", Exclude = true)]
	public class synchronizeClass
	{
        public String name { get; set; }
        public DateTime start { get; set; }
        public int count { get; set; }
        public List<int> ids { get; set; }
		public synchronizeClass () 
		{
			name = "";
            count = 0;
            ids = new List<int>();
		}
    }
}
