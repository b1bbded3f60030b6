/*
 * Uploads a file to Google Drive with the Google Data resumable uploader, on top of a base Google
 * uploader that holds the auth data, login state and file list. Init clears the cached documents
 * service. The first upload then builds that service and its OAuth2 parameters, refreshing the
 * token first if needed. Each upload starts an asynchronous insert whose progress and completion
 * go to onGoogleProgress and onGoogleDone. If setup throws, the cached auth state and service are
 * dropped and the login state becomes Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EDCSender;
using snsCommon;
using GoogleHelper;
using Google.GData.Client;
using Google.GData.Client.ResumableUpload;
using Google.GData.Documents;


// For plugins
namespace edcPlugins
{
	/// <summary>
	/// Upload for Google Docs
	/// </summary>
	public class snsGoogleUploader : snsBaseGoogleUploader
	{
		// Endpoints for Google Docs
		protected const string googleDocs = "https://docs.google.com/#home";

		protected DocumentsService m_GoogleDocsService;
		protected GOAuth2RequestFactory m_reqGoogleDocsFactory;

		protected OAuth2Parameters m_googleoauthparams;

		public override string GetSNSName()
		{
			return "Google Drive";
		}

		public override string GetSNSDescription()
		{
			return "Upload image to Google Drive (Google Docs) service.";
		}

		public override void Init(WebBrowser browser, CEDCSender send, ErrorHandler errorHandler, Array listOfFiles, string status)
		{
			// Clearing the service makes the next upload rebuild it and its OAuth2 parameters from
			// the current auth data.
			m_GoogleDocsService = null;
			base.Init(browser, send, errorHandler, listOfFiles, status);
		}

		public override bool IsUploadAvailable()
		{
			// An upload needs auth data, at least one file and a confirmed login.
			return (m_googleAuthData != null) && (m_sFiles.Length != 0) && (m_loggingState == LoginStatus.Confirmed);
		}

		public override void CancelUpload(bool isWellFinished)
		{
			UploadProgress uploadProgress = new UploadProgress();
			uploadProgress.file = m_sFileInUpload;
			uploadProgress.path = String.Empty;
			uploadProgress.percent = 0;
			if (m_GoogleDocsService != null)
				m_GoogleDocsService.CancelAsync(uploadProgress);
			base.CancelUpload(isWellFinished);
		}

		protected override bool uploadImageImpl(string s_path, string s_name, byte[] image, string s_content)
		{
			m_sFileInUpload = s_name;
			if (m_googleAuthData != null)
			{
				try
				{
					// The parameters object is reused across uploads and is only recreated after
					// the catch below has cleared it.
					if (m_googleoauthparams == null)
						m_googleoauthparams = new OAuth2Parameters();

					// The service is built once, and the token values are copied into the
					// parameters only at that point, so later uploads reuse them.
					if (m_GoogleDocsService == null)
					{

						// Refresh Access Token if required
						if (!isAccessTokenActual())
						{
							RefreshExpiredToken();
							// If the refresh leaves no auth data or an empty access token, this
							// throws, and the catch below resets all cached state.
							if (m_googleAuthData == null || string.IsNullOrEmpty(m_googleAuthData.access_token))
								throw new Exception("Unknown error during authentification. Try to go to main menu and make upload again.");
						}

						m_GoogleDocsService = new DocumentsService("anonymous");


						m_googleoauthparams.ClientId = GetUsedClientID();
						m_googleoauthparams.ClientSecret = GetUsedClientSecret();
						m_googleoauthparams.AccessType = m_googleAuthData.token_type;
						m_googleoauthparams.AccessToken = m_googleAuthData.access_token;
						m_googleoauthparams.RefreshToken = m_googleAuthData.refresh_token;
						// Expiry is now plus expires_in seconds, so an expires_in of 3600 gives an
						// expiry one hour after this call.
						m_googleoauthparams.TokenExpiry = DateTime.Now.Add(new TimeSpan(0, 0, (int) m_googleAuthData.expires_in));
						m_googleoauthparams.TokenType = m_googleAuthData.token_type;
						m_reqGoogleDocsFactory = new GOAuth2RequestFactory("docs", "Easy Document Creator", m_googleoauthparams);
						m_reqGoogleDocsFactory.UseSSL = true;

					}

					OAuth2Authenticator authenticator = new OAuth2Authenticator("Easy Document Creator", m_googleoauthparams);


					DocumentEntry entryToUpload = new DocumentEntry();
					entryToUpload.Title.Text = s_name;
					entryToUpload.MediaSource = new MediaFileSource(s_path, s_content);

                    Uri targetUrl;
                    // With no current album the file goes to the root feed with convert=false;
                    // otherwise the album value is appended after an escaped "folder:" prefix.
                    if (string.IsNullOrEmpty(m_sCurrAlbum))
                        targetUrl = new Uri("https://docs.google.com/feeds/upload/create-session/default/private/full?convert=false");
                    else
                        targetUrl = new Uri("https://docs.google.com/feeds/upload/create-session/default/private/full/folder%3A" + m_sCurrAlbum + "/contents");
					AtomLink link = new AtomLink(targetUrl.AbsoluteUri);
					// This relation marks the link as the URL where the resumable uploader opens
					// its upload session.
					link.Rel = ResumableUploader.CreateMediaRelation;
					entryToUpload.Links.Add(link);

					// use the service to accelerate querying by constraining the client not to go through its
					// standard 'start to pull the metadata first'. 
					entryToUpload.Service = m_GoogleDocsService;

					ResumableUploader ru = new ResumableUploader();
					ru.AsyncOperationCompleted += onGoogleDone;
					ru.AsyncOperationProgress += onGoogleProgress;                  
					UploadProgress uploadProgress = new UploadProgress();
					uploadProgress.file = s_name;
					uploadProgress.path = s_path;
					uploadProgress.percent = 0;
					// InsertAsync returns at once, so true means the upload started, not that it
					// finished; the progress object is passed as the user state to the handlers.
					ru.InsertAsync(authenticator, entryToUpload, uploadProgress);
					return true;
				}
				catch (Exception ex)
				{
					// Clearing auth data, parameters and service forces a fresh login and service
					// build on the next attempt.
					processException(ex);
					m_googleAuthData = null;
					m_googleoauthparams = null;
					m_GoogleDocsService = null;
					m_loggingState = LoginStatus.Cancel;
					NavigateToBlank();
					m_send.Refresh();
				}
			}
			return false;
		}

		protected override Bitmap getIconAssembly()
		{
			return snsGooglePlugin.Properties.Resources.sns_logo_google_small2;
		}

		protected override void navigateTopSignedInURL()
		{
			base.navigateTopSignedInURL();
			// After the base navigation, the browser opens the Docs home page.
			uploadBrowser.Navigate(googleDocs);
		}

	}
}
