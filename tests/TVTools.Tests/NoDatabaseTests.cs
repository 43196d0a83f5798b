/*
 * Tests the helpers of TVToolsLocalDatabase that work on folders, media files and strings rather
 * than on database rows. Each test gets its own temporary folder, deleted in Dispose. Touch writes
 * small XML files into that folder. Bmp and Wav build minimal real image and sound files, so
 * MediaInfo has something to read, and their sizes lead straight to the expected numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>Helpers of the data layer that use no database: templates, MediaInfo, valideLongueur.</summary>
    public sealed class NoDatabaseTests : IDisposable
    {
        /// <summary>
        /// A new random folder for every test, since xUnit builds the class anew for each one.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "tvt-nodb-" + Guid.NewGuid().ToString("N"));
        readonly TVToolsLocalDatabase db;

        public NoDatabaseTests()
        {
            Directory.CreateDirectory(dir);
            var tvt = new masterTVTClass(dir, 0, false) { typeDB = 1, extDB = "sdf" };
            // The database path points into a prive folder that these tests do not create.
            db = new TVToolsLocalDatabase(tvt, dir + "\\prive\\QuaviZo.sdf", "NVS");
        }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Parent folders are created first, so nested paths such as TVTSTemplate/sub/d.xml work.
        /// </summary>
        void Touch(string relative) { Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, relative))); File.WriteAllText(Path.Combine(dir, relative), "<x/>"); }

        // A 24-bit BMP of w x h pixels and an 8-bit mono PCM WAV of the given length, written byte by byte.
        static byte[] Bmp(int w, int h)
        {
            // BMP rows are padded to a multiple of 4 bytes: for w = 7, 21 bytes become (21 + 3) &
            // ~3 = 24.
            int row = (w * 3 + 3) & ~3;
            var m = new MemoryStream();
            var b = new BinaryWriter(m);
            // File header: the BM signature, the total file size, a reserved field, and the pixel
            // data offset 54 (14 file header bytes plus 40 info header bytes).
            b.Write(new[] { 'B', 'M' }); b.Write(54 + row * h); b.Write(0); b.Write(54);
            // Info header: its size 40, width, height (positive, so rows run bottom-up), one
            // plane, 24 bits per pixel, no compression, the pixel data size, the resolutions and
            // no palette.
            b.Write(40); b.Write(w); b.Write(h); b.Write((short)1); b.Write((short)24); b.Write(0); b.Write(row * h); b.Write(2835); b.Write(2835); b.Write(0); b.Write(0);
            b.Write(new byte[row * h]);
            return m.ToArray();
        }

        static byte[] Wav(int rate, int ms)
        {
            // One byte per sample in 8-bit mono: Wav(1000, 62500) holds 62500 bytes, which is 62.5
            // seconds.
            int n = rate * ms / 1000;
            var m = new MemoryStream();
            var b = new BinaryWriter(m);
            b.Write(new[] { 'R', 'I', 'F', 'F' }); b.Write(36 + n); b.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            // fmt chunk: PCM, one channel, a byte rate equal to the sample rate because each
            // sample is one byte, block align 1, and 8 bits.
            b.Write(16); b.Write((short)1); b.Write((short)1); b.Write(rate); b.Write(rate); b.Write((short)1); b.Write((short)8);
            b.Write(new[] { 'd', 'a', 't', 'a' }); b.Write(n); b.Write(new byte[n]);
            return m.ToArray();
        }

        [Fact]
        public void template_list_is_the_xml_base_names_of_the_folder_or_null()
        {
            // With no TVTSTemplate folder yet, the result is null rather than an empty list.
            Assert.Null(db.chercheTVTSTemplate(dir));
            Touch("TVTSTemplate/a.xml");
            Touch("TVTSTemplate/b.v2.xml");
            Touch("TVTSTemplate/c.txt");
            Touch("TVTSTemplate/sub/d.xml");
            // Only .xml files directly in the folder count, named without their last extension, so
            // b.v2.xml gives b.v2.
            Assert.Equal(new[] { "a", "b.v2" }, db.chercheTVTSTemplate(dir).OrderBy(s => s));
        }

        [Fact]
        public void template_tree_numbers_folders_then_files_and_skips_temp()
        {
            Touch("TVTSTemplate/A/x.xml");
            Touch("TVTSTemplate/Temp/t.xml");
            Touch("TVTSTemplate/y.xml");
            var res = new List<TemplateListElement>();
            int curID = 1;
            db.chercheTVTSTemplate2(dir + "\\TVTSTemplate", ref res, 0, ref curID);
            // Each entry reads name:id:level:type. The folder A comes first with type 1, its file
            // x gets level 1, the top file y gets level 0, and Temp is left out.
            Assert.Equal(new[] { "A:1:0:1", "x:2:1:0", "y:3:0:0" }, res.Select(t => t.name + ":" + t.id + ":" + t.level + ":" + t.type));
            // curID ends one past the last id handed out: three entries numbered from 1 leave 4.
            Assert.Equal(4, curID);
        }

        [Fact]
        public void media_size_of_an_image_and_duration_of_a_sound_through_MediaInfo()
        {
            File.WriteAllBytes(Path.Combine(dir, "pic.bmp"), Bmp(7, 5));
            // 62.5 seconds of sound, so the duration below comes out as 62000.
            File.WriteAllBytes(Path.Combine(dir, "sound.wav"), Wav(1000, 62500));
            int w, h;
            db.getMediaInfoSize(dir + "\\pic.bmp", out w, out h);
            Assert.Equal(new[] { 7, 5 }, new[] { w, h });
            Assert.Null(db.error);
            Assert.Equal(62000, db.getMediaInfoDuration(dir + "\\sound.wav"));   // whole seconds only

            db.getMediaInfoSize(dir + "\\sound.wav", out w, out h);              // no video stream
            Assert.Equal(new[] { 0, 0 }, new[] { w, h });
            // The failed size read sets error, which the successful read above left null.
            Assert.NotNull(db.error);
            // An image has no duration, so the result is 0.
            Assert.Equal(0, db.getMediaInfoDuration(dir + "\\pic.bmp"));
        }

        [Fact]
        public void file_details_of_an_image_and_of_a_sound()
        {
            // An upper-case extension, still recognised as a bitmap.
            File.WriteAllBytes(Path.Combine(dir, "pic.BMP"), Bmp(7, 5));
            File.WriteAllBytes(Path.Combine(dir, "sound.wav"), Wav(8000, 2000));
            var pic = new IDRens();
            db.chargeIDInfosFile(pic, dir + "\\pic.BMP");
            var snd = new IDRens();
            db.chargeIDInfosFile(snd, dir + "\\sound.wav");

            // Finds one detail by its field title and returns its text.
            Func<IDRens, string, string> info = (r, title) => r._lidInfo.First(i => i._champs._nomChamp == title)._rensString;
            Assert.Equal(dir + "\\pic.BMP", info(pic, "155"));
            Assert.Equal("Bitmap", info(pic, "344"));
            Assert.Equal(new[] { "7", "5" }, new[] { info(pic, "364"), info(pic, "365") });
            Assert.Contains(pic._lidInfo, i => i._champs._nomChamp == "862" && i._typeChamp == 10);
            Assert.DoesNotContain(pic._lidInfo, i => i._champs._nomChamp == "381");

            Assert.Contains(snd._lidInfo, i => i._champs._nomChamp == "381" && i._typeChamp == 10);
            // The rate is written with a space as the thousands separator.
            Assert.Equal("8 000 Hz", info(snd, "375"));
            Assert.Equal("1 channel", info(snd, "376"));
        }

        [Theory]
        [InlineData(null, 255, "")]
        [InlineData("abcdef", 5, "")]            // a limit of 5 or less blanks the value
        [InlineData("abcde", 10, "abcde")]
        [InlineData("abcdef", 10, "abcde...")]   // longer than len - 5: cut to len - 5 and "..."
        public void valideLongueur_cuts_to_fit_a_column(string name, int len, string expected)
        {
            Assert.Equal(expected, db.valideLongueur(name, len));
        }
    }
}
