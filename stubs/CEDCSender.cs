// Stand-in for the host application's send window, which can't be had here:
// a plain Form that the plug-in refreshes.
namespace EDCSender
{
	public class CEDCSender : System.Windows.Forms.Form
	{
	}
}
