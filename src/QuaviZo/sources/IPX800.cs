using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One IPX800 relay board of a building (a row of the IPX800 table), with its two outputs and
    /// two inputs as last read.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class IPX800
    {
        public int id = 0;
        public int batimentId = 0;
        public string name = "";
        public string description = "";
        public int Flags1 = 0;
        public int Flags2 = 0;
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public int state = 0;
        public DateTime stateLastModified = new DateTime(1900, 1, 1);
        public int output1 = 0;
        public int output2 = 0;
        public int input1 = 0;
        public int input2 = 0;
        public DateTime valsLastModified = new DateTime(1900, 1, 1);
        public bool modifs = false;

        public IPX800()
        {
        }
    }
}
