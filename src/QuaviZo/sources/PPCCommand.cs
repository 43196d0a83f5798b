using System;
using System.Collections.Generic;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// A command sent to a player PC, a row of PPCCommands: the player, its end flag and the
    /// per-device answers (Extra), stored as XML in StateData.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class PPCCommand
    {
        public int PPCID { get; set; }
        public int EndFlag { get; set; }
        public PPCCommandExtra Extra { get; set; }

        public PPCCommand()
        {
            Extra = new PPCCommandExtra();
        }

        /// <summary>
        /// Makes Extra ready to be stored: an empty one when there is none.
        /// </summary>
        public void UpdateExtraState()
        {
            if (Extra == null)
            {
                Extra = new PPCCommandExtra();
            }
        }
    }

    /// <summary>
    /// The answers of the devices to a PPC command: parallel lists of device ids, states and
    /// messages.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class PPCCommandExtra
    {
        public List<int> DeviceIds { get; set; }
        public List<int> DeviceStates { get; set; }
        public List<string> DeviceMessages { get; set; }

        public PPCCommandExtra()
        {
            DeviceIds = new List<int>();
            DeviceStates = new List<int>();
            DeviceMessages = new List<string>();
        }
    }
}
