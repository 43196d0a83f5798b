using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One problem of a computer, a row of ComputersProblems: key, device key (compteurEVW), date,
    /// type, state and the date of that state, information text, the mails sent and two texts.
    /// A new problem is dated now.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTComputerProblem
    {
        public int compteur;
        public int compteurEVW;
        public DateTime dt;
        public int type;
        public int state;
        public DateTime stateDate;
        public string infos = "";
        public string mails = "";
        public string Param1 = "";
        public string Param2 = "";

        public TVTComputerProblem()
        {
            dt = DateTime.Now;
            stateDate = dt;
        }
    }
}
