/*
 * Runs the uploader against the stubbed services. Each test clears the drive folder, writes a.txt
 * and b.txt, and installs a WinForms context so posted uploads run when Application.DoEvents pumps
 * messages.
 */
using System.IO;
using System.Threading;
using System.Windows.Forms;
using EDCSender;
using edcPlugins;
using Xunit;

public class UploaderTests : snsGoogleUploader
{
	string m_error;

	public UploaderTests()
	{
		if (Directory.Exists("drive"))
			Directory.Delete("drive", true);
		File.WriteAllText("a.txt", "A");
		File.WriteAllText("b.txt", "B");
		SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
		Init(new WebBrowser(), new CEDCSender(), message => m_error = message, new[] { "a.txt", "b.txt" }, "");
	}

	[Fact]
	public void UploadsToRootThenFolder()
	{
		Login("token");
		Upload();
		Application.DoEvents();
		SetAlbum("ID");
		Upload();
		Application.DoEvents();
		Assert.Equal("AB", File.ReadAllText("drive/a.txt") + File.ReadAllText("drive/b.txt"));
		Assert.Equal("B", File.ReadAllText("drive/ID/b.txt"));
		Assert.Equal("Uploaded", GetStatus());
	}

	[Fact]
	public void RefusedTokenEndsSignIn()
	{
		Login("");
		Upload();
		// The refused empty token reaches the error handler as its message.
		Assert.Equal("invalid_grant", m_error);
		Assert.False(IsUploadAvailable());
		CancelUpload(false);
	}

	[Fact]
	public void CancelBeforeTurnCopiesNothing()
	{
		Login("token");
		Upload();
		// Cancelling here, before DoEvents lets the posted copy run, means the test expects no
		// drive folder and the status Cancelled.
		CancelUpload(false);
		Application.DoEvents();
		Assert.False(Directory.Exists("drive"));
		Assert.Equal("Cancelled", GetStatus());
	}
}
