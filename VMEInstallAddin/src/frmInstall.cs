/*
 * A Windows Forms installer that registers or unregisters a Media Center add-in and a web entry
 * point pointing at a server name and port. The constructor picks the mode from the arguments, and
 * the Load handler fills the shared path and OS fields that every later step reads. Uninstall mode
 * runs at once from Load, while install mode waits for the OK button. Both modes regenerate three
 * MCL files next to the executable and a config.xml under the shared documents folder before
 * running RegisterMCEApp.exe, with /u when uninstalling. Any step that fails shows a message and
 * stops the steps after it.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;


namespace VMEInstallAddin
{
	/// <summary>
	/// Summary description for frmInstall.
	/// </summary>
	public class FrmInstall : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TextBox txServer;
		private System.Windows.Forms.TextBox txPort;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOK;
		/// <summary>
		/// Profiles copied from the executable's folder into the shared VME folder. Each must exist
		/// there, or File.Copy throws and copyFiles returns false.
		/// </summary>
		private string[] saFilesToCopy = new string[12]{"VMEHighBandwidthFullSize.prx","VMEHighBandwidthNTSC.prx","VMEHighBandwidthPAL.prx","VMELowBandwidthFullSize.prx","VMELowBandwidthNTSC.prx",
														   "VMELowBandwidthPAL.prx","VMEMediumBandwidthFullSize.prx","VMEMediumBandwidthNTSC.prx","VMEMediumBandwidthPAL.prx","VMESuperLowBandwidthFullSize.prx",
														   "VMESuperLowBandwidthNTSC.prx","VMESuperLowBandwidthPAL.prx"};
		/// <summary>
		/// Registry key under HKLM and the value name read from it to find the common documents
		/// folder.
		/// </summary>
		private static string sSHAREDDOCREG = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\explorer\\Shell Folders";
		private static string sSHAREDDOCKEY = "Common Documents";
		public const string sVIDEODIR = "VME Video";
		public const string sLIBRARYDIR = "Library";
		/// <summary>
		/// The trailing backslash lets copyFiles append file names and sVIDEODIR with no separator.
		/// </summary>
		private const string sSHAREDLOCATION = "\\VME\\";
		private const string sCONFIGFILE = "config.xml";
		/// <summary>
		/// Ends with a backslash once Load has run, so file names are appended to it directly.
		/// </summary>
		private string sPath = ""; //store app path
		private string sWinPath = ""; // store windows path
		/// <summary>
		/// Set only when the first argument is "u" in any case, so "U" also selects uninstall.
		/// Other arguments are ignored.
		/// </summary>
		private bool lUnistall = false;
		private bool lIsVista = false;
		private bool lIsMCE = false;
		public FrmInstall(string[] args)
		{
			if(args.Length>0)
			{
				if(args[0].ToLower().Equals("u"))
				{
					// we are to unistall
					lUnistall = true;
				}
			}

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmInstall));
			this.txServer = new System.Windows.Forms.TextBox();
			this.txPort = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.btCancel = new System.Windows.Forms.Button();
			this.btOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txServer
			// 
			this.txServer.Location = new System.Drawing.Point(125, 21);
			this.txServer.Name = "txServer";
			this.txServer.Size = new System.Drawing.Size(157, 20);
			this.txServer.TabIndex = 0;
			// 
			// txPort
			// 
			this.txPort.Location = new System.Drawing.Point(125, 57);
			this.txPort.Name = "txPort";
			this.txPort.Size = new System.Drawing.Size(157, 20);
			this.txPort.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(109, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Primary Server Name:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(19, 60);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Primary Server Port:";
			// 
			// btCancel
			// 
			this.btCancel.Location = new System.Drawing.Point(207, 109);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 23);
			this.btCancel.TabIndex = 4;
			this.btCancel.Text = "Cancel";
			this.btCancel.UseVisualStyleBackColor = true;
			this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// btOK
			// 
			this.btOK.Location = new System.Drawing.Point(125, 109);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(75, 23);
			this.btOK.TabIndex = 5;
			this.btOK.Text = "OK";
			this.btOK.UseVisualStyleBackColor = true;
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// FrmInstall
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(304, 150);
			this.ControlBox = false;
			this.Controls.Add(this.btOK);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txPort);
			this.Controls.Add(this.txServer);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmInstall";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "VME Install";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.FrmInstall_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Must run before any install or uninstall step, because those read sPath, sWinPath,
		/// lIsVista and lIsMCE.
		/// </summary>
		private void FrmInstall_Load(object sender, System.EventArgs e)
		{
			// initialize controls
			txPort.Text = "5050";
			txServer.Text = System.Environment.MachineName;

			// get app path
			sPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
			if(!sPath.EndsWith("\\"))
				sPath = sPath + "\\";

			// get windows path
			sWinPath = System.Environment.GetEnvironmentVariable("windir");
			if(!sWinPath.EndsWith("\\"))
				sWinPath = sWinPath + "\\";

			// get OS version
			System.OperatingSystem osInfo = System.Environment.OSVersion;
			// A major version of 6 or more sets lIsVista, so 6.0 gives true and 5.1 gives false.
			// This flag adds the DLL copy and the vme1.mcl registration.
			if(osInfo.Version.Major>5)
				lIsVista = true;
			else
				lIsVista = false;

			// check for MCE
			try
			{
				// A missing ehshell.exe, or any exception while checking, leaves lIsMCE false, and
				// registration and unregistration are then skipped entirely.
				if(System.IO.File.Exists(System.Environment.GetEnvironmentVariable("windir")+"\\ehome\\ehshell.exe"))
				{
					lIsMCE = true;
				}
			}
			catch(Exception){lIsMCE = false;}

			// Uninstall needs no user input. The MCL and config files it regenerates use the
			// defaults set above: the machine name and port 5050.
			if(lUnistall)
			{
				btCancel.Enabled = false;
				btOK.Enabled = false;
				txPort.Enabled = false;
				txServer.Enabled = false;

				this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
				doUnistall();
				System.Windows.Forms.Application.Exit();
			}
		}

		/// <summary>
		/// Returns true only if sThePath already exists, all twelve profiles copy with overwrite,
		/// and the "VME Video" folder then exists. Any exception gives false.
		/// </summary>
		private bool copyFiles(String sThePath)
		{
			bool lResult = false;

			if(System.IO.Directory.Exists(sThePath))
			{
				try
				{
					// create shared dir
					System.IO.Directory.CreateDirectory(sThePath);

					// try to copy files
					if(System.IO.Directory.Exists(sThePath))
					{
						for(int i=0;i<saFilesToCopy.Length;i++)
						{
							System.IO.File.Copy(sPath+saFilesToCopy[i],sThePath+saFilesToCopy[i],true);
						}
						
						String sVideoPath = "";
						// create Video shared dir
						if(sThePath.EndsWith("\\"))
							sVideoPath = sThePath+sVIDEODIR;
						else
							sVideoPath = sThePath+"\\"+sVIDEODIR;
						System.IO.Directory.CreateDirectory(sVideoPath);

						// now if created, create the library dir
						if(System.IO.Directory.Exists(sThePath+sVIDEODIR))
						{
							// now create the Library 
							if(sVideoPath.EndsWith("\\"))
								sVideoPath = sVideoPath+sLIBRARYDIR;
							else
								sVideoPath = sVideoPath+"\\"+sLIBRARYDIR;
							System.IO.Directory.CreateDirectory(sVideoPath);

							if(System.IO.Directory.Exists(sThePath+sVIDEODIR))
							{
								lResult = true;
							}
						}
					}
					
				}
				catch(Exception){lResult = false;}
			
			}

			return lResult;			
		}

		private void btCancel_Click(object sender, System.EventArgs e)
		{
			if(System.Windows.Forms.MessageBox.Show(this,"Cancelling will mean that files and components will not be installed.\n\nDo you want to still cancel?","VME",System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
			{
				System.Windows.Forms.Application.Exit(); // cancel
			}
		}

		/// <summary>
		/// The MCL files are rebuilt because the unregister commands take the same paths. The
		/// &amp;&amp; chain short-circuits, so the first failure skips the remaining writers and
		/// unregistration.
		/// </summary>
		private void doUnistall()
		{
			// create mcl files
			if(createFirstMCL() && createSecondMCL() && createThirdMCL() && createConfigFile())
			{
				//unregister files in MCE
				runUnregister();
			}
		}
		private void doInstall()
		{
			// Checks run in order: server name, port text, numeric port, then the add-in DLL. Only
			// the first failure is reported, and btOK_Click exits afterward anyway.
			if(txServer.Text.Trim().Length>0)
			{
				if(txPort.Text.Trim().Length>0)
				{
					// try to convert port
					if(isNumber(txPort.Text.Trim()))
					{
						
						// check if addin dll there
						if(System.IO.File.Exists(sPath+"VMEAddin.dll"))
						{
							// create mcl files
							if(createFirstMCL() && createSecondMCL() && createThirdMCL() && createConfigFile())
							{
								//register files in MCE
								runRegister();
							}
						}
						else
						{
							showMessage("Could not find Addin dll.");
						}
						
					}
					else
					{
						// show error
						showMessage("Please enter a valid primary server port.");
					}
				}
				else
				{
					// show error
					showMessage("Please enter a primary server port.");
				}
			}
			else
			{
				// show error
				showMessage("Please enter a primary server name.");
			}
		}
		/// <summary>
		/// Exit runs whether or not doInstall succeeded, so a validation message is the last thing
		/// the user sees before the form closes.
		/// </summary>
		private void btOK_Click(object sender, System.EventArgs e)
		{
			doInstall();
			System.Windows.Forms.Application.Exit(); // all done

		}
		/// <summary>
		/// Registers vme3.mcl, then vme1.mcl only when lIsVista, then vme2.mcl. Each process gets
		/// at most one second, and its exit code is not read. The first exception stops the
		/// remaining registrations and shows a single message.
		/// </summary>
		private void runRegister()
		{
			// run mce registry
			if(lIsMCE)
			{
				try
				{
					if(lIsVista)
					{
						// need to copy vme dll to ehome
						System.IO.File.Copy(sPath+"VMEAddin.dll",sWinPath+"eHome\\VMEAddin.dll",true);
					}

					// register product
					System.Diagnostics.Process process = new System.Diagnostics.Process();
					process.EnableRaisingEvents=false;
					process.StartInfo.FileName = sWinPath+"eHome\\RegisterMCEApp.exe";
					process.StartInfo.Arguments = "/allusers \""+ sPath+ "vme3.mcl"+ "\"";
					process.Start();
					process.WaitForExit(1000);
					if(lIsVista)
					{
						process = new System.Diagnostics.Process();
						process.EnableRaisingEvents=false;
						process.StartInfo.FileName = sWinPath+"eHome\\RegisterMCEApp.exe";
						process.StartInfo.Arguments = "/allusers \""+ sPath+ "vme1.mcl"+ "\"";
						process.Start();
						process.WaitForExit(1000);
			
					}
					process = new System.Diagnostics.Process();
					process.EnableRaisingEvents=false;
					process.StartInfo.FileName = sWinPath+"eHome\\RegisterMCEApp.exe";
					process.StartInfo.Arguments = "/allusers \""+ sPath+ "vme2.mcl"+ "\"";
					process.Start();
					process.WaitForExit(1000);
			
				
				}
				catch(Exception){showMessage("Could not register components.");}
			}
			
		}
		/// <summary>
		/// A failed DLL delete is reported but does not stop unregistration. The /u calls follow
		/// the same order and timeouts as runRegister.
		/// </summary>
		private void runUnregister()
		{
			// run mce registry
			if(lIsMCE)
			{
				if(lIsVista)
				{
					// need to delete vme dll in ehome
					if(System.IO.File.Exists(sWinPath+"eHome\\VMEAddin.dll"))
					{
						try
						{
							System.IO.File.Delete(sWinPath+"eHome\\VMEAddin.dll");
						}
						catch(Exception){showMessage("Could not delete components.");}
					}
				}

				// unregister product
				try
				{
					System.Diagnostics.Process process = new System.Diagnostics.Process();
					process.EnableRaisingEvents=false;
					process.StartInfo.FileName = sWinPath+"eHome\\RegisterMCEApp.exe";
					process.StartInfo.Arguments = "/u /allusers \""+ sPath+ "vme3.mcl"+ "\"";
					process.Start();
					process.WaitForExit(1000);
					if(lIsVista)
					{
						process = new System.Diagnostics.Process();
						process.EnableRaisingEvents=false;
						process.StartInfo.FileName = sWinPath+"eHome\\RegisterMCEApp.exe";
						process.StartInfo.Arguments = "/u /allusers \""+ sPath+ "vme1.mcl"+ "\"";
						process.Start();
						process.WaitForExit(1000);
			
					}
					process = new System.Diagnostics.Process();
					process.EnableRaisingEvents=false;
					process.StartInfo.FileName = sWinPath+"eHome\\RegisterMCEApp.exe";
					process.StartInfo.Arguments = "/u /allusers \""+ sPath+ "vme2.mcl"+ "\"";
					process.Start();
					process.WaitForExit(1000);
			
				
				}
				catch(Exception){showMessage("Could not unregister components.");}
			}
			
		}

		/// <summary>
		/// Restores the window first, because uninstall mode minimizes it and the message box would
		/// otherwise appear behind nothing visible.
		/// </summary>
		private void showMessage(String sText)
		{
			this.WindowState = System.Windows.Forms.FormWindowState.Normal;
			this.Focus();
			System.Windows.Forms.MessageBox.Show(this,sText,"VME Installer");
				
		}

		/// <summary>
		/// Returns "" on any failure. For example, a missing key makes OpenSubKey return null, and
		/// the resulting exception is caught.
		/// </summary>
		private string findSharedDocumentsPath()
		{
			String sResult = "";
			try
			{
				RegistryKey rootkey = Registry.LocalMachine;
				rootkey = rootkey.OpenSubKey(sSHAREDDOCREG);
				sResult = (String) rootkey.GetValue(sSHAREDDOCKEY, "");
				rootkey.Close();
			
			}
			catch(Exception)
			{
				//something wrong
				sResult = "";
			}
		
			return sResult;
		}
		/// <summary>
		/// Builds the path from the shared documents folder plus "\VME\". For example, "D:\Docs"
		/// becomes "D:\Docs\VME\config.xml". A failed profile copy only warns. The result is true
		/// only when config.xml is written with the trimmed server and port.
		/// </summary>
		private bool createConfigFile()
		{
			bool lResult = false;
			String sConfigFilePath = findSharedDocumentsPath();

			if(sConfigFilePath.Length>0)
			{
				// add the shared dir
				sConfigFilePath = sConfigFilePath + sSHAREDLOCATION;
				// create the directory
				if(!System.IO.Directory.Exists(sConfigFilePath))
				{
					System.IO.Directory.CreateDirectory(sConfigFilePath);
				}
				// copy files
				if(!this.copyFiles(sConfigFilePath))
					showMessage("Could not copy files.");

				// now add config file name
				sConfigFilePath = sConfigFilePath + sCONFIGFILE;

				// now create config file
				try
				{
					using (System.IO.StreamWriter sw = System.IO.File.CreateText(sConfigFilePath))
					{
						sw.Write("<?xml version=\"1.0\"?><vme>" + 
							"<primaryserver value=\""+ 
							txServer.Text.Trim() + 
							"\" />" +
							"<primaryserverport value=\""+
							txPort.Text.Trim() +
							"\" />" +
							"</vme>");
						lResult = true;
					}
				}
				catch(Exception)
				{
					showMessage("Could not write config file.");
				}
			}
			else
			{
				showMessage("Could not find shared documents path.");
			}

			return lResult;
		}

		/// <summary>
		/// Accepts what Convert.ToUInt16 parses, 0 through 65535. "5050" gives true, while "70000"
		/// (overflow) and "abc" (format) both give false.
		/// </summary>
		private bool isNumber(String sNumber)
		{
			bool lResult = false;
			try
			{
				Convert.ToUInt16(sNumber);
				lResult = true;
			}
			catch(Exception)
			{
				lResult = false;
			}

			return lResult;
		}

		/// <summary>
		/// Overwrites vme1.mcl in the executable's folder, pointing its add-in entry point and
		/// images at that folder. It is written in every mode but registered only when lIsVista.
		/// </summary>
		private bool createFirstMCL()
		{
			bool lResult = false;

			try
			{
				using (System.IO.StreamWriter sw = System.IO.File.CreateText(sPath+ "vme1.mcl"))
				{
					sw.Write("<application title=\"VME Addin\" id=\"{eb37a381-6882-4024-8a18-bfd5c10fbcf2}\" " + 
						" startimage=\"" + sPath+ "vme1.png\"" + 
						"  thumbnailImage=\"" + sPath+ "vme1.png\">" + 
						"<entrypoint id=\"{f839e846-ddaa-4107-b8a9-7b7be073f02b}\" " + 
						"addin=\"VMEAddin.VMEAddin, VMEAddin\" " + 
						"title=\"VME Addin\" description=\"VME Manager Addin\" " + 
						"imageURL=\"" + sPath+ "vme1.png\">" + 
						"<category category=\"More With This\\Video\" />" +
						"</entrypoint>" +
						"</application>");
					lResult = true;
				}
			}
			catch(Exception)
			{
				showMessage("Could not write first MCL.");
			}

			return lResult;
		}
		private bool createSecondMCL()
		{
			bool lResult = false;

			try
			{
				using (System.IO.StreamWriter sw = System.IO.File.CreateText(sPath+ "vme2.mcl"))
				{
					sw.Write("<application title=\"VME\" id=\"{790d0649-8829-4fa2-94c0-d7fe69f66f74}\" " + 
						"startimage=\""+sPath+"vme2.png\" thumbnailImage=\""+sPath+"vme2.png\"> " + 
						"<entrypoint id=\"{aaa413f6-b7e8-447e-8520-ed32c5895274}\" " + 
						"url=\"http://"+ txServer.Text.Trim() + 
						":" + txPort.Text.Trim() +
						"/mce/default.html\" "+
						"title=\"VME\" " + 
						"description=\"VME Media Center Interface\" " +
						"imageURL=\"" + sPath+ "vme2.png\">" + 
						"<category category=\"More Programs\"/>" +
						"</entrypoint>" +
						"</application>");
						lResult = true;
				}
			}
			catch(Exception)
			{
				showMessage("Could not write second MCL.");
			}

			return lResult;
		}
		/// <summary>
		/// Uses the same URL as vme2.mcl but a different id, title, image and category.
		/// </summary>
		private bool createThirdMCL()
		{
			bool lResult = false;

			try
			{
				using (System.IO.StreamWriter sw = System.IO.File.CreateText(sPath+"vme3.mcl"))
				{
					sw.Write("<application title=\"VME MCE\" id=\"{d39cc526-25e3-4acc-86da-d719355d658b}\" "+ 
						"startimage=\"" + sPath+ "vme3.png\" thumbnailImage=\"" + sPath+ "vme3.png\"> " + 
						"<entrypoint id=\"{8db67c69-d4a6-4c51-a347-68825d249b05}\" " + 
						"url=\"http://"+ txServer.Text.Trim()  + 
						":" + txPort.Text.Trim() +
						"/mce/default.html\" "+
						"title=\"VME MCE\" " + 
						"description=\"VME Media Center Interface\" " +
						"imageURL=\"" + sPath+ "vme3.png\">" +
						"<category category=\"More With This\\Video\"/>" +
						"</entrypoint>" +
						"</application>");
					lResult = true;
				}
			}
			catch(Exception)
			{
				showMessage("Could not write third MCL.");
			}

			return lResult;
		}
	}
}
