using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// Base of the classes that pack extra values into one text column as numbered arguments
    /// "num,value" joined by '¤', in ascending number order (e.g. "1,30¤2,Salles¤8,5").
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class basicParametersClass
    {
        /// <summary>
        /// Returns the value of argument num in source, or "" when source is null or empty, when
        /// no argument has that number, or when a number cannot be parsed. The scan stops at the
        /// first higher number, since the arguments are written in ascending order.
        /// </summary>
        public static string getArgument(string source, int num)
        {
            int i = -1;
            int j = -1;
            int n = -1;
            try
            {
                if ((source == null) || (source == "")) return "";
                do
                {
                    j = source.IndexOf(',', i + 1);
                    if (j == -1) return "";
                    n = Int32.Parse(source.Substring(i + 1, j - i - 1));
                    if (n > num) return "";
                    if (n == num)
                    {
                        i = source.IndexOf('¤', j + 1);
                        if (i == -1) return source.Substring(j + 1);
                        return source.Substring(j + 1, i - j - 1);
                    }
                    i = source.IndexOf('¤', j + 1);
                } while (i != -1);
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Appends argument num with the value arg to source; a null or empty arg is not written,
        /// so it reads back as "".
        /// </summary>
        public static string addArgument(string source, int num, string arg)
        {
            if (source == null) source = "";
            if ((arg == null) || (arg == "")) return source;
            if (source == "") return num.ToString() + "," + arg;
            return source + "¤" + num.ToString() + "," + arg;
        }
    }
}
