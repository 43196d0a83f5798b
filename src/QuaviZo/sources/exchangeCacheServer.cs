using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// Cache server settings of a booking element (TVTBookingElt.exchangeCacheServers, null by
    /// default). No member is read or written by the code; the class only has to (de)serialize.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class exchangeCacheServer
    {
        public exchangeCacheServer()
        {
        }
    }
}
