using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{
	/// <summary>
	/// A batch of schedule edits for effectueModifs: schedules (with their elements and items),
	/// loose elements and loose items to create or update, then the keys of elements, items and
	/// schedules to delete.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class valiseAModif
	{
		public List<Schedule> sl = new List<Schedule>();
		public List<SElement> se = new List<SElement>();
		public List<SEItem> sei = new List<SEItem>();
		public List<int> SElementAVirer = new List<int>();
		public List<int> SEItemAVirer = new List<int>();
		public List<int> ScheduleAVirer = new List<int>();
	}
}
