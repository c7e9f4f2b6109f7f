using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The tests share Console, the registry and forms.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VME.Tests
{
	/// <summary>
	/// A temporary shared documents folder, named as "Common Documents" in the registry, and
	/// Console.Out read back through oOutput.
	/// </summary>
	public class SharedDocuments : IDisposable
	{
		public readonly string sRoot=Path.Combine(Path.GetTempPath(), "vme-test-" + Guid.NewGuid().ToString("N"));
		public readonly string sVmePath;
		public readonly StringWriter oOutput=new StringWriter();
		private readonly TextWriter oOldOut=Console.Out;

		public SharedDocuments()
		{
			sVmePath=Path.Combine(sRoot, "Shared", "VME");
			Directory.CreateDirectory(sVmePath);
			using (RegistryKey oKey=Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\explorer\Shell Folders"))
			{
				oKey.SetValue("Common Documents", Path.Combine(sRoot, "Shared"));
			}
			Console.SetOut(oOutput);
		}

		public void writeConfig(string sText)
		{
			File.WriteAllText(Path.Combine(sVmePath, "config.xml"), sText);
		}

		public void Dispose()
		{
			Console.SetOut(oOldOut);
			Directory.Delete(sRoot, true);
		}
	}
}
