// Stand-in for the host's managed task dialog. It draws no window: Show calls the callback as a
// live dialog would, then answers as if the user pressed Enter.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Autodesk.Windows
{
	public delegate bool TaskDialogCallback(ActiveTaskDialog dialog, TaskDialogCallbackArgs args, object callbackData);

	public class TaskDialogButton
	{
		public TaskDialogButton(int id, string text)
		{
			Id = id;
			Text = text;
		}

		public int Id { get; }

		public string Text { get; }

		public bool Enabled { get; set; } = true;
	}

	public class TaskDialogCallbackArgs
	{
		public int Notification { get; set; }

		public int ButtonId { get; set; }
	}

	public class TaskDialog
	{
		public static string DefaultWindowTitle { get; set; }

		public static Icon DefaultWindowIcon { get; set; }

		public static Autodesk.Internal.Windows.HideableDialogSettingsDictionary HideableDialogSettingsDictionary { get; } = new Autodesk.Internal.Windows.HideableDialogSettingsDictionary();

		public int Index { get; set; }

		public int Flags { get; set; }

		public string Id { get; set; }

		public string WindowTitle { get; set; }

		public string MainInstruction { get; set; }

		public string ContentText { get; set; }

		public string VerificationText { get; set; }

		public bool VerificationChecked { get; set; }

		public string ExtraCheckBoxText { get; set; }

		public bool ExtraCheckBoxChecked { get; set; }

		public string FooterText { get; set; }

		public string FooterHyperlink { get; set; }

		public string HelpTopic { get; set; }

		public string ExpandedInformation { get; set; }

		public string ExpandedControlText { get; set; }

		public string CollapsedControlText { get; set; }

		public Icon MainIcon { get; set; }

		public Icon FooterIcon { get; set; }

		public Icon WindowIcon { get; set; }

		public int CommonButtons { get; set; }

		public List<TaskDialogButton> Buttons { get; } = new List<TaskDialogButton>();

		public List<TaskDialogButton> RadioButtons { get; } = new List<TaskDialogButton>();

		public int DefaultButton { get; set; }

		public int DefaultRadioButton { get; set; }

		public int RadioButtonResult { get; set; }

		public uint Width { get; set; }

		public TaskDialogCallback Callback { get; set; }

		public object CallbackData { get; set; }

		public int Show(IntPtr owner)
		{
			ActiveTaskDialog active = new ActiveTaskDialog(this);
			Callback?.Invoke(active, new TaskDialogCallbackArgs { Notification = 0 }, CallbackData);
			TaskDialogButton pressed = Buttons.Find(b => b.Enabled && b.Id == DefaultButton) ?? Buttons.Find(b => b.Enabled);
			int id = pressed?.Id ?? 0;
			Callback?.Invoke(active, new TaskDialogCallbackArgs { Notification = 2, ButtonId = id }, CallbackData);
			RadioButtonResult = DefaultRadioButton;
			return id;
		}
	}

	public class ActiveTaskDialog
	{
		private readonly TaskDialog dialog;

		public ActiveTaskDialog(TaskDialog dialog)
		{
			this.dialog = dialog;
		}

		public void SetContent(string content)
		{
			dialog.ContentText = content;
		}

		public void SetMainInstruction(string mainInstruction)
		{
			dialog.MainInstruction = mainInstruction;
		}

		public void EnableButton(int buttonId, bool enable)
		{
			TaskDialogButton button = dialog.Buttons.Find(b => b.Id == buttonId);
			if (button != null)
			{
				button.Enabled = enable;
			}
		}

		public void SetVerificationCheckBox(bool checkedState, bool setKeyboardFocus)
		{
			dialog.VerificationChecked = checkedState;
		}
	}
}
