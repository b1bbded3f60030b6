// Stand-in for Google's GData library and services, which can't be had here:
// refreshes refuse an empty token, uploads copy the file into drive/.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Google.GData.Client;
using Google.GData.Documents;

namespace Google.GData.Client
{
	public class OAuth2Parameters
	{
		public string ClientId, ClientSecret, AccessType, AccessToken, RefreshToken, TokenType;
		public DateTime TokenExpiry;
	}

	public static class OAuthUtil
	{
		/// <summary>
		/// Unlike the library, contacts no server: the access token is a random GUID and the expiry
		/// is fixed one hour ahead.
		/// </summary>
		public static void RefreshAccessToken(OAuth2Parameters parameters)
		{
			if (string.IsNullOrEmpty(parameters.RefreshToken))
				throw new Exception("invalid_grant");
			parameters.AccessToken = Guid.NewGuid().ToString();
			parameters.TokenType = "Bearer";
			parameters.TokenExpiry = DateTime.Now.AddHours(1);
		}
	}

	public class GOAuth2RequestFactory
	{
		public bool UseSSL;
		public GOAuth2RequestFactory(string service, string application, OAuth2Parameters parameters) { }
	}

	public class OAuth2Authenticator
	{
		public OAuth2Authenticator(string application, OAuth2Parameters parameters) { }
	}

	public class MediaFileSource
	{
		public string FileName;
		public MediaFileSource(string fileName, string contentType) { FileName = fileName; }
	}

	public class AtomLink
	{
		public string HRef, Rel;
		public AtomLink(string href) { HRef = href; }
	}

	public class AtomTextConstruct
	{
		public string Text;
	}
}

namespace Google.GData.Client.ResumableUpload
{
	public class ResumableUploader
	{
		public const string CreateMediaRelation = "resumable-create-media";
		public event AsyncCompletedEventHandler AsyncOperationCompleted;
		public event ProgressChangedEventHandler AsyncOperationProgress;

		/// <summary>
		/// Unlike the library, nothing is sent to Google; the work waits on the current
		/// SynchronizationContext and reports a single 100 percent progress event.
		/// </summary>
		public void InsertAsync(OAuth2Authenticator authenticator, DocumentEntry entry, object userData)
		{
			entry.Service.m_running.Add(userData);
			SynchronizationContext.Current.Post(delegate
			{
				bool cancelled = !entry.Service.m_running.Remove(userData);
				if (!cancelled)
				{
					AtomLink link = entry.Links.Find(l => l.Rel == CreateMediaRelation);
					string folder = Path.Combine("drive", Regex.Match(link.HRef, "folder%3A([^/]*)").Groups[1].Value);
					Directory.CreateDirectory(folder);
					File.Copy(entry.MediaSource.FileName, Path.Combine(folder, entry.Title.Text), true);
					AsyncOperationProgress(this, new ProgressChangedEventArgs(100, userData));
				}
				AsyncOperationCompleted(this, new AsyncCompletedEventArgs(null, cancelled, userData));
			}, null);
		}
	}
}

namespace Google.GData.Documents
{
	public class DocumentsService
	{
		internal List<object> m_running = new List<object>();
		public DocumentsService(string application) { }
		public void CancelAsync(object userData) { m_running.Remove(userData); }
	}

	public class DocumentEntry
	{
		public AtomTextConstruct Title = new AtomTextConstruct();
		public MediaFileSource MediaSource;
		public List<AtomLink> Links = new List<AtomLink>();
		public DocumentsService Service;
	}
}
