/*
 * Builds one shared application object on first use. Init reads the app settings, sets TLS 1.2,
 * and loads the options XML from TVToolsPath\prive. From those options it chooses the database
 * kind and path, then creates masterTVTClass and its local database and retries the schema update.
 * decryptString RSA-decrypts the encrypted option values. The deserialize helpers return the
 * object passed in when they fail. AjouteDebug appends to a daily log file only when DebugMode is
 * "true" and a log file is set.
 */
using System;
using System.IO;
using System.Configuration;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Data;
using System.Web.Security;
using QuaviZo.sources;

namespace servicecsharp
{
	public sealed class TVTDatabaseApplication
	{
		public static int count=0;
		public static object _syncLock = new object();
		private static TVTDatabaseApplication _Instance = null;
		
		internal static TVTDatabaseApplication Instance
		{
			get {
				
				if (_Instance == null)
				{
					// A caller that is not the first to find no instance waits 5 seconds before
					// taking the lock. The second test inside the lock makes sure Init runs only
					// once.
					count++;
					if (count>1) {
						Thread.Sleep(5000);
					}
					lock (_syncLock) {
						if (_Instance == null)
						{
							TVTDatabaseApplication app = new TVTDatabaseApplication();
							app.Init();
							_Instance = app;   // published once Init is done: the test outside the lock sees no half-made instance
						}
					}
				}
				return _Instance;
			}
		}
		public string logfile = "";

		public int debugM = 0;

		public QuaviZo.sources.TVTOptions myTVTOptions;

		public QuaviZo.sources.masterTVTClass TVT;

		public string TVToolsPath = "";
		public string tvtoolsDir = "";
		public string videosDir = "";

		/// <summary>
		/// Init also uses 2 for a server database whose connection name is decrypted from the
		/// options.
		/// </summary>
		public int typeDB = 0; // 0 mdb 1 sdf

		public string statusEncoder = "";
		public Dictionary<int, ClientState> services = new Dictionary<int, ClientState>();

		public string extDB = "";
		public string databasePath = "";

		public bool loaded = false;

