using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One custom user profile, a row of userProfiles: key, profile text and its name.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTUserProfilePersonalise
    {
        public int Compteur;
        public string Profile = "";
        public string ProfileName = "";

        public TVTUserProfilePersonalise()
        {
        }
    }
}
