// Stand-in for Windows Media Center's add-in API (Microsoft.MediaCenter.dll), which is part of
// the Media Center host program and not available here. It holds only the members the add-in
// calls, and works on the console: dialogs print their caption, text and buttons, the chosen
// button is read from standard input, and PlayMedia prints what it would play.
using System;
using System.Collections;
using Microsoft.MediaCenter.Extensibility;

namespace Microsoft.MediaCenter.Extensibility
{
	public enum MediaType
	{
		Video
	}

	public class Capabilities
	{
		public const string Console = "Console";
	}
}

namespace Microsoft.MediaCenter.AddIn
{
	public interface IAddInModule
	{
		void Initialize(IDictionary dictAppInfo, IDictionary dictEntryPoint);
		void Uninitialize();
	}

	public interface IAddInEntryPoint
	{
		void Launch(AddInHost host);
	}

	public class AddInHost
	{
		public readonly HostControl HostControl;
		public readonly HostInfo HostInfo;

		// sMediaName is the current media ("NAME"); lConsole is false on an extender.
		public AddInHost(string sMediaName, bool lConsole)
		{
			this.HostControl=new HostControl(sMediaName);
			this.HostInfo=new HostInfo(lConsole);
		}
	}

	public class HostInfo
	{
		public readonly IDictionary Capabilities=new Hashtable();

		public HostInfo(bool lConsole)
		{
			this.Capabilities[Microsoft.MediaCenter.Extensibility.Capabilities.Console]=lConsole;
		}
	}

	public class HostControl
	{
		public readonly IDictionary MediaContext=new Hashtable();

		public HostControl(string sMediaName)
		{
			this.MediaContext["NAME"]=sMediaName;
		}

		// A message with a standard button set; the add-in does not read the answer.
		public void Dialog(string sText, string sCaption, int iButtonCodes, int iTimeout, bool lModal)
		{
			Console.WriteLine("[" + sCaption + "] " + sText);
		}

		// A message with the given buttons; returns 100 plus the index of the chosen one, or -1
		// when standard input ends.
		public int Dialog(string sText, string sCaption, object[] oaButtons, int iTimeout, bool lModal, string sImage, object oCallback)
		{
			Console.WriteLine("[" + sCaption + "] " + sText);
			for (int i=0; i<oaButtons.Length; i++)
			{
				Console.WriteLine("  " + i + ": " + oaButtons[i]);
			}
			while (true)
			{
				Console.Write("Choose a button: ");
				string sLine=Console.ReadLine();
				if (sLine==null)
				{
					return -1;
				}
				int iChoice;
				if (Int32.TryParse(sLine.Trim(), out iChoice) && iChoice>=0 && iChoice<oaButtons.Length)
				{
					return 100+iChoice;
				}
			}
		}

		public void PlayMedia(MediaType mediaType, object oMedia, bool lAddToQueue)
		{
			Console.WriteLine("PlayMedia " + mediaType + ": " + oMedia);
		}
	}
}
