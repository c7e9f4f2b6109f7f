using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Collections;
using Microsoft.Win32;
using Microsoft.MediaCenter.AddIn;
using Microsoft.MediaCenter.Extensibility;

namespace VMEAddin
{
    /// <summary>
    /// Media Center add-in which allows users to connect to a VME server, also from an extender.
    /// </summary>
    /// 
    public class VMEAddin : MarshalByRefObject, IAddInModule, IAddInEntryPoint 
    {
        /// <summary>
        /// Declared here, but no request in this class sets a timeout from it.
        /// </summary>
        private const int iTIMEOUT=30;
        private AddInHost mcHost;
        private bool lRegistered;
        private string sHost=System.Environment.MachineName;
        private int iPort=5050;
        private string sTitle="VME";
        private bool lExtender = false;

        public VMEAddin() 
        {

        }
        #region IAddInModule Members

        void IAddInModule.Initialize(IDictionary dictAppInfo, IDictionary dictEntryPoint)
        {

        }

        void IAddInModule.Uninitialize()
        {

        }

		#endregion
        #region IAddInEntryPoint Members

        /// <summary>
        /// This is the entry point for each launch. It loads config, works out whether the device
        /// is an extender, asks the server for "status;registered", and then shows a single prompt
        /// that matches the state.
        /// </summary>
        void IAddInEntryPoint.Launch(AddInHost host)
        {
			// Set mchost reference.
			mcHost=host;

            // Initialize Config class
            AddinConfig configHandler;
            try
            {
                configHandler=new AddinConfig(host);
                configHandler.loadConfigFile();
                this.iPort=configHandler.getPrimaryServerPort();
                this.sHost=configHandler.getPrimaryServer();
            }
            catch (Exception)
            {
				mcHost.HostControl.Dialog("Addin Error: Could not read configuration."
					,sTitle, 1, 0
					,true);  
            }
			
            // Determine if is extender - Extender has no Console Capability
            try 
            {
                // Concat turns a missing capability (null) into "", which counts as no console.
                // Any device that does not report exactly "True" is therefore treated as an
                // extender.
                if ( String.Concat(host.HostInfo.Capabilities[Capabilities.Console]).Equals("True") )
                       lExtender = false;
                else
                       lExtender = true;  // Console Capability Flag False => Is Extender
            }
            catch (Exception) 
            {
                // If the capability lookup fails, the add-in assumes a full console and shows
                // every option.
                lExtender = false;
            }
			
			// runRequest returns its own "Addin Error:" text on failure. That text has no ';', so
			// it lands in the format-error branch below, not the connect-error branch.
			string sRet=getStatus();
			if (sRet.Length>0)
			{
				// Extract Data.
				string[] sData=sRet.Split(char.Parse(";"));
				// The status reply must be exactly "state;registered", for example "Started;true".
				// Any other number of fields is treated as a communication failure.
				if (sData.Length==2)
				{
					// Get Registered information
					string sLocalReg=sData[1].ToLower();						
					if (sLocalReg.Equals("true"))
					{
						this.lRegistered=true;
						// The title is set here before any prompt, so every later dialog shows
						// whether the server is registered.
						this.sTitle="VME";					
					}
					else
					{
						this.lRegistered=false;
						this.sTitle="VME UNREGISTERED";						
					}

					// Perform actions
					string sCommand=sData[0];
					if (sCommand.Equals("Stopped"))
					{
						this.doStoppedPrompt();
						this.doRegisterMsg();						
					}
					else if (sCommand.Equals("Paused"))
					{
						this.doPausedPrompt();
						this.doRegisterMsg();						
					}
					else if (sCommand.Equals("Started"))
					{
						this.doStartedPrompt();
						this.doRegisterMsg();						
					}
					else
					{
						// VME Error Message
						mcHost.HostControl.Dialog(sCommand
							,sTitle, 1, 0
							,true);  
					}
				}
				else
				{
					// Communication Error
					mcHost.HostControl.Dialog("Addin Error: Could not communicate with VME server at "
						+this.sHost+" ("+this.iPort+")."
						,sTitle, 1, 0
						,true);  
				}
			}
			else
			{
				mcHost.HostControl.Dialog("Addin Error: Could not connect to VME server at "
					+this.sHost+" ("+this.iPort+")."
					,sTitle, 1, 0
					,true);  
			}
		}

