/*
 * Each test builds a Windows folder under its temporary root with layOutWindows, then drives
 * FrmInstall through run, which shows the form on a thread of its own. A WinForms timer on that
 * thread finds every message box that opens, records its text and clicks the button named by the
 * answer, so a test gets back the list of messages shown. The registration tool runs as separate
 * processes writing registered.txt, so registered polls that list until it reaches the count a
 * test expects. The tests then check config.xml, the profiles, the MCL files beside the test exe,
 * the copied add-in and the registrations, or that a refused install wrote none of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VMEInstallAddin;
using Xunit;

namespace VME.Tests
{
	/// <summary>
	/// Drives the installer's form in-process. The installer works beside its exe, which here is
	/// the test exe's folder, against a stand-in %windir% in the test's temporary folder.
	/// </summary>
	public class InstallerTests
	{
		/// <summary>
		/// The installer writes its MCL files here, and the tests read them back from here.
		/// </summary>
		private static readonly string sExePath=AppDomain.CurrentDomain.BaseDirectory;

		private static string layOutWindows(SharedDocuments oShared)
		{
			string sWinPath=Path.Combine(oShared.sRoot, "Windows");
			Directory.CreateDirectory(Path.Combine(sWinPath, "eHome"));
			// The installer finds the registration tool in eHome, so the one built beside the
			// tests is copied there.
			File.Copy(Path.Combine(sExePath, "RegisterMCEApp.exe"), Path.Combine(sWinPath, "eHome", "RegisterMCEApp.exe"));
			// Media Center is detected by \ehome\ehshell.exe; IOMAP does not map a folder's case
			File.WriteAllText(Path.Combine(sWinPath, "eHome", "ehshell.exe"), "");
			// The link gives the lowercase "ehome" name the detection uses; waiting makes the link
			// exist before the install runs.
			System.Diagnostics.Process.Start("ln", "-s eHome \"" + Path.Combine(sWinPath, "ehome") + "\"").WaitForExit();
			// Set for the whole process; the registration tool, started later, reads windir to
			// find registered.txt.
			Environment.SetEnvironmentVariable("windir", sWinPath);
			// MCL files live in the shared exe folder rather than the temporary root, so files
			// left from an earlier test are removed before the checks that they exist or are
			// absent.
			foreach (string sMcl in Directory.GetFiles(sExePath, "vme?.mcl"))
			{
				File.Delete(sMcl);
			}
			return sWinPath;
		}

		// Runs the form as Program.Main does, on a thread of its own as if in a process of its own
		// (an uninstall leaves its thread's message queue quitting), with onShown typing and
		// clicking; each message box that opens is answered with sAnswer. Returns their texts.
		private static List<string> run(string[] saArgs, Action<FrmInstall> onShown, string sAnswer)
		{
			// The form's thread stores any exception here and the test thread throws it again
			// after Join, so a failure inside the form still fails the test.
			List<string> saMessages=new List<string>();
			Exception oError=null;
			Thread oThread=new Thread(delegate()
			{
				try
				{
					runForm(saArgs, onShown, sAnswer, saMessages);
				}
				catch (Exception oException)
				{
					oError=oException;
				}
			});
			// STA, as Program.Main marks with STAThread.
			oThread.SetApartmentState(ApartmentState.STA);
			oThread.Start();
			oThread.Join();
			if (oError!=null)
			{
				throw oError;
			}
			return saMessages;
		}

		private static void runForm(string[] saArgs, Action<FrmInstall> onShown, string sAnswer, List<string> saMessages)
		{
			// The timer runs on the form's thread, so its ticks come through that thread's
			// messages while a box is open.
			System.Windows.Forms.Timer oTimer=new System.Windows.Forms.Timer();
			oTimer.Interval=100;
			oTimer.Tick+=delegate
			{
				foreach (Form oBox in Application.OpenForms)
				{
					if (!(oBox is FrmInstall))
					{
						// The text comes from a non-public field named msgbox_text through
						// reflection; a form without that field would make this line throw.
						saMessages.Add((string)oBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oBox));
						foreach (Control oButton in oBox.Controls)
						{
							// "&" is removed because it marks a keyboard shortcut in a button's
							// text.
							if (oButton.Text.Replace("&", "").Equals(sAnswer))
							{
								((Button)oButton).PerformClick();
							}
						}
						// Only one box is handled per tick; a box that opens later is answered on
						// a later tick.
						break;
					}
				}
			};
			FrmInstall oForm=new FrmInstall(saArgs);
			// The timer starts only once the form is shown, just before onShown clicks a button
			// that may open a box. The uninstall run passes a null onShown and expects the form to
			// end before Shown is raised.
			oForm.Shown+=delegate
			{
				oTimer.Start();
				onShown(oForm);
			};
			try
			{
				// Caught as in Program.Main, for an uninstall that ends during Load.
				Application.Run(oForm);
			}
			catch (ObjectDisposedException)
			{
			}
			finally
			{
				oTimer.Dispose();
			}
		}

		/// <summary>
		/// No arguments mean install; any box is answered "OK", and the returned list is empty when
		/// the install showed nothing.
		/// </summary>
		private static List<string> install(string sServer, string sPort)
		{
			return run(new string[0], delegate(FrmInstall oForm)
			{
				oForm.Controls["txServer"].Text=sServer;
				oForm.Controls["txPort"].Text=sPort;
				((Button)oForm.Controls["btOK"]).PerformClick();
			}, "OK");
		}

		// The registration tool's list, once it holds iCount entries (it runs as its own process).
		private static string[] registered(string sWinPath, int iCount)
		{
			string sListFile=Path.Combine(sWinPath, "eHome", "registered.txt");
			string[] saLines=new string[0];
			// At most 50 reads 100 ms apart, about five seconds; the last read is returned even
			// short of iCount, so the assertion shows the real count.
			for (int i=0; i<50 && saLines.Length!=iCount; i++)
			{
				Thread.Sleep(100);
				saLines=File.Exists(sListFile) ? File.ReadAllLines(sListFile) : new string[0];
			}
			return saLines;
		}

		[Fact]
		public void InstallWritesConfigProfilesAndMclFilesAndRegistersThem()
		{
			using (SharedDocuments oShared=new SharedDocuments())
			{
				string sWinPath=layOutWindows(oShared);
				Assert.Empty(install("localhost", "5051"));

				Assert.Equal("<?xml version=\"1.0\"?><vme><primaryserver value=\"localhost\" /><primaryserverport value=\"5051\" /></vme>", File.ReadAllText(Path.Combine(oShared.sVmePath, "config.xml")));
				// Twelve profile files are expected.
				Assert.Equal(12, Directory.GetFiles(oShared.sVmePath, "VME*.prx").Length);
				Assert.True(Directory.Exists(Path.Combine(oShared.sVmePath, "VME Video", "Library")));
				Assert.Contains("addin=\"VMEAddin.VMEAddin, VMEAddin\"", File.ReadAllText(Path.Combine(sExePath, "vme1.mcl")));
				Assert.Contains("url=\"http://localhost:5051/mce/default.html\"", File.ReadAllText(Path.Combine(sExePath, "vme2.mcl")));
				Assert.Contains("url=\"http://localhost:5051/mce/default.html\"", File.ReadAllText(Path.Combine(sExePath, "vme3.mcl")));
				Assert.True(File.Exists(Path.Combine(sWinPath, "eHome", "VMEAddin.dll")));
				string[] saRegistered=registered(sWinPath, 3);
				Assert.Equal(3, saRegistered.Length);
				// The list keeps the order in which entries were added, and the test expects vme3,
				// vme1, then vme2.
				Assert.EndsWith("vme3.mcl", saRegistered[0]);
				Assert.EndsWith("vme1.mcl", saRegistered[1]);
				Assert.EndsWith("vme2.mcl", saRegistered[2]);
			}
		}

		[Fact]
		public void UninstallRemovesTheAddinAndItsRegistrations()
		{
			using (SharedDocuments oShared=new SharedDocuments())
			{
				string sWinPath=layOutWindows(oShared);
				install("localhost", "5051");
				Assert.Equal(3, registered(sWinPath, 3).Length);

				// "u" uninstalls with no clicks; any box would still be answered "OK", and none is
				// expected.
				Assert.Empty(run(new string[] { "u" }, null, "OK"));
				Assert.False(File.Exists(Path.Combine(sWinPath, "eHome", "VMEAddin.dll")));
				// Waits until the tool's list is empty again.
				Assert.Empty(registered(sWinPath, 0));
			}
		}

		[Fact]
		public void APortThatIsNotANumberIsRefusedAndNothingIsWritten()
		{
			using (SharedDocuments oShared=new SharedDocuments())
			{
				string sWinPath=layOutWindows(oShared);
				// A port that is not a number gives one message, and none of the three outputs
				// exist afterwards.
				Assert.Equal(new List<string> { "Please enter a valid primary server port." }, install("localhost", "abc"));
				Assert.False(File.Exists(Path.Combine(oShared.sVmePath, "config.xml")));
				Assert.False(File.Exists(Path.Combine(sExePath, "vme1.mcl")));
				Assert.False(File.Exists(Path.Combine(sWinPath, "eHome", "VMEAddin.dll")));
			}
		}

		[Fact]
		public void ASharedDocumentsKeyWithoutItsValueIsReported()
		{
			using (SharedDocuments oShared=new SharedDocuments())
			{
				layOutWindows(oShared);
				using (Microsoft.Win32.RegistryKey oKey=Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\explorer\Shell Folders", true))
				{
					// Only the value is deleted, so the key stays open to the installer while the
					// path is missing; the next SharedDocuments sets the value again.
					oKey.DeleteValue("Common Documents");
				}
				Assert.Equal(new List<string> { "Could not find shared documents path." }, install("localhost", "5051"));
			}
		}

		[Fact]
		public void CancelAnsweredYesEndsTheForm()
		{
			using (SharedDocuments oShared=new SharedDocuments())
			{
				layOutWindows(oShared);
				// Cancel opens one question box, answered "Yes", and no configuration may be
				// written.
				List<string> saMessages=run(new string[0], delegate(FrmInstall oForm)
				{
					((Button)oForm.Controls["btCancel"]).PerformClick();
				}, "Yes");
				Assert.Single(saMessages);
				Assert.EndsWith("Do you want to still cancel?", saMessages[0]);
				Assert.False(File.Exists(Path.Combine(oShared.sVmePath, "config.xml")));
			}
		}
	}
}
