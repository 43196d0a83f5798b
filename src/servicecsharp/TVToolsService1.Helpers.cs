using System;
using System.IO;
using QuaviZo.sources;
using Dorrera;

namespace servicecsharp
{
    /// <summary>
    /// The members of the web service that its calls use: the application singleton (tvtApp),
    /// its master class (TVT), the debug log, the readiness check and small helpers.
    /// </summary>
    public partial class TVToolsService1 : System.Web.Services.WebService
    {
        public TVTDatabaseApplication tvtApp = TVTDatabaseApplication.Instance;

        public masterTVTClass TVT
        {
            get { return tvtApp.TVT; }
        }

        public void AjouteDebug(int id, string mes)
        {
            tvtApp.AjouteDebug(id, mes);
        }

        public void creeTousDirectory(string filename)
        {
            TVT.creeTousDirectory(filename);
        }

        /// <summary>
        /// Sets an answer to "nothing yet": no result, no error (a new one when null).
        /// </summary>
        public void initTVToolsResponseByte(ref TVToolsResponseByte r)
        {
            if (r == null)
            {
                r = new TVToolsResponseByte();
            }
            r.res = null;
            r.error = "";
            r.s1 = "";
            r.s2 = "";
        }

        /// <summary>
        /// "" when the application is ready: loaded, with its master class and a data layer whose
        /// schema upgrade went through (ok). Otherwise the reason. When ready, fills in the
        /// application's tools and videos directories if they are not known yet: from the options
        /// of company 0 (bufSX[10], bufSX[11]) or else the master class's own.
        /// </summary>
        public string verifieEVW()
        {
            if (tvtApp == null || !tvtApp.loaded)
            {
                return "application not loaded";
            }
            if (TVT == null)
            {
                return "application not initialised";
            }
            if (TVT.tvtEVW == null)
            {
                return "database not opened";
            }
            if (TVT.tvtEVW.ok != 1)
            {
                string err = "database not ready";
                if (TVT.tvtEVW.error != null && TVT.tvtEVW.error != "")
                {
                    err += " error=" + TVT.tvtEVW.error;
                }
                return err;
            }
            if (tvtApp.tvtoolsDir == null || tvtApp.tvtoolsDir == "" || tvtApp.videosDir == null || tvtApp.videosDir == "")
            {
                string tvtoolsDir = TVT.TVToolsDir;
                string videosDir = TVT.VideosDir;
                tvtClass tvtc = TVT.loadDatas2(0, 0, null);
                if (tvtc != null && tvtc.tvto != null)
                {
                    if (tvtc.tvto.bufSX[10] != null && tvtc.tvto.bufSX[10] != "")
                    {
                        tvtoolsDir = tvtc.tvto.bufSX[10];
                    }
                    if (tvtc.tvto.bufSX[11] != null && tvtc.tvto.bufSX[11] != "")
                    {
                        videosDir = tvtc.tvto.bufSX[11];
                    }
                }
                if (tvtApp.tvtoolsDir == null || tvtApp.tvtoolsDir == "")
                {
                    tvtApp.tvtoolsDir = tvtoolsDir;
                }
                if (tvtApp.videosDir == null || tvtApp.videosDir == "")
                {
                    tvtApp.videosDir = videosDir;
                }
            }
            return "";
        }

        /// <summary>
        /// Keeps the published copy of bnp.reg (under the trans directory) up to date with the
        /// tools directory's one.
        /// </summary>
        public void testeBNP()
        {
            string source = TVT.TVToolsDir + "\\bnp.reg";
            if (File.Exists(source))
            {
                copieBNP(source, tvtApp.TVToolsPath + "\\trans\\bnp.reg");
            }
        }
    }
}
