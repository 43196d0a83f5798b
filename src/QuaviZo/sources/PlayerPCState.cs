using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// The short state of one device: its id, the seconds since its start, its current, error
    /// and download states and a message.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class PlayerPCState
    {
        public int id { get; set; }
        public int delay { get; set; }
        public string state { get; set; }
        public string stateE { get; set; }
        public string stateD { get; set; }
        public string mess { get; set; }

        public PlayerPCState()
        {
            state = "";
            stateE = "";
            stateD = "";
            mess = "";
        }
    }
}
