/*
 * Covers custom user profiles, licence servers and licence items of TVToolsLocalDatabase on SQL
 * Server CE. Each test creates and disposes its own CeDatabase in a using block instead of sharing
 * a fixture, and the Single() reads rely on that fresh database starting with no licence rows. The
 * licence-server tests use rows written by SLicenseAddProfile and SLicenseUpdateProfile to drive
 * the lookups findServeur, findServeur1 and findServeur2, including the ref outputs and the row
 * fields those lookups write back.
 */
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>Custom user profiles, licence servers, licence items on CE (typeDB 1).</summary>
    public class CeLicencesTests
    {
        [Fact]
        public void custom_profiles_added_updated_deleted()
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                // Returns the new Compteur. The list comes back ordered by ProfileName, so Authors
                // comes before Editors although it was added second.
                int id = db.TVTUserProfilePersonaliseAddProfile("1,x¤2,y", "Editors");
                db.TVTUserProfilePersonaliseAddProfile("3,z", "Authors");
                Assert.True(id > 0);
                Assert.Equal(new[] { "Authors", "Editors" }, db.getTVTUserProfilePersonaliseList().Select(p => p.ProfileName));

                // The row is found by Compteur, and both Profile and ProfileName are replaced.
                db.TVTUserProfilePersonaliseUpdateProfile(new TVTUserProfilePersonalise { Compteur = id, Profile = "9,w", ProfileName = "Admins" });
                TVTUserProfilePersonalise back = db.getTVTUserProfilePersonaliseList().Single(p => p.Compteur == id);
                Assert.Equal("9,w", back.Profile);
                Assert.Equal("Admins", back.ProfileName);

                db.TVTUserProfilePersonaliseDelete(id);
                Assert.Equal(new[] { "Authors" }, db.getTVTUserProfilePersonaliseList().Select(p => p.ProfileName));
                Assert.Null(db.error);
            }
        }

        [Fact]
        public void licence_servers_added_updated_deleted()
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                // Returns the new compteur; company and key go into Company and key1.
                int id = db.SLicenseAddProfile("Acme", "K1");
                db.SLicenseAddProfile("Beta", "K2");
                SLicense sl = db.getSLicenseList().Single(s => s.compteur == id);
                Assert.Equal("K1", sl.key1);

                sl.key2 = "K1b";
                sl.URL = "http://acme";
                sl.Problem = 3;
                // Stores key2, URL and Problem, while Company and key1 keep their values, as the
                // next assertion checks.
                db.SLicenseUpdateProfile(sl);
                sl = db.getSLicenseList()[0];
                Assert.Equal(new object[] { id, "Acme", "K1", "K1b", "http://acme", 3 }, new object[] { sl.compteur, sl.Company, sl.key1, sl.key2, sl.URL, sl.Problem });

                db.SLicenseDelete(id);
                Assert.Equal(new[] { "Beta" }, db.getSLicenseList().Select(s => s.Company));
                Assert.Null(db.error);
            }
        }

        [Fact]
        public void findServeur2_registers_a_server_then_renews_its_key()
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                // For a company with no row, a new server row is inserted with this key as key1.
                db.findServeur2("Acme", "K1");
                SLicense sl = db.getSLicenseList().Single();
                Assert.Equal("K1", sl.key1);
                sl.Problem = 5;
                db.SLicenseUpdateProfile(sl);

                // For a company already present, the existing compteur comes back, key1 is
                // replaced by the new key and Problem is reset from 5 to 0.
                Assert.Equal(sl.compteur, db.findServeur2("Acme", "K2"));
                sl = db.getSLicenseList().Single();
                Assert.Equal("K2", sl.key1);
                Assert.Equal(0, sl.Problem);
                int beta = db.findServeur2("Beta", "K3");   // a new server gets its own id back
                Assert.Equal(db.getSLicenseList().Single(s => s.Company == "Beta").compteur, beta);
                Assert.Null(db.error);
            }
        }

        /// <summary>
        /// A row matches when the company equals the stored Company, or equals Company, '_' and the
        /// url argument, as in the second case with url u1.
        /// </summary>
        [Theory]
        [InlineData("Acme", "", "K1", true)]       // plain company name
        [InlineData("Acme_u1", "u1", "K1", true)]  // company with the url suffix
        [InlineData("Acme", "", "bad", false)]     // wrong key
        [InlineData("Other", "", "K1", false)]     // unknown company
        public void findServeur_checks_company_and_key_and_stamps_the_connection(string company, string url, string key, bool found)
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                int id = db.SLicenseAddProfile("Acme", "K1");
                SLicense sl = db.getSLicenseList().Single();
                // Problem is set to 7 so that the ref output can be compared with a value the
                // lookup could not have produced by default.
                sl.Problem = 7;
                db.SLicenseUpdateProfile(sl);

                // dts starts non-empty so that the miss case can show it is cleared.
                string dts = "x", message = "";
                int problem = 0;
                // On a match it returns the row's compteur, copies Problem into problem, puts a
                // non-empty stamp into dts, and stores that stamp as LastConnexion and the 'datas'
                // argument as URL. On a miss it returns 0, empties dts and puts 'doit=false' into
                // message.
                int res = db.findServeur(key, company, "datas", url, ref dts, ref problem, ref message);
                Assert.Null(db.error);
                if (!found)
                {
                    Assert.Equal(0, res);
                    Assert.Equal("", dts);
                    Assert.Contains("doit=false", message);
                    return;
                }
                Assert.Equal(id, res);
                Assert.Equal(7, problem);
                Assert.NotEqual("", dts);
                sl = db.getSLicenseList().Single();
                Assert.Equal(dts, sl.LastConnexion);
                Assert.Equal("datas", sl.URL);

                // findServeur1: the stamp just written is the stored one
                string dtsBase = "", name = "";
                // Gives true and the company name when the stamp equals the stored LastConnexion;
                // a different stamp gives false, and an unknown id gives false and sets db.error
                // to the text checked below.
                Assert.True(db.findServeur1(id, dts, ref dtsBase, ref name));
                Assert.Equal("Acme", name);
                Assert.False(db.findServeur1(id, "older", ref dtsBase, ref name));
                Assert.False(db.findServeur1(id + 100, dts, ref dtsBase, ref name));
                Assert.Equal("findServeur1CE error cannot find id=" + (id + 100), db.error);
            }
        }

        [Fact]
        public void licence_items_inserted_updated_deleted_by_level()
        {
            using (var ce = new CeDatabase())
            {
                TVToolsLocalDatabase db = ce.Db;
                var a = new TVTLicenceItem { level = 4, name = "A", Param1 = "1,p¤3,q", Param2 = "b", Param3 = "c" };
                var b = new TVTLicenceItem { level = 4, name = "B" };
                var other = new TVTLicenceItem { level = 5, name = "C" };
                var lic = new TVTLicence { level = 4 };
                lic.ldi.AddRange(new[] { a, b, other });
                // With every item new, the call inserts them all, fills compteur into each object
                // in insertion order and returns true. Item C keeps its own level 5 although the
                // licence is level 4.
                Assert.True(db.TVTLicenceItemsUpdateAll(lic));
                Assert.True(a.compteur > 0 && b.compteur > a.compteur);

                TVTLicenceItem back = db.getTVTLicenceItemList(4).Single(i => i.compteur == a.compteur);
                Assert.Equal(new object[] { 4, "A", "1,p¤3,q", "b", "c" }, new object[] { back.level, back.name, back.Param1, back.Param2, back.Param3 });
                // The test expects numbered pairs in Param1 to fill slots by number: '1,p' goes to
                // slot 0 and '3,q' to slot 2, leaving slot 1 empty.
                Assert.Equal(new[] { "p", "", "q" }, back.arguments);

                a.name = "A2";
                a.Param2 = "b2";
                lic = new TVTLicence { level = 4 };
                lic.ldi.Add(a);
                lic.ldiD.Add(b);
                // a already has an id, so it is updated, and b, placed in ldiD, is deleted; this
                // call returns false, and the level-5 item is left alone.
                Assert.False(db.TVTLicenceItemsUpdateAll(lic));
                back = db.getTVTLicenceItemList(4).Single();
                Assert.Equal("A2", back.name);
                Assert.Equal("b2", back.Param2);
                Assert.Equal("C", db.getTVTLicenceItemList(5).Single().name);
                Assert.Null(db.error);
            }
        }
    }
}