		/// <summary>
		/// doStoppedPrompt
		/// 
		/// Allow to start Software Encoding
		/// </summary>
		private void doStoppedPrompt()
		{
			// Select Values to display
			int iRet=mcHost.HostControl.Dialog("VME is stopped."
				,sTitle, new object[] { "Start", "Cancel" },0
				,true, null, null);  

			// Perform action
			switch (iRet)
			{
				// The host returns 100 plus the index of the chosen button, so here 100 is "Start"
				// and 101 is "Cancel".
				case 100:
					// Start Server with current media file.
					doStart((string)mcHost.HostControl.MediaContext["NAME"]);
					break;
				case 101:
					// DO NOTHING
					break;
			}
		}

		/// <summary>
		/// doPausedPrompt
		/// 
		/// Allow to Unpause Software Encoding
		/// </summary>
		private void doPausedPrompt()
		{
			// Get encoding information.
			String sRet=getStartInfo();
			if (sRet.Length>0)
			{
				string[] sData=sRet.Split(char.Parse(";"));
				// getStartInfo asks for five fields, so anything else is rejected. A ';' inside a
				// file path would also break the split.
				if (sData.Length==5)
				{
					// Select Values to display
					string sServerPro = sData[1].Substring(sData[1].LastIndexOf("\\") + 1);
					int iRet=mcHost.HostControl.Dialog("VME is paused.\n"
						+sServerPro+" at "+sData[2]+"%"
						,sTitle, new object[] { "Unpause", "Cancel" },0
						,true, null, null);  

					// Perform action
					switch (iRet)
					{
						case 100:
							// The pause command toggles on the server, so sending it while paused
							// resumes encoding. doPause reports which state came back.
							doPause();
							break;
						case 101:
							// DO NOTHING
							break;
					}
				}
				else
				{
					mcHost.HostControl.Dialog("Addin Error: VME information in wrong format."
						,sTitle, 1, 0
						,true);  
				}
			}		
			else
			{
				mcHost.HostControl.Dialog("Addin Error: Could not obtain VME information."
					,sTitle, 1, 0
					,true);  
			}
		}
		
		/// <summary>
		/// doRegisterMsg
		/// 
		/// Shows no registration message.
		/// </summary>
		private void doRegisterMsg()
		{
		}

		/// <summary>
		/// doStartedPrompt
		/// 
		/// Allow to play or stop Software Encoding
		/// </summary>
		private void doStartedPrompt()
		{
			// Get encoding information.

			String sRet=getStartInfo();
			if (sRet.Length>0)
			{
				string[] sData=sRet.Split(char.Parse(";"));
				if (sData.Length==5)
				{
					// Set local variables.
					string sLiveStream=sData[0].ToLower();
					string sServerPro = sData[1].Substring(sData[1].LastIndexOf("\\") + 1);
					// Field 0 says whether a live stream is available. With a stream, console
					// users get a Play submenu and extenders get stream playback only.
					if (sLiveStream.Equals("y") || sLiveStream.Equals("true") || sLiveStream.Equals("yes") )
					{
                        if( !lExtender )	// IF MCE CONSOLE, DISPLAY FULL OPTIONS 
                        {
						    // Select Values to display
						    int iRet=mcHost.HostControl.Dialog("VME is started.\n"
							    +sServerPro+" at "+sData[2]+"%"
							    ,sTitle, new object[] { "Play", "Stop", "Cancel"}
							    ,0
							    ,true, null, null);  

						    // Perform action
						    switch (iRet)
						    {
							    case 100:
								    doPlayPrompt(sData[3],sData[4]);
								    break;
							    case 101:
								    doStopPrompt();
								    break;
							    case 102:
								    // DO NOTHING
								    break;
						    }
                        }else { // EXTENDER - ALLOW STREAM PLAYBACK ONLY. 
						    // Select Values to display
						    int iRet=mcHost.HostControl.Dialog("VME is started."
							    +sServerPro+" at "+sData[2]+"%"
							    ,sTitle, new object[] { "Play Stream", "Stop", "Cancel"}
							    ,0
							    ,true, null, null);  

						    // Perform action
						    switch (iRet)
						    {
							    case 100:
                                    mcHost.HostControl.PlayMedia(MediaType.Video, "http://" + this.sHost + ":" + sData[4] + "/" , false);
							    	break;
							    case 101:
								    doStopPrompt();								
								    break;
							    case 102:
								    // DO NOTHING
								    break;
						    }                        				        
                        }
					}
					else
					{
                        if( !lExtender )	// IF MCE CONSOLE, DISPLAY FULL OPTIONS 
                        {
						    // Select Values to display
						    int iRet=mcHost.HostControl.Dialog("VME is started."
							    +sServerPro+" at "+sData[2]+"%"
							    ,sTitle, new object[] { "Play", "Stop", "Cancel" }
							    ,0
							    ,true, null, null);  
	
						    // Perform action
						    switch (iRet)
						    {
							    case 100:
								    // Play Output File
								    this.mcHost.HostControl.PlayMedia(MediaType.Video, sData[3], false);
								    break;
							    case 101:
								    this.doStopPrompt();
								    break;
							    case 102:
								    // DO NOTHING
								    break;
						    }
                        }else { // FOR MCE EXTENDERS, ALLOW ONLY STOP 
						    // Select Values to display
						    int iRet=mcHost.HostControl.Dialog("VME is started."
							    +sServerPro+" at "+sData[2]+"%"
							    ,sTitle, new object[] { "Stop", "Cancel" }
							    ,0
							    ,true, null, null);  
	
						    // Perform action
						    switch (iRet)
						    {
							    // Here the buttons are "Stop" and "Cancel", so 100 opens the stop
							    // menu and 102 never occurs.
							    case 100:
                                    doStopPrompt();
								break;
							    case 101:
								    // DO NOTHING
								    break;
							    case 102:
								    // DO NOTHING
								    break;
						    }
                        }
					}
				}
				else
				{
					mcHost.HostControl.Dialog("Addin Error: VME information in wrong format."
						,sTitle, 1, 0
						,true);  
				}
			}		
			else
			{
				mcHost.HostControl.Dialog("Addin Error: Could not obtain VME information."
					,sTitle, 1, 0
					,true);  
			}
		}
		
