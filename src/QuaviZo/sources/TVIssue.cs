using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One question of a Survey. type 0 is a rating scale of snumber levels (choice 0 is the best
    /// rating); any other type offers the choices answer1..answer10. Bit k of flagAnswer set means
    /// choice k also takes a written answer. The XmlIgnore fields hold one counting pass
    /// (Survey.traiteLigne fills stats and total, traiteStats derives the rest).
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TVIssue
    {
        public int id = 0;
        public String name = "";
        public int type = 0;
        public int snumber = 0;
        public int flagAnswer = 0;
        public String answer1 = "";
        public String answer2 = "";
        public String answer3 = "";
        public String answer4 = "";
        public String answer5 = "";
        public String answer6 = "";
        public String answer7 = "";
        public String answer8 = "";
        public String answer9 = "";
        public String answer10 = "";
        /// <summary>
        /// Label printed before the number of answers.
        /// </summary>
        [XmlIgnore]
        public String traduc5 = "";
        /// <summary>
        /// Label printed before the written answers.
        /// </summary>
        [XmlIgnore]
        public String traduc6 = "";
        [XmlIgnore]
        public List<TVTStats> stats = new List<TVTStats>();
        [XmlIgnore]
        public TVTStatsTotal total = new TVTStatsTotal();
        /// <summary>
        /// Share of each choice in total, in percent with one decimal (0 when total is 0).
        /// </summary>
        [XmlIgnore]
        public double[] pourcentages = new double[10];
        /// <summary>
        /// The written answers of the counted lines whose choice takes one, as "label: text".
        /// </summary>
        [XmlIgnore]
        public List<String> reponses = new List<String>();

        public TVIssue()
        {
        }

        /// <summary>
        /// Number of choices: the scale size for type 0, else the last non-empty answerN. When it
        /// cannot be told (no scale size, no answer text), all 10 choices.
        /// </summary>
        public int nbreChoix()
        {
            int n = 0;
            if (type == 0)
            {
                n = snumber;
            }
            else
            {
                for (int k = 0; k < 10; k++)
                {
                    if (getAnswer(k) != "")
                        n = k + 1;
                }
            }
            if (n <= 0 || n > 10)
                n = 10;
            return (n);
        }

        /// <summary>
        /// Text of choice k (0 based): answer1..answer10, or the rating word for scales of 2 to 5
        /// levels (the same words Survey.exporte prints), else the choice number.
        /// </summary>
        public String getLabel(int k)
        {
            if (type == 0)
            {
                String[] labels = null;
                switch (snumber)
                {
                    case 2:
                        labels = new String[] { "good", "bad" };
                        break;
                    case 3:
                        labels = new String[] { "good", "medium", "bad" };
                        break;
                    case 4:
                        labels = new String[] { "very good", "good", "bad", "very bad" };
                        break;
                    case 5:
                        labels = new String[] { "very good", "good", "medium", "bad", "very bad" };
                        break;
                }
                if (labels != null && k >= 0 && k < labels.Length)
                    return (labels[k]);
                return ((k + 1).ToString());
            }
            String s = getAnswer(k);
            if (s == "")
                s = (k + 1).ToString();
            return (s);
        }

        public String getAnswer(int k)
        {
            String s = null;
            switch (k)
            {
                case 0: s = answer1; break;
                case 1: s = answer2; break;
                case 2: s = answer3; break;
                case 3: s = answer4; break;
                case 4: s = answer5; break;
                case 5: s = answer6; break;
                case 6: s = answer7; break;
                case 7: s = answer8; break;
                case 8: s = answer9; break;
                case 9: s = answer10; break;
            }
            return (s == null ? "" : s);
        }

        /// <summary>
        /// Count of choice k (0 based) in t.
        /// </summary>
        public static int getVal(TVTStatsTotal t, int k)
        {
            if (t == null)
                return (0);
            switch (k)
            {
                case 0: return (t.val1);
                case 1: return (t.val2);
                case 2: return (t.val3);
                case 3: return (t.val4);
                case 4: return (t.val5);
                case 5: return (t.val6);
                case 6: return (t.val7);
                case 7: return (t.val8);
                case 8: return (t.val9);
                case 9: return (t.val10);
            }
            return (0);
        }

        /// <summary>
        /// Choice (0 based) a counted line was given for, or -1 when its flag was outside 0..9.
        /// </summary>
        public static int getChoix(TVTStats s)
        {
            if (s.val1 != 0) return (0);
            if (s.val2 != 0) return (1);
            if (s.val3 != 0) return (2);
            if (s.val4 != 0) return (3);
            if (s.val5 != 0) return (4);
            if (s.val6 != 0) return (5);
            if (s.val7 != 0) return (6);
            if (s.val8 != 0) return (7);
            if (s.val9 != 0) return (8);
            if (s.val10 != 0) return (9);
            return (-1);
        }

        /// <summary>
        /// Derives the percentages of each choice from total and gathers the written answers of
        /// the counted lines whose choice takes one (bit of flagAnswer), in line order.
        /// </summary>
        public void traiteStats()
        {
            if (total == null)
                total = new TVTStatsTotal();
            pourcentages = new double[10];
            reponses = new List<String>();
            for (int k = 0; k < 10; k++)
            {
                if (total.total > 0)
                    pourcentages[k] = Math.Round(getVal(total, k) * 100.0 / total.total, 1);
            }
            if (stats != null)
            {
                for (int i = 0; i < stats.Count; i++)
                {
                    TVTStats s = stats[i];
                    if (s.answer == null || s.answer == "")
                        continue;
                    int k = getChoix(s);
                    if (k >= 0 && (flagAnswer & (1 << k)) != 0)
                        reponses.Add(getLabel(k) + ": " + s.answer);
                }
            }
        }

        /// <summary>
        /// Text block of the current counts: the issue name, one line per choice (modeE 1: the
        /// percentage only; other modes: the count and the percentage), the total after traduc5,
        /// then, when esm is 0 and there are some, traduc6 and the written answers. Choices past
        /// nbreChoix are printed only when counted.
        /// </summary>
        public string exporte(int modeE, int esm)
        {
            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
            if (total == null)
                total = new TVTStatsTotal();
            String ret = name + "\r\n";
            int n = nbreChoix();
            for (int k = 0; k < 10; k++)
            {
                int v = getVal(total, k);
                if (k >= n && v == 0)
                    continue;
                String p = pourcentages[k].ToString("0.0", provider) + "%";
                if (modeE == 1)
                    ret += "\t" + getLabel(k) + ": " + p + "\r\n";
                else
                    ret += "\t" + getLabel(k) + ": " + v + " (" + p + ")\r\n";
            }
            ret += "\t" + traduc5 + total.total + "\r\n";
            if (esm == 0 && reponses != null && reponses.Count > 0)
            {
                ret += "\t" + traduc6 + "\r\n";
                for (int i = 0; i < reponses.Count; i++)
                {
                    ret += "\t\t" + reponses[i] + "\r\n";
                }
            }
            return (ret);
        }

        /// <summary>
        /// Head of a per-day series (exporte mode 3): the issue name, then the column line
        /// "date;total;" and one column per choice.
        /// </summary>
        public string prepareExporte()
        {
            String ret = name + "\r\n" + "date;total";
            int n = nbreChoix();
            for (int k = 0; k < n; k++)
            {
                ret += ";" + getLabel(k);
            }
            ret += "\r\n";
            return (ret);
        }

        /// <summary>
        /// One row of the per-day series for day t1 from the current counts (the caller has just
        /// counted that day): "dd/MM/yyyy;total;count per choice". tmp receives the same values.
        /// </summary>
        public string exporte1(DateTime t1, ref printIssue tmp)
        {
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
            if (total == null)
                total = new TVTStatsTotal();
            if (tmp == null)
                tmp = new printIssue();
            tmp.dt = t1;
            tmp.nbreEvent = total.total;
            tmp.total1 = total.val1;
            tmp.total2 = total.val2;
            tmp.total3 = total.val3;
            tmp.total4 = total.val4;
            tmp.total5 = total.val5;
            tmp.total6 = total.val6;
            tmp.total7 = total.val7;
            tmp.total8 = total.val8;
            tmp.total9 = total.val9;
            tmp.total10 = total.val10;

            String ret = t1.ToString("dd/MM/yyyy", provider) + ";" + total.total;
            int n = nbreChoix();
            for (int k = 0; k < n; k++)
            {
                ret += ";" + getVal(total, k);
            }
            ret += "\r\n";
            return (ret);
        }
    }
}
