/*
 * Adapter variant that also supplies a navigator Windows Forms form.
 */
using System.Windows.Forms;

namespace VeltaLia.Adapter
{
	public interface IMbtAdapter : IAdapter
	{
		Form NavigatorForm();
	}
}
