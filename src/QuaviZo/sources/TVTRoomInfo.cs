/*
 * Carries the stored fields of one room and checks two rooms against each other. The check works
 * through the fields in declaration order and stops at the first mismatch, so debug only ever
 * gains one field name per call.
 */
using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One room as written in a TVTBooking snapshot.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TVTRoomInfo
    {
        public int id = 0;
        /// <summary>
        /// Strings start empty rather than null, so two freshly built rooms compare equal.
        /// </summary>
        public string name = "";
        public string description = "";
        public string calendarName = "";
        public string calendarId = "";
        public int type = 0;
        public int capacity = 0;

        public TVTRoomInfo()
        {
        }

        /// <summary>
        /// Field-by-field equality; on the first difference the field name is appended to debug
        /// and false is returned.
        /// </summary>
        public bool compare(TVTRoomInfo r, ref string debug)
        {
            // Null is tested first so the field reads below never dereference r.
            if (r == null)
            {
                debug += "TVTRoomInfo: null";
                return (false);
            }
            // Because the tests run in order, when both id and name differ only "TVTRoomInfo.id "
            // is appended.
            if (id != r.id)
            {
                debug += "TVTRoomInfo.id ";
                return (false);
            }
            // C# string == compares by ordinal value, so a change of case or a trailing space
            // counts as a difference, and null differs from an empty string.
            if (name != r.name)
            {
                debug += "TVTRoomInfo.name ";
                return (false);
            }
            if (description != r.description)
            {
                debug += "TVTRoomInfo.description ";
                return (false);
            }
            if (calendarName != r.calendarName)
            {
                debug += "TVTRoomInfo.calendarName ";
                return (false);
            }
            if (calendarId != r.calendarId)
            {
                debug += "TVTRoomInfo.calendarId ";
                return (false);
            }
            if (type != r.type)
            {
                debug += "TVTRoomInfo.type ";
                return (false);
            }
            if (capacity != r.capacity)
            {
                debug += "TVTRoomInfo.capacity ";
                return (false);
            }
            return (true);
        }
    }
}
