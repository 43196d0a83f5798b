/*
 * Round-trips the plain XML classes Tokens, GeneralParams and xmlDir through files, strings and
 * copies. It also checks how each load answers truncated, wrongly typed, DTD-carrying or missing
 * input. PlainTemp.With runs the given function on a temporary file holding the given text; as the
 * null cases show, null text means a file that does not exist. Tokens and GeneralParams give an
 * empty or default object for bad input and null for a missing file, while xmlDir gives null for
 * bad text.
 */
using System;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    // Tokens, GeneralParams, xmlDir.
    public class PlainXmlTests
    {
        [Fact]
        public void Tokens_WriteLoad_RoundTrip()
        {
            var k = new Tokens();
            k.tokens.Add(new Token { id = 7, nbreR = 2, dt = new DateTime(2024, 3, 5, 10, 0, 0) });
            // Writes and reads back through the same temporary file.
            var l = PlainTemp.With(null, f => { k.write(f); return new Tokens().load(f); });
            Assert.Single(l.tokens);
            Assert.Equal(7, l.tokens[0].id);
            Assert.Equal(new DateTime(2024, 3, 5, 10, 0, 0), l.tokens[0].dt);
        }

        [Theory]
        [InlineData("<Tokens><tokens><Token xsi:type=\"Token\"><id>7</id></Token></tokens></Tokens>", 7)]
        [InlineData("<Tokens><tokens><Token><id>", 0)]  // bad XML: empty Tokens
        [InlineData(null, -1)]  // missing file: null
        public void Tokens_Load_BareRootParsesBadGivesEmptyMissingGivesNull(string xml, int id)
        {
            var l = PlainTemp.With(xml, f => new Tokens().load(f));
            // Folds the result into one number: -1 for null, 0 for an empty list, otherwise the
            // first id.
            Assert.Equal(id, l == null ? -1 : l.tokens.Count == 0 ? 0 : l.tokens[0].id);
        }

        static GeneralParams MakeGp()
        {
            var g = new GeneralParams { com = 4, command3 = "c3", var10 = 9 };
            g.list.Add("a");
            g.listi.Add(5);
            return g;
        }

        static void AssertGp(GeneralParams g)
        {
            Assert.Equal(4, g.com);
            Assert.Equal("c3", g.command3);
            Assert.Equal(9, g.var10);
            Assert.Equal(new[] { "a" }, g.list);
            Assert.Equal(new[] { 5 }, g.listi);
        }

        [Fact]
        public void GeneralParams_CopieWriteLoadString_RoundTrip()
        {
            var g = MakeGp();
            // The copy must be deep: adding to its lists leaves the original's lists as they were.
            var c = g.copie();
            AssertGp(c);
            c.list.Add("b");
            c.listi.Add(6);
            AssertGp(g);
            AssertGp(PlainTemp.With(null, f => { g.write(f); return new GeneralParams().load(f); }));
            // The same round trip through a string instead of a file.
            AssertGp(new GeneralParams().loadFromString(g.SerializeObjectToString()));
        }

        [Theory]
        [InlineData("<generalParams><com>4</com><command1 xsi:nil=\"true\" /></generalParams>", 4)]
        [InlineData("<!DOCTYPE generalParams [<!ENTITY e \"4\">]><generalParams xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><com>&e;</com></generalParams>", 0)]  // DTD refused: defaults
        [InlineData("<generalParams><com>x</com></generalParams>", 0)]
        [InlineData(null, -1)]
        public void GeneralParams_Load_BareRootParsesDtdOrBadGivesDefaultMissingGivesNull(string xml, int com)
        {
            var l = PlainTemp.With(xml, f => new GeneralParams().load(f));
            Assert.Equal(com, l == null ? -1 : l.com);
            // loadFromString must answer each text the same way the file load does, including null
            // giving null.
            var s = new GeneralParams().loadFromString(xml);
            Assert.Equal(com, s == null ? -1 : s.com);
        }

        [Fact]
        public void XmlDir_SaveLoad_RoundTripAndBadTextGivesNull()
        {
            var d = new xmlDir { physicalDir = "/srv/m", mainHttpURL = "http://h/m" };
            d.dirs.Add("sub");
            d.files.Add("a.jpg");
            // save returns the XML text that load parses back.
            var l = new xmlDir().load(d.save());
            Assert.Equal("/srv/m", l.physicalDir);
            Assert.Equal(new[] { "sub" }, l.dirs);
            Assert.Equal(new[] { "a.jpg" }, l.files);
            // Truncated XML gives null here.
            Assert.Null(new xmlDir().load("<xmlDir><dirs>"));
        }
    }
}