		/// <summary>
		/// doPlayPrompt
		/// 
		/// Determine type of playback for encoding.
		/// </summary>
		/// <param name="sFile">
		/// Output Filename for Playback
		/// </param>
		/// <param name="sPort">
		/// Port Playback
		/// </param>
		private void doPlayPrompt(string sFile, string sPort)
		{
			// Select Values to display
			int iRet=mcHost.HostControl.Dialog("Play options:"
				,sTitle, new object[] {"Play Stream", "Play File", "Back" } ,0
				,true, null, null);  

			// Perform action
			switch (iRet)
			{
				case 100:
					mcHost.HostControl.PlayMedia(MediaType.Video, "http://"+ this.sHost+":"+sPort+"/", false);
					break;
				case 101:
					mcHost.HostControl.PlayMedia(MediaType.Video, sFile, false);
					break;
				case 102:
					// GO BACK
					doStartedPrompt();
					break;
			}
		}
		
		/// <summary>
		/// doStopPrompt
		/// 
		/// Select Option to pause or stop
		/// </summary>
		private void doStopPrompt()
		{
			// Select Values to display
			int iRet=mcHost.HostControl.Dialog("Stop options:"
				,sTitle, new object[] { "Pause", "Stop","Back" }
				,0
				,true, null, null);  

			// Perform action
			switch (iRet)
			{
				case 100:
					doPause();
					break;
				case 101:
					doStop();
					break;
				case 102:
					// GO BACK
					doStartedPrompt();
					break;
			}
		}
		
