/*
 * Plain data holder for one media item, with Compteur, Type, Level, Name, Title and DirType as
 * auto-properties that carry no logic of their own.
 */
using Microsoft.SqlServer.Server;
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
	public class MediaItemInfo
	{
		public int Compteur
		{
			get;
			set;
		}

		public int Type
		{
			get;
			set;
		}
		// level TVT de la liste
		public int Level
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public string Title
		{
			get;
			set;
		}
		// directory Type
		public int DirType
		{
			get;
			set;
		}
    }
}
