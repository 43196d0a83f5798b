using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One state of a computer, a row of ComputersStates: key, computer key (compteurC), device
    /// key (compteurEVW), state and the date of that state (now for a new one).
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTComputerState
    {
        public int compteur;
        public int compteurC;
        public int compteurEVW;
        public int state;
        public DateTime stateDate;

        public TVTComputerState()
        {
            stateDate = DateTime.Now;
        }
    }
}
