/*
 * Builds the native settings-dictionary wrapper around an 8-byte Imp that holds one initialized
 * SettingsHandle.
 */
using HandleSlots;

internal partial class Module1
{
	internal unsafe static AdHideableDialogSettingsDictionary* SettingsDictionaryInstance;

	internal unsafe static AdHideableDialogSettingsDictionary* ConstructSettingsDictionary(AdHideableDialogSettingsDictionary* r)
	{
		AdImpHideableDialogSettingsDictionary* imp = (AdImpHideableDialogSettingsDictionary*)@new(8uL);
		InitSettingsHandle((SettingsHandle*)imp);
		r->imp = imp;
		return r;
	}
}