		/// <summary>
		/// doStart
		/// 
		/// Sends start request to server.
		/// </summary>
		/// <param name="sFile">
		/// File name of XML file.
		/// </param>
		private void doStart(string sFile)
		{
			// Build Request Message
			Hashtable htProps=new Hashtable();
			// Hashtable order is not fixed, so the parameters in the query string can come in any
			// order.
			htProps.Add("command","start");
			// The name from the media context is URL-encoded by runRequest. A null entry gives an
			// empty inputfile value.
			htProps.Add("inputfile",sFile);
			
			// Post message
			string sRet=runRequest(this.sHost,this.iPort,htProps);
			// An empty reply (a server that sent no body) shows nothing.
			if (sRet.Length>0)
			{
				// Choose Message
				if (sRet.Equals("Started"))
				{
					// Ask if plays back now
					string sRet2=getStartInfo();
					// A second request fetches the output details only after the server has
					// confirmed "Started".
					if (sRet2.Length>0)
					{
						// Extract Data.
						string[] sData=sRet2.Split(char.Parse(";"));
						if (sData.Length==5)
						{
							// Set local variables.
							string sLiveStream=sData[0].ToLower();
							if (sLiveStream.Equals("y") || sLiveStream.Equals("true") || sLiveStream.Equals("yes") )
							{
								// Select Values to display
                                if (lExtender)
                                {
                                    int iRet2 = mcHost.HostControl.Dialog("VME Started."
                                        , sTitle, new object[] { "Play Stream", "Cancel" }
                                        , 0
                                        , true, null, null);

                                    // Perform action
                                    switch (iRet2)
                                    {
                                        case 100:
                                            mcHost.HostControl.PlayMedia(MediaType.Video, "http://" + this.sHost + ":" + sData[4] + "/", false);
                                            break;
                                        case 101:
                                            // DO NOTHING
                                            break;
                                    }
                                }
                                else
                                {
                                    // Select Values to display
                                    int iRet2 = mcHost.HostControl.Dialog("VME Started."
                                        , sTitle, new object[] { "Play Stream", "Play File", "Cancel" }
                                        , 0
                                        , true, null, null);

                                    // Perform action
                                    switch (iRet2)
                                    {
                                        case 100:
                                            mcHost.HostControl.PlayMedia(MediaType.Video, "http://" + this.sHost + ":" + sData[4] + "/", false);
                                            break;
                                        case 101:
                                            mcHost.HostControl.PlayMedia(MediaType.Video, sData[3], false);
                                            break;
                                        case 102:
                                            // DO NOTHING
                                            break;
                                    }
                                }
							}
							else
							{
                                if (lExtender)
                                {
                                    // Select Values to display
                                    mcHost.HostControl.Dialog("VME Started."
                                        , sTitle, new object[] { "Cancel" }
                                        , 0
                                        , true, null, null);
                                }
                                else
                                {
                                    // Select Values to display
                                    int iRet2 = mcHost.HostControl.Dialog("VME Started."
                                        , sTitle, new object[] { "Play File", "Cancel" }
                                        , 0
                                        , true, null, null);

                                    // Perform action
                                    switch (iRet2)
                                    {
                                        case 100:
                                            mcHost.HostControl.PlayMedia(MediaType.Video, sData[3], false);
                                            break;
                                        case 101:
                                            // DO NOTHING
                                            break;
                                    }
                                }
							}
						}
						else
						{
							mcHost.HostControl.Dialog("Addin Error: VME information in wrong format."
								,sTitle, 1, 0
								,true);  
						}
					}		
					else
					{
						mcHost.HostControl.Dialog("Addin Error: Could not obtain VME information."
							,sTitle, 1, 0
							,true);  
					}
				}
				else mcHost.HostControl.Dialog(sRet,sTitle, 1, 0
					,true);  
			}
		}
		
		/// <summary>
		/// doStop
		/// 
		/// Sends stop request to server.
		/// </summary>
		private void doStop()
		{
			// Build Request Message
			Hashtable htProps=new Hashtable();
			htProps.Add("command","stop");
			
			// Post message
			string sRet=runRequest(this.sHost,this.iPort,htProps);
			// The same rule applies here: an empty reply gives no message, and any text other than
			// "Stopped" is shown as the server's own message.
			if (sRet.Length>0)
			{
				// Choose Message
				if (sRet.Equals("Stopped"))
				{
					mcHost.HostControl.Dialog("VME stopped."
						,sTitle, 1, 0
						,true);  
				}
				else mcHost.HostControl.Dialog(sRet,sTitle, 1, 0
					,true);  
			}
		}
		
		/// <summary>
		/// doPause
		/// 
		/// Sends pause request to server.
		/// </summary>
		private void doPause()
		{
			// Build Request Message
			Hashtable htProps=new Hashtable();
			htProps.Add("command","pause");
			
			// Post message
			string sRet=runRequest(this.sHost,this.iPort,htProps);
			if (sRet.Length>0)
			{
				// Choose Message
				if (sRet.Equals("Started"))
				{
					mcHost.HostControl.Dialog("VME unpaused."
						,sTitle, 1, 0
						,true);  
				}
				else if (sRet.Equals("Paused"))
				{
					mcHost.HostControl.Dialog("VME paused."
						,sTitle, 1, 0
						,true);  
				}
				else mcHost.HostControl.Dialog(sRet,sTitle, 1, 0
					,true);  
			}
		}

