/*
 * Each test may start a Server on a port picked by freePort, writes a config.xml that points the
 * add-in at localhost and that port, then launches VMEAddin with the button choices typed ahead on
 * Console.In. Results are checked two ways: in the dialog text and PlayMedia lines the add-in
 * printed, and in the server's state read back through request. xUnit creates a new instance for
 * each test, so each test gets its own ports and temporary folder, and Dispose stops the server
 * and restores Console.Out.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.MediaCenter.AddIn;
using VMEServer;
using Xunit;

namespace VME.Tests
{
	/// <summary>
	/// Launches the add-in as Media Center does, against the VME server stand-in on a free port,
	/// with the buttons typed on Console.In and the dialogs read back from Console.Out.
	/// </summary>
	public class AddinTests : IDisposable
	{
		/// <summary>
		/// The tests compare this name with the inputfile that the server stores.
		/// </summary>
		private const string sMEDIA=@"C:\Videos\show.dvr-ms";
		private readonly SharedDocuments oShared=new SharedDocuments();
		private readonly int iPort=freePort();
		private readonly int iEncodingPort=freePort();
		private Server oServer;

		/// <summary>
		/// Port 0 makes the system choose an unused port; the listener stops at once, so the port
		/// is free at that moment but not held.
		/// </summary>
		private static int freePort()
		{
			TcpListener oListener=new TcpListener(IPAddress.Loopback, 0);
			oListener.Start();
			int iFree=((IPEndPoint)oListener.LocalEndpoint).Port;
			oListener.Stop();
			return iFree;
		}

		private void startServer(string sLiveStream)
		{
			oServer=new Server(iPort, sLiveStream, iEncodingPort);
			oServer.Start();
		}

		/// <summary>
		/// Talks to the server directly, bypassing the add-in, either to put it in a state before a
		/// launch or to read a state after one; a data query returns the asked fields joined by
		/// ";".
		/// </summary>
		private string request(string sQuery)
		{
			return new WebClient().DownloadString("http://localhost:" + iPort + "/vme?" + sQuery);
		}

		// Returns what the add-in showed.
		private string launch(bool lConsole, string sButtons, string sMedia=sMEDIA)
		{
			// Rewritten on every launch, so each launch reads this test's port.
			oShared.writeConfig("<?xml version=\"1.0\"?><vme><primaryserver value=\"localhost\" /><primaryserverport value=\"" + iPort + "\" /></vme>");
			// Cleared so the returned text holds only this launch; StartedPlaysTheFileAndStops
			// launches twice.
			oShared.oOutput.GetStringBuilder().Clear();
			// Each line answers one button dialog in turn with a button index; when the lines run
			// out, Dialog returns -1.
			Console.SetIn(new StringReader(sButtons));
			((IAddInEntryPoint)new VMEAddin.VMEAddin()).Launch(new AddInHost(sMedia, lConsole));
			return oShared.oOutput.ToString();
		}

		public void Dispose()
		{
			if (oServer!=null)
			{
				oServer.Stop();
			}
			oShared.Dispose();
		}

		[Fact]
		public void StoppedStartsTheCurrentMediaAndPlaysTheStream()
		{
			startServer("Y");
			// Two answers, both index 0, for two dialogs in turn; the test expects the server
			// started on the media and a stream played from the encoding port.
			string sShown=launch(true, "0\n0\n");
			Assert.Contains("[VME UNREGISTERED] VME is stopped.", sShown);
			Assert.Equal("Started;" + sMEDIA, request("data=status;inputfile"));
			Assert.Contains("PlayMedia Video: http://localhost:" + iEncodingPort + "/", sShown);
		}

		[Fact]
		public void StartSendsAMediaNameWithAmpersandAndHashWhole()
		{
			startServer("Y");
			// "&" would split a query string and "#" would begin a URL fragment, so the server
			// must still store the whole name.
			launch(true, "0\n2\n", @"C:\Videos\Tom & Jerry #1.dvr-ms");
			Assert.Equal(@"Started;C:\Videos\Tom & Jerry #1.dvr-ms", request("data=status;inputfile"));
		}

		[Fact]
		public void PausedUnpauses()
		{
			startServer("Y");
			// Start then pause leaves the server Paused before the add-in sees it.
			request("command=start&inputfile=" + sMEDIA);
			request("command=pause");
			Assert.Contains("VME unpaused.", launch(true, "0\n"));
			Assert.Equal("Started", request("data=status"));
		}

		[Fact]
		public void StartedPlaysTheFileAndStops()
		{
			startServer("Y");
			request("command=start&inputfile=" + sMEDIA);
			// The server names its output file after the input with the extension ".vme.wmv", and
			// the add-in is expected to play that name.
			Assert.Contains("PlayMedia Video: " + request("data=outputfile"), launch(true, "0\n1\n"));
			Assert.Contains("VME stopped.", launch(true, "1\n1\n"));
			Assert.Equal("Stopped", request("data=status"));
		}

		[Fact]
		public void AnExtenderWithALiveStreamIsOfferedOnlyTheStreamStopAndCancel()
		{
			startServer("Y");
			request("command=start&inputfile=" + sMEDIA);
			string sShown=launch(false, "2\n");
			// lConsole false means an extender; carriage returns are removed so the check holds
			// with either newline, and "2" picks Cancel.
			Assert.EndsWith("  0: Play Stream\n  1: Stop\n  2: Cancel\nChoose a button: ", sShown.Replace("\r", ""));
		}

		[Fact]
		public void NoServerListeningIsReported()
		{
			// No server was started, so nothing listens on iPort and the empty input answers no
			// dialog.
			Assert.Contains("Addin Error: Could not communicate with VME server at localhost (" + iPort + ").", launch(true, ""));
		}
	}
}
