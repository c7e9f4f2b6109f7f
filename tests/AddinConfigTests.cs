/*
 * Each test writes or omits config.xml in the shared documents VME folder that SharedDocuments
 * sets up, builds an AddinConfig through load, and checks the server and port it reports against
 * the machine name and port 5050 used as defaults. Error messages are read back from the
 * Console.Out that SharedDocuments captures.
 */
using System;
using Microsoft.MediaCenter.AddIn;
using VMEAddin;
using Xunit;

namespace VME.Tests
{
	public class AddinConfigTests
	{
		/// <summary>
		/// The host's media name and console flag play no part in these checks; loadConfigFile
		/// reads whatever config.xml the test wrote just before.
		/// </summary>
		private static AddinConfig load()
		{
			AddinConfig oConfig=new AddinConfig(new AddInHost("video.wmv", true));
			oConfig.loadConfigFile();
			return oConfig;
		}

		// A null server stands for the machine name.
		[Theory]
		[InlineData("vmehost", "6060", "vmehost", 6060)]
		[InlineData("vmehost", "abc", "vmehost", 5050)]
		[InlineData("vmehost", "0", "vmehost", 5050)]
		[InlineData("", "6060", null, 6060)]
		public void ReadsServerAndPortFromConfigFile(string sServer, string sPort, string sExpectedServer, int iExpectedPort)
		{
			using (SharedDocuments oShared=new SharedDocuments())
			{
				oShared.writeConfig("<?xml version=\"1.0\"?><vme><primaryserver value=\"" + sServer + "\" /><primaryserverport value=\"" + sPort + "\" /></vme>");
				AddinConfig oConfig=load();
				// The rows with port "abc" and "0" both expect 5050, so a port that does not parse
				// or is zero keeps the default.
				Assert.Equal(sExpectedServer ?? Environment.MachineName, oConfig.getPrimaryServer());
				Assert.Equal(iExpectedPort, oConfig.getPrimaryServerPort());
				// A readable file must produce no output at all.
				Assert.Equal("", oShared.oOutput.ToString());
			}
		}

		[Theory]
		[InlineData(null, "Error Occured while reading configuration file.")]
		[InlineData("not xml", "Error Occured while parsing configuration file.")]
		public void ReportsAnUnreadableConfigFileAndKeepsTheDefaults(string sText, string sMessage)
		{
			using (SharedDocuments oShared=new SharedDocuments())
			{
				// A null text writes no file, so the load fails while reading; "not xml" makes it
				// fail while parsing.
				if (sText!=null)
				{
					oShared.writeConfig(sText);
				}
				AddinConfig oConfig=load();
				Assert.Contains("[VME] Addin Error: " + sMessage, oShared.oOutput.ToString());
				Assert.Equal(Environment.MachineName, oConfig.getPrimaryServer());
				Assert.Equal(5050, oConfig.getPrimaryServerPort());
			}
		}
	}
}
