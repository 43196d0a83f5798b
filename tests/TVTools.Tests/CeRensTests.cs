/*
 * Exercises the custom-field layer of the CE database end to end. Categories go through
 * chercheCategory and saveModifRensCategory, field definitions through sauveIDRensFieldWindow and
 * chercheChamps, list definitions and entries through sauveIDListesWindow, chercheListes and
 * reloadListe, and per-record values through effectueModifsID, chargeID and clearInfosID. Each
 * line of a batch object carries an Action (1 adds, 0 updates, 2 deletes) or a commande (3
 * inserts, 2 updates, 1 deletes). The save methods write new counters back into those same
 * objects, and later steps use them to address updates and deletes. All tests share one database
 * through the class fixture, so each works on its own record numbers, fields and lists.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>Custom fields ("Rens") on CE: categories, field and list definitions, a record's values.</summary>
    public class CeRensTests : IClassFixture<CeDatabase>
    {
        readonly CeDatabase ce;
        public CeRensTests(CeDatabase ce) { this.ce = ce; }

        /// <summary>
        /// Builds one value line for effectueModifsID. For example, Line(3, 1, 500, 11, 0, s:
        /// "text") inserts the string "text" for field 11 of record 500 with placeDansLID 0, which
        /// the result echoes back. The item argument names the stored value that an update or
        /// delete targets.
        /// </summary>
        internal static valiseAModifIDLigne Line(int commande, int typeChamp, int numID, int champ, int place,
            string s = "", int n = 0, DateTime d = default(DateTime), int item = 0)
        {
            return new valiseAModifIDLigne { commande = commande, typeChamp = typeChamp, numID = numID, numeroChamp = champ,
                placeDansLID = place, str = s, num = n, date = d, numIDRensItem = item };
        }

        [Fact]
        public void categories_saved_in_list_order_come_back_renamed_and_reordered()
        {
            List<rensCategory> l = ce.Db.chercheCategory(0);
            Assert.Equal(-1, l[0]._compteur);          // the built-in category 0 heads the list
            Assert.Equal(Enumerable.Range(1, 46), l.Skip(1).Select(c => c._catNum));   // the base schema's rows, unnamed
            Assert.All(l.Skip(1), c => Assert.Equal("", c._catName));

            // mine holds categories 1, 2, 3, … in that order. After renaming, Reverse(0, 3) turns
            // the first three into THREE, two, one, and the reload below shows that each object's
            // place in the list is what the save stores.
            List<rensCategory> mine = l.Skip(1).ToList();
            mine[0]._catName = "one";
            mine[1]._catName = "two";
            mine[2]._catName = "THREE";
            mine[1]._catColor = 255;
            mine.Reverse(0, 3);
            // error is reset first because the shared database may still hold an error left by an
            // earlier test in this class.
            ce.Db.error = null;
            ce.Db.saveModifRensCategory(mine);
            Assert.Null(ce.Db.error);

            List<rensCategory> back = ce.Db.chercheCategory(2);  // maxC caps the rows read
            // With maxC 2 only categories 1 and 2 come back, in their saved order: "two" (now
            // second) before "one" (now third), while "THREE", category 3, is left out.
            Assert.Equal(new[] { "two", "one" }, back.Skip(1).Select(c => c._catName));
            back = ce.Db.chercheCategory(0);
            Assert.Equal(new[] { "THREE", "two", "one", "" }, back.Skip(1).Take(4).Select(c => c._catName));
            // Index 2 is "two", the category whose colour was set to 255.
            Assert.Equal(255, back[2]._catColor);
            // _bufVX[0] reads back as 1 to 46 in list order, so it holds the saved position, not
            // the category number: "THREE", category 3, now reads 1.
            Assert.Equal(Enumerable.Range(1, 46), back.Skip(1).Select(c => c._bufVX[0]));

            back.Reverse(1, 46);   // positions above 20 keep their order too
            // Reversing all 46 gives categories 46, 45, …, 4, 1, 2, 3. Saving that order and
            // reading it again must return the same sequence of _catNum.
            ce.Db.saveModifRensCategory(back.Skip(1).ToList());
            Assert.Equal(back.Skip(1).Select(c => c._catNum), ce.Db.chercheCategory(0).Skip(1).Select(c => c._catNum));
        }

        [Fact]
        public void field_definitions_added_renamed_and_deleted_with_their_values()
        {
            var va = new valiseAModifIDRensDef();
            // After the save, each object's CompteurNomsChamps holds the counter of its new row,
            // which is read right below.
            va.vAL.Add(new valiseAModifIDRens { Action = 1, nomsChamp = "Due", paramSEI = "pd", typeChamp = 5, ordreChamp = 2, typeCategorieID = 7 });
            va.vAL.Add(new valiseAModifIDRens { Action = 1, nomsChamp = "Title", typeChamp = 5, ordreChamp = 1 });
            ce.Db.sauveIDRensFieldWindow(va);
            int due = va.vAL[0].CompteurNomsChamps, title = va.vAL[1].CompteurNomsChamps;
            Assert.True(due > 0 && title > 0 && due != title);

            // chercheChamps returns every field definition in the database, so the filter keeps
            // only the two added here.
            List<Champs> ch = ce.Db.chercheChamps().Where(c => c._CompteurNomsChamps == due || c._CompteurNomsChamps == title).ToList();
            Assert.Equal(new[] { "Title", "Due" }, ch.Select(c => c._nomChamp));   // ordreChamp order
            // The typeCategorieID and paramSEI set on "Due" come back on the second entry, since
            // "Due" has ordreChamp 2.
            Assert.Equal(new object[] { 7, "pd" }, new object[] { ch[1]._typeCategorieID, ch[1].paramSEI });

            // values of both fields on record 900
            var v = new valiseAModifID();
            // Both values are dates (type 5) on record 900, one per field, at places 0 and 1.
            v.val.Add(Line(3, 5, 900, due, 0, d: new DateTime(2024, 5, 6, 7, 8, 0)));
            v.val.Add(Line(3, 5, 900, title, 1, d: new DateTime(2024, 1, 1)));
            ce.Db.effectueModifsID(v);

            va = new valiseAModifIDRensDef();
            // In one batch, "Title" is updated in place under its counter (renamed "Name", new
            // parameter, ordre 3) and "Due" is deleted.
            va.vAL.Add(new valiseAModifIDRens { Action = 0, CompteurNomsChamps = title, nomsChamp = "Name", paramSEI = "p", typeChamp = 5, oldTypeChamp = 5, ordreChamp = 3 });
            va.vAL.Add(new valiseAModifIDRens { Action = 2, CompteurNomsChamps = due, typeChamp = 5 });
            ce.Db.error = null;
            ce.Db.sauveIDRensFieldWindow(va);
            Assert.Null(ce.Db.error);

            ch = ce.Db.chercheChamps().Where(c => c._CompteurNomsChamps == due || c._CompteurNomsChamps == title).ToList();
            Assert.Single(ch);
            Assert.Equal("Name", ch[0]._nomChamp);
            Assert.Equal("p", ch[0].paramSEI);
            Assert.Equal(3, ch[0]._ordreChamp);
            // deleting the field removed its values, the other field's stay
            Assert.Equal(new[] { title }, ce.Db.chargeID(900, "")._lid.Select(i => i._numeroChamp));
        }

        [Fact]
        public void field_type_change_drops_the_values_of_the_old_type()
        {
            var va = new valiseAModifIDRensDef();
            // "When" starts as type 5, the date type also used for record 901's value below.
            va.vAL.Add(new valiseAModifIDRens { Action = 1, nomsChamp = "When", typeChamp = 5 });
            ce.Db.sauveIDRensFieldWindow(va);
            int f = va.vAL[0].CompteurNomsChamps;
            var v = new valiseAModifID();
            v.val.Add(Line(3, 5, 901, f, 0, d: new DateTime(2024, 2, 2)));
            ce.Db.effectueModifsID(v);

            va = new valiseAModifIDRensDef();
            // Sending typeChamp 4 with oldTypeChamp 5 changes the field's type. Afterwards record
            // 901 has no values left, whereas the rename in the previous test, with the type
            // unchanged, kept them.
            va.vAL.Add(new valiseAModifIDRens { Action = 0, CompteurNomsChamps = f, nomsChamp = "When", typeChamp = 4, oldTypeChamp = 5 });
            ce.Db.sauveIDRensFieldWindow(va);
            Assert.Empty(ce.Db.chargeID(901, "")._lid);
        }

        [Theory]
        [InlineData(2, 1, new[] { "b", "c", "a" })]   // type 2 with classement: by ordre
        [InlineData(2, 0, new[] { "a", "b", "c" })]   // otherwise by name
        [InlineData(1, 1, new[] { "a", "b", "c" })]
        public void lists_created_with_entries_come_back_in_their_order(int type, int classement, string[] expected)
        {
            var va = new valiseAModifIDListeDef();
            // The designation is built from type and classement (for example "list21") and comes
            // back unchanged along with defaultValue 4.
            var def = new valiseAModifIDListe { Action = 1, designation = "list" + type + classement, type = type, classement = classement, defaultValue = 4 };
            // Entries are added as a, b, c but with ordre 3, 1, 2. Sorting by ordre gives b, c, a,
            // the order only the type 2, classement 1 case expects.
            def.vAL_vAL1.Add(new valiseAModifIDListe1 { Action = 1, Nom = "a", ordre = 3 });
            def.vAL_vAL1.Add(new valiseAModifIDListe1 { Action = 1, Nom = "b", ordre = 1 });
            def.vAL_vAL1.Add(new valiseAModifIDListe1 { Action = 1, Nom = "c", ordre = 2 });
            va.vAL.Add(def);
            ce.Db.sauveIDListesWindow(va);
            // The save writes CompteurLRD back, and it is the key for both reads below.
            int lrd = def.CompteurLRD;
            Assert.True(lrd > 0);

            RensListeDef d = ce.Db.chercheListes().Single(x => x._compteurLRD == lrd);
            Assert.Equal("list" + type + classement, d._designation);
            Assert.Equal(4, d._defaultValue);
            Assert.Equal(expected, d._m_RensListe.Select(e => e._Nom));
            // reloadListe reads the entries alone and must sort them the same way chercheListes
            // does.
            Assert.Equal(expected, ce.Db.reloadListe(lrd, type, classement).Select(e => e._Nom));
        }

        [Fact]
        public void list_entries_and_definition_updated_and_deleted()
        {
            var va = new valiseAModifIDListeDef();
            var def = new valiseAModifIDListe { Action = 1, designation = "colours", type = 2, classement = 1 };
            def.vAL_vAL1.Add(new valiseAModifIDListe1 { Action = 1, Nom = "red", ordre = 1 });
            def.vAL_vAL1.Add(new valiseAModifIDListe1 { Action = 1, Nom = "blue", ordre = 2 });
            va.vAL.Add(def);
            ce.Db.sauveIDListesWindow(va);
            int lrd = def.CompteurLRD;

            va = new valiseAModifIDListeDef();
            // Updating the definition renames it and switches classement to 0, so its entries now
            // sort by name.
            va.vAL.Add(new valiseAModifIDListe { Action = 0, CompteurLRD = lrd, designation = "colors", type = 2, classement = 0 });
            // Entry changes sit in va.vAL1, beside the definitions rather than inside one. "red"
            // is renamed "yellow" by its CompteurLR, "blue" is deleted, and "green" is added to
            // list lrd through numeroListe.
            va.vAL1.Add(new valiseAModifIDListe1 { Action = 0, CompteurLR = def.vAL_vAL1[0].CompteurLR, Nom = "yellow", ordre = 1 });
            va.vAL1.Add(new valiseAModifIDListe1 { Action = 2, CompteurLR = def.vAL_vAL1[1].CompteurLR });
            va.vAL1.Add(new valiseAModifIDListe1 { Action = 1, numeroListe = lrd, Nom = "green", ordre = 5 });
            ce.Db.error = null;
            ce.Db.sauveIDListesWindow(va);
            Assert.Null(ce.Db.error);

            RensListeDef d = ce.Db.chercheListes().Single(x => x._compteurLRD == lrd);
            Assert.Equal("colors", d._designation);
            Assert.Equal(0, d._classement);
            // Sorted by name, "green" comes before "yellow" even though green has ordre 5.
            Assert.Equal(new[] { "green", "yellow" }, d._m_RensListe.Select(e => e._Nom));

            va = new valiseAModifIDListeDef();
            // Both entries are deleted by the _compteur values read back, in the same batch as
            // their definition.
            va.vAL1.Add(new valiseAModifIDListe1 { Action = 2, CompteurLR = d._m_RensListe[0]._compteur });
            va.vAL1.Add(new valiseAModifIDListe1 { Action = 2, CompteurLR = d._m_RensListe[1]._compteur });
            va.vAL.Add(new valiseAModifIDListe { Action = 2, CompteurLRD = lrd });
            ce.Db.sauveIDListesWindow(va);
            Assert.DoesNotContain(ce.Db.chercheListes(), x => x._compteurLRD == lrd);
            Assert.Null(ce.Db.reloadListe(lrd, 2, 0));   // no entries: null, not an empty list
        }

        [Fact]
        public void record_values_inserted_updated_deleted_by_type()
        {
            // An empty batch yields null instead of a result with no lines.
            Assert.Null(ce.Db.effectueModifsID(new valiseAModifID()));
            var v = new valiseAModifID();
            v.val.Add(Line(3, 1, 500, 11, 0, s: "text"));
            v.val.Add(Line(3, 2, 500, 12, 1, n: 42));
            v.val.Add(Line(3, 3, 500, 13, 2, s: "long memo"));
            v.val.Add(Line(3, 5, 500, 14, 3, d: new DateTime(2024, 3, 5, 14, 7, 59)));
            // The type 4 line is left out: place 4 is missing from the result and chargeID finds
            // only four values.
            v.val.Add(Line(3, 4, 500, 15, 4, s: "type 4 is not stored"));
            valiseAModifRes r = ce.Db.effectueModifsID(v);
            // The result has one line per stored value, each carrying its new counter in compteur.
            Assert.Equal(new[] { 0, 1, 2, 3 }, r.ligne.Select(l => l.placeDansLID));
            Assert.All(r.ligne, l => Assert.True(l.compteur > 0));

            IDRens id = ce.Db.chargeID(500, "");
            Assert.Equal(4, id._lid.Count);
            Assert.All(id._lid, i => Assert.Equal(1, i._mode));
            var by = id._lid.ToDictionary(i => i._numeroChamp);
            Assert.Equal("text", by[11]._rensString);
            Assert.Equal(42, by[12]._rensNum);
            Assert.Equal("long memo", by[13]._rensString);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 0), by[14]._rensDate);   // kept to the minute

            v = new valiseAModifID();
            // Each update names the stored value through item (its _numIDRensItem). Field 13's
            // memo is deleted with commande 1. Nothing is inserted, so the result's ligne list is
            // empty.
            v.val.Add(Line(2, 1, 500, 11, 0, s: "changed", item: by[11]._numIDRensItem));
            v.val.Add(Line(2, 2, 500, 12, 1, n: -7, item: by[12]._numIDRensItem));
            v.val.Add(Line(2, 5, 500, 14, 3, d: new DateTime(2030, 12, 31, 23, 59, 0), item: by[14]._numIDRensItem));
            v.val.Add(Line(1, 3, 500, 13, 2, item: by[13]._numIDRensItem));
            Assert.Empty(ce.Db.effectueModifsID(v).ligne);

            by = ce.Db.chargeID(500, "")._lid.ToDictionary(i => i._numeroChamp);
            // Field 13 is gone, and the updated date keeps its full 23:59 value.
            Assert.Equal(new[] { 11, 12, 14 }, by.Keys.OrderBy(k => k));
            Assert.Equal("changed", by[11]._rensString);
            Assert.Equal(-7, by[12]._rensNum);
            Assert.Equal(new DateTime(2030, 12, 31, 23, 59, 0), by[14]._rensDate);
        }

        [Fact]
        public void clearInfosID_clears_only_that_record()
        {
            var v = new valiseAModifID();
            // Both records get the same four fields, one per stored kind: string, number, memo and
            // date.
            foreach (int rec in new[] { 600, 601 })
            {
                v.val.Add(Line(3, 1, rec, 1, 0, s: "s"));
                v.val.Add(Line(3, 2, rec, 2, 1, n: 1));
                v.val.Add(Line(3, 3, rec, 3, 2, s: "m"));
                v.val.Add(Line(3, 5, rec, 4, 3, d: DateTime.Today));
            }
            ce.Db.effectueModifsID(v);
            // Only record 600 is cleared. Record 601 still has all four values.
            ce.Db.clearInfosID(600);
            Assert.Empty(ce.Db.chargeID(600, "")._lid);
            Assert.Equal(4, ce.Db.chargeID(601, "")._lid.Count);
        }
    }
}
