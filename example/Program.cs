/*
 * Runs one upload from the command line. Argument 0 is the refresh token, argument 1 the album id
 * or - for none, and the rest are file paths. Once the window shows, it logs in and uploads. Each
 * invalidation prints the status and closes the window after Uploaded or when upload is
 * unavailable.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EDCSender;
using edcPlugins;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		CEDCSender send = new CEDCSender();
		WebBrowser browser = new WebBrowser();
		send.Controls.Add(browser);
		snsGoogleUploader uploader = new snsGoogleUploader();
		uploader.Init(browser, send, Console.WriteLine, args.Skip(2).ToArray(), uploader.GetSNSDescription());
		uploader.SetAlbum(args[1] == "-" ? "" : args[1]);
		send.Text = uploader.GetSNSName();
		send.Icon = Icon.FromHandle(uploader.GetIcon().GetHicon());
		send.Shown += delegate
		{
			uploader.Login(args[0]);
			if (uploader.IsUploadAvailable())
				uploader.Upload();
		};
		send.Invalidated += delegate
		{
			Console.WriteLine(uploader.GetStatus());
			if (uploader.GetStatus() == "Uploaded" || !uploader.IsUploadAvailable())
				send.Close();
		};
		Application.Run(send);
	}
}
