// Calls the module's functions the way a native caller does, and prints one line per result.
using System;

internal static unsafe class Program
{
	// Slot 0 of the verification handler: on creation it changes the dialog's content.
	private static bool OnNotification(AdTaskDialogVerificationHandler* handler, AdActiveTaskDialog* dialog, int notification, int buttonId, long callbackData)
	{
		// TaskDialog.Show sends notification 0 first, before any button is chosen.
		if (notification == 0)
		{
			// The pointer is pinned only inside this block, so the content must be set before the
			// block ends.
			fixed (char* content = "Purging 7 layers")
			{
				Module1.SetActiveTaskDialogContent(dialog, content);
			}
		}
		// This result goes back through Verify to HandleTaskDialogCallback.
		return false;
	}

	private static void Main()
	{
		// Every pointer passed below stays valid only until this block ends, which is after the
		// dialog and the message box are done.
		fixed (char* title = "Drawing Tools", id = "OverwriteFile", dialogTitle = "Overwrite file", category = "Files", application = "Editor", preview = "preview.png",
			purgeTitle = "Purge", instruction = "Purge unused layers?", content = "3 layers are unused.", purge = "Purge", skip = "Skip",
			all = "All layers", unused = "Unused layers", verification = "Always purge", question = "Save changes?", caption = "Drawing")
		{
			Console.WriteLine("default window title set: " + Module1.SetDefaultWindowTitle(title));
			Console.WriteLine("default window icon set: " + Module1.SetDefaultWindowIcon((char*)32516));

			AdHideableDialogSettingsDictionary* settings = Module1.GetHideableDialogSettingsDictionary();
			Module1.AddDialog(settings, id, dialogTitle, category, application, preview);
			Module1.SetDialogResult(settings, id, 6);
			Console.WriteLine("hideable dialog result: " + Module1.GetDialogResult(settings, id));

			AdTaskDialog dialog;
			// The dialog must be constructed before any setter runs, and is destroyed with
			// DestructTaskDialog further down.
			Module1.ConstructTaskDialog(&dialog);
			Module1.SetTaskDialogWindowTitle(&dialog, purgeTitle);
			Module1.SetTaskDialogMainInstruction(&dialog, instruction);
			Module1.SetTaskDialogContentText(&dialog, content);
			_TASKDIALOG_BUTTON* buttons = stackalloc _TASKDIALOG_BUTTON[2];
			buttons[0] = new _TASKDIALOG_BUTTON { nButtonID = 100, pszButtonText = purge };
			buttons[1] = new _TASKDIALOG_BUTTON { nButtonID = 101, pszButtonText = skip };
			// The count must match the number of entries in the array.
			Module1.SetTaskDialogButtons(&dialog, buttons, 2);
			_TASKDIALOG_BUTTON* radioButtons = stackalloc _TASKDIALOG_BUTTON[2];
			radioButtons[0] = new _TASKDIALOG_BUTTON { nButtonID = 200, pszButtonText = all };
			radioButtons[1] = new _TASKDIALOG_BUTTON { nButtonID = 201, pszButtonText = unused };
			Module1.SetTaskDialogRadioButtons(&dialog, radioButtons, 2);
			// The default ids must be among the ids given above (100 and 101 for buttons, 200 and
			// 201 for radio buttons).
			Module1.SetTaskDialogDefaultButton(&dialog, 100);
			Module1.SetTaskDialogDefaultRadioButton(&dialog, 201);
			Module1.SetTaskDialogVerificationText(&dialog, verification);

			void** vtable = stackalloc void*[1];
			// The one-slot vtable is filled with the notification function; the module keeps the
			// handler's address, so the registration is cleared below before this frame ends.
			vtable[0] = (delegate*<AdTaskDialogVerificationHandler*, AdActiveTaskDialog*, int, int, long, bool>)&OnNotification;
			AdTaskDialogVerificationHandler handler = new AdTaskDialogVerificationHandler { vtable = vtable };
			Module1.AdSetTaskDialogVerificationHandler(&handler);

			bool verified;
			int radioButton;
			int button = Module1.ShowTaskDialog(&dialog, null, &verified, &radioButton);
			Console.WriteLine("task dialog button: " + button);
			Console.WriteLine("task dialog radio button: " + radioButton);
			Console.WriteLine("task dialog verification checked: " + verified);
			// The text buffer belongs to the dialog and is freed with it, so it is copied into a
			// string before DestructTaskDialog runs.
			Console.WriteLine("task dialog text: " + new string(Module1.GetTaskDialogText(&dialog)));
			Module1.AdSetTaskDialogVerificationHandler(null);
			Module1.DestructTaskDialog(&dialog);

			MessageBoxProvider provider;
			IMessageBox* box = Module1.CreateMessageBox(&provider);
			// ConstructMessageBoxImp put Show in slot 0; IMessageBox and AdMessageBoxImp both
			// begin with the vtable pointer.
			var show = (delegate*<IMessageBox*, HWND__*, char*, char*, int, int>)box->vtable[0];
			Console.WriteLine("message box answer: " + show(box, null, question, caption, 4 | 8));
			// The box is released only after its last use.
			Module1.DestroyMessageBox(&provider, box);
		}
	}
}
