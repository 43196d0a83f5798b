using System;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// The options of one user, a row of usersOptions: optionsNumber pairs of columns bufSX1..n
    /// (text) and bufVX1..n (numbers), held 0-based in bufSX and bufVX, plus two memo texts.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTUserOptions
    {
        /// <summary>
        /// Number of bufSX/bufVX column pairs in usersOptions.
        /// </summary>
        [XmlIgnore]
        public int optionsNumber = 50;
        public string[] bufSX;
        public int[] bufVX;
        public string bufMemo1 = "";
        public string bufMemo2 = "";

        public TVTUserOptions()
        {
            bufSX = new string[optionsNumber];
            bufVX = new int[optionsNumber];
            for (int i = 0; i < optionsNumber; i++)
            {
                bufSX[i] = "";
            }
        }
    }
}
