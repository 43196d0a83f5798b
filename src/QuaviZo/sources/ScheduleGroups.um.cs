/*
 * Holds one serializable group record: a name, a duration, a list of items, and extra settings
 * packed into the single string paramSEI. putArgument parses positions 1 to 5 of paramSEI into two
 * rights lists, Flags, jobStats and statsConfig, and faitArgument builds paramSEI back from them.
 * Those fields are XmlIgnore, so they survive XML serialization only if faitArgument runs before
 * saving and putArgument runs after loading. The properties wrap backing fields and raise
 * PropertyChanged on every set. copyForCompare takes a snapshot that compareForProperties can
 * later test for changes, while compare also checks the item list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;

namespace QuaviZo.sources
{
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class ScheduleGroups : basicParametersClass, INotifyPropertyChanged
    {
        public int compteur;
        public int level;
        /// <summary>
        /// Public backing fields such as _name, _duration and _seil have no XmlIgnore, so the XML
        /// serializer writes them; the matching properties are ignored and only add change
        /// notification.
        /// </summary>
        public string _name;

        public int company_ID;
        public int dirType;
        public int _duration;
        public List<SEItem> _seil;
        public string title;
        public string description;
        public String paramSEI;
        public string condSEI;

        public DateTime lastModified;

        public bool loaded;
        // variables calculees
        [XmlIgnoreAttribute]
        public string statsConfig;
        [XmlIgnoreAttribute]
        public int jobStats;
        [XmlIgnoreAttribute]
        public List<SElementRights> _slRightL;
        [XmlIgnoreAttribute]
        public List<SElementRights> slRightL1;
        [XmlIgnoreAttribute]
		public int Flags;
        [XmlIgnoreAttribute]
        public List<SEItem> _seilo;

		#region properties
		/// <summary>
		/// Each setter stores the value and notifies even when it is unchanged; writing the backing
		/// field directly, as putArgument does with _slRightL, raises no event.
		/// </summary>
		[XmlIgnoreAttribute]
        public List<SElementRights> slRightL{
            set
            {
                this._slRightL = value;
                OnPropertyChanged("slRightL");
            }
            get { return _slRightL; }
        }
        [XmlIgnoreAttribute]
        public int duration
        {
            set
            {
                this._duration = value;
                OnPropertyChanged("duration");
            }
            get { return _duration; }
        }

        [XmlIgnoreAttribute]
        public List<SEItem> seil
        {
            set
            {
                this._seil = value;
                OnPropertyChanged("seil");
            }
            get { return _seil; }
        }

        [XmlIgnoreAttribute]
        public string name
        {
            set
            {
                this._name = value;
                OnPropertyChanged("name");
            }
            get { return _name; }
        }
		#endregion properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local first, so a subscriber removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string stringForSavingGroup = "";

		[XmlIgnoreAttribute]
		public bool IsExpanded;
		[XmlIgnoreAttribute]
		public bool IsSelected;

		[XmlIgnoreAttribute]
		public bool change;

		/// <summary>
		/// Starts with empty lists and strings so putArgument, faitArgument and compare can run on
		/// a fresh instance; the seil and slRightL setters fire PropertyChanged here, but no
		/// handler can be attached yet.
		/// </summary>
		public ScheduleGroups()
        {
            compteur = 0;
            _duration = 0;
            change = false;

            seil = new List<SEItem>();
			_seilo = new List<SEItem>();

            title = "";
            description = "";
            paramSEI = "";
			Flags = 0;
            condSEI = "";

			slRightL = new List<SElementRights>();
			slRightL1 = new List<SElementRights>();
			statsConfig = "";
			jobStats = 0;

			lastModified = new DateTime(1900, 1, 1);
        }
		/// <summary>
		/// Resets every derived field first, so a null or empty paramSEI leaves them at zero, empty
		/// string and empty lists.
		/// </summary>
		public void putArgument()
		{
			_slRightL = new List<SElementRights>();
			slRightL1 = new List<SElementRights>();
			Flags = 0;

			statsConfig = "";
			jobStats = 0;
			if (paramSEI != null && paramSEI != "")
			{
				String pts = basicParametersClass.getArgument(paramSEI, 1);
				if (pts != "")
				{
					// on extrait uidstring
					// 12:34,45:67,78:98
					int indexv = 0;
					String uidstring = "";
					String rights = "";
					// Splits position 1 on commas, then each piece on its colon: "12:34,45:67"
					// gives user 12 with right 34 and user 45 with right 67. A piece without a
					// colon is skipped; a non-numeric side makes Int32.Parse throw out of the
					// method.
					while (pts != "")
					{
						indexv = pts.IndexOf(',');
						if (indexv != -1)
						{
							uidstring = pts.Substring(0, indexv);
							pts = pts.Substring(indexv + 1);
						}
						else
						{
							uidstring = pts;
							pts = "";
						}
						// on extrait uid de uidstring
						indexv = uidstring.IndexOf(':');
						if (indexv != -1)
						{
							rights = uidstring.Substring(indexv + 1);
							uidstring = uidstring.Substring(0, indexv);
							int uid = Int32.Parse(uidstring);
							int rt = Int32.Parse(rights);
							SElementRights serit = new SElementRights();

							serit._userID = uid;
							serit._right = rt;
							_slRightL.Add(serit);
						}

					}

				}

				pts = getArgument(paramSEI, 2);
				if (pts != "")
				{
					// A non-numeric Flags value is ignored, and Flags stays 0.
					try
					{
						Flags = Int32.Parse(pts);
					}
					catch
					{
					}
				}

				pts = getArgument(paramSEI, 3);


				// Position 3 uses the same comma and colon format as position 1 but fills
				// slRightL1.
				if (pts != "")
				{
					// on extrait uidstring
					// 12:34,45:67,78:98
					int indexv = 0;
					String uidstring = "";
					String rights = "";
					while (pts != "")
					{
						indexv = pts.IndexOf(',');
						if (indexv != -1)
						{
							uidstring = pts.Substring(0, indexv);
							pts = pts.Substring(indexv + 1);
						}
						else
						{
							uidstring = pts;
							pts = "";
						}
						// on extrait uid de uidstring
						indexv = uidstring.IndexOf(':');
						if (indexv != -1)
						{
							rights = uidstring.Substring(indexv + 1);
							uidstring = uidstring.Substring(0, indexv);
							int uid = Int32.Parse(uidstring);
							int rt = Int32.Parse(rights);
							SElementRights serit = new SElementRights();

							serit._userID = uid;
							serit._right = rt;
							slRightL1.Add(serit);
						}

					}

				}



				pts = getArgument(paramSEI, 4);
				if (pts != "")
				{
					// This parse is not inside a try, so a non-numeric value throws.
					jobStats = Int32.Parse(pts);
				}

				// statsConfig is kept as raw text, without parsing.
				statsConfig = getArgument(paramSEI, 5);
			}
		}
		/// <summary>
		/// Inverse of putArgument: starts from an empty paramSEI and adds a position only when its
		/// value is non-zero or non-empty, so zero Flags or jobStats and empty lists are left out
		/// and read back as defaults.
		/// </summary>
		public void faitArgument()
		{
			paramSEI = "";

			if (_slRightL.Count != 0)
			{
				String prop = "";
				// Joins entries as userID:right with commas between them; users 12 and 45 with
				// rights 34 and 67 give "12:34,45:67", the format putArgument splits.
				for (int i = 0; i < _slRightL.Count; i++)
				{
					if (prop != "")
					{
						prop += ",";
					}
					prop = prop + _slRightL[i]._userID.ToString() + ":" + _slRightL[i]._right.ToString();
				}
				paramSEI = basicParametersClass.addArgument(paramSEI, 1, prop);
			}


			
			if (Flags != 0)
			{
				paramSEI = basicParametersClass.addArgument(paramSEI, 2, Flags.ToString());
			}

			if (slRightL1.Count != 0)
			{
				String prop = "";
				for (int i = 0; i < slRightL1.Count; i++)
				{
					if (prop != "")
					{
						prop += ",";
					}
					prop = prop + slRightL1[i]._userID.ToString() + ":" + slRightL1[i]._right.ToString();
				}
				paramSEI = basicParametersClass.addArgument(paramSEI, 3, prop);
			}

			if (jobStats != 0)
			{
				paramSEI = basicParametersClass.addArgument(paramSEI, 4, jobStats.ToString());
			}

			if (statsConfig != "")
			{
				paramSEI = basicParametersClass.addArgument(paramSEI, 5, statsConfig);
			}
		}
		/// <summary>
		/// Checks the ten fields copied by copyForCompare, then stringForSavingGroup and loaded,
		/// then the item lists pairwise in order through SEItem.compare. The same items in a
		/// different order count as different, and two null lists count as equal.
		/// </summary>
		public bool compare(ScheduleGroups mi)
		{
			try
			{
				if (mi == null)
				{
					return false;
				}
				if (compteur != mi.compteur)
				{
					return false;
				}
				if (level != mi.level)
				{
					return false;
				}
				if (_name != mi._name)
				{
					return false;
				}
				if (company_ID != mi.company_ID)
				{
					return false;
				}
				if (dirType != mi.dirType)
				{
					return false;
				}
				if (_duration != mi._duration)
				{
					return false;
				}
				if (title != mi.title)
				{
					return false;
				}
				if (description != mi.description)
				{
					return false;
				}
				if (paramSEI != mi.paramSEI)
				{
					return false;
				}
				if (condSEI != mi.condSEI)
				{
					return false;
				}
				if (stringForSavingGroup != mi.stringForSavingGroup)
				{
					return false;
				}
				if (loaded != mi.loaded)
				{
					return false;
				}
				if (_seil != null && mi._seil == null)
				{
					return false;
				}
				if (_seil == null && mi._seil != null)
				{
					return false;
				}
				if (_seil != null && mi._seil != null)
				{
					if (_seil.Count != mi._seil.Count)
					{
						return false;
					}
					for (int i = 0; i < _seil.Count; i++)
					{
						if (_seil[i] != null)
						{
							if (_seil[i].compare(mi._seil[i]) == false)
							{
								return false;
							}
						}
					}
				}
			}
			catch
			{
			}
			return true;
		}
		/// <summary>
		/// Checks only the ten fields that copyForCompare copies and ignores the item list,
		/// stringForSavingGroup and loaded, so a fresh snapshot matches its source.
		/// </summary>
		public bool compareForProperties(ScheduleGroups mi)
		{
			try
			{
				if (mi == null)
				{
					return false;
				}
				if (compteur != mi.compteur)
				{
					return false;
				}
				if (level != mi.level)
				{
					return false;
				}
				if (_name != mi._name)
				{
					return false;
				}
				if (company_ID != mi.company_ID)
				{
					return false;
				}
				if (dirType != mi.dirType)
				{
					return false;
				}
				if (_duration != mi._duration)
				{
					return false;
				}
				if (title != mi.title)
				{
					return false;
				}
				if (description != mi.description)
				{
					return false;
				}
				if (paramSEI != mi.paramSEI)
				{
					return false;
				}
				if (condSEI != mi.condSEI)
				{
					return false;
				}
			}
			catch
			{
			}
			return true;
		}
		/// <summary>
		/// Returns a new instance holding only those ten fields; the item list, rights and other
		/// fields keep constructor defaults, so the copy suits compareForProperties but not
		/// compare.
		/// </summary>
		public ScheduleGroups copyForCompare()
		{
			ScheduleGroups mi = new ScheduleGroups();
			try
			{
				mi.compteur = this.compteur;
				mi.level = this.level;
				mi._name = this._name;
				mi.company_ID = this.company_ID;
				mi.dirType = this.dirType;
				mi._duration = this._duration;
				mi.title = this.title;
				mi.description = this.description;
				mi.paramSEI = this.paramSEI;
				mi.condSEI = this.condSEI;


			}
			catch
			{
			}
			return mi;
		}

	}
}
