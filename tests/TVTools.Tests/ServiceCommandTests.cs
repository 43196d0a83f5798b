/*
 * Drives the web service's genericInt commands through the shared ServiceApp fixture. Each test
 * puts data in with TVToolsLocalDatabase, calls one command number with one argument, and checks
 * the reply or the data left behind. Call makes the test fail when the reply carries an error.
 * When res is set, ServiceApp.Read turns it back into the expected type; commands that only act
 * leave res null. All tests share one database and folder through the "service" collection, so
 * each one uses its own names, ids or company numbers.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using Dorrera;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>
    /// The genericInt commands of the web service, called on TVToolsService1 as ASP.NET does, on
    /// data put in through the application's data layer; res is read back (unzip, then XML).
    /// </summary>
    [Collection("service")]
    public class ServiceCommandTests
    {
        readonly ServiceApp app;
        readonly TVToolsLocalDatabase db;
        public ServiceCommandTests(ServiceApp app) { this.app = app; db = app.Db; }

        /// <summary>
        /// Returns the reply only after checking its error is empty, so every command called here
        /// is expected to succeed.
        /// </summary>
        TVToolsResponseByte Call(int commande, int num)
        {
            TVToolsResponseByte r = app.Call(commande, num);
            Assert.Equal("", r.error);
            return r;
        }

        [Fact]
        public void deletes_a_schedule_level()
        {
            int id = db.ScheduleLevelsAddSubLevel(2, 0, "niveau W2", "", 0);
            Assert.Contains(db.getScheduleLevelsList(2, null), l => l.compteur == id && l.name == "niveau W2");
            // Command 2 deletes the schedule level with the given id.
            Assert.Null(Call(2, id).res);
            Assert.DoesNotContain(db.getScheduleLevelsList(2, null), l => l.compteur == id);
        }

        [Fact]
        public void items_of_a_schedule_element_and_of_a_schedule_group()
        {
            ScheduleGroups sg = db.creeScheduleGroup("groupe W3", 0, 0, 3);
            var se = new SElement { SEName = "W3" };
            se._seil.Add(new SEItem { MediaItemID = 31, _paramSEI = "p31", _duration = 5 });
            var vam = new valiseAModif();
            vam.se.Add(se);
            // A negative SEID attaches the item to the schedule group -SEID instead of to an
            // element, as command 4 shows below.
            vam.sei.Add(new SEItem { SEID = -sg.compteur, MediaItemID = 32, _paramSEI = "p32" });
            db.effectueModifs(vam, 0);
            // effectueModifs has set the element's id in se.CompteurSE, and command 3 lists that
            // element's items.
            SEItem i = Assert.Single(ServiceApp.Read<List<SEItem>>(Call(3, se.CompteurSE).res));
            Assert.Equal(31, i.MediaItemID);
            Assert.Equal("p31", i._paramSEI);
            Assert.Equal(5, i._duration);
            // Command 4 lists the items of the group.
            Assert.Equal("p32", Assert.Single(ServiceApp.Read<List<SEItem>>(Call(4, sg.compteur).res))._paramSEI);
        }

        [Fact]
        public void user_groups()
        {
            // The data layer only reads usersgroups: the row is put in with SQL.
            using (var c = new SqlCeConnection("Data Source=" + app.App.databasePath + ";"))
            {
                c.Open();
                // right1 set to 0 and right2 set to 1 come back as Rights[1] false and Rights[2]
                // true.
                var cmd = new SqlCeCommand("INSERT INTO usersgroups([Name],[description],[log],[right1],[right2]) VALUES (?,?,1,0,1);", c);
                cmd.Parameters.AddWithValue("@Name", "groupe W4");
                cmd.Parameters.AddWithValue("@description", "les rédacteurs");
                cmd.ExecuteNonQuery();
            }
            TVTUserGroup g = Assert.Single(ServiceApp.Read<List<TVTUserGroup>>(Call(5, 0).res), x => x.Name == "groupe W4");
            Assert.Equal("les rédacteurs", g.description);
            Assert.False(g.Rights[1]);
            Assert.True(g.Rights[2]);
        }

        [Fact]
        public void users_of_a_company_delete_and_by_id()
        {
            var u = new TVTUser { Name = "w5", Password = "pw", email = "w5@example.org" };
            db.TVTUserAdd(u, 5);
            TVTUser back = Assert.Single(ServiceApp.Read<List<TVTUser>>(Call(6, 5).res));
            Assert.Equal(u.Compteur, back.Compteur);
            Assert.Equal("w5@example.org", back.email);
            Assert.Null(Call(12, u.Compteur).res); // getTVTUserFromIdSQL: SQL Server only
            // Command 7 deletes the user, leaving company 5 with none.
            Assert.Null(Call(7, u.Compteur).res);
            Assert.Empty(db.getTVTUserList(5, false));
        }

        [Fact]
        public void template_list_scans_the_template_folder()
        {
            string dir = Path.Combine(app.Dir, "TVTSTemplate");
            Directory.CreateDirectory(Path.Combine(dir, "salles"));
            Directory.CreateDirectory(Path.Combine(dir, "temp"));
            File.WriteAllText(Path.Combine(dir, "salles", "accueil.xml"), "<t/>");
            File.WriteAllText(Path.Combine(dir, "menu.xml"), "<t/>");
            List<TemplateListElement> l = ServiceApp.Read<List<TemplateListElement>>(Call(8, 0).res);
            // The folder comes before the files, and the lower-case temp folder is left out.
            Assert.Equal(new[] { "salles", "accueil", "menu" }, l.ConvertAll(e => e.name));
            Assert.Equal(1, l[0].type);
            // accueil's level is the id of its folder salles, and menu, at the top, has level 0.
            Assert.Equal(l[0].id, l[1].level);
            Assert.Equal(0, l[2].level);
        }

        [Fact]
        public void field_and_list_definitions()
        {
            var f = new valiseAModifIDRensDef();
            f.vAL.Add(new valiseAModifIDRens { Action = 1, nomsChamp = "Couleur", typeChamp = 1, ordreChamp = 4 });
            db.sauveIDRensFieldWindow(f);
            var d = new valiseAModifIDListe { Action = 1, designation = "Pays", type = 2 };
            d.vAL_vAL1.Add(new valiseAModifIDListe1 { Action = 1, Nom = "France", ordre = 1 });
            var l = new valiseAModifIDListeDef();
            l.vAL.Add(d);
            db.sauveIDListesWindow(l);
            // Command 9 returns the field definitions, and command 10 returns the list definitions
            // with their entries.
            Champs c = Assert.Single(ServiceApp.Read<List<Champs>>(Call(9, 0).res), x => x._nomChamp == "Couleur");
            Assert.Equal(4, c._ordreChamp);
            RensListeDef r = Assert.Single(ServiceApp.Read<List<RensListeDef>>(Call(10, 0).res), x => x._designation == "Pays");
            Assert.Equal(2, r._type);
            Assert.Equal("France", Assert.Single(r._m_RensListe)._Nom);
        }

        [Fact]
        public void schedule_groups_of_a_company_and_one_group_with_its_items()
        {
            ScheduleGroups sg = db.creeScheduleGroup("groupe W8", 0, 0, 8);
            var vam = new valiseAModif();
            vam.sei.Add(new SEItem { SEID = -sg.compteur, MediaItemID = 81 });
            db.effectueModifs(vam, 0);
            // Command 11 lists the groups of company 8; command 22 returns one group with its
            // items.
            Assert.Equal("groupe W8", Assert.Single(ServiceApp.Read<List<ScheduleGroups>>(Call(11, 8).res))._name);
            ScheduleGroups back = ServiceApp.Read<ScheduleGroups>(Call(22, sg.compteur).res);
            Assert.Equal("groupe W8", back._name);
            Assert.Equal(81, Assert.Single(back._seil).MediaItemID);
        }

        [Fact]
        public void reinitialises_the_database_for_one_company()
        {
            db.CompaniesAddNewCompany("société W9", "a");
            db.CompaniesAddNewCompany("autre W9", "b");
            int keep = db.getCompaniesLevelsList(0).Find(c => c.name == "société W9").compteur;
            db.TVTUserAdd(new TVTUser { Name = "w9" }, keep);
            // Command 14 leaves only the given company and removes the users, including those of
            // the kept company.
            Assert.Null(Call(14, keep).res);
            Assert.Equal(keep, Assert.Single(db.getCompaniesLevelsList(0)).compteur);
            Assert.Empty(db.getTVTUserList(keep, false));
        }

        [Fact]
        public void media_items_list_zipped_and_gzipped_and_one_item()
        {
            MediaItems root = db.createRootDirectory("videos", "racine W11", 11);
            MediaItems mi = db.createMediaItems(root.compteur, 1, 0, 11, "clip W11", "clip.mp4", 12, 0);
            Assert.Contains(ServiceApp.Read<List<MediaItems>>(Call(16, 11).res), x => x.compteur == mi.compteur && x.name == "clip.mp4");
            // Command 25 gives a list as well, but its reply is read with Read's second argument
            // set.
            Assert.Contains(ServiceApp.Read<List<MediaItems>>(Call(25, 11).res, true), x => x.compteur == root.compteur);
            MediaItems one = ServiceApp.Read<MediaItems>(Call(21, mi.compteur).res);
            Assert.Equal("clip W11", one.title);
            Assert.Equal(12, one.duration);
            // The item's level holds the id of the root folder it was created in.
            Assert.Equal(root.compteur, one.level);
        }

        [Fact]
        public void reset_thumbnails_removes_each_kind_and_keeps_media_and_status_files()
        {
            string videos = app.App.videosDir.Replace('\\', '/'), tools = app.App.TVT.TVToolsDir.Replace('\\', '/');
            // Media, IDs, designs, templates and the two status files must survive, even inside
            // temp folders.
            string[] kept = { videos + "/sub/clip.mp4", videos + "/sub/temp/notes.txt", videos + "/temp/serviceStatus.txt",
                videos + "/temp/encodingStatus.txt", videos + "/IDs/x.mp4", tools + "/designs/d.xml", tools + "/templates/t.xml" };
            string[] thumbs = { videos + "/sub/temp/clip_mp4.jpg", videos + "/temp/sansext.jpg", tools + "/designs/temp/d_vign/temp/1.png",
                tools + "/templates/temp/t.png" };
            foreach (string f in kept) { Directory.CreateDirectory(Path.GetDirectoryName(f)); File.WriteAllText(f, "x"); }
            File.WriteAllText(videos + "/sansext", "x");
            foreach (string f in thumbs) { Directory.CreateDirectory(Path.GetDirectoryName(f)); File.WriteAllText(f, "x"); }
            // Command 15 deletes the thumbnail images found in temp folders under videos, designs
            // and templates.
            Assert.Null(Call(15, 0).res);
            Assert.All(kept, f => Assert.True(File.Exists(f), f));
            Assert.All(thumbs, f => Assert.False(File.Exists(f), f));
            // The emptied d_vign folder is removed as well.
            Assert.False(Directory.Exists(tools + "/designs/temp/d_vign"));
        }

        [Fact]
        public void clears_a_records_field_values()
        {
            var v = new valiseAModifID();
            // A line with commande 3 stores the text value bleu in field 1 of record 120.
            v.val.Add(new valiseAModifIDLigne { commande = 3, typeChamp = 1, numID = 120, numeroChamp = 1, str = "bleu" });
            db.effectueModifsID(v);
            Assert.Equal("bleu", Assert.Single(db.chargeID(120, "")._lid)._rensString);
            // Command 17 clears the field values of record 120.
            Assert.Null(Call(17, 120).res);
            Assert.Empty(db.chargeID(120, "")._lid);
        }

        [Fact]
        public void encoding_jobs_with_the_status_files_then_cleared()
        {
            db.createNewJob(130, "film.mp4", 0, "serveur.mp4", 0);
            string temp = app.App.videosDir.Replace('\\', '/') + "/temp";
            Directory.CreateDirectory(temp);
            File.WriteAllText(temp + "/serviceStatus.txt", "service en marche");
            File.WriteAllText(temp + "/encodingStatus.txt", "50%");
            // Command 18 returns the jobs in res and the texts of the two status files in s1 and
            // s2.
            TVToolsResponseByte r = Call(18, 0);
            encodeJob j = Assert.Single(ServiceApp.Read<List<encodeJob>>(r.res));
            Assert.Equal(130, j._numID);
            Assert.Equal("film.mp4", j.s1);
            Assert.Equal("service en marche", r.s1);
            Assert.Equal("50%", r.s2);
            // Command 19 clears the jobs, after which command 18 gives a null res.
            Assert.Null(Call(19, 0).res);
            Assert.Null(Call(18, 0).res);
        }

        [Fact]
        public void resets_the_change_journal()
        {
            // A change is opened and then closed, so it shows in the journal for the last hour.
            int j = db.signaleChangementPourMediaItem(5, 140, 2, "bob");
            db.finChangementPourMediaItem(j, 1, 5, 140, 2, "bob");
            Assert.Contains(db.chercheChangements(6, DateTime.Now.AddHours(-1)), c => c.id == 140);
            Assert.Null(Call(20, 0).res);
            // After command 20 the search finds nothing and gives null.
            Assert.Null(db.chercheChangements(6, DateTime.Now.AddHours(-1)));
        }

        [Fact]
        public void deletes_a_custom_user_profile()
        {
            int id = db.TVTUserProfilePersonaliseAddProfile("<profil/>", "profil W15");
            Assert.Contains(db.getTVTUserProfilePersonaliseList(), p => p.Compteur == id && p.ProfileName == "profil W15");
            // Command 24 deletes the custom profile with the given id.
            Assert.Null(Call(24, id).res);
            Assert.DoesNotContain(db.getTVTUserProfilePersonaliseList(), p => p.Compteur == id);
        }
    }
}
