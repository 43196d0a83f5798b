/*
 * Stores one file record in public fields: name, download URL, extension, status code and error
 * text, a file-system name and a diffusion mode. Read properties expose name, status and
 * diffusion. XmlRoot gives it the element name ytDownloadedFile, and it implements
 * INotifyPropertyChanged.
 */
using System.Reflection;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel;

namespace QuaviZo.sources
{
	[Obfuscation(Exclude = true)]
	[XmlRoot("ytDownloadedFile")]
	public class ytDownloadedFile : INotifyPropertyChanged
	{
		public string _name = "";
		public string name
		{
			get
			{
				return _name;
			}
			set
			{
			}
		}
		public string _downloadUrl = "";
		public string _extension = "";
		public int _status;
		public string _statusError = "";
		// name sur le file system
		public string _filename = "";

		public int status
		{
			get
			{
				return _status;
			}
			set
			{
			}
		}
		// =========================================
		// mode diffusion et media
		// =========================================
		public int _diffusion = 0;
		public int diffusion
		{
			get
			{
				return _diffusion;
			}
			set
			{
				_diffusion = value;
			}
		}
		//
		// =========================================
		// CLASS EVENT
		// =========================================
		//
		// decclare events
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged with the given name. The null check skips the call when no
		/// handler is subscribed, since the event is null then.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
