/*
 * Holds one survey's questions and its raw answer log, and turns log lines into per-question
 * tallies that feed a text export. traiteFile splits the log text into the lines field and feeds
 * each line to traiteLigne. retraiteFile reuses those saved lines after resetStats has cleared the
 * tallies, so it needs an earlier traiteFile. Both methods first store the date range, mode and
 * terminal filter in fields that traiteLigne reads, and both finish with traiteStats. exporte
 * builds the report, recounting day by day through retraiteFile and recounting the saved range
 * again at the end, then appends poll session answers.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Data.SqlServerCe;
using System.Xml.Serialization;
using QuaviZo.sources;
using System.Reflection;                    // Для чтения атрибутов [Obfuscation(Exclude=true)]

namespace QuaviZo.sources
{
	/// <summary>
	/// Serialized under the element name "Survey"; XmlSerializer writes and reads every public
	/// field here except those marked XmlIgnore, so the runtime filter state and raw lines are not
	/// saved.
	/// </summary>
	[XmlRoot("Survey")]
	[Obfuscation(Exclude = true)]
    public class Survey
    {
		public String title = "";
		public String guid = "";
		public int maxid = 0;
		public String designName = "";
		public String thanks = "";
		public int designID = 0;
		public bool showStats = false;
		public bool showPie = false;
		public String users = "";
        /// <summary>
        /// Label placed before the start date by depuis in the default mode; unlike traduc2 to
        /// traduc9 it is marked XmlIgnore, so it is not kept in the XML.
        /// </summary>
        [XmlIgnore]
        public String traduc1 = "";
        /// <summary>
        /// Label texts used in this class: traduc2 alone when dateFrom is older than 19 years,
        /// traduc3 before a device name, traduc4 when there is none, traduc5 and traduc6 copied
        /// into each issue, traduc7 before a single day, traduc8 and traduc9 around a date range.
        /// </summary>
        public String traduc2 = "";
        public String traduc3 = "";
        public String traduc4 = "";
        public String traduc5 = "";
        public String traduc6 = "";
        public String traduc7 = "";
        public String traduc8 = "";
        public String traduc9 = "";
        public int defaultStats = 0;
        public int rapportEvery = 0;
        public int rapportType = 0;
        public int rapportType1 = 0;
        public int logoID = 0;
        [XmlIgnore] 
        public int oldRapportEvery = 0;
        public int jobID = 0;
        public String jobDescription = "";
        public String excelFilename = "";

        /// <summary>
        /// Names of session parameters; exporte pairs myParams[j] with a session's paramsList[j] by
        /// position, and writes no session section at all when this list is empty.
        /// </summary>
        public List<String> myParams = new List<String>();
		/// <summary>
		/// Questions matched against the second comma-separated field of each log line by their id;
		/// each one accumulates its own stats list and total.
		/// </summary>
		public List<TVIssue> issues = new List<TVIssue>();
        [XmlIgnore]
        public ScheduledJobs curGroup = null;
        /// <summary>
        /// Raw log lines kept by traiteFile so retraiteFile can recount under another filter
        /// without the source text.
        /// </summary>
        [XmlIgnore]
        public String[] lines;
        /// <summary>
        /// Filter mode read by traiteLigne and depuis: 5 and 6 keep only entries between dateFrom
        /// and dateTo, and any other value applies only the lower bound.
        /// </summary>
        [XmlIgnore]
        public int mode = 0;
        [XmlIgnore]
        public DateTime dateFrom = DateTime.Now;
        [XmlIgnore]
        public DateTime dateTo = DateTime.Now;
        /// <summary>
        /// Terminal filter; 0 means entries from every terminal are counted.
        /// </summary>
        [XmlIgnore]
        public int deviceID = 0;
        [XmlIgnore]
        public string deviceName = "";
        /// <summary>
        /// Session data used only by the last part of exporte; nothing is written from it while it
        /// is null or has no sessions.
        /// </summary>
        [XmlIgnore]
        public poll myPoll = null;

        /// <summary>
        /// Parameterless constructor that XmlSerializer needs to create the object before filling
        /// its fields.
        /// </summary>
        public Survey()
        {
        }

        /// <summary>
        /// Gives every issue a new empty stats list and a new total so the next pass of traiteLigne
        /// counts from zero; an empty issues list is left as is.
        /// </summary>
        public void resetStats()
        {
            if (this.issues.Count > 0)
            {
                for (int i = 0; i < this.issues.Count; i++)
                {
                    this.issues[i].stats = new List<TVTStats>();
                    this.issues[i].total = new TVTStatsTotal();
                }
            }        
        }

        /// <summary>
        /// Copies the survey's traduc5 and traduc6 into each issue before calling that issue's own
        /// traiteStats, so the issue-level step sees the survey's labels.
        /// </summary>
        public void traiteStats()
        {
            if (this.issues.Count > 0)
            {
                for (int i = 0; i < this.issues.Count; i++)
                {
                    this.issues[i].traduc5 = this.traduc5;
                    this.issues[i].traduc6 = this.traduc6;
                    this.issues[i].traiteStats();
                }
            }
        }

        /// <summary>
        /// Recounts the saved lines under a new date range, mode and terminal: stores the filter,
        /// clears the tallies, feeds every line to traiteLigne and then runs traiteStats. Any
        /// exception is caught and only written to the console.
        /// </summary>
        public void retraiteFile(DateTime from, DateTime dateto, int _mode, int _deviceID, string deviceNameT)
        {
            try
            {
                this.dateTo = dateto;
                this.dateFrom = from;
                this.mode = _mode;
                this.deviceID = _deviceID;
                this.deviceName = deviceNameT;

                // Clearing must come before the loop; exporte calls this once per day, and without
                // the reset each day's counts would pile onto the previous day's.
                this.resetStats();

                if (this.lines.Length > 0)
                {
                    for (int i = 0; i < this.lines.Length; i++)
                    {
                        this.traiteLigne(this.lines[i], this.deviceID);
                    }
                }
                this.traiteStats();
            }
            catch (System.Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }

        /// <summary>
        /// Parses raw log text under the given filter and keeps the lines for later recounts. It
        /// does not call resetStats, so counts are added to whatever the issues already hold. Any
        /// exception, such as a null xml, is caught and written to the console.
        /// </summary>
        public void traiteFile(String xml, DateTime from, DateTime dateto, int _mode, int _deviceID, string deviceNameT)
        {
            try
            {
                this.dateTo = dateto;
                this.dateFrom = from;
                this.mode = _mode;
                this.deviceID = _deviceID;
                this.deviceName = deviceNameT;

                // Removing every carriage return and then splitting on line feeds handles both
                // CRLF and LF input; for example "a\r\nb\n" gives "a", "b" and a final empty
                // entry, which traiteLigne ignores.
                lines = xml.Replace("\r", "").Split('\n');

                if (this.lines.Length > 0)
                {
                    for (int i = 0; i < this.lines.Length; i++)
                    {
                        this.traiteLigne(this.lines[i], this.deviceID);
                    }
                }
                this.traiteStats();
            }
            catch (System.Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }

        /// <summary>
        /// Parses one line of the form terminal,question,date,flag with an optional fifth field for
        /// the answer text, and adds it to each issue whose id matches when it passes the date and
        /// terminal filters. The deviceID parameter, not the field, decides the terminal filter.
        /// </summary>
        public void traiteLigne(String ligne1, int deviceID)
        {
            // The slashes in the format below are escaped, so they match a literal '/' rather than
            // this culture's date separator.
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");

            String ligne = ligne1;
            // Null or empty lines, such as the empty entry left by a trailing newline, are
            // skipped.
            if (ligne == null || ligne == "")
            {
                return;
            }
            // Fields are taken off the front one comma at a time; a line with fewer than three
            // commas is dropped without any count.
            int i1 = ligne.IndexOf(',');
            if (i1 != -1)
            {
                String tvt = ligne.Substring(0, i1);
                ligne = ligne.Substring(i1 + 1);
                i1 = ligne.IndexOf(',');
                if (i1 != -1)
                {
                    String issue = ligne.Substring(0, i1);
                    ligne = ligne.Substring(i1 + 1);
                    i1 = ligne.IndexOf(',');
                    if (i1 != -1)
                    {
                        String Date = ligne.Substring(0, i1);
                        String answer = "";
                        // Everything after the third comma is the flag; if another comma follows,
                        // the flag stops there and the answer keeps all the rest, so answer text
                        // may itself contain commas.
                        String flag = ligne.Substring(i1 + 1);
                        if (flag.Contains(','))
                        {
                            i1 = flag.IndexOf(',');
                            if (i1 != -1)
                            {
                                answer = flag.Substring(i1 + 1);
                                flag = flag.Substring(0, i1);
                            }
                        }
                        // A question field that does not parse leaves 0, and since only ids above
                        // 0 are looked up, such a line is ignored.
                        int i_issue = 0;
                        try
                        {
                            i_issue = int.Parse(issue);
                        }
                        catch
                        {
                        }
                        if (i_issue > 0)
                        {
                            // The loop does not stop at the first match, so if two issues share an
                            // id, both receive the line.
                            for (int i = 0; i < this.issues.Count; i++)
                            {
                                if (this.issues[i].id == i_issue)
                                {
                                    // A terminal field that does not parse becomes 0; while a
                                    // terminal filter is set, such a line is then dropped because
                                    // 0 never equals it.
                                    int i_tvt = 0;
                                    try
                                    {
                                        i_tvt = int.Parse(tvt);
                                    }
                                    catch
                                    {
                                    }
                                    // A flag that does not parse becomes 0 and is counted as the
                                    // first choice.
                                    int i_flag = 0;
                                    try
                                    {
                                        i_flag = int.Parse(flag);
                                    }
                                    catch
                                    {
                                    }
                                    // Dots are turned into slashes so both yyyy.M.d and yyyy/M/d
                                    // forms parse, with one- or two-digit month and day and a
                                    // 24-hour time; a date that still fails leaves convert false
                                    // and the line is dropped.
                                    DateTime i_date = DateTime.Now;
                                    bool convert = false;
                                    try
                                    {
                                        Date = Date.Replace('.', '/');
                                        i_date = DateTime.ParseExact(Date, @"yyyy\/M\/d HH:mm:ss", provider);
                                        convert = true;
                                    }
                                    catch
                                    {
                                    }
                                    if (convert)
                                    {
                                        bool keepIt = false;
                                        // Modes 5 and 6 check both bounds inclusively; every other
                                        // mode checks only dateFrom, so entries later than dateTo
                                        // are still kept.
                                        switch (this.mode)
                                        {
                                            case 5:
                                            case 6:
                                                if (i_date >= this.dateFrom && i_date <= this.dateTo)
                                                {
                                                    keepIt = true;
                                                }
                                                break;
                                            default:
                                                if (i_date >= this.dateFrom)
                                                {
                                                    keepIt = true;
                                                }
                                                break;
                                        }
                                        if (keepIt)
                                        {
                                            if (deviceID != 0 && i_tvt != deviceID)
                                            {
                                                keepIt = false;
                                            }
                                        }
                                        if (keepIt)
                                        {
                                            // Each kept line becomes one stats entry that holds
                                            // the original text. Flags 0 to 9 set one of val1 to
                                            // val10 and raise the matching total counter and the
                                            // overall total, so flag 2 adds to val3. Any other
                                            // flag still adds the entry but changes no counter.
                                            TVTStats n = new TVTStats();
                                            n.original = ligne1;
                                            n.deviceID = i_tvt;
                                            n.dt = i_date;
                                            n.answer = answer;
                                            switch (i_flag)
                                            {
                                                case 0:
                                                    n.val1 = 1;
                                                    this.issues[i].total.val1++;
                                                    this.issues[i].total.total += 1;
                                                    break;
                                                case 1:
                                                    n.val2 = 1;
                                                    this.issues[i].total.val2++;
                                                    this.issues[i].total.total += 1;
                                                    break;
                                                case 2:
                                                    n.val3 = 1;
                                                    this.issues[i].total.val3++;
                                                    this.issues[i].total.total += 1;
                                                    break;
                                                case 3:
                                                    n.val4 = 1;
                                                    this.issues[i].total.val4++;
                                                    this.issues[i].total.total += 1;
                                                    break;
                                                case 4:
                                                    n.val5 = 1;
                                                    this.issues[i].total.val5++;
                                                    this.issues[i].total.total += 1;
                                                    break;
                                                case 5:
                                                    n.val6 = 1;
                                                    this.issues[i].total.val6++;
                                                    this.issues[i].total.total += 1;
                                                    break;
                                                case 6:
                                                    n.val7 = 1;
                                                    this.issues[i].total.val7++;
                                                    this.issues[i].total.total += 1;
                                                    break;
                                                case 7:
                                                    n.val8 = 1;
                                                    this.issues[i].total.val8++;
                                                    this.issues[i].total.total += 1;
                                                    break;
                                                case 8:
                                                    n.val9 = 1;
                                                    this.issues[i].total.val9++;
                                                    this.issues[i].total.total += 1;
                                                    break;
                                                case 9:
                                                    n.val10 = 1;
                                                    this.issues[i].total.val10++;
                                                    this.issues[i].total.total += 1;
                                                    break;
                                            }
                                            this.issues[i].stats.Add(n);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Builds the "since" label from the filter. Mode 5 gives traduc7 and dateFrom as
		/// dd/MM/yyyy. Mode 6 adds traduc9 and dateTo in the current culture's short date form.
		/// Otherwise, traduc1 and the date, or traduc2 alone when dateFrom is more than 19 years
		/// back.
		/// </summary>
		public string depuis ()
        {
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
            String ret = "";
            switch (this.mode)
            {
                case 5:
                    ret += traduc7 + this.dateFrom.ToString("dd/MM/yyyy", provider);
                    break;

                case 6:
                    ret += traduc8 + this.dateFrom.ToString("dd/MM/yyyy", provider) + traduc9 + this.dateTo.ToShortDateString();
                    break;

                default:
                    DateTime t1 = DateTime.Now;
                    t1 = t1.AddYears(-19);
                    if (this.dateFrom > t1)
                    {
                        ret += traduc1 + this.dateFrom.ToString("dd/MM/yyyy", provider);
                    }
                    else
                    {
                        ret += traduc2;
                    }
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Returns traduc3 followed by the device name, or traduc4 when the name is empty.
        /// </summary>
        public string device()
        {
            String ret = "";
            if (this.deviceName != "")
            {
                ret += traduc3 + this.deviceName;
            }
            else
            {
                ret += traduc4;
            }
            return ret;
        }

        /// <summary>
        /// Tells whether bit number bit, from 0 to 9, is set in flag; for bit 3 and flag 10 (binary
        /// 1010), 10 &amp; 8 is 8, so the result is true. Any bit outside 0 to 9 gives false.
        /// </summary>
        public bool getFlagAnswer(int bit, int flag)
        {
            switch (bit)
            {
                case 0:
                    if ((flag & 0x00000001) == 0x00000001)
                    {
                        return true;
                    }
                    break;

                case 1:
                    if ((flag & 0x00000002) == 0x00000002)
                    {
                        return true;
                    }
                    break;

                case 2:
                    if ((flag & 0x00000004) == 0x00000004)
                    {
                        return true;
                    }
                    break;

                case 3:
                    if ((flag & 0x00000008) == 0x00000008)
                    {
                        return true;
                    }
                    break;

                case 4:
                    if ((flag & 0x00000010) == 0x00000010)
                    {
                        return true;
                    }
                    break;

                case 5:
                    if ((flag & 0x00000020) == 0x00000020)
                    {
                        return true;
                    }
                    break;

                case 6:
                    if ((flag & 0x00000040) == 0x00000040)
                    {
                        return true;
                    }
                    break;

                case 7:
                    if ((flag & 0x00000080) == 0x00000080)
                    {
                        return true;
                    }
                    break;

                case 8:
                    if ((flag & 0x00000100) == 0x00000100)
                    {
                        return true;
                    }
                    break;

                case 9:
                    if ((flag & 0x00000200) == 0x00000200)
                    {
                        return true;
                    }
                    break;

                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Builds the report text. modeE 0 and 1 export each issue's current tallies; 2 writes one
        /// block per day with all issues; 3 writes, for each issue, a series of days; 4 and 5 act
        /// as 2 and 3 but skip days without counts. esm 0 adds the depuis and device lines on top,
        /// and pil collects mode 3 day figures when not null.
        /// </summary>
        public string exporte(int modeE, ref List<printIssue> pil, int esm)
        {
            int i, j, k;
            // Upper bound for a session's first answer time, one day past dateTo, so sessions
            // started on the dateTo day are still listed.
            DateTime dateF = this.dateTo.AddDays(1);

            string ret1 = "";

            if (esm == 0)
            {
                ret1 = this.depuis();
                ret1 += "\r\n";
                ret1 += this.device();
                ret1 += "\r\n";
            }

            ret1 += "\r\n";

            bool eSM = false;
            // Modes 4 and 5 become 2 and 3 with eSM set, so 4 gives daily blocks and 5 gives
            // per-issue series, both leaving out empty days.
            if (modeE == 4 || modeE == 5)
            {
                modeE -= 2;
                eSM = true;
            }

            if (this.issues.Count > 0)
            {
                switch (modeE)
                {
                    case 0:
                    case 1:
                        // Interval
                        for (i = 0; i < this.issues.Count; i++)
                        {
                            ret1 += this.issues[i].exporte(modeE, esm);
                            ret1 += "\r\n";
                        }
                        break;

                    case 2:
                        // Issue compare
                        DateTime t1FromE = this.dateFrom;
                        // retraiteFile overwrites these fields on each daily pass, so they are
                        // saved here to recount the full range again afterwards.
                        DateTime t1ToE = this.dateTo;
                        int t1ModeE = this.mode;
                        int t1DeviceIDE = deviceID;
                        DateTime t1OrigDate = DateTime.Now;
                        // Today at midnight: the walk starts here, not at dateTo, and steps back
                        // one day at a time until it passes dateFrom, recounting each day in mode
                        // 5 over that day and the next midnight.
                        t1OrigDate = new DateTime(t1OrigDate.Year, t1OrigDate.Month, t1OrigDate.Day);

                        if (t1FromE <= t1OrigDate)
                        {
                            for (DateTime t1 = t1OrigDate; t1 >= t1FromE; t1 = t1.AddDays(-1))
                            {
                                i = 0;
                                this.retraiteFile(t1, t1.AddDays(1), 5, t1DeviceIDE, deviceName);
                                bool inc = true;
                                // With eSM, a day is written only if at least one issue counted
                                // something on it.
                                if (eSM)
                                {
                                    inc = false;
                                    for (i = 0; i < issues.Count; i++)
                                    {
                                        if (issues[i].total != null && issues[i].total.total > 0)
                                        {
                                            inc = true;
                                            break;
                                        }
                                    }
                                }
                                if (inc)
                                {
                                    System.Globalization.CultureInfo provider1 = new System.Globalization.CultureInfo("fr-FR");
                                    ret1 += (traduc7 + t1.ToString("dd/MM/yyyy", provider1) + "\r\n");
                                    for (i = 0; i < this.issues.Count; i++)
                                    {
                                        ret1 += this.issues[i].exporte(modeE, esm);
                                        ret1 += "\r\n";
                                    }
                                    ret1 += "\r\n";
                                    ret1 += "\r\n";
                                }
                            }
                        }
                        // Counts again over the saved dates and terminal so that the issues hold
                        // range totals afterwards. The mode passed here is the mode from before
                        // the export.
                        this.retraiteFile(t1FromE, t1ToE, t1ModeE, t1DeviceIDE, deviceName);
                        break;

                    case 3:
                        // serie date
                        DateTime srcDateFrom = this.dateFrom;
                        DateTime srcDateTo = this.dateTo;
                        int srcModeE = this.mode;
                        int srcDeviceIDE = deviceID;
                        DateTime origDate = DateTime.Now;
                        origDate = new DateTime(origDate.Year, origDate.Month, origDate.Day);

                        // If dateFrom is later than today's midnight no series is written, but the
                        // restoring recount below still runs.
                        if (srcDateFrom <= origDate)
                        {
                            for (i = 0; i < this.issues.Count; i++)
                            {
                                DateTime t1 = origDate;
                                ret1 += this.issues[i].prepareExporte();
                                // Days run from today back to dateFrom; every step recounts all
                                // issues even though only issue i is written, so the number of
                                // recounts is issues times days.
                                for (; t1 >= srcDateFrom; t1 = t1.AddDays(-1))
                                {
                                    this.retraiteFile(t1, t1.AddDays(1), 5, srcDeviceIDE, deviceName);
                                    bool inc = true;
                                    if (eSM)
                                    {
                                        inc = false;
                                        if (issues[i].total != null && issues[i].total.total > 0)
                                        {
                                            inc = true;
                                        }
                                    }
                                    if (inc)
                                    {
                                        // exporte1 fills tmp with that day's figures for the
                                        // issue, and tmp is collected only when the caller passed
                                        // a list.
                                        printIssue tmp = new printIssue();
                                        ret1 += this.issues[i].exporte1(t1, ref tmp);
                                        if (pil != null)
                                        {
                                            pil.Add(tmp);
                                        }
                                    }
                                }
                                ret1 += "\r\n";
                            }
                        }
                        // Recounts over the saved range, mode and terminal so the issues hold the
                        // range totals once the export returns.
                        this.retraiteFile(srcDateFrom, srcDateTo, srcModeE, srcDeviceIDE, deviceName);
                        break;
                }
            }

            // First session section: for each session whose first answer falls between dateFrom
            // and dateF, its parameters as name: value lines, then one line per answered question.
            if (this.myPoll != null && this.myPoll.sessions.Count > 0 && this.myParams.Count > 0)
            {
                for (i = 0; i < this.myPoll.sessions.Count; i++)
                {
                    session s = this.myPoll.sessions[i];
                    DateTime t1 = new DateTime(1900, 1, 1);
                    if (s.statsList.Count > 0)
                    {
                        t1 = s.statsList[0].date;
                    }
                    if (t1 >= this.dateFrom && t1 <= dateF)
                    {
                        // Parameters are paired by position and stop at the shorter of the two
                        // lists.
                        for (j = 0; j < this.myParams.Count && j < s.paramsList.Count; j++)
                        {
                            ret1 += (myParams[j] + ": " + s.paramsList[j] + "\r\n");
                        }
                        for (j = 0; j < this.issues.Count; j++)
                        {
                            TVIssue issue = this.issues[j];
                            // Only the first answer whose question number equals the issue id is
                            // written for each issue; an answer whose question does not parse
                            // counts as 0.
                            for (k = 0; k < s.statsList.Count; k++)
                            {
                                int numIssue = 0;
                                try
                                {
                                    numIssue = int.Parse(s.statsList[k].question);
                                }
                                catch
                                {
                                }
                                if (numIssue == issue.id)
                                {
                                    stats se = s.statsList[k];
                                    ret1 += "Question id " + numIssue + ": " + issue.name + "\r\n";
                                    int answer = 0;
                                    try
                                    {
                                        answer = int.Parse(se.answer);
                                    }
                                    catch
                                    {
                                    }
                                    // For type 0 the answer index is put into words by scale size
                                    // snumber, from 2 to 5; snumber 3 with answer 1 gives
                                    // "medium". Other scale sizes write no word. Other types write
                                    // the issue's answer1 to answer10 text for indexes 0 to 9.
                                    if (issue.type == 0)
                                    {
                                        switch (issue.snumber)
                                        {
                                            case 2:
                                                if (answer == 0)
                                                {
                                                    ret1 += "\tgood";
                                                }
                                                if (answer == 1)
                                                {
                                                    ret1 += "\tbad";
                                                }
                                                break;

                                            case 3:
                                                if (answer == 0)
                                                {
                                                    ret1 += "\tgood";
                                                }
                                                if (answer == 1)
                                                {
                                                    ret1 += "\tmedium";
                                                }
                                                if (answer == 2)
                                                {
                                                    ret1 += "\tbad";
                                                }
                                                break;

                                            case 4:
                                                if (answer == 0)
                                                {
                                                    ret1 += "\tvery good";
                                                }
                                                if (answer == 1)
                                                {
                                                    ret1 += "\tgood";
                                                }
                                                if (answer == 2)
                                                {
                                                    ret1 += "\tbad";
                                                }
                                                if (answer == 3)
                                                {
                                                    ret1 += "\tvery bad";
                                                }
                                                break;

                                            case 5:
                                                if (answer == 0)
                                                {
                                                    ret1 += "\tvery good";
                                                }
                                                if (answer == 1)
                                                {
                                                    ret1 += "\tgood";
                                                }
                                                if (answer == 2)
                                                {
                                                    ret1 += "\tmedium";
                                                }
                                                if (answer == 3)
                                                {
                                                    ret1 += "\tbad";
                                                }
                                                if (answer == 4)
                                                {
                                                    ret1 += "\tvery bad";
                                                }
                                                break;

                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        switch (answer)
                                        {
                                            case 0:
                                                ret1 += (issue.answer1);
                                                break;

                                            case 1:
                                                ret1 += (issue.answer2);
                                                break;

                                            case 2:
                                                ret1 += (issue.answer3);
                                                break;

                                            case 3:
                                                ret1 += (issue.answer4);
                                                break;

                                            case 4:
                                                ret1 += (issue.answer5);
                                                break;

                                            case 5:
                                                ret1 += (issue.answer6);
                                                break;

                                            case 6:
                                                ret1 += (issue.answer7);
                                                break;

                                            case 7:
                                                ret1 += (issue.answer8);
                                                break;

                                            case 8:
                                                ret1 += (issue.answer9);
                                                break;

                                            case 9:
                                                ret1 += (issue.answer10);
                                                break;
                                        }
                                    }
                                    if (se.comment != "")
                                    {
                                        ret1 += "\t comment: " + se.comment;
                                    }
                                    ret1 += "\r\n";
                                    break;
                                }
                            }
                        }
                        ret1 += "\r\n";
                    }
                }
                // Second section, a semicolon table: one header line before the first matching
                // session, then one row for each session. Issues with a nonzero flagAnswer get an
                // extra comment column. Issues 3 (flagAnswer set) and 7 with parameter "age" give
                // the header "3;answer;7;age". A row with answer 2, comment x, no answer for 7 and
                // age 30 reads "2;x;-1;30".
                bool first = true;
                for (i = 0; i < this.myPoll.sessions.Count; i++)
                {
                    session s = this.myPoll.sessions[i];
                    // Unlike the first section, a session here also needs a non-null, non-empty
                    // paramsList.
                    if (s.statsList.Count > 0 && s.paramsList != null && s.paramsList.Count > 0)
                    {
                        DateTime t1 = new DateTime(1900, 1, 1);
                        t1 = s.statsList[0].date;
                        if (t1 >= this.dateFrom && t1 <= dateF)
                        {
                            if (first)
                            {
                                first = false;
                                if (myParams.Count > 0)
                                {
                                    ret1 += "\r\n";
                                    for (j = 0; j < this.issues.Count; j++)
                                    {
                                        ret1 += (issues[j].id);
                                        if (issues[j].flagAnswer != 0)
                                        {
                                            ret1 += (";answer");
                                        }
                                        if (j < this.issues.Count - 1)
                                        {
                                            ret1 += (";");
                                        }
                                    }
                                    for (j = 0; j < myParams.Count; j++)
                                    {
                                        ret1 += (";" + myParams[j]);
                                    }
                                    ret1 += "\r\n";
                                }
                            }
                            for (j = 0; j < this.issues.Count; j++)
                            {
                                int id = issues[j].id;
                                for (k = 0; k < s.statsList.Count; k++)
                                {
                                    int L_id = 0;
                                    try
                                    {
                                        L_id = int.Parse(s.statsList[k].question);
                                    }
                                    catch
                                    {
                                    }
                                    if (L_id == id)
                                    {
                                        ret1 += s.statsList[k].answer;
                                        if (issues[j].flagAnswer != 0)
                                        {
                                            if (s.statsList[k].comment != "")
                                            {
                                                ret1 += (";" + s.statsList[k].comment);
                                            }
                                            else
                                            {
                                                ret1 += (";");
                                            }
                                        }
                                        break;
                                    }
                                }
                                // k reaches the end only when no break happened, meaning the
                                // session has no answer for this issue, which is written as -1.
                                if (k >= s.statsList.Count)
                                {
                                    ret1 += "-1";
                                    if (issues[j].flagAnswer != 0)
                                    {
                                        ret1 += (";");
                                    }
                                }
                                if (j < this.issues.Count - 1)
                                {
                                    ret1 += (";");
                                }
                            }
                            for (j = 0; j < myParams.Count && j < s.paramsList.Count; j++)
                            {
                                ret1 += (";" + s.paramsList[j]);
                            }
                            ret1 += "\r\n";
                        }
                    }
                }
            }

            return ret1;
        }
    }
}
