/*
 * Drives the task dialog wrapper through construction, setup, showing, reading its text and
 * destruction. It also loads a dialog from a XAML file by key, with placeholder values swapped in.
 * The AdTaskDialog struct's imp field points at the managed dialog. Destruct clears it, so a
 * second destruct is expected to do nothing and the field reads null afterwards.
 */
using System.IO;
using Xunit;

public unsafe class TaskDialogTests
{
	/// <summary>
	/// A Hashtable of TaskDialog objects keyed by x:Key, where %COUNT% is the placeholder that the
	/// key/value pairs replace in each text field.
	/// </summary>
	private const string Xaml = @"<Hashtable xmlns=""clr-namespace:System.Collections;assembly=mscorlib"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" xmlns:w=""clr-namespace:Autodesk.Windows;assembly=Stubs"">
  <w:TaskDialog x:Key=""Audit"" ContentText=""Audit %COUNT% drawings."" />
  <w:TaskDialog x:Key=""Purge"" MainInstruction=""Purge %COUNT% layers?"" ContentText=""%COUNT% layers are unused."" />
</Hashtable>";

	[Fact]
	public void BuiltDialogShowsWhatEnterPicksAndGivesItsText()
	{
		AdTaskDialog dialog;
		Module1.ConstructTaskDialog(&dialog);
		fixed (char* title = "Purge", instruction = "Purge unused layers?", content = "3 layers are unused.", purge = "Purge", skip = "Skip", all = "All", unused = "Unused", verification = "Always purge")
		{
			Module1.SetTaskDialogWindowTitle(&dialog, title);
			Module1.SetTaskDialogMainInstruction(&dialog, instruction);
			Module1.SetTaskDialogContentText(&dialog, content);
			_TASKDIALOG_BUTTON* buttons = stackalloc _TASKDIALOG_BUTTON[] { new _TASKDIALOG_BUTTON { nButtonID = 100, pszButtonText = purge }, new _TASKDIALOG_BUTTON { nButtonID = 101, pszButtonText = skip } };
			_TASKDIALOG_BUTTON* radioButtons = stackalloc _TASKDIALOG_BUTTON[] { new _TASKDIALOG_BUTTON { nButtonID = 200, pszButtonText = all }, new _TASKDIALOG_BUTTON { nButtonID = 201, pszButtonText = unused } };
			Assert.Equal(1, Module1.SetTaskDialogButtons(&dialog, buttons, 2));
			Assert.Equal(1, Module1.SetTaskDialogRadioButtons(&dialog, radioButtons, 2));
			// The show call in this test returns the default button and radio button set here, so
			// ShowTaskDialog gives 101 and reports 201.
			Module1.SetTaskDialogDefaultButton(&dialog, 101);
			Module1.SetTaskDialogDefaultRadioButton(&dialog, 201);
			Module1.SetTaskDialogVerificationText(&dialog, verification);
			Module1.SetTaskDialogVerification(&dialog, 1);
			// A footer icon id that can't be loaded returns 0.
			Assert.Equal(0, Module1.SetTaskDialogFooterIcon(&dialog, (char*)12345));

			bool verified;
			int radioButton;
			// Starts true so the test can see that the show call writes false into it.
			bool extraChecked = true;
			Assert.Equal(101, Module1.ShowTaskDialog(&dialog, null, &verified, &radioButton, &extraChecked));
			Assert.Equal(201, radioButton);
			Assert.True(verified);
			Assert.False(extraChecked);
			Assert.Equal("3 layers are unused.", new string(Module1.GetTaskDialogText(&dialog)));
		}
		Module1.DestructTaskDialog(&dialog);
		Module1.DestructTaskDialog(&dialog);
		Assert.True(dialog.imp == null);
	}

	[Fact]
	public void XamlDialogIsFoundByKeyWithItsValuesReplaced()
	{
		string path = Path.GetTempFileName();
		File.WriteAllText(path, Xaml);
		AdTaskDialog dialog;
		Module1.ConstructTaskDialog(&dialog);
		fixed (char* file = path, purge = "Purge", missing = "Missing", key = "%COUNT%", value = "7")
		{
			TASKDIALOG_KEYVALUE count = new TASKDIALOG_KEYVALUE { key = key, value = value };
			// Returns 1 when the key is found, and %COUNT% is replaced in both text fields, so
			// "%COUNT% layers are unused." becomes "7 layers are unused."
			Assert.Equal(1, Module1.LoadTaskDialogFromXaml(&dialog, file, purge, &count, 1));
			Assert.Equal("7 layers are unused.", new string(Module1.GetTaskDialogText(&dialog)));
			Assert.Equal("Purge 7 layers?", Module1.GetTaskDialog(dialog.imp).MainInstruction);
			// A key that isn't in the file returns 0.
			Assert.Equal(0, Module1.LoadTaskDialogFromXaml(&dialog, file, missing, &count, 1));
		}
		Module1.DestructTaskDialog(&dialog);
		File.Delete(path);
	}
}
