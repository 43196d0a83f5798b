/*
 * Runs Survey against one shared log string and two issues built by Make. traiteFile counts the
 * log into per-issue totals, and retraiteFile recounts those lines with a new range, mode and
 * terminal. Other tests check the labels from depuis and device, the bit tests in getFlagAnswer,
 * and exporte's day series and session report. Each test builds its own Survey, so only Today and
 * Log are shared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    // Survey counting and reports.
    public class SurveyTests
    {
        /// <summary>
        /// Read once, so every log timestamp and every range bound in the tests use the same
        /// midnight.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// The quoted slashes stay literal in any culture, and month and day are unpadded, as in
        /// 2024/3/5 10:00:00; the log's second line swaps them for dots.
        /// </summary>
        static string D(DateTime d) => d.ToString("yyyy'/'M'/'d HH:mm:ss", CultureInfo.InvariantCulture);

        // Issue 3: two answers today (terminals 12, 13), issue 4: one answer yesterday; the rest is dropped.
        static readonly string Log =
            "12,3," + D(Today.AddHours(10)) + ",2,fine, thanks\r\n" +
            "13,3," + D(Today.AddHours(11)).Replace('/', '.') + ",0\r\n" +
            "12,4," + D(Today.AddDays(-1).AddHours(9)) + ",1\n" +
            "12,3,notadate,1\n12,0," + D(Today) + ",1\n12,3\n";

        /// <summary>
        /// In these tests, answer 0 of an issue counts in val1, answer 1 in val2 and answer 2 in
        /// val3, and issue 3 reports answer 2 with its third label, C.
        /// </summary>
        static Survey Make()
        {
            var s = new Survey();
            s.issues.Add(new TVIssue { id = 3, name = "Q3", type = 1, answer1 = "A", answer2 = "B", answer3 = "C", flagAnswer = 4 });
            s.issues.Add(new TVIssue { id = 4, name = "Q4", type = 0, snumber = 2 });
            return s;
        }

        [Fact]
        public void TraiteFile_CountsValidLinesPerIssueAndFlag()
        {
            var s = Make();
            // The range from two days back to tomorrow covers today and yesterday. The line with a
            // bad date, the line for issue 0 and the two-field line add nothing. The comma inside
            // "fine, thanks" stays in the stored answer.
            s.traiteFile(Log, Today.AddDays(-2), Today.AddDays(1), 0, 0, "");
            TVIssue q3 = s.issues[0], q4 = s.issues[1];
            Assert.Equal(2, q3.total.total);
            Assert.Equal(1, q3.total.val3);
            Assert.Equal("fine, thanks", q3.stats[0].answer);
            Assert.Equal(new[] { "C: fine, thanks" }, q3.reponses);
            Assert.Equal(1, q4.total.val2);
        }

        // Recount after traiteFile: reset, then filter by range (mode 5 bounded) and terminal.
        [Theory]
        [InlineData(-1, -1, 0, 0, 2, 1)]  // default mode ignores dateTo
        [InlineData(-1, 12, 5, 0, 0, 1)]  // mode 5: yesterday 00:00-12:00 only
        [InlineData(-1, 0, 0, 13, 1, 0)]  // terminal filter
        public void RetraiteFile_RecountsWithNewRangeModeAndTerminal(int fromDays, int toHours, int mode, int device, int q3, int q4)
        {
            var s = Make();
            s.traiteFile(Log, Today.AddDays(-5), Today.AddDays(1), 0, 0, "");
            // In the first row, fromDays -1 and toHours -1 give an end an hour before the start,
            // yet both of today's answers still count.
            s.retraiteFile(Today.AddDays(fromDays), Today.AddDays(fromDays).AddHours(toHours), mode, device, "");
            Assert.Equal(q3, s.issues[0].total.total);
            Assert.Equal(q4, s.issues[1].total.total);
        }

        [Fact]
        public void RetraiteFile_WithoutLines_KeepsEmptyStats()
        {
            var s = Make();
            s.issues[0].stats.Add(new TVTStats());
            // The stats entry added by hand is gone even though no log was loaded, so the reset
            // runs before any counting.
            s.retraiteFile(Today, Today, 0, 0, "");
            Assert.Empty(s.issues[0].stats);
        }

        [Theory]
        [InlineData(5, "2024-03-05", "", "day 05/03/2024|all")]
        [InlineData(0, "2024-03-05", "Hall", "since 05/03/2024|terminal Hall")]
        [InlineData(0, "1990-01-01", "", "always|all")]
        public void DepuisAndDevice_PickLabelByModeAndRange(int mode, string from, string dev, string expected)
        {
            // Mode 5 gives traduc7 plus the date as dd/MM/yyyy, and mode 0 gives traduc1. A 1990
            // start gives traduc2, and an empty deviceName gives traduc4.
            var s = new Survey { traduc1 = "since ", traduc2 = "always", traduc3 = "terminal ", traduc4 = "all", traduc7 = "day " };
            s.mode = mode;
            s.dateFrom = DateTime.Parse(from, CultureInfo.InvariantCulture);
            s.deviceName = dev;
            Assert.Equal(expected, s.depuis() + "|" + s.device());
        }

        [Theory]
        [InlineData(0, 5, true)]
        [InlineData(1, 5, false)]
        [InlineData(9, 0x200, true)]
        [InlineData(10, 0x400, false)]
        public void GetFlagAnswer_TestsBit(int bit, int flag, bool expected)
        {
            // 5 is binary 101, so bit 0 is set and bit 1 is clear; 0x200 sets only bit 9, and the
            // case for bit 10 with 0x400 expects false.
            Assert.Equal(expected, new Survey().getFlagAnswer(bit, flag));
        }

        // Mode 3: one printIssue per issue and day from today back to dateFrom; 5 skips days without answers.
        // Afterwards the totals are those of the whole range again.
        [Theory]
        [InlineData(3, 4)]
        [InlineData(5, 2)]
        public void Exporte_Series_OneRowPerIssueAndDay(int modeE, int rows)
        {
            var s = Make();
            // Yesterday to today is two days, so mode 3 gives 2 issues × 2 days = 4 rows. Mode 5
            // keeps issue 3 today and issue 4 yesterday, which is 2 rows.
            s.traiteFile(Log, Today.AddDays(-1), Today, 0, 0, "");
            var pil = new List<printIssue>();
            string r = s.exporte(modeE, ref pil, 1);
            Assert.Equal(rows, pil.Count);
            Assert.Equal(2, pil[0].nbreEvent);
            Assert.Equal(1, pil[0].total3);
            // The columns are the date, the total (2), then the counts of answers 0, 1 and 2:
            // terminal 13 gave 0 and terminal 12 gave 2.
            Assert.Contains(Today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + ";2;1;0;1", r);
            Assert.Equal(2, s.issues[0].total.total);
            Assert.Equal(1, s.issues[1].total.total);
            Assert.Equal(0, s.mode);   // recounted with the survey's own mode, not the export's
        }

        [Fact]
        public void Exporte_Sessions_TextAndCsvKeepColumnsAligned()
        {
            var s = Make();
            s.dateFrom = Today.AddDays(-1);
            s.dateTo = Today;
            s.deviceName = "Hall";
            s.traduc3 = "T:";
            s.myParams.Add("room");
            s.myPoll = new poll();
            var s1 = new session();
            s1.statsList.Add(new stats { question = "3", answer = "2", comment = "ok", date = Today.AddHours(10) });
            s1.paramsList.Add("R1");
            var s2 = new session();
            s2.statsList.Add(new stats { question = "4", answer = "1", date = Today.AddHours(11) });
            s2.paramsList.Add("R2");
            s.myPoll.sessions.Add(s1);
            s.myPoll.sessions.Add(s2);
            List<printIssue> pil = null;
            // The list is passed as null, so this report does not fill it.
            string r = s.exporte(0, ref pil, 0);
            Assert.StartsWith(s.depuis() + "\r\nT:Hall\r\n\r\nQ3\r\n", r);
            Assert.Contains("room: R1\r\nQuestion id 3: Q3\r\nC\t comment: ok\r\n", r);
            Assert.Contains("Question id 4: Q4\r\n\tbad\r\n", r);
            // The CSV part has one row per session, with -1 where a session has no answer to an
            // issue and an empty comment cell where it has no comment.
            Assert.EndsWith("\r\n3;answer;4;room\r\n2;ok;-1;R1\r\n-1;;1;R2\r\n", r);
        }
    }
}
