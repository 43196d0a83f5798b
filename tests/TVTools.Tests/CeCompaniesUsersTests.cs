/*
 * Tests of companies, sub-companies, users and user groups, each on its own CeDatabase that is
 * disposed at the end. Count counts rows of a table for one company with raw SQL, and Company
 * finds a company by name through getCompaniesLevelsList(0). Populate builds a company and its
 * sub-company with one row each in several dependent tables. The cascade theory then deletes or
 * clears one such pair and checks that a second pair is left intact. The user and group tests
 * store values, read them back and compare every field.
 */
using System;
using System.Data.SqlServerCe;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>Companies, users, user groups on CE (typeDB 1).</summary>
    public class CeCompaniesUsersTests
    {
        /// <summary>
        /// SQL is built by concatenation from test constants; the count covers rows whose
        /// company_ID equals the given id.
        /// </summary>
        static int Count(CeDatabase ce, string table, int company)
        {
            return Convert.ToInt32(ce.Scalar("SELECT COUNT(*) FROM " + table + " WHERE company_ID=" + company));
        }

        /// <summary>
        /// Returns null when no company has that name, which the cascade test uses to see whether a
        /// company row survived; more than one match would throw.
        /// </summary>
        static CompaniesLevels Company(TVToolsLocalDatabase db, string name)
        {
            return db.getCompaniesLevelsList(0).SingleOrDefault(c => c.name == name);
        }

        [Fact]
        public void companies_added_renamed_sub_company_and_key()
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                db.CompaniesAddNewCompany("Acme", "pw");
                CompaniesLevels acme = Company(db, "Acme");
                Assert.Equal("pw", acme.password);
                // A top company has level 0; a sub-company's level holds its parent's compteur, as
                // the next assertion checks.
                Assert.Equal(0, acme.level);

                db.CompaniesLevelsAddSubLevel(acme.compteur, "Acme-East");
                Assert.Equal(acme.compteur, Company(db, "Acme-East").level);

                acme.name = "Acme2";
                acme.password = "pw2";
                db.CompaniesRename(acme);
                db.CompaniesLevelsRename(Company(db, "Acme-East").compteur, "Acme2-East");
                Assert.Equal("pw2", Company(db, "Acme2").password);
                Assert.Equal(new[] { "Acme2", "Acme2-East" }, db.getCompaniesLevelsList(0).Select(c => c.name));

                // The string given to matru is expected in the [key] column, with key1 at 0; the
                // column name is bracketed because KEY is a reserved word in SQL.
                db.matru(acme.compteur, "LICENCE-KEY");
                Assert.Equal("LICENCE-KEY", ce.Scalar("SELECT [key] FROM Companies WHERE companyID=" + acme.compteur));
                Assert.Equal(0, Convert.ToInt32(ce.Scalar("SELECT key1 FROM Companies WHERE companyID=" + acme.compteur)));
                // Failures are reported in the error field rather than thrown, so a null error
                // confirms that every call above succeeded.
                Assert.Null(db.error);
            }
        }

        /// <summary>A company with a sub-company, each with a user, options, a schedule level, a group and a media item.</summary>
        static int[] Populate(TVToolsLocalDatabase db, string name)
        {
            db.CompaniesAddNewCompany(name, "");
            int id = Company(db, name).compteur;
            db.CompaniesLevelsAddSubLevel(id, name + "-sub");
            int sub = Company(db, name + "-sub").compteur;
            // Both the company and its sub-company get one row of each kind, which is why the
            // cascade test expects counts of exactly 1 or 0 per company.
            foreach (int c in new[] { id, sub })
            {
                db.TVTUserAdd(new TVTUser { Name = "u" + c }, c);
                db.sauveOptions(db.CreateOptionsCE(c, 0), c);
                db.ScheduleLevelsAddSubLevel(c, 0, "level", "", 0);
                db.creeScheduleGroup("group", 0, 0, c);
                db.createMediaItems(0, 2, 0, c, "media", "media.mp4", 10, 0);
            }
            return new[] { id, sub };
        }

        /// <summary>
        /// Mode 0 calls CompaniesLevelsDelete; modes 1 and 2 call CompaniesLevelsClear with that
        /// mode.
        /// </summary>
        [Theory]
        [InlineData(0, false, false)]  // delete: everything of the company and its sub-company goes
        [InlineData(1, true, false)]   // clear mode 1: users, options and company rows stay
        [InlineData(2, true, true)]    // clear mode 2: media stays too
        public void company_delete_and_clear_cascade(int mode, bool keepsUsers, bool keepsMedia)
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                int[] ids = Populate(db, "Acme");
                int other = Populate(db, "Other")[0];
                // There are 4 media items (2 per populated pair), so 4 RensString rows; when the
                // first pair's media go, their 2 Rens rows go with them and 2 remain, matching the
                // final count.
                ce.Exec("INSERT INTO RensString(numID, numeroChamp, datas) SELECT compteur, 1, 'x' FROM MediaItems");   // a Rens value for each media item
                if (mode == 0) Assert.True(db.CompaniesLevelsDelete(ids[0]));
                else db.CompaniesLevelsClear(ids[0], mode);
                Assert.Null(db.error);

                // Schedule levels and groups are always emptied for both ids; media, users and
                // options depend on the mode.
                foreach (int c in ids)
                {
                    Assert.Equal(0, Count(ce, "ScheduleLevels", c));
                    Assert.Equal(0, Count(ce, "ScheduleGroups", c));
                    Assert.Equal(keepsMedia ? 1 : 0, Count(ce, "MediaItems", c));
                    Assert.Equal(keepsUsers ? 1 : 0, db.getTVTUserList(c, false).Count);
                    Assert.Equal(keepsUsers ? 1 : 0, Count(ce, "mainOptions", c));
                }
                // Company rows survive exactly when users do: delete removes both rows, clear
                // keeps them.
                Assert.Equal(keepsUsers, Company(db, "Acme") != null && Company(db, "Acme-sub") != null);
                // The second pair's top company must still have one row in each table and its
                // user.
                foreach (string table in new[] { "ScheduleLevels", "ScheduleGroups", "MediaItems", "mainOptions" })
                    Assert.Equal(1, Count(ce, table, other));
                Assert.Single(db.getTVTUserList(other, false));
                Assert.Equal(keepsMedia ? 4 : 2, Convert.ToInt32(ce.Scalar("SELECT COUNT(*) FROM RensString")));   // the other company's stay
            }
        }

        [Fact]
        public void the_last_company_row_cannot_be_deleted()
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                db.CompaniesAddNewCompany("Only", "");
                int id = Company(db, "Only").compteur;
                db.TVTUserAdd(new TVTUser { Name = "u" }, id);
                // The delete returns false and, as checked next, leaves both the company and its
                // user in place.
                Assert.False(db.CompaniesLevelsDelete(id));
                Assert.NotNull(Company(db, "Only"));
                Assert.Single(db.getTVTUserList(id, false));
            }
        }

        [Fact]
        public void users_added_updated_deleted()
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                var u = new TVTUser { Name = "zoe", Password = "pw", Groupe = 2, email = "z@x", info = "i", rightString = "101",
                    startingLevel = 3, startingLevelTemplates1 = "t1", startingLevelTemplates1b = 4, Admin = 1, headLevel = 5, startingLevelMD = 6 };
                // Companies 7 and 8 are bare numbers here; no company row is created for them.
                db.TVTUserAdd(u, 7);
                db.TVTUserAdd(new TVTUser { Name = "adam" }, 7);
                db.TVTUserAdd(new TVTUser { Name = "elsewhere" }, 8);
                Assert.True(u.Compteur > 0);
                // Users are listed by name, and the user of company 8 is not listed under 7.
                Assert.Equal(new[] { "adam", "zoe" }, db.getTVTUserList(7, false).Select(x => x.Name));

                TVTUser back = db.getTVTUserList(7, false).Single(x => x.Compteur == u.Compteur);
                Assert.Equal(new object[] { "pw", 2, "z@x", "i", 7, "101", 3, "t1", 4, 1, 5, 6 },
                    new object[] { back.Password, back.Groupe, back.email, back.info, back.company_ID, back.rightString, back.startingLevel,
                        back.startingLevelTemplates1, back.startingLevelTemplates1b, back.Admin, back.headLevel, back.startingLevelMD });
                // The expected Rights start true, false, true from the characters of rightString
                // "101", and the fourth entry, past the end of the string, is false.
                Assert.Equal(new[] { true, false, true, false }, back.R.Rights.Take(4));

                back.Name = "zoe2";
                back.param3 = "p3";
                back.rightString = "011";
                back.startingLevelCommands = 9;
                // The password is not changed before this update, and it is still expected to be
                // "pw" after the read-back.
                db.TVTUserUpdate(back);
                back = db.getTVTUserList(7, false).Single(x => x.Compteur == u.Compteur);
                Assert.Equal(new object[] { "zoe2", "p3", "011", 9, "pw" }, new object[] { back.Name, back.param3, back.rightString, back.startingLevelCommands, back.Password });

                db.TVTUserDelete(u.Compteur);
                Assert.Equal(new[] { "adam" }, db.getTVTUserList(7, false).Select(x => x.Name));
                Assert.Null(db.error);
            }
        }

        [Fact]
        public void user_groups_with_their_rights()
        {
            using (var ce = new CeDatabase())
            {
                // the code never writes usersgroups: the rows come from outside
                using (var c = new SqlCeConnection("Data Source=" + ce.Dir + "\\prive\\QuaviZo.sdf;"))
                {
                    c.Open();
                    // Only name, description and log are given, so every right column of this
                    // group is NULL.
                    new SqlCeCommand("INSERT INTO usersgroups(Name,description,[log]) VALUES ('Viewers','v',0)", c).ExecuteNonQuery();
                    var cmd = new SqlCeCommand("SELECT * FROM usersgroups", c);
                    string[] names;
                    // The first four columns are skipped and the rest are taken as right column
                    // names, in table order.
                    using (var r = cmd.ExecuteReader()) names = Enumerable.Range(4, r.FieldCount - 4).Select(r.GetName).ToArray();
                    Assert.Equal(39, names.Length);
                    // Admins: rights 1, 3 and 5 granted, 2 refused, 4 and the rest NULL
                    new SqlCeCommand("INSERT INTO usersgroups(Name,description,[log],[" + names[0] + "],[" + names[1] + "],[" + names[2] + "],[" + names[4] + "]) VALUES ('Admins','a',1,1,0,1,1)", c).ExecuteNonQuery();
                }
                // Read through the data layer after the direct connection has been closed.
                var groups = ce.Db.getTVTUserGroupList();
                Assert.Null(ce.Db.error);
                Assert.Equal(new[] { "Admins", "Viewers" }, groups.Select(g => g.Name));
                TVTUserGroup admins = groups[0];
                Assert.Equal(new object[] { "a", 1 }, new object[] { admins.description, admins.log });
                // Rights[0] is false and right column i maps to Rights[i+1]: 1, 0, 1, NULL, 1 give
                // true, false, true, false, true, so a NULL reads as false.
                Assert.Equal(new[] { false, true, false, true, false, true }, admins.Rights.Take(6));
                Assert.All(groups[1].Rights, Assert.False);
            }
        }
    }
}