		[System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
 		[System.Reflection.Obfuscation(Feature = "encrypt symbol names", Exclude = false)]
		[System.Reflection.Obfuscation(Exclude = false)]
		public void Init()
		{
			
			// Stays false if Init throws before finishing.
			loaded = false;

			logfile = ConfigurationManager.AppSettings["logfile"];
			TVToolsPath = ConfigurationManager.AppSettings["TVToolsPath"];

			debugM = 0;

			try {
				string s1 = ConfigurationManager.AppSettings["DebugMode"];
				// Only the exact string "true" turns debug logging on; it must be set before the
				// first AjouteDebug call, or that call writes nothing.
				if (s1 == "true") {
					debugM = 1;
				}
			} catch {
			}

			AjouteDebug(0, "Init");

			Chilkat.Global glob = new Chilkat.Global();
			bool success1 = glob.UnlockBundle("CHILKAT_UNLOCK_CODE_PLACEHOLDER");
			if (success1 != true) {
				AjouteDebug(0, "!!!! chilkat licence problem !!!!");
			}
			
			SslProtocols _Tls12;

			try {
				_Tls12 = SslProtocols.Tls12;
				ServicePointManager.SecurityProtocol = (SecurityProtocolType)_Tls12;
			} catch (Exception e) {
				AjouteDebug(0, "cannot set TLS12 error=" + e.Message);
			}
			
			
			string filename = TVToolsPath + "\\prive\\QuaviZoOptions.xml";
			try {
				if (System.IO.File.Exists(filename) == true) {
					myTVTOptions = new QuaviZo.sources.TVTOptions();
					
					// On a parse failure this returns the empty TVTOptions passed in, not null, so
					// the defaults chosen by the switch apply.
					myTVTOptions = (QuaviZo.sources.TVTOptions)DeserializeObject(filename, myTVTOptions);
					if (myTVTOptions != null) {
						if (myTVTOptions != null) {
							switch (myTVTOptions.typeBase) {
								case 0: // access mdb
								default:
									typeDB = 0;
									extDB = "mdb";
									break;
								case 1:
									typeDB = 1;
									extDB = "sdf";
									break;
								case 2:
									typeDB = 2;
									extDB = "mdf";
									break;
							}
							if (myTVTOptions.typeBase == 2) {
								databasePath = decryptString(myTVTOptions.sqlName);
								typeDB = 2;
								AjouteDebug(0, "Init SQL detected " + databasePath);
							} else {
								databasePath = TVToolsPath + "\\prive\\QuaviZo." + extDB;
								AjouteDebug(0, "Init sdf/mdf detected " + databasePath);
							}
						}
					}
					
				}
				// Reached with null only when the options file does not exist; in that case typeDB
				// stays 0 and extDB and databasePath stay empty.
				if (myTVTOptions == null) {
					AjouteDebug(0, "Init: cannot load filename");
					myTVTOptions = new QuaviZo.sources.TVTOptions();
				}
				
				TVT = new QuaviZo.sources.masterTVTClass(TVToolsPath, 0, false);
				TVT.debugM = debugM;
				TVT.typeDB = typeDB;
				TVT.extDB = extDB;

				TVT.sqlOptions = decryptString(myTVTOptions.sqlOptions);
				TVT.sqlPrefix = myTVTOptions.sqlPrefix;
				
				TVT.tvtEVW = new QuaviZo.sources.TVToolsLocalDatabase(TVT, databasePath, "NVS");
				if (TVT.tvtEVW == null) {
					AjouteDebug(0, "big problem tvtEVW is null!!");
				}
				else {

					// Tries the schema update up to 10 times, waiting 5 seconds after each
					// failure, which means up to about 50 seconds. A null or empty result counts
					// as success and sets ok to 1.
					for (int i=0; i<10; i++) {
						string ret = TVT.tvtEVW.updateDatabaseDefinition();
						if ((ret != null) && (ret != "")) {
							AjouteDebug(0, " Init(" + i + ") error=" + ret);
						}
						else {
							TVT.tvtEVW.ok = 1;
							break;
						}
						Thread.Sleep(5000);
					}
				}

				// Set whether or not any update attempt succeeded.
				loaded = true;

			} catch (Exception e1) {
				AjouteDebug(0, " Init catch error: " + e1.Message);
				myTVTOptions = new QuaviZo.sources.TVTOptions();
				
			}
		
		}
		
		[System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
 		[System.Reflection.Obfuscation(Feature = "encrypt symbol names", Exclude = false)]
		[System.Reflection.Obfuscation(Exclude = false)]
		public string decryptString(string source)
		{
			string res = "";
			
			try {
				string passToUnprotect3 = @"RSA_PRIVATE_KEY_XML_PLACEHOLDER";
				Chilkat.Rsa rsa3 = new Chilkat.Rsa();
				// The encrypted bytes are hex encoded, so set the input encoding to "hex"
				rsa3.Charset = "utf-8";
				rsa3.EncodingMode = "hex";
				rsa3.ImportPrivateKey(passToUnprotect3);
				
				bool usePrivateKey3 = true;
				res = rsa3.DecryptStringENC(source, usePrivateKey3);
				
			} catch (Exception e) {
				AjouteDebug(0, "decryptString error :" + e.Message);
			}
			
			return res;
		}
		
		/// <summary>
		/// Despite its name, filename holds the XML text itself, not a path.
		/// </summary>
		public Object DeserializeObjectString(String filename, Object pObject)
		{
			try {
				XmlSerializer serializer1 = new XmlSerializer(pObject.GetType());
				
				MemoryStream serializer2 = new System.IO.MemoryStream(StringToUTF8ByteArray(filename));
				
				return (serializer1.Deserialize(serializer2));
			}
			catch (Exception e)
			{
				AjouteDebug(0, "ERROR3:" + e.Message);
				return pObject;
			}
		}
		
		public byte[] StringToUTF8ByteArray(string pXmlString)
		{
			UTF8Encoding encoding = new UTF8Encoding();
			byte[] byteArray = encoding.GetBytes(pXmlString);
			return byteArray;
		}
		
		
		/// <summary>
		/// Reads the whole file as text, then parses it with a serializer for the runtime type of
		/// pObject.
		/// </summary>
		public Object DeserializeObject(String filename, Object pObject)
		{
			try {
				StreamReader sr = new StreamReader(filename);
				string toutfichier = sr.ReadToEnd();
				sr.Close();
				sr.Dispose();
				
				XmlSerializer serializer1 = new XmlSerializer(pObject.GetType());
				
				MemoryStream fs = new MemoryStream(StringToUTF8ByteArray(toutfichier));
				
				return (serializer1.Deserialize(fs));
			} catch (Exception e) {
				AjouteDebug(0, "Error in DeserializeObject " + e.Message);
				return pObject;
			}
		}
		
		public void AjouteDebug(int id, string mes)
		{
			try {
				if (debugM == 0) {
					return;
				}
				
				string n;
				if ((logfile == null) || (logfile == "")) {
					return;
				}
				
				// The file name is logfile followed by the current year, month and day, plus
				// ".txt", giving one file per day.
				n = logfile + String.Format("{0:yyyy}{1:MM}{2:dd}", DateTime.Now, DateTime.Now, DateTime.Now) + ".txt";
				StreamWriter sw = File.AppendText(n);
				sw.WriteLine(System.DateTime.Now.ToString() + " ID:" + id.ToString() + " " + mes);
				
				sw.Flush();
				sw.Close();

			} catch {
			}
		}
	}
}
