using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// A device attached to an IPTV location (IPTVLocation.Devices, rebuilt from idDevices).
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class everyWhereDatas
    {
    }
}
