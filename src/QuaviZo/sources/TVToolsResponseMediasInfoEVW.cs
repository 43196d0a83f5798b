using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of MediasInfo: key, media id, title, file name, broadcast period (null when unset,
    /// so the insert and update leave those columns out), maximum count and four parameters.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVToolsResponseMediasInfoEVW
    {
        public int compteur { get; set; }
        public int idTVT { get; set; }
        public string Title { get; set; }
        public string filename { get; set; }
        public DateTime? startD { get; set; }
        public DateTime? endD { get; set; }
        public int maxCount { get; set; }
        public string param1 { get; set; }
        public string param2 { get; set; }
        public string param3 { get; set; }
        public string param4 { get; set; }

        public TVToolsResponseMediasInfoEVW()
        {
            Title = "";
            filename = "";
            param1 = "";
            param2 = "";
            param3 = "";
            param4 = "";
            startD = null;
            endD = null;
        }
    }
}
