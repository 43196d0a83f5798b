/*
 * Covers companies, users and user groups on SQL Server, checking results through the database
 * object's readers and through raw row counts. Companies form a tree: a sub-company's level holds
 * its parent's compteur, and a top company has level 0. CompaniesLevelsClear empties a company's
 * content according to a mode, while CompaniesLevelsDelete removes the company with its
 * sub-companies, their users and its options. The user tests cover add, update, delete together
 * with the user's logs, the SQL readers by id, name, email and type, and the API key. Most tests
 * end by checking that db.error is still empty.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>
    /// On SQL Server (typeDB 2): companies, users (with the SQL-only readers and the API key),
    /// user groups.
    /// </summary>
    public class SqlUsersCompaniesTests : IClassFixture<SqlDatabase>
    {
        readonly SqlDatabase sql;
        readonly TVToolsLocalDatabase db;
        /// <summary>
        /// error starts as "" here; NoError accepts either "" or null.
        /// </summary>
        public SqlUsersCompaniesTests(SqlDatabase sql) { this.sql = sql; db = sql.Db; db.error = ""; }

        /// <summary>
        /// Passes db.error as the failure message, so a failing check shows what went wrong.
        /// </summary>
        void NoError() { Assert.True(string.IsNullOrEmpty(db.error), db.error); }

        object Scalar(string q) { return SqlRun.Scalar(sql, q); }

        /// <summary>
        /// Single throws if the name is missing or appears twice.
        /// </summary>
        CompaniesLevels Company(string name) { return db.getCompaniesLevelsList(0).Single(c => c.name == name); }

        [Fact]
        public void companies_added_with_sub_companies_renamed_and_keyed()
        {
            db.CompaniesAddNewCompany("Globex", "pw1");
            CompaniesLevels g = Company("Globex");
            // A company created at the top has level 0 and keeps the password it was given.
            Assert.Equal(new object[] { "pw1", 0 }, new object[] { g.password, g.level });
            db.CompaniesLevelsAddSubLevel(g.compteur, "Globex-East");
            Assert.Equal(g.compteur, Company("Globex-East").level);

            // CompaniesRename takes the id, the new name and the new password from the object.
            db.CompaniesRename(new CompaniesLevels { compteur = g.compteur, name = "Globex2", password = "pw2" });
            db.CompaniesLevelsRename(Company("Globex-East").compteur, "East");
            Assert.Equal("pw2", Company("Globex2").password);
            Assert.Equal(g.compteur, Company("East").level);

            db.matru(g.compteur, "KEY-123");   // the licence key; key1 back to '0'
            // Reads both key columns in one query, joined by '|'.
            Assert.Equal("KEY-123|0", Scalar("SELECT [key] + '|' + key1 FROM Companies WHERE companyID=" + g.compteur));
            NoError();
        }

        [Fact]
        public void company_delete_cascades_to_sub_companies_users_options_media_and_levels_and_clear_keeps_by_mode()
        {
            db.CompaniesAddNewCompany("Initech", "");
            int c = Company("Initech").compteur;
            db.CompaniesLevelsAddSubLevel(c, "Initech-sub");
            int sub = Company("Initech-sub").compteur;
            db.TVTUserAdd(new TVTUser { Name = "peter" }, sub);
            // This call leaves one options row for the company, which the clear must keep and the
            // delete must remove.
            db.chargeOptions(c, true);
            db.createMediaItems(0, 1, 0, c, "clip", "clip.mp4", 10, 1);
            db.ScheduleLevelsAddSubLevel(c, 0, "lobby", "", 0);
            Func<string, long> count = t => Convert.ToInt64(Scalar("SELECT COUNT(*) FROM " + t));
            db.CompaniesAddNewCompany("Umbrella", "");
            int u = Company("Umbrella").compteur;
            db.createMediaItems(0, 1, 0, u, "spot", "spot.mp4", 10, 1);
            // The media item id of each company. The second company's rows act as a control that
            // the clear must not touch.
            int[] mids = { Convert.ToInt32(Scalar("SELECT compteur FROM MediaItems WHERE company_ID=" + c)), Convert.ToInt32(Scalar("SELECT compteur FROM MediaItems WHERE company_ID=" + u)) };
            foreach (int mid in mids)   // a media item's annex rows: a Rens value, a database keyword and link
            {
                SqlRun.Exec(sql, "INSERT INTO RensString(numID, numeroChamp, datas) VALUES (" + mid + ", 1, 'x')");
                db.masterDBKeywordsInsertSQL(new masterDBKeywords { databaseID = mid, dbKeyword = "kw" });
                db.createTVTMediasDatabasesSQL(mid, mid);
            }
            // Counts the three kinds of annex rows of one media item: 3 means all were kept, 0
            // means all were removed.
            Func<int, long> annex = mid => count("RensString WHERE numID=" + mid) + count("masterDBKeywords WHERE databaseID=" + mid) + count("MediasDatabases WHERE dataBaseId=" + mid);

            db.CompaniesLevelsClear(c, 2);   // mode 2: levels only, media kept
            Assert.Equal(0, count("ScheduleLevels WHERE company_ID=" + c));
            Assert.Equal(1, count("MediaItems WHERE company_ID=" + c));
            db.CompaniesLevelsClear(c, 1);   // mode 1: media too, company, users and options kept
            Assert.Equal(0, count("MediaItems WHERE company_ID=" + c));
            Assert.Equal(new long[] { 0, 3 }, mids.Select(annex));   // another company's annex rows stay
            Assert.Single(db.getTVTUserList(sub, false));
            Assert.Equal(1, count("mainOptions WHERE company_ID=" + c));

            // Returns true and removes the company together with its sub-company, the
            // sub-company's user and the options row.
            Assert.True(db.CompaniesLevelsDelete(c));
            Assert.DoesNotContain(db.getCompaniesLevelsList(0), x => x.compteur == c || x.compteur == sub);
            Assert.Empty(db.getTVTUserList(sub, false));
            Assert.Equal(0, count("mainOptions WHERE company_ID=" + c));
            NoError();
        }

        [Fact]
        public void the_last_company_is_not_deleted()
        {
            // A separate database, disposed at the end of the block, in which the new company is
            // the only one.
            using (var lone = new SqlDatabase())
            {
                lone.Db.CompaniesAddNewCompany("Solo", "");
                int id = lone.Db.getCompaniesLevelsList(0).Single().compteur;
                // With a single company left, the delete returns false and keeps it.
                Assert.False(lone.Db.CompaniesLevelsDelete(id));
                Assert.Single(lone.Db.getCompaniesLevelsList(0));
            }
        }

        [Fact]
        public void users_added_listed_updated_and_deleted_with_their_logs()
        {
            var u = new TVTUser { Name = "mary_smith", Password = "secret", email = "mary@x", Groupe = 2, Admin = 1, info = "hr",
                startingLevel = 5, headLevel = 6, rightString = "0101", param2 = "p2", userType = 0 };
            db.TVTUserAdd(u, 30);
            db.TVTUserAdd(new TVTUser { Name = "adam" }, 30);
            Assert.True(u.Compteur > 0);
            List<TVTUser> l = db.getTVTUserList(30, false);
            Assert.Equal(new[] { "adam", "mary_smith" }, l.Select(x => x.Name));
            TVTUser b = l[1];
            // nameForSearch is the name with the underscore turned into a space.
            Assert.Equal(new object[] { u.Compteur, "secret", "mary@x", 2, 1, "hr", 30, 5, 6, "p2", "mary smith" },
                new object[] { b.Compteur, b.Password, b.email, b.Groupe, b.Admin, b.info, b.company_ID, b.startingLevel, b.headLevel, b.param2, b.nameForSearch });
            // rightString "0101" maps one character to one right, so the first five rights read
            // false, true, false, true, false.
            Assert.Equal(new[] { false, true, false, true, false }, b.R.Rights.Take(5));
            Assert.Equal("", db.getTVTUserList(30, true)[1].Password);   // an import does not take the password

            b.email = "mary@y";
            b.Name = "mary_jones";
            db.TVTUserUpdate(b);
            b.cannotSaveRights = true;   // such a user is never saved
            b.email = "lost";
            db.TVTUserUpdate(b);
            // Reading by id shows the first update, with nameForSearch recomputed from the new
            // name, and not the email from the blocked second update.
            TVTUser back = db.getTVTUserFromIdSQL(u.Compteur);
            Assert.Equal(new[] { "mary_jones", "mary@y", "mary jones" }, new[] { back.Name, back.email, back.nameForSearch });

            // The user is given one log and one stats row; after the user is deleted both reads
            // come back empty.
            db.sauveLogs(new logs { type = 1, idElt = 3, idUser = u.Compteur }, u.Compteur);
            db.logsStatsInsertSQL(new logsStats { idUser = u.Compteur, dt = DateTime.Now });
            db.TVTUserDelete(u.Compteur);
            Assert.Equal(new[] { "adam" }, db.getTVTUserList(30, false).Select(x => x.Name));
            Assert.Empty(db.getlogsSQL(u.Compteur, 0, 0, DateTime.Now, DateTime.Now, ""));
            Assert.Empty(db.getlogsStatsSQL(u.Compteur, 0));
            NoError();
        }

        [Fact]
        public void sql_readers_by_id_name_email_type_admin_search_and_the_api_key()
        {
            var a = new TVTUser { Name = "Jean_Dupont", email = "jd@x", Admin = 1 };
            var k = new TVTUser { Name = "kiosk", email = "k@x", userType = 1 };
            db.TVTUserAdd(a, 40);
            db.TVTUserAdd(k, 40);
            // getTVTUserFromNameSQL finds the user by the exact stored name.
            Assert.Equal(a.Compteur, db.getTVTUserFromNameSQL("Jean_Dupont").Compteur);
            Assert.Null(db.getTVTUserFromIdSQL(a.Compteur + 1000));
            Assert.Equal(a.Compteur, db.getTVTUserSQL("jd@x").Compteur);              // mode 0: a person
            Assert.Null(db.getTVTUserSQL("k@x"));                                      // ... not a device user
            Assert.Equal(k.Compteur, db.getTVTUserSQL("k@x", 3).Compteur);            // mode 3: userType 1
            Assert.Equal(a.Compteur, db.getTVTUserSQL("Jean_Dupont", 1).Compteur);    // mode 1: by name
            Assert.Equal(a.Compteur, db.getTVTUserSQL("jd@x", 2, 1).Compteur);        // mode 2: by email and Admin
            Assert.Null(db.getTVTUserSQL("jd@x", 2, 0));
            Assert.Equal(new[] { "Jean_Dupont" }, db.getTVTUserListSQL(40, false, 1, 1).Select(x => x.Name));      // Admin = 1
            // "Dupo" matches only part of the name.
            Assert.Equal(new[] { "Jean_Dupont" }, db.getTVTUserListSQL(40, false, 0, 2, "Dupo").Select(x => x.Name)); // full-text search

            // Stores the key on the user row, and the read by id returns it as AIApiKey.
            db.TVTUserUpdateAPIKeySQL(a.Compteur, "sk-test");
            Assert.Equal("sk-test", db.getTVTUserFromIdSQL(a.Compteur).AIApiKey);
            NoError();
        }

        [Fact]
        public void user_groups_with_their_rights()
        {
            using (var c = new SqlConnection(sql.ConnectionString))
            {
                c.Open();   // the code never writes usersgroups: the rows come from outside
                new SqlCommand("INSERT INTO usersgroups(Name,description,[log]) VALUES ('Viewers','v',0)", c).ExecuteNonQuery();
                new SqlCommand("INSERT INTO usersgroups(Name,description,[log],right1,right2,right3,right5) VALUES ('Admins','a',1,1,0,1,1)", c).ExecuteNonQuery();
            }
            List<TVTUserGroup> groups = db.getTVTUserGroupList();
            NoError();
            // Groups come back sorted by name.
            Assert.Equal(new[] { "Admins", "Viewers" }, groups.Select(g => g.Name));
            Assert.Equal(new object[] { "a", 1 }, new object[] { groups[0].description, groups[0].log });
            Assert.Equal(new[] { false, true, false, true, false, true }, groups[0].Rights.Take(6));   // a NULL right 4 does not hide right 5
            // Viewers was inserted with no rights, so every right reads false.
            Assert.All(groups[1].Rights, Assert.False);
        }
    }
}
