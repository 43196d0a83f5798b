/*
 * Runs record searches against a fixture filled once with four records. DoSearchQuery runs one
 * query, and DoSearch merges several. The fixture's titles are alpha, beta, apple, berry and its
 * counts are 5, 20, 30, 1. So TitleA matches records 1 and 3, CountOver10 matches 2 and 3, and
 * Nothing matches none, which fixes every expected list below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    /// <summary>
    /// Record search on CE: each criterion carries its own SQL (first column the record id, second the
    /// sort value); the id sets are merged AND/OR in criterion order.
    /// </summary>
    public class CeSearchTests : IClassFixture<CeSearchTests.Records>
    {
        /// <summary>Records 1-4: field 10 a title (string), 11 a count (number), 12 a date, stored through effectueModifsID.</summary>
        public sealed class Records : IDisposable
        {
            public readonly CeDatabase Ce = new CeDatabase();
            public Records() { Fill(Ce.Db); }

            /// <summary>
            /// Record i + 1 gets titles[i], counts[i] and the date 2024-01-(i + 1), so record 3 is
            /// "apple", 30 and 2024-01-03.
            /// </summary>
            internal static void Fill(TVToolsLocalDatabase db)
            {
                string[] titles = { "alpha", "beta", "apple", "berry" };
                int[] counts = { 5, 20, 30, 1 };
                var v = new valiseAModifID();
                for (int i = 0; i < 4; i++)
                {
                    v.val.Add(CeRensTests.Line(3, 1, i + 1, 10, 0, s: titles[i]));
                    v.val.Add(CeRensTests.Line(3, 2, i + 1, 11, 1, n: counts[i]));
                    v.val.Add(CeRensTests.Line(3, 5, i + 1, 12, 2, d: new DateTime(2024, 1, i + 1)));
                }
                db.effectueModifsID(v);
            }
            public void Dispose() { Ce.Dispose(); }
        }

        const string TitleA = "SELECT RensString.numID, RensString.datas FROM RensString WHERE ((RensString.numeroChamp=10) AND (RensString.datas LIKE 'a%'))";
        const string CountOver10 = "SELECT RensNum.numID, RensNum.val FROM RensNum WHERE ((RensNum.numeroChamp=11) AND (RensNum.val>10))";
        const string Nothing = "SELECT RensNum.numID FROM RensNum WHERE (RensNum.numeroChamp=999)";

        readonly TVToolsLocalDatabase db;
        public CeSearchTests(Records r) { db = r.Ce.Db; }

        /// <summary>
        /// Builds one criterion. In these tests andOr 0 means AND and -1 means OR, while type, sort
        /// and numeroChamp matter only for the sort columns.
        /// </summary>
        static RechercheElementInfoT C(string q, int andOr = 0, int type = 0, int sort = 0, int champ = 0)
        {
            return new RechercheElementInfoT { myQuery = q, andOr = andOr, type = type, sort = sort, numeroChamp = champ };
        }

        [Fact]
        public void DoSearchQuery_returns_the_ids_of_the_callers_sql()
        {
            Assert.Equal(new[] { 1, 3 }, db.DoSearchQuery(TitleA).OrderBy(i => i));
            // A query with no rows and an empty query both give null, not an empty list.
            Assert.Null(db.DoSearchQuery(Nothing));
            Assert.Null(db.DoSearchQuery(""));
        }

        [Theory]
        [InlineData(0, 0, new[] { 3 })]            // title a* AND count > 10
        [InlineData(0, -1, new[] { 1, 3, 2 })]     // title a* OR count > 10: later ids appended
        public void DoSearch_merges_criteria(int andOr0, int andOr1, int[] expected)
        {
            // AND of {1, 3} and {2, 3} keeps 3. OR keeps 1 and 3 in the first query's order and
            // appends 2, the only new id.
            List<RechercheElementRes> r = db.DoSearch(new List<RechercheElementInfoT> { C(TitleA + " ORDER BY RensString.numID", andOr0), C(CountOver10 + " ORDER BY RensNum.numID", andOr1) });
            Assert.Equal(expected, r.Select(x => x.id));
        }

        [Fact]
        public void DoSearch_an_AND_criterion_without_rows_ends_the_search_empty()
        {
            // TitleA gives {1, 3}, and AND with Nothing empties the set, so DoSearch returns null.
            // The later OR, which would match 2 and 3, does not bring them back.
            Assert.Null(db.DoSearch(new List<RechercheElementInfoT> { C(TitleA), C(Nothing), C(CountOver10, -1) }));
            // an empty OR leaves the set as it is
            Assert.Equal(new[] { 1, 3 }, db.DoSearch(new List<RechercheElementInfoT> { C(TitleA), C(Nothing, -1) }).Select(x => x.id).OrderBy(i => i));
        }

        [Fact]
        public void DoSearch_fills_sort_columns_from_the_query_and_from_the_fields()
        {
            // columns has one slot per criterion, in criterion order, and only criteria with sort
            // -1 get a value.
            List<RechercheElementRes> r = db.DoSearch(new List<RechercheElementInfoT>
            {
                C(TitleA + " ORDER BY RensString.numID", type: 2, sort: -1),
                C("", type: 1, sort: -1, champ: 11),     // no query: the number of field 11
                C("", type: 3, sort: -1, champ: 12),     // the date of field 12
                C("", type: 2, sort: 0, champ: 10),      // not sorted: left empty
            });
            Assert.Equal(new[] { 1, 3 }, r.Select(x => x.id));
            // The first column is the query's second column, datas: "alpha" for record 1 and
            // "apple" for record 3.
            Assert.Equal(new[] { "alpha", "apple" }, r.Select(x => x.columns[0].valString));
            // With no query, the value comes from the record's own field: field 11 gives counts 5
            // and 30, and field 12 gives the dates below.
            Assert.Equal(new[] { 5, 30 }, r.Select(x => x.columns[1].valNum));
            Assert.Equal(new[] { new DateTime(2024, 1, 1), new DateTime(2024, 1, 3) }, r.Select(x => x.columns[2].valDate));
            Assert.All(r, x => Assert.Null(x.columns[3]));
        }
    }
}
