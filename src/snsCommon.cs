/*
 * Shared login states and the callback that uploaders report errors through.
 */
namespace snsCommon
{
	public enum LoginStatus
	{
		NotLogged, Confirmed, Cancel
	}

	public delegate void ErrorHandler(string message);
}
