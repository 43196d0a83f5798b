/*
 * Exercises the SQL Server data layer through the dispatchers: custom-field categories, field
 * definitions and their per-record values, choice lists, record search, and deleting or resetting
 * a database. The class fixture fills one database with search records once, and every test in the
 * class shares it. So the value and list tests write to record ids and field numbers of their own.
 * The search tests read only the fixture's records 1 to 4. The delete and reset tests open their
 * own SqlDatabase, because they wipe companies and whole tables, and the private Company helper
 * seeds each company with one row in every table those tests count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>
    /// On SQL Server (typeDB 2), through the dispatchers: custom fields ("Rens"), record search,
    /// reset/delete of a database.
    /// </summary>
    public class SqlRensSearchTests : IClassFixture<SqlRensSearchTests.Records>
    {
        /// <summary>Records 1-4: field 10 a title (string), 11 a count (number), 12 a date.</summary>
        public sealed class Records : IDisposable
        {
            /// <summary>
            /// The fixture owns this database for the whole class, and Dispose releases it after
            /// the last test has run.
            /// </summary>
            public readonly SqlDatabase Sql = new SqlDatabase();
            /// <summary>
            /// Reuses the CE search fixture's filler, so records 1 to 4 hold the same data here as
            /// in the CE tests and the search expectations carry over unchanged.
            /// </summary>
            public Records() { CeSearchTests.Records.Fill(Sql.Db); }
            public void Dispose() { Sql.Dispose(); }
        }

        readonly SqlDatabase sql;
        readonly TVToolsLocalDatabase db;
        public SqlRensSearchTests(Records r) { sql = r.Sql; db = r.Sql.Db; }

        [Fact]
        public void categories_read_in_list_order_and_saved()
        {
            // The list starts with an entry whose _compteur is -1, followed by the 46 base rows
            // numbered 1 to 46.
            List<rensCategory> l = db.chercheCategory(0);
            Assert.Equal(-1, l[0]._compteur);
            Assert.Equal(Enumerable.Range(1, 46), l.Skip(1).Select(c => c._catNum));   // the base schema's rows, unnamed
            Assert.All(l.Skip(1), c => Assert.Equal("", c._catName));

            // Categories 2 and 1 are passed in that reversed order. The read-back shows "C2" first
            // and the colour 255 on the second entry, so the order given to saveModifRensCategory
            // decides the order chercheCategory returns.
            List<rensCategory> mine = l.Skip(1).Take(2).Reverse().ToList();
            mine[0]._catName = "C2";
            mine[1]._catName = "c1";
            mine[1]._catColor = 255;
            // error is cleared first, so the Assert.Null below covers only this save.
            db.error = null;
            db.saveModifRensCategory(mine);
            Assert.Null(db.error);
            List<rensCategory> back = db.chercheCategory(0);
            Assert.Equal(new[] { "C2", "c1", "" }, back.Skip(1).Take(3).Select(c => c._catName));
            Assert.Equal(255, back[2]._catColor);
        }

        [Fact]
        public void fields_values_and_clear_on_sql()
        {
            // With Action 1 each definition is added, and the save writes the new
            // CompteurNomsChamps back into the same objects, which the next lines read.
            var va = new valiseAModifIDRensDef();
            va.vAL.Add(new valiseAModifIDRens { Action = 1, nomsChamp = "Due", typeChamp = 5, ordreChamp = 2, typeCategorieID = 7 });
            va.vAL.Add(new valiseAModifIDRens { Action = 1, nomsChamp = "Title", typeChamp = 1, ordreChamp = 1 });
            db.sauveIDRensFieldWindow(va);
            int due = va.vAL[0].CompteurNomsChamps, title = va.vAL[1].CompteurNomsChamps;
            // Title comes before Due, so chercheChamps follows ordreChamp (1, then 2) and not the
            // order the fields were added.
            Assert.Equal(new[] { "Title", "Due" }, db.chercheChamps().Where(c => c._CompteurNomsChamps == due || c._CompteurNomsChamps == title).Select(c => c._nomChamp));

            var v = new valiseAModifID();
            // Each Line adds one value to record 500, except the last, which goes to record 501.
            // The fifth argument is the place that comes back in the result.
            v.val.Add(CeRensTests.Line(3, 5, 500, due, 0, d: new DateTime(2024, 3, 5, 14, 7, 59)));
            v.val.Add(CeRensTests.Line(3, 1, 500, title, 1, s: "text"));
            v.val.Add(CeRensTests.Line(3, 2, 500, 30, 2, n: 42));
            // A 6000-character string is stored and read back whole, as the length check below
            // shows.
            v.val.Add(CeRensTests.Line(3, 3, 500, 31, 3, s: new string('m', 6000)));
            v.val.Add(CeRensTests.Line(3, 1, 501, title, 0, s: "other record"));
            // Adding lines returns one result line per value. Its placeDansLID echoes the fifth
            // argument: 0, 1, 2, 3 for record 500 and 0 for record 501.
            valiseAModifRes r = db.effectueModifsID(v);
            Assert.Equal(new[] { 0, 1, 2, 3, 0 }, r.ligne.Select(x => x.placeDansLID));
            // The dictionary is keyed by field number, so the test relies on the record holding
            // one value per field.
            var by = db.chargeID(500, "")._lid.ToDictionary(i => i._numeroChamp);
            // The value stored as 14:07:59 reads back as 14:07:00, so the seconds are dropped.
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 0), by[due]._rensDate);   // kept to the minute
            Assert.Equal("text", by[title]._rensString);
            Assert.Equal(42, by[30]._rensNum);
            Assert.Equal(6000, by[31]._rensString.Length);

            v = new valiseAModifID();
            // These lines carry the item ids just read back. The two with first argument 2 change
            // values in place; the one with first argument 1 removes field 31's value. None of
            // them produces a result line.
            v.val.Add(CeRensTests.Line(2, 1, 500, title, 1, s: "changed", item: by[title]._numIDRensItem));
            v.val.Add(CeRensTests.Line(2, 2, 500, 30, 2, n: -7, item: by[30]._numIDRensItem));
            v.val.Add(CeRensTests.Line(1, 3, 500, 31, 3, item: by[31]._numIDRensItem));
            Assert.Empty(db.effectueModifsID(v).ligne);
            by = db.chargeID(500, "")._lid.ToDictionary(i => i._numeroChamp);
            Assert.Equal(new[] { title, due, 30 }.OrderBy(i => i), by.Keys.OrderBy(i => i));
            Assert.Equal(new object[] { "changed", -7 }, new object[] { by[title]._rensString, by[30]._rensNum });

            // deleting a field removes its values; renaming keeps them
            va = new valiseAModifIDRensDef();
            // Action 2 removes the "Due" field together with its values. Action 0 updates "Title"
            // in place with a new name, parameter and order, keeping its type.
            va.vAL.Add(new valiseAModifIDRens { Action = 2, CompteurNomsChamps = due, typeChamp = 5 });
            va.vAL.Add(new valiseAModifIDRens { Action = 0, CompteurNomsChamps = title, nomsChamp = "Name", paramSEI = "p", typeChamp = 1, oldTypeChamp = 1, ordreChamp = 3 });
            db.sauveIDRensFieldWindow(va);
            // Only the renamed field is left of the two. It keeps its counter, so record 500's
            // value for it survives, as the next check shows.
            Champs f = Assert.Single(db.chercheChamps(), c => c._CompteurNomsChamps == due || c._CompteurNomsChamps == title);
            Assert.Equal(new object[] { "Name", "p", 3 }, new object[] { f._nomChamp, f.paramSEI, f._ordreChamp });
            Assert.Equal(new[] { title, 30 }.OrderBy(i => i), db.chargeID(500, "")._lid.Select(i => i._numeroChamp).OrderBy(i => i));

            // clearInfosID empties record 500 only; the single value of record 501 is still there.
            db.clearInfosID(500);
            Assert.Empty(db.chargeID(500, "")._lid);
            Assert.Single(db.chargeID(501, "")._lid);
        }

        [Fact]
        public void lists_with_entries_in_their_order_updated_and_deleted()
        {
            // A new list carries its entries inside the definition, in vAL_vAL1. After the save,
            // CompteurLRD and each entry's CompteurLR are filled in.
            var va = new valiseAModifIDListeDef();
            var def = new valiseAModifIDListe { Action = 1, designation = "colours", type = 2, classement = 1, defaultValue = 4 };
            def.vAL_vAL1.Add(new valiseAModifIDListe1 { Action = 1, Nom = "red", ordre = 1 });
            def.vAL_vAL1.Add(new valiseAModifIDListe1 { Action = 1, Nom = "blue", ordre = 2 });
            va.vAL.Add(def);
            db.sauveIDListesWindow(va);
            int lrd = def.CompteurLRD;
            RensListeDef d = db.chercheListes().Single(x => x._compteurLRD == lrd);
            Assert.Equal(new object[] { "colours", 4 }, new object[] { d._designation, d._defaultValue });
            // With classement 1, chercheListes returns the entries by ordre, while reloadListe
            // with these arguments sorts them by name.
            Assert.Equal(new[] { "red", "blue" }, d._m_RensListe.Select(e => e._Nom));   // by ordre
            Assert.Equal(new[] { "blue", "red" }, db.reloadListe(lrd, 2, 0).Select(e => e._Nom));   // by name

            va = new valiseAModifIDListeDef();
            // Changes to an existing list go through the top-level vAL1. The new entry is tied to
            // the list by numeroListe, and with classement now 0 the entries come back sorted by
            // name.
            va.vAL.Add(new valiseAModifIDListe { Action = 0, CompteurLRD = lrd, designation = "colors", type = 2, classement = 0 });
            va.vAL1.Add(new valiseAModifIDListe1 { Action = 0, CompteurLR = def.vAL_vAL1[0].CompteurLR, Nom = "yellow", ordre = 1 });
            va.vAL1.Add(new valiseAModifIDListe1 { Action = 2, CompteurLR = def.vAL_vAL1[1].CompteurLR });
            va.vAL1.Add(new valiseAModifIDListe1 { Action = 1, numeroListe = lrd, Nom = "green", ordre = 5 });
            db.sauveIDListesWindow(va);
            d = db.chercheListes().Single(x => x._compteurLRD == lrd);
            Assert.Equal("colors", d._designation);
            Assert.Equal(new[] { "green", "yellow" }, d._m_RensListe.Select(e => e._Nom));   // by name now

            va = new valiseAModifIDListeDef();
            // Removing the list and each of its entries makes reloadListe return null for that
            // list number.
            va.vAL.Add(new valiseAModifIDListe { Action = 2, CompteurLRD = lrd });
            foreach (RensListe e in d._m_RensListe) va.vAL1.Add(new valiseAModifIDListe1 { Action = 2, CompteurLR = e._compteur });
            db.sauveIDListesWindow(va);
            Assert.DoesNotContain(db.chercheListes(), x => x._compteurLRD == lrd);
            Assert.Null(db.reloadListe(lrd, 2, 0));
        }

        /// <summary>
        /// Both queries return record ids in their first column. TitleA matches records whose field
        /// 10 starts with 'a'; CountOver10 matches records whose field 11 is above 10.
        /// </summary>
        const string TitleA = "SELECT RensString.numID, RensString.datas FROM RensString WHERE ((RensString.numeroChamp=10) AND (RensString.datas LIKE 'a%'))";
        const string CountOver10 = "SELECT RensNum.numID, RensNum.val FROM RensNum WHERE ((RensNum.numeroChamp=11) AND (RensNum.val>10))";

        /// <summary>
        /// Builds one search criterion. With every default left at 0, the criterion only filters
        /// and adds no sort column.
        /// </summary>
        static RechercheElementInfoT C(string q, int andOr = 0, int type = 0, int sort = 0, int champ = 0)
        {
            return new RechercheElementInfoT { myQuery = q, andOr = andOr, type = type, sort = sort, numeroChamp = champ };
        }

        [Fact]
        public void search_merges_criteria_and_fills_sort_columns_on_sql()
        {
            Assert.Equal(new[] { 1, 3 }, db.DoSearchQuery(TitleA).OrderBy(i => i));
            // With andOr 0 on the second criterion the results are intersected: only record 3
            // matches both queries.
            Assert.Equal(new[] { 3 }, db.DoSearch(new List<RechercheElementInfoT> { C(TitleA), C(CountOver10) }).Select(x => x.id));
            // With andOr -1 the results are united, and the order follows the queries' ORDER BY.
            // The first query gives 1 and 3, and the second adds 2 after them.
            Assert.Equal(new[] { 1, 3, 2 }, db.DoSearch(new List<RechercheElementInfoT> { C(TitleA + " ORDER BY RensString.numID"), C(CountOver10 + " ORDER BY RensNum.numID", -1) }).Select(x => x.id));

            // A criterion with a type and a field number but an empty query adds a sort column
            // without filtering, so records 1 and 3 remain. Columns follow the order of the
            // criteria: the string from the query, then the number of field 11, then the date of
            // field 12.
            List<RechercheElementRes> r = db.DoSearch(new List<RechercheElementInfoT>
            {
                C(TitleA + " ORDER BY RensString.numID", type: 2, sort: -1),
                C("", type: 1, sort: -1, champ: 11),
                C("", type: 3, sort: -1, champ: 12),
            });
            Assert.Equal(new[] { "alpha", "apple" }, r.Select(x => x.columns[0].valString));
            Assert.Equal(new[] { 5, 30 }, r.Select(x => x.columns[1].valNum));
            Assert.Equal(new[] { new DateTime(2024, 1, 1), new DateTime(2024, 1, 3) }, r.Select(x => x.columns[2].valDate));
        }

        [Fact]
        public void a_string_split_filter_and_a_bad_query_reported_through_error()
        {
            // STRING_SPLIT is a SQL Server function. Of ids 2, 4 and 9, only records 2 and 4 have
            // a field 11 value.
            const string InList = "SELECT RensNum.numID FROM RensNum WHERE RensNum.numeroChamp=11 AND RensNum.numID IN (SELECT CAST(value AS INT) FROM STRING_SPLIT('2,4,9', ','))";
            Assert.Equal(new[] { 2, 4 }, db.DoSearchQuery(InList).OrderBy(i => i));

            db.error = null;
            // A failing query returns null and leaves the server's message, including the table
            // name, in db.error.
            Assert.Null(db.DoSearchQuery("SELECT numID FROM NoSuchTable"));
            Assert.Contains("NoSuchTable", db.error);
            db.error = null;
            // One failing criterion makes the whole DoSearch return null.
            Assert.Null(db.DoSearch(new List<RechercheElementInfoT> { C(TitleA), C("SELECT numID FROM RensNum WHERE", -1) }));
            Assert.NotNull(db.error);
        }

        [Fact]
        public void delete_database_on_sql_refused_with_one_company_then_keeps_only_own_company()
        {
            // A separate database, so that wiping companies does not touch the shared fixture.
            using (var s = new SqlDatabase())
            {
                TVToolsLocalDatabase d = s.Db;
                int own = Company(d, "Own");
                // With a single company the delete is refused, returning false, and rows such as
                // computers are kept.
                Assert.False(d.deleteDatabase(own));
                Assert.NotEmpty(d.getTVTComputersSQL(0, null, 0));

                int other = Company(d, "Other");
                // With a second company present the delete succeeds. Only the own company and its
                // options survive, and every listed table ends with zero rows, the own company's
                // rows included.
                Assert.True(d.deleteDatabase(own));
                Assert.Equal(new[] { own }, d.getCompaniesLevelsList(0).Select(c => c.compteur));
                Assert.Equal("kept", d.chargeOptions(own, false).bufSX[4]);
                Assert.Equal(0, Convert.ToInt32(SqlRun.Scalar(s, "SELECT COUNT(*) FROM mainOptions WHERE company_ID=" + other)));
                // The table name is joined into both sides, so a failure message names the table
                // that still has rows.
                foreach (string t in new[] { "users", "MediaItems", "RensString", "jobs", "Computers", "ComputersProblems", "masterDBKeywords", "databaseValidation", "MediasDatabases" })
                    Assert.Equal(t + " 0", t + " " + SqlRun.Scalar(s, "SELECT COUNT(*) FROM " + t));
            }
        }

        [Fact]
        public void reset_database_on_sql_empties_media_emergency_times_and_other_companies()
        {
            using (var s = new SqlDatabase())
            {
                TVToolsLocalDatabase d = s.Db;
                int own = Company(d, "Own");
                int other = Company(d, "Other");
                // Adds an emergency-times row, so the reset can be seen to empty that table too.
                d.TVTEmergencyTimesUpdateSQL(new EmergencyTimes { databaseID = 1, recordID = 2 });
                d.resetDatabase(own);
                Assert.Equal(new[] { own }, d.getCompaniesLevelsList(0).Select(c => c.compteur));
                foreach (string t in new[] { "EmergencyTimes", "MediaItems", "RensString", "users" })
                    Assert.Equal(t + " 0", t + " " + SqlRun.Scalar(s, "SELECT COUNT(*) FROM " + t));
            }
        }

        // A company with options, a user, a media item, a record value, a job and side-table rows.
        static int Company(TVToolsLocalDatabase d, string name)
        {
            // The company is found again by name, so each name must be unique within the database.
            d.CompaniesLevelsAddSubLevel(0, name);
            int id = d.getCompaniesLevelsList(0).Single(c => c.name == name).compteur;
            TVTOptionsEVW o = d.chargeOptions(id, true);
            // Options slot 4 is set to "kept", which the delete test later checks for the own
            // company.
            o.bufSX[4] = "kept";
            d.sauveOptions(o, id);
            d.TVTUserAdd(new TVTUser { Name = "u" + name }, id);
            d.createMediaItems(0, 2, 0, id, "M", "m.mp4", 1, 0);
            var v = new valiseAModifID();
            // Uses the company id as the record id, which leaves one string value behind in
            // RensString for that company.
            v.val.Add(CeRensTests.Line(3, 1, id, 1, 0, s: "s"));
            d.effectueModifsID(v);
            d.createNewJob(id, "a.avi", 0, "", 0);
            d.updateOrCreateTVTComputersSQL(new TVTComputer { company_ID = id, PCName = name });
            d.updateOrCreateTVTComputerProblemsSQL(new TVTComputerProblem { compteurEVW = id });
            d.masterDBKeywordsInsertSQL(new masterDBKeywords { databaseID = id, dbKeyword = name });
            d.databaseValidationInsertSQL(new databaseValidation { databaseId = id });
            d.createTVTMediasDatabasesSQL(1, id);
            return id;
        }
    }
}
