/*
 * Plain data holder for a to-do entry with an id, a name and a completion flag.
 */
using System.Web;


namespace QuaviZo.sources
{
	public class TodoItem
    {

        public long Id { get; set; }
        public string Name { get; set; }
        public bool IsComplete { get; set; }
		public TodoItem() 
		{	
		}
    }
}
