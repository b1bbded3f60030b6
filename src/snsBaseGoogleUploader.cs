/*
 * Sends a list of files one at a time through an asynchronous service and reports progress to the
 * host window. Init stores the window, browser, error callback, file paths and initial status;
 * Login installs a refresh token; Upload starts at the first path. onGoogleProgress and
 * onGoogleDone take the service's progress and completion events, and onGoogleDone advances
 * m_nFileIndex and starts the next file until the list ends. Every status change calls
 * m_send.Refresh so the window's Invalidated handlers see it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Web;
using System.Windows.Forms;
using EDCSender;
using snsCommon;
using Google.GData.Client;

namespace GoogleHelper
{
	/// <summary>
	/// One file's upload; equal to another that names the same file.
	/// </summary>
	public class UploadProgress
	{
		public string file;
		public string path;
		public int percent;

		public override bool Equals(object obj)
		{
			UploadProgress other = obj as UploadProgress;
			return other != null && other.file == file;
		}

		/// <summary>
		/// A null file hashes like an empty one, which keeps hashes consistent with Equals, since
		/// Equals treats two null names as equal.
		/// </summary>
		public override int GetHashCode()
		{
			return (file ?? "").GetHashCode();
		}
	}

	public class GoogleAuthData
	{
		public string access_token;
		public string token_type;
		public string refresh_token;
		/// <summary>
		/// Lifetime in seconds counted from issued; both stay at their defaults after Login, so
		/// isAccessTokenActual reports false until a refresh.
		/// </summary>
		public long expires_in;
		public DateTime issued;
	}

	public abstract class snsBaseGoogleUploader
	{
		protected WebBrowser uploadBrowser;
		protected CEDCSender m_send;
		protected ErrorHandler m_errorHandler;
		protected Array m_sFiles;
		protected string m_status;
		protected GoogleAuthData m_googleAuthData;
		protected LoginStatus m_loggingState;
		protected string m_sFileInUpload;
		protected string m_sCurrAlbum;
		protected int m_nFileIndex;

		public virtual void Init(WebBrowser browser, CEDCSender send, ErrorHandler errorHandler, Array listOfFiles, string status)
		{
			uploadBrowser = browser;
			m_send = send;
			m_errorHandler = errorHandler;
			m_sFiles = listOfFiles;
			m_status = status;
		}

		public abstract string GetSNSName();
		public abstract string GetSNSDescription();
		public abstract bool IsUploadAvailable();
		protected abstract bool uploadImageImpl(string s_path, string s_name, byte[] image, string s_content);
		protected abstract Bitmap getIconAssembly();

		public Bitmap GetIcon()
		{
			return getIconAssembly();
		}

		public string GetStatus()
		{
			return m_status;
		}

		public void SetAlbum(string id)
		{
			m_sCurrAlbum = id;
		}

		/// <summary>
		/// Keeps only the refresh token: the access token stays null and issued stays at its
		/// minimum until RefreshExpiredToken runs, and the state becomes Confirmed without any
		/// check.
		/// </summary>
		public void Login(string refreshToken)
		{
			m_googleAuthData = new GoogleAuthData();
			m_googleAuthData.refresh_token = refreshToken;
			m_loggingState = LoginStatus.Confirmed;
			navigateTopSignedInURL();
			m_send.Refresh();
		}

		public void Upload()
		{
			m_nFileIndex = 0;
			uploadFile();
		}

		/// <summary>
		/// Reads the whole file into memory and picks the MIME type by extension, so a.txt gives
		/// text/plain; an empty list throws at GetValue(0).
		/// </summary>
		private void uploadFile()
		{
			string path = (string) m_sFiles.GetValue(m_nFileIndex);
			uploadImageImpl(path, Path.GetFileName(path), File.ReadAllBytes(path), MimeMapping.GetMimeMapping(path));
		}

		public virtual void CancelUpload(bool isWellFinished)
		{
			m_sFileInUpload = null;
			m_status = isWellFinished ? "Uploaded" : "Cancelled";
			m_send.Refresh();
		}

		protected void onGoogleProgress(object sender, ProgressChangedEventArgs e)
		{
			UploadProgress progress = (UploadProgress) e.UserState;
			progress.percent = e.ProgressPercentage;
			m_status = progress.file + ": " + progress.percent + "%";
			m_send.Refresh();
		}

		/// <summary>
		/// With two files, completion at index 0 makes it 1 and sends the second file; completion
		/// at index 1 makes it 2, which ends the list and sets Uploaded. An error stops the chain
		/// without changing the status.
		/// </summary>
		protected void onGoogleDone(object sender, AsyncCompletedEventArgs e)
		{
			if (e.Cancelled)
				CancelUpload(false);
			else if (e.Error != null)
				processException(e.Error);
			else if (++m_nFileIndex < m_sFiles.Length)
				uploadFile();
			else
				CancelUpload(true);
		}

		protected bool isAccessTokenActual()
		{
			return m_googleAuthData.issued.AddSeconds(m_googleAuthData.expires_in) > DateTime.Now;
		}

		protected void RefreshExpiredToken()
		{
			OAuth2Parameters parameters = new OAuth2Parameters();
			parameters.ClientId = GetUsedClientID();
			parameters.ClientSecret = GetUsedClientSecret();
			parameters.RefreshToken = m_googleAuthData.refresh_token;
			OAuthUtil.RefreshAccessToken(parameters);
			m_googleAuthData.access_token = parameters.AccessToken;
			m_googleAuthData.token_type = parameters.TokenType;
			m_googleAuthData.issued = DateTime.Now;
			// The cast truncates, so 3599.9 s becomes 3599; time spent inside the refresh call
			// shortens the lifetime, since issued is taken after the call returns.
			m_googleAuthData.expires_in = (long) (parameters.TokenExpiry - m_googleAuthData.issued).TotalSeconds;
		}

		protected string GetUsedClientID()
		{
			return Environment.GetEnvironmentVariable("GOOGLE_CLIENT_ID");
		}

		protected string GetUsedClientSecret()
		{
			return Environment.GetEnvironmentVariable("GOOGLE_CLIENT_SECRET");
		}

		protected void processException(Exception ex)
		{
			m_errorHandler(ex.Message);
		}

		protected void NavigateToBlank()
		{
			uploadBrowser.Navigate("about:blank");
		}

		protected virtual void navigateTopSignedInURL()
		{
		}
	}
}
