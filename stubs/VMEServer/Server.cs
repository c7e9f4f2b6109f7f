// Stand-in for the VME server, another program that is not here. Its real work, encoding video,
// is out of reach: it keeps the state that the add-in asks for and changes, and answers the
// add-in's requests on http://*:<port>/vme from it:
//   data=<fields separated by ;>          the fields' values joined by ; in the order asked
//   command=start&inputfile=<file>        Started
//   command=stop                          Stopped
//   command=pause                         Started becomes Paused and Paused becomes Started
// Usage: VMEServer.exe [port, 5050] [live stream Y or N, Y] [encoding port, 8080]
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace VMEServer
{
	public class Server
	{
		private HttpListener oListener=new HttpListener();
		private string sLiveStream;
		private int iEncodingPort;
		private string sStatus="Stopped";
		private string sInputFile="";

		public Server(int iPort, string sLiveStream, int iEncodingPort)
		{
			this.sLiveStream=sLiveStream;
			this.iEncodingPort=iEncodingPort;
			oListener.Prefixes.Add("http://*:" + iPort + "/");
		}

		public void Start()
		{
			oListener.Start();
			Thread oThread=new Thread(serve);
			oThread.IsBackground=true;
			oThread.Start();
		}

		public void Stop()
		{
			oListener.Close();
		}

		private void serve()
		{
			while (oListener.IsListening)
			{
				HttpListenerContext oContext;
				try
				{
					oContext=oListener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				string sReply=answer(oContext.Request.QueryString);
				Console.WriteLine("VMEServer: " + oContext.Request.Url.PathAndQuery + " -> " + sReply);
				byte[] baReply=Encoding.UTF8.GetBytes(sReply);
				oContext.Response.ContentType="text/plain";
				oContext.Response.OutputStream.Write(baReply, 0, baReply.Length);
				oContext.Response.Close();
			}
		}

		private string answer(NameValueCollection nvQuery)
		{
			lock (this)
			{
				if (nvQuery["data"]!=null)
				{
					string[] saFields=nvQuery["data"].Split(';');
					for (int i=0; i<saFields.Length; i++)
					{
						saFields[i]=field(saFields[i]);
					}
					return String.Join(";", saFields);
				}
				switch (nvQuery["command"])
				{
					case "start":
						if (String.IsNullOrEmpty(nvQuery["inputfile"]))
						{
							return "Error: no input file to encode.";
						}
						sInputFile=nvQuery["inputfile"];
						sStatus="Started";
						return sStatus;
					case "stop":
						sStatus="Stopped";
						return sStatus;
					case "pause":
						if (sStatus.Equals("Stopped"))
						{
							return "Error: VME is not started.";
						}
						sStatus=sStatus.Equals("Started") ? "Paused" : "Started";
						return sStatus;
				}
				return "Error: unknown request.";
			}
		}

		private string field(string sName)
		{
			switch (sName)
			{
				case "status":
					return sStatus;
				case "registered":
					// the stand-in never claims a registered server
					return "false";
				case "livestream":
					return sLiveStream;
				case "inputfile":
					return sInputFile;
				case "percent":
					// it encodes nothing
					return "0";
				case "outputfile":
					return sInputFile.Length>0 ? Path.ChangeExtension(sInputFile, ".vme.wmv") : "";
				case "encodingport":
					return iEncodingPort.ToString();
			}
			return "";
		}

		static void Main(string[] args)
		{
			int iPort=args.Length>0 ? Int32.Parse(args[0]) : 5050;
			string sLiveStream=args.Length>1 ? args[1].ToUpper() : "Y";
			int iEncodingPort=args.Length>2 ? Int32.Parse(args[2]) : 8080;
			new Server(iPort, sLiveStream, iEncodingPort).Start();
			Console.WriteLine("VMEServer: listening on port " + iPort + ", live stream " + sLiveStream + ", encoding port " + iEncodingPort + "; Ctrl+C ends it.");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
