using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of the users table. rightString holds the user's own rights; R is filled from it
    /// by R.chargeRights(rightString) once a row is read.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTUser
    {
        public int Compteur;
        public string Name = "";
        public string Password = "";
        public int Groupe;
        public string email = "";
        public string info = "";
        public int company_ID;
        public int flag;
        public int startingLevel;
        public string rightString = "";
        public int startingLevelDesigns;
        public int startingLevelVideos;
        public int startingLevelGroups;
        public int startingLevelTemplates;
        public string startingLevelTemplates1 = "";
        public int Admin;
        public int referencedUser;
        public int startingLevelDatabase;
        public int startingLevelTemplates1b;
        public int dashboardNum;
        public int startingLevelDashboard;
        public int startingLevelMessage;
        public string param1 = "";
        public string param2 = "";
        public string param3 = "";
        public string param4 = "";
        public string param5 = "";
        public int headLevelDesigns;
        public int headLevelVideos;
        public int headLevelTemplates;
        public int headLevelDatabase;
        public int headLevelTemplates1b;
        public int headLevel;
        public int bookingConfigurationNum;
        public int startingLevelCommands;
        public int startingLevelMD;
        public string param6 = "";
        public string param7 = "";
        public string param8 = "";
        public int userType;
        public int var1;
        public int var2;
        public string nameForSearch = "";
        public string AIApiKey = "";

        /// <summary>
        /// Set on a user whose rights must not be written back: TVTUserUpdate then returns
        /// without saving.
        /// </summary>
        public bool cannotSaveRights;

        /// <summary>
        /// The rights read from rightString.
        /// </summary>
        public TVTUserRights R = new TVTUserRights();

        public TVTUser()
        {
        }
    }

    /// <summary>
    /// The rights of one user, numbered like the rights of TVTUserGroup (Rights[1] to
    /// Rights[39]).
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class TVTUserRights
    {
        public bool[] Rights = new bool[40];

        /// <summary>
        /// Reads rightString one character per right: character i gives Rights[i], '1' for a
        /// granted right, any other character for a refused one. Rights past the end of the string
        /// are refused; a null or empty string refuses every right.
        /// </summary>
        public void chargeRights(string rightString)
        {
            Rights = new bool[40];
            if ((rightString == null) || (rightString == "")) return;
            for (int i = 0; (i < Rights.Length) && (i < rightString.Length); i++)
            {
                Rights[i] = (rightString[i] == '1');
            }
        }
    }
}
