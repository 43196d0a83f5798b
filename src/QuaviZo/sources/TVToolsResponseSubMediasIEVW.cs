using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// A sub-entry of a MediasI row (subMediasI): key, media, device, start date and count.
    /// chercheBesatLogsSQL fills it from BesatLogs by column position (idMEI, idSEI, dateDiff,
    /// mode).
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVToolsResponseSubMediasIEVW
    {
        public int compteur { get; set; }
        public int idMediasI { get; set; }
        public int idComputer { get; set; }
        public DateTime startD { get; set; }
        public int maxCount { get; set; }

        public TVToolsResponseSubMediasIEVW()
        {
        }
    }
}
