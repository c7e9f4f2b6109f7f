using System;

namespace VMEInstallAddin
{
	/// <summary>
	/// Starts the installer window; the argument "u" uninstalls.
	/// </summary>
	public static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				System.Windows.Forms.Application.Run(new FrmInstall(args));
			}
			// Uninstall exits inside Load, so under Mono the form is disposed before Run shows it.
			catch(ObjectDisposedException){}
		}
	}
}
