using System;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of MediaItems: a media file, a directory (level = parent compteur, 0 for a root)
    /// or a group of the media library.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class MediaItems
    {
        public int compteur;
        public int type;
        public int level;
        public string name;
        public int dirType;
        public string title;
        public string description;
        public string subtype;
        public int sizex;
        public int sizey;
        public DateTime lastModified;
        public int company_ID;
        public int duration;
        public string paramSEI;
        public string condSEI;
        public string descriptionRTF;
        public int _typeIDRens;
        public string realName;
        public DateTime created;
        public int encoded;
        public int masterLevel;
        public string Param6;
        public string canvaId;
        public string createdBy;
        public string lastModifiedBy;
        public string nameForSearch;

        // set by the reader of a level: the root the item was found under, and whether it is attached
        public string root;
        public bool attached;
        // import: the id of the matching media item in this database
        public int tempId;

        [XmlIgnore]
        public bool change;

        [XmlIgnore]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public MediaItems()
        {
            compteur = 0;
            type = 0;
            level = 0;
            name = "";
            dirType = 0;
            title = "";
            description = "";
            subtype = "";
            sizex = 0;
            sizey = 0;
            lastModified = new DateTime(1900, 1, 1);
            company_ID = 0;
            duration = 0;
            paramSEI = "";
            condSEI = "";
            descriptionRTF = "";
            _typeIDRens = 0;
            realName = "";
            created = new DateTime(1900, 1, 1);
            encoded = 0;
            masterLevel = 0;
            Param6 = "";
            canvaId = "";
            createdBy = "";
            lastModifiedBy = "";
            nameForSearch = "";
            root = "";
            attached = false;
            tempId = 0;
            change = false;
        }
    }
}
