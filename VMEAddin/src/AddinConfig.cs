using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Microsoft.MediaCenter.AddIn;

namespace VMEAddin
{
    /// <summary>
    /// Holds the server name and port for the add-in. Defaults are set in the constructor, and
    /// loadConfigFile can then replace them from config.xml in the shared documents folder.
    /// </summary>
    public class AddinConfig
    {
        private static string sSHAREDDOCREG = @"SOFTWARE\Microsoft\Windows\CurrentVersion\explorer\Shell Folders";
        private static string sSHAREDDOCKEY = "Common Documents";
        private const string sSHAREDLOCATION = @"\VME\";
        private const string sCONFIGFILE = "config.xml";
        private static string sPRIMARYSERVER="primaryserver";
        private static string sPRIMARYSERVERPORT="primaryserverport";
        private static string sVALUEATT="value";
		private string sSharePath;
        private string sPrimaryServer;
        private int iPrimaryServerPort;
		private AddInHost mcHost;
        private string sTitle="VME";

		public AddinConfig(AddInHost mcHost)  
		{
			// Store addin host reference
			this.mcHost = mcHost;

            // Assign defaults
            this.sPrimaryServer=System.Environment.MachineName;
            // This default matches the one the getters and the parser fall back to, so the add-in
            // still has a port to try when the file is missing or unreadable.
            this.iPrimaryServerPort=5050;

            // Find shared documents directory
            this.sSharePath=findSharedDocumentsPath();
		}

        /// <summary>
        /// Call this only after construction, because it builds its path from sSharePath. A read or
        /// parse failure shows a dialog and leaves the defaults in place.
        /// </summary>
        public void loadConfigFile()
        {
            getConfigFileValues();
        }

        /// -----------------------------------------
        /// findSharedDocumentsPath
        ///
        /// Find the path of the share that contains the Shared Documents. 
        /// The Share Path contains the underlying drive that is pointed to
        /// by the Shared Documents. Access to this path assumes that the 
        /// functioning server has network access to the designated drive.
        /// -----------------------------------------
        private string findSharedDocumentsPath()
        {
            // When the key is absent, OpenSubKey returns null and the next line throws. That lands
            // in the catch, so the result becomes an empty string instead of a null path.
            string sSharedDocPath;
			try
			{
	            RegistryKey ShellRegKey = Registry.LocalMachine;
				ShellRegKey = ShellRegKey.OpenSubKey(sSHAREDDOCREG);
				sSharedDocPath=(string)(ShellRegKey.GetValue(sSHAREDDOCKEY));
				ShellRegKey.Close();
			}
	        catch (Exception)
			{
				// An empty share path makes later paths rooted at "\VME\", so loading still goes
				// ahead against the current drive.
				sSharedDocPath="";
				mcHost.HostControl.Dialog("Addin Error: Failed to obtain share path from registry."
					,sTitle, 1, 0
					,true);  
			}
            return (sSharedDocPath);
        }

        public string getPrimaryServer()
        {
            // A config entry with an empty value attribute sets the name to "", so this falls back
            // to the local machine name.
            if (this.sPrimaryServer!=null && this.sPrimaryServer.Length>0)
            {
                return this.sPrimaryServer;
            }
            else
            {
                return System.Environment.MachineName;
            }
        }
        
        public int getPrimaryServerPort()
        {
            // A port of zero is treated as unset and mapped back to the default.
            if (this.iPrimaryServerPort==0)
            {
                return 5050;
            }
            else
            {
                return this.iPrimaryServerPort;
            }
        }

		/// -----------------------------------------
		/// getConfigFileValues
		/// 
		/// Loads the primary server name and port
		/// from the xml file on the shared documents path.
		/// -----------------------------------------
        private void getConfigFileValues()
		{
			string sFullPath=sSharePath+sSHAREDLOCATION+sCONFIGFILE;
			try
			{
				// A missing file throws FileNotFoundException, which is an IOException, so it is
				// reported by the dialog below. Other failures, such as access denied, pass up to
				// the caller.
				Stream myFile = File.OpenRead(sFullPath);
				try
				{
				    parseConfigFile(myFile);
				}
				finally
				{
					// The close sits in finally so the file handle is released even when parsing
					// throws something other than an XmlException.
					myFile.Close();
					myFile = null;
				}
			}
			catch (System.IO.IOException)
			{
				mcHost.HostControl.Dialog("Addin Error: Error Occured while reading configuration file."
					,sTitle, 1, 0
					,true);  
			}
		}

		/// -----------------------------------------
		/// parseConfigFile
		/// 
		/// parses XML from config.xml and loads 
		/// the primary server name and port
		/// -----------------------------------------
        private void parseConfigFile(Stream oStream)
		{
			try 
			{
				XmlTextReader reader = new XmlTextReader(oStream);
				// Parse the file and read each of the nodes.
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							// Element names are matched case-sensitively. If an element appears
							// more than once, the last one read wins.
							if (reader.Name.Equals(sPRIMARYSERVER))
							{
								// When the attribute is absent, MoveToAttribute returns false and
								// the reader stays on the element. reader.Value is then empty, so
								// the server name becomes "".
								reader.MoveToAttribute(sVALUEATT);
                                this.sPrimaryServer=reader.Value;
							}
							else if (reader.Name.Equals(sPRIMARYSERVERPORT))
							{
								reader.MoveToAttribute(sVALUEATT);
                                try
                                {
                                    // Non-numeric or out-of-range text, such as "abc" or
                                    // "99999999999", falls back to 5050. A parsed 0 is turned into
                                    // 5050 later by the getter.
                                    this.iPrimaryServerPort=Int32.Parse(reader.Value);
                                }
                                catch (Exception)
                                {
                                    this.iPrimaryServerPort=5050;
                                }
							}
							break;
					}
				}
			}
			catch (System.Xml.XmlException)
			{
				mcHost.HostControl.Dialog("Addin Error: Error Occured while parsing configuration file."
					,sTitle, 1, 0
					,true);  
			}
		}
        
        public string getPath()
        {   
            // Example: a share path of C:\Shared gives C:\Shared\VME\, which always ends in a
            // backslash.
            return (this.sSharePath+sSHAREDLOCATION);
		}
	}
}
