using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// A floor entry of a TVTBooking snapshot (TVTBooking.floors). No member is read or written
    /// by the code; the class only has to (de)serialize.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TVTFloor
    {
        public TVTFloor()
        {
        }
    }
}