		/// <summary>
		/// getStartInfo
		/// 
		/// Requests the encoding information from the server.
		/// </summary>
		/// <returns>
		/// String Containing:
		/// 
		/// 	Whether a live stream is available. "Y" or "N".<br>
		/// 	Name of Xml File Used to Encode. <br>
		///     Current Progress Of Encoding.<br>
		///     Name of Output File Used to Encode. <br>
		///     Encoding Port.<br>
		///     
		///     SEMICOLON( ; ) SEPERATES VALUES IN THE ORDER SHOWN ABOVE.
		/// </returns>
		private String getStartInfo()
		{
			// Build Request Message
			Hashtable htProps=new Hashtable();
			// The fields come back in this requested order, joined by ';'. The prompts index them
			// 0–4 on that basis.
			htProps.Add("data","livestream;inputfile;percent;outputfile;encodingport"); 
			
			// Post message
			return runRequest(this.sHost,this.iPort,htProps);
		}

		private String getPercent()
		{
			// Build Request Message
			Hashtable htProps=new Hashtable();
			htProps.Add("data","percent");
			
			// Post message
			return runRequest(this.sHost,this.iPort,htProps);
		} 

        private string getStatus()
        {
			
			// Build Request Message
			Hashtable htProps=new Hashtable();
            htProps.Add("data","status;registered");
			
			// Post message
			return runRequest(this.sHost,this.iPort,htProps);	
		}

		private void showDialog(string sMessage)
		{
			if (mcHost!=null)
			{
				mcHost.HostControl.Dialog(sMessage
					,sTitle, 1, 0
					,true);  
			}
		}
		
		/// <summary>
		/// runRequest
		/// 
		/// Post request to server and format string response to return to caller.
		/// </summary>
		/// <param name="sHostName">
		/// Name of VME Server
		/// </param>
		/// <param name="iHostPort">
		/// Port number of VME Server
		/// </param>
		/// <returns>
		/// String containing response
		/// </returns>
		private string runRequest(string sHostName, int iHostPort, Hashtable htProps)
		{
			// Initialize HTTP URL
			string sResponse="";
			// Every request goes to the /vme path, with its parameters in the query string.
			string sURL="http://"+sHostName+":"+iHostPort+"/vme";
			string sParam="";
			
			// Build request message.
			try 
			{
				IDictionaryEnumerator oEnum=htProps.GetEnumerator();
				while (oEnum.MoveNext())
				{
					if (sParam.Length==0)
					{
						// Values are URL-encoded, so '&', '=', '#' and spaces in a file name reach
						// the server whole; a null value gives an empty one.
						sParam+=oEnum.Key+"="+Uri.EscapeDataString(String.Concat(oEnum.Value));
					}
					else
					{
						sParam+="&"+oEnum.Key+"="+Uri.EscapeDataString(String.Concat(oEnum.Value));
					}
				}
			
				// Build URL String
				if (sParam.Length>0)
				{
					sURL+="?"+sParam;	
				}

				// Connect to web server.
				try
				{
					HttpWebRequest webReq;
					webReq = (HttpWebRequest) WebRequest.Create(sURL); 
					webReq.Method="GET";

					// Get response
					try
					{
						HttpWebResponse webRes;
						webRes = (HttpWebResponse) webReq.GetResponse();
						StreamReader webReader;
						webReader=new StreamReader(webRes.GetResponseStream());
						try
						{
							string sTmp;
							// The lines are joined with no separator, so a multi-line reply
							// becomes a single string.
							sTmp=webReader.ReadLine();
							while (sTmp!=null)
							{
								sResponse+=sTmp;
								sTmp=webReader.ReadLine();
							}
						}
						finally
						{
							webReader.Close();
						}
					}
					catch (Exception)
					{
						// Every error text starts with "Addin Error:" and has no ';'. Callers
						// cannot confuse it with a status reply and show it as a message instead.
						sResponse="Addin Error: Could not obtain response.\nPlease make sure the server is running.";
					}
				}
				catch (Exception)
				{
					sResponse="Addin Error: Could not send request.";
				}
			}
			catch (Exception)
			{
				sResponse="Addin Error: Could not build request.";
			}
			return sResponse;
		}
    }
    #endregion
}
