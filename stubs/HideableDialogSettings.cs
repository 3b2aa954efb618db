// Stand-in for the host's settings of dialogs that a user may choose to hide, keyed by dialog id.
using System.Collections.Generic;

namespace Autodesk.Internal.Windows
{
	public class HideableDialogSettings
	{
		public string Id { get; set; }

		public string Title { get; set; }

		public string Category { get; set; }

		public string Application { get; set; }

		public string Preview { get; set; }

		public int Result { get; set; }
	}

	public class HideableDialogSettingsDictionary : Dictionary<string, HideableDialogSettings>
	{
		public void Add(HideableDialogSettings settings)
		{
			this[settings.Id] = settings;
		}
	}
}
