/*
 * Tests the wrappers around the task dialog's hideable-dialog settings dictionary and its default
 * window title and icon. Each change is checked through the TaskDialog static properties it should
 * reach. The first test adds an entry by id, then finds, updates and renames it. The second test
 * sets the defaults and confirms that a failed icon load leaves the earlier icon in place.
 */
using System.Drawing;
using Autodesk.Windows;
using Xunit;

public unsafe class HideableDialogSettingsTests
{
	[Fact]
	public void SettingsAreAddedFoundAndKeepTheirResult()
	{
		AdHideableDialogSettingsDictionary* settings = Module1.GetHideableDialogSettingsDictionary();
		// Both calls must return the same pointer, so every caller shares one dictionary instance.
		Assert.True(settings == Module1.GetHideableDialogSettingsDictionary());
		fixed (char* id = "OverwriteFile", title = "Overwrite file", category = "Files", application = "Editor", preview = "preview.png", renamed = "Replace file", unknown = "Unknown", empty = "")
		{
			Assert.True(Module1.AddDialog(settings, id, title, category, application, preview));
			Assert.True(Module1.ContainsDialog(settings, id));
			Assert.True(Module1.SetDialogResult(settings, id, 6));
			Assert.Equal(6, Module1.GetDialogResult(settings, id));
			Assert.True(Module1.SetDialogTitle(settings, id, renamed));
			// The rename is read back from the managed dictionary under the same id, which shows
			// the wrapper writes into that collection.
			Assert.Equal("Replace file", TaskDialog.HideableDialogSettingsDictionary["OverwriteFile"].Title);

			Assert.Equal(0, Module1.GetDialogResult(settings, unknown));
			Assert.False(Module1.SetDialogResult(settings, unknown, 6));
			int count = TaskDialog.HideableDialogSettingsDictionary.Count;
			// An empty id is refused, and the count taken just before shows that nothing was
			// added.
			Assert.False(Module1.AddDialog(settings, empty, title, category, application, preview));
			Assert.Equal(count, TaskDialog.HideableDialogSettingsDictionary.Count);
		}
	}

	[Fact]
	public void DefaultTitleAndIconAreSetAndAnUnknownIconKeepsTheOneBefore()
	{
		fixed (char* title = "Drawing Tools")
		{
			Assert.Equal(1, Module1.SetDefaultWindowTitle(title));
		}
		Assert.Equal("Drawing Tools", TaskDialog.DefaultWindowTitle);
		Assert.Equal(1, Module1.SetDefaultWindowIcon((char*)32515));
		Icon icon = TaskDialog.DefaultWindowIcon;
		Assert.Equal(new Size(32, 32), icon.Size);
		// An icon id that can't be loaded returns 0, and the earlier Icon object stays, checked by
		// reference.
		Assert.Equal(0, Module1.SetDefaultWindowIcon((char*)12345));
		Assert.Same(icon, TaskDialog.DefaultWindowIcon);
	}
}
