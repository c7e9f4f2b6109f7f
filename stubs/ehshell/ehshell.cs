// Stand-in for Windows Media Center (ehshell.exe), the host program that loads add-ins; it is not
// here. It reads the add-in type of an MCL file's entry point, creates the add-in (its assembly is
// found beside ehshell, in %windir%\eHome) and launches it on the console host of the stand-in
// Microsoft.MediaCenter.dll.
// Usage: ehshell.exe <mcl file> [media file] [extender]
using System;
using System.Collections;
using System.Xml;
using Microsoft.MediaCenter.AddIn;

namespace ehshell
{
	public static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length<1)
			{
				Console.Error.WriteLine("Usage: ehshell.exe <mcl file> [media file] [extender]");
				return 1;
			}
			XmlDocument oMcl=new XmlDocument();
			oMcl.Load(args[0]);
			XmlElement oEntryPoint=(XmlElement)oMcl.SelectSingleNode("//entrypoint[@addin]");
			if (oEntryPoint==null)
			{
				Console.Error.WriteLine(args[0] + " names no add-in.");
				return 1;
			}
			object oAddin=Activator.CreateInstance(Type.GetType(oEntryPoint.GetAttribute("addin"), true));
			AddInHost oHost=new AddInHost(args.Length>1 ? args[1] : "", !(args.Length>2 && args[2].ToLower().Equals("extender")));

			((IAddInModule)oAddin).Initialize(new Hashtable(), new Hashtable());
			((IAddInEntryPoint)oAddin).Launch(oHost);
			((IAddInModule)oAddin).Uninitialize();
			return 0;
		}
	}
}
