// Stand-in for the host's managed message box. It shows nothing: it answers the lowest button it
// was offered, the one that Enter takes.
using System;

namespace Autodesk.UICore
{
	public class AdMessageBox
	{
		[Flags]
		public enum StandardButton
		{
			Ok = 1,
			Cancel = 2,
			Yes = 4,
			No = 8,
			Retry = 16,
			Close = 32
		}

		public StandardButton Show(IntPtr owner, string text, string caption, StandardButton buttons)
		{
			return buttons & (StandardButton)(-(int)buttons);
		}
	}
}
