/*
 * Holds one room booking with seven fields: id, room, start and end, title, author and
 * description. Strings default to empty, the room to 0 and both dates to 1900-01-01. compare
 * checks the fields in declaration order and stops at the first mismatch, so the debug text names
 * only that one field. A null argument adds its own message instead.
 */
using System;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// One booking of a room as written in a TVTBooking snapshot.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TVTRoomEvent
    {
        public string eventId = "";
        public int roomId = 0;
        /// <summary>
        /// 1900-01-01 is the shared "unset" date, so two freshly built objects compare equal.
        /// </summary>
        public DateTime StartDate = new DateTime(1900, 1, 1);
        public DateTime EndDate = new DateTime(1900, 1, 1);
        public string title = "";
        public string author = "";
        public string description = "";

        public TVTRoomEvent()
        {
        }

        /// <summary>
        /// Field-by-field equality; on the first difference the field name is appended to debug
        /// and false is returned.
        /// </summary>
        public bool compare(TVTRoomEvent e, ref string debug)
        {
            // Checked first so that none of the field reads below dereference null.
            if (e == null)
            {
                debug += "TVTRoomEvent: null";
                return (false);
            }
            // String != compares the text, not the instances, so equal text held in separate
            // strings counts as a match.
            if (eventId != e.eventId)
            {
                debug += "TVTRoomEvent.eventId ";
                return (false);
            }
            if (roomId != e.roomId)
            {
                debug += "TVTRoomEvent.roomId ";
                return (false);
            }
            if (StartDate != e.StartDate)
            {
                debug += "TVTRoomEvent.StartDate ";
                return (false);
            }
            if (EndDate != e.EndDate)
            {
                debug += "TVTRoomEvent.EndDate ";
                return (false);
            }
            if (title != e.title)
            {
                debug += "TVTRoomEvent.title ";
                return (false);
            }
            if (author != e.author)
            {
                debug += "TVTRoomEvent.author ";
                return (false);
            }
            if (description != e.description)
            {
                debug += "TVTRoomEvent.description ";
                return (false);
            }
            return (true);
        }
    }
}
