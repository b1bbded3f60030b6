/*
 * Loads the small logo from an embedded PNG, building a new Bitmap on every read.
 */
using System.Drawing;

namespace snsGooglePlugin.Properties
{
	internal static class Resources
	{
		internal static Bitmap sns_logo_google_small2
		{
			get
			{
				return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("snsGooglePlugin.src.Properties.sns_logo_google_small2.png"));
			}
		}
	}
}
