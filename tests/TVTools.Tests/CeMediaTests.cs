/*
 * Tests the media library of TVToolsLocalDatabase on SQL Server CE: creating root directories,
 * items and folders, editing and moving them, and deleting with or without removing what is filed
 * under a folder. The class shares one CeDatabase fixture, so each test uses its own company
 * number (301 to 305) to keep its lists apart. CreatedEditedAndMoved is internal static and takes
 * the database as a parameter, so the same scenario can run outside this class.
 */
using System;
using System.Data.SqlServerCe;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>Media library on the CE backend.</summary>
    public class CeMediaTests : IClassFixture<CeDatabase>
    {
        readonly CeDatabase ce;
        public CeMediaTests(CeDatabase ce) { this.ce = ce; }

        /// <summary>On either backend: media created, edited and moved come back; the edited item.</summary>
        internal static MediaItems CreatedEditedAndMoved(TVToolsLocalDatabase db)
        {
            // The root reads back with type 1, level 0 and dirType 2 under company 301.
            MediaItems root = db.createRootDirectory("videos", "Videos", 301);
            MediaItems mi = db.createMediaItems(root.compteur, 2, 0, 301, "Clip", "clip.mp4", 12, 0);
            MediaItems folder = db.createMediaItems(root.compteur, 1, 1, 301, "Sub", "sub", 0, 0);
            // Filed under company 302 to show that getMediaItemsList(301, …) excludes it while
            // getMediaItemsList(0, …) includes it.
            db.createMediaItems(0, 2, 0, 302, "Elsewhere", "x.mp4", 1, 0);

            MediaItems r = db.getMediaItem(root.compteur);
            Assert.Equal(new object[] { 1, 0, 2, "videos", "Videos", 301 }, new object[] { r.type, r.level, r.dirType, r.name, r.title, r.company_ID });
            // The three items of company 301 come back in creation order: root, clip, folder.
            Assert.Equal(new[] { root.compteur, mi.compteur, folder.compteur }, db.getMediaItemsList(301, null).Select(m => m.compteur));
            Assert.Contains(db.getMediaItemsList(0, null), m => m.company_ID == 302);

            mi.title = "Clip 2";
            mi.description = "desc";
            mi.paramSEI = "ps";
            mi.condSEI = "cs";
            mi.realName = "real.mp4";
            mi.sizex = 640;
            mi.sizey = 480;
            // Each later call changes one more field, and the read below expects all of them
            // together, so none of these calls may overwrite the others' columns.
            db.updateModifsMediaItems(mi, 1);
            db.setMediaItemsDuration(mi.compteur, 33);
            db.updateMediaItemsEncoded(mi.compteur, 2);
            // Moves the clip under the folder; the read below expects its level to equal
            // folder.compteur.
            db.updateLevelMediaItems(mi.compteur, folder.compteur);
            db.updateMILElt(mi.compteur, 77);

            MediaItems b = db.getMediaItem(mi.compteur);
            Assert.Equal(new object[] { "clip.mp4", "Clip 2", "desc", "ps", "cs", "real.mp4", 640, 480, 33, 2, folder.compteur },
                new object[] { b.name, b.title, b.description, b.paramSEI, b.condSEI, b.realName, b.sizex, b.sizey, b.duration, b.encoded, b.level });
            // The edited item carries a recent lastModified; the next test shows that a type 1
            // folder instead keeps the value it is given.
            Assert.True(b.lastModified > DateTime.Now.AddMinutes(-5));
            return mi;
        }

        [Fact]
        public void media_created_edited_and_moved_come_back()
        {
            var db = ce.Db;
            db.error = null;
            MediaItems mi = CreatedEditedAndMoved(db);
            // masterLevel is read by raw SQL to confirm the value 77 written by updateMILElt.
            Assert.Equal(1, CeLevelsGroupsTests.Count(db, "SELECT COUNT(*) FROM MediaItems WHERE masterLevel=77 AND compteur=" + mi.compteur));
            // An unknown id gives null and leaves db.error unset.
            Assert.Null(db.getMediaItem(999999));
            Assert.Null(db.error);
        }

        [Fact]
        public void folder_of_type_1_keeps_its_own_modification_date()
        {
            var db = ce.Db;
            MediaItems f = db.createMediaItems(0, 1, 1, 303, "F", "f", 0, 0);
            // A new folder starts with a fixed default lastModified, and updateModifsMediaItems
            // then stores the object's own value instead of a fresh timestamp.
            Assert.Equal(new DateTime(1900, 1, 1), db.getMediaItem(f.compteur).lastModified);
            f.lastModified = new DateTime(2020, 5, 6, 7, 8, 0);
            db.updateModifsMediaItems(f, 1);
            Assert.Equal(f.lastModified, db.getMediaItem(f.compteur).lastModified);
        }

        [Fact]
        public void deleting_a_folder_removes_contents_their_field_values_and_playlist_uses()
        {
            var db = ce.Db;
            MediaItems folder = db.createMediaItems(0, 1, 1, 304, "F", "f", 0, 0);
            MediaItems sub = db.createMediaItems(folder.compteur, 1, 1, 304, "S", "s", 0, 0);
            MediaItems clip = db.createMediaItems(sub.compteur, 2, 0, 304, "C", "c.mp4", 5, 0);
            MediaItems other = db.createMediaItems(0, 2, 0, 304, "O", "o.mp4", 5, 0);
            var v = new valiseAModif();
            // Both items are filed under schedule group 50 through the negative SEID, so each
            // counts as used.
            v.sei.Add(new SEItem { SEID = -50, MediaItemID = clip.compteur });
            v.sei.Add(new SEItem { SEID = -50, MediaItemID = other.compteur });
            db.effectueModifs(v, 1);
            using (var c = new SqlCeConnection(db.myConnectionString))
            {
                c.Open();
                // Writes a field value for the clip directly; the final count shows that deleting
                // the folder removes it.
                new SqlCeCommand("INSERT INTO RensString(numID,numeroChamp,datas) VALUES (" + clip.compteur + ",1,'v')", c).ExecuteNonQuery();
            }
            Assert.True(db.testeSiMediaItemUtilise(clip.compteur));

            // The second argument is 1 here and 0 in the next test; with 1 the nested sub-folder
            // and clip go too, along with the clip's playlist use and field value, while the
            // unrelated item and its use remain.
            db.MediaItemsDelete(folder.compteur, 1, 1, "F");

            Assert.Equal(new[] { other.compteur }, db.getMediaItemsList(304, null).Select(m => m.compteur));
            Assert.False(db.testeSiMediaItemUtilise(clip.compteur));
            Assert.True(db.testeSiMediaItemUtilise(other.compteur));
            // Id 0 is reported as not used.
            Assert.False(db.testeSiMediaItemUtilise(0));
            Assert.Equal(0, CeLevelsGroupsTests.Count(db, "SELECT COUNT(*) FROM RensString WHERE numID=" + clip.compteur));
        }

        [Fact]
        public void deleting_a_plain_item_leaves_items_filed_under_it()
        {
            var db = ce.Db;
            MediaItems a = db.createMediaItems(0, 1, 1, 305, "A", "a", 0, 0);
            MediaItems b = db.createMediaItems(a.compteur, 2, 0, 305, "B", "b.mp4", 0, 0);
            // With 0 as the second argument only the folder row is removed; B stays although it
            // was filed under it.
            db.MediaItemsDelete(a.compteur, 0, 1, "A");
            Assert.Equal(new[] { b.compteur }, db.getMediaItemsList(305, null).Select(m => m.compteur));
        }
    }
}
