/*
 * Per-client and per-group state: ClientState for one client, ClientSynchroHead for a group of
 * ClientSynchro members, and PPCState holding id lists for one device. Only ClientSynchroHead has
 * logic: isIDInList finds a member and refreshes its LastRequestTime, and refaitListSynchro drops
 * members idle for more than 60 seconds, keeps exactly one master among those left and rebuilds
 * listSynchro as text. So a member stays listed only while isIDInList is called for it within a
 * minute of each rebuild.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Reflection;                    // Для чтения атрибутов [Obfuscation(Exclude=true)]

namespace QuaviZo.sources
{
    [Obfuscation(Feature = "encrypt symbol names", Exclude = true)]
    [Obfuscation(Exclude = true)]
    public class ClientState
    {
		public int ClientID { get; set; }
		public int td { get; set; }
        public int type { get; set; }
        public int CompanyID { get; set; }
        public int tdCommand { get; set; }
        public bool aChercherLevel = false;
        public int level { get; set; }
        public int averti { get; set; }

        public DateTime lastSaved { get; set; }
        public String etat { get; set; }
        public String etatDownload { get; set; }
        public String etatError { get; set; }
        public String command { get; set; }
        public int pullMode { get; set; }
        public int roomID { get; set; }
        public String name { get; set; }
        /// <summary>
        /// Created unsignalled; as an AutoResetEvent, each Set releases a single waiting thread.
        /// </summary>
        public System.Threading.AutoResetEvent GetActiveClientsCompleted { get; set; }
        /// <summary>
        /// lastSaved ends as the construction time; etat, etatDownload, etatError and command start
        /// null, not empty.
        /// </summary>
        public ClientState(int clientID, int mtype, int companyID, String name1)
        {
            this.lastSaved = new DateTime(2015, 1, 1);
            this.td = 0;
            this.tdCommand = 0;
            this.etat = null;
            this.etatDownload = null;
            this.etatError = null;
            this.type = mtype;
            this.command = null;
            this.ClientID = clientID;
            this.CompanyID = companyID;
            this.pullMode = 0;
            this.level = 0;
            this.averti = 0;
            this.roomID = 0;
            this.name = name1;
            GetActiveClientsCompleted = new System.Threading.AutoResetEvent(false);
            this.lastSaved = DateTime.Now;
            this.aChercherLevel = false;
            this.tdCommand = 0;
        }
    }

    [Obfuscation(Feature = "encrypt symbol names", Exclude = true)]
    [Obfuscation(Exclude = true)]
    public class ClientSynchroHead
    {
        public String GroupName { get; set; }
        public List<ClientSynchro> diffs { get; set; }
        public String listSynchro { get; set; }



        public ClientSynchroHead()
        {
            GroupName = "";
            diffs = new List<ClientSynchro>();
            listSynchro = "";

        }
        /// <summary>
        /// Searches from the end and refreshes LastRequestTime only on the first hit, so with
        /// duplicate ids only the later entry is kept alive; an empty list returns false.
        /// </summary>
        public bool isIDInList(int idToFind)
        {
            if (this.diffs.Count != 0)
            {
                for (int i = this.diffs.Count - 1; i >= 0; i--)
                {
                    if (idToFind == this.diffs[i].Id)
                    {
                        this.diffs[i].LastRequestTime = DateTime.Now;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds listSynchro from scratch; with no members left it stays empty.
        /// </summary>
        public void refaitListSynchro()
        {
            this.listSynchro = "";
            if (this.diffs.Count != 0)
            {
                int i;
                DateTime now = DateTime.Now;
                // Walking backwards lets RemoveAt drop an entry without shifting the entries not
                // yet visited.
                for (i = this.diffs.Count - 1; i >= 0; i--)
                {
                    TimeSpan value = now - this.diffs[i].LastRequestTime;
                    if (value.TotalSeconds > 60)
                    {
                        this.diffs.RemoveAt(i);
                    }
                }
                if (this.diffs.Count != 0)
                {
                    // The first master in list order stays master and any later ones are demoted;
                    // if none is left, the first member is promoted, so a non-empty group always
                    // has exactly one.
                    bool foundOne = false;
                    for (i = 0; i < this.diffs.Count; i++)
                    {
                        if (this.diffs[i].IsMaster)
                        {
                            if (foundOne)
                            {
                                this.diffs[i].IsMaster = false;
                            }
                            else
                            {
                                foundOne = true;
                            }
                        }
                    }
                    if (!foundOne)
                    {
                        this.diffs[0].IsMaster = true;
                    }
                    // Each member gives its master flag and ip joined by a comma, with members
                    // separated by semicolons: two members with ips a and b, the second being
                    // master, give "0,a;1,b".
                    for (i = 0; i < this.diffs.Count; i++)
                    {
                        if (this.listSynchro != "")
                        {
                            this.listSynchro += ";";
                        }
                        if (this.diffs[i].IsMaster)
                        {
                            this.listSynchro += "1";
                        }
                        else
                        {
                            this.listSynchro += "0";
                        }
                        this.listSynchro += "," + this.diffs[i].ip;
                    }
                }
            }
        }
    }

    [Obfuscation(Exclude = true)]
    [Obfuscation(Feature = "encrypt symbol names", Exclude = true)]
    public class ClientSynchro
    {
        public int Id { get; set; }
        public bool IsMaster { get; set; }
        public DateTime LastRequestTime { get; set; }
        public String ip { get; set; }
        public String file { get; set; }

        public ClientSynchro()
        {
        }
    }

	[Obfuscation(Feature = "encrypt symbol names", Exclude = true)]
	[Obfuscation(Exclude = true)]
    public class PPCState
    {
		public int PPCID { get; set; }
        public int endFL { get; set; }
        public List<int> ids { get; set; }
        public List<int> idsEtat { get; set; }
        public List<String> idsMess { get; set; }
        /// <summary>
        /// endFL starts at zero, and the three lists start empty.
        /// </summary>
        public PPCState(int ppcID)
        {
            this.PPCID = ppcID;
            this.endFL = 0;
            this.ids = new List<int>();
            this.idsEtat = new List<int>();
            this.idsMess = new List<String>();
        }
    }
}
