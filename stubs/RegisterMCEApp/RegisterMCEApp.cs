// Stand-in for Media Center's RegisterMCEApp.exe, which is part of the Media Center host program
// and not available here. It keeps the registered MCL files, one path a line, in
// %windir%\eHome\registered.txt:
//   RegisterMCEApp.exe /allusers <mcl>      adds the path when the file exists and is XML
//   RegisterMCEApp.exe /u /allusers <mcl>   removes it
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace RegisterMCEApp
{
	public static class Program
	{
		static int Main(string[] args)
		{
			bool lUnregister=args.Length==3 && args[0].ToLower().Equals("/u");
			int iArg=lUnregister ? 1 : 0;
			if (args.Length!=iArg+2 || !args[iArg].ToLower().Equals("/allusers"))
			{
				Console.Error.WriteLine("Usage: RegisterMCEApp.exe [/u] /allusers <mcl file>");
				return 1;
			}
			string sMcl=args[iArg+1];
			string sListFile=Path.Combine(Environment.GetEnvironmentVariable("windir"), "eHome", "registered.txt");
			List<string> saRegistered=new List<string>();
			if (File.Exists(sListFile))
			{
				saRegistered.AddRange(File.ReadAllLines(sListFile));
			}

			if (lUnregister)
			{
				saRegistered.Remove(sMcl);
				Console.WriteLine("Unregistered " + sMcl);
			}
			else
			{
				try
				{
					new XmlDocument().Load(sMcl);
				}
				catch (Exception oError)
				{
					Console.Error.WriteLine("Cannot register " + sMcl + ": " + oError.Message);
					return 2;
				}
				if (!saRegistered.Contains(sMcl))
				{
					saRegistered.Add(sMcl);
				}
				Console.WriteLine("Registered " + sMcl);
			}
			File.WriteAllLines(sListFile, saRegistered.ToArray());
			return 0;
		}
	}
}
