/*
 * Carries one day's figures for one question when Survey.exporte builds a date series: the day, an
 * event count and ten per-choice totals, filled by the issue's exporte1.
 */
using System;
using System.Web;
using System.Reflection;                    // Для чтения атрибутов [Obfuscation(Exclude=true)]

namespace QuaviZo.sources
{
	[Obfuscation(Exclude = true)]
	public class printIssue
    {
        public DateTime dt;
		public int nbreEvent;
		public int total1;
        public int total2;
        public int total3;
        public int total4;
        public int total5;
        public int total6;
        public int total7;
        public int total8;
        public int total9;
        public int total10;
        public printIssue()
        {
        }
    }
}
