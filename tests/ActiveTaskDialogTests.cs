/*
 * Drives a task dialog end to end through the module. A one-slot handler records each
 * notification; on the first, it rewrites the content and main instruction, disables button 101
 * and checks the verification box. The first test checks that these changes and callback data 42
 * come back from a show, and that clearing the handler stops all calls. The second calls the
 * callback entry points with no Imp, with an unbound active dialog, and with a real Imp address as
 * data.
 */
using Autodesk.Windows;
using Xunit;

public unsafe class ActiveTaskDialogTests
{
	/// <summary>
	/// These static fields are shared by both tests, so calls is reset before each counted run.
	/// </summary>
	private static int calls;

	private static int lastNotification;

	private static long lastCallbackData;

	// Slot 0 of the application's verification handler.
	private static bool Verify(AdTaskDialogVerificationHandler* handler, AdActiveTaskDialog* dialog, int notification, int buttonId, long callbackData)
	{
		calls++;
		lastNotification = notification;
		lastCallbackData = callbackData;
		// Notification 0 is the first one TaskDialog.Show sends.
		if (notification == 0)
		{
			fixed (char* content = "Purging 7 layers", instruction = "Purge now?")
			{
				Module1.SetActiveTaskDialogContent(dialog, content);
				Module1.SetActiveTaskDialogMainInstruction(dialog, instruction);
			}
			// 101 is the default button, so disabling it makes Show pick the first enabled button
			// instead, which is 100.
			Module1.EnableActiveTaskDialogButton(dialog, 101, false);
			Module1.SetActiveTaskDialogVerificationState(dialog, true, true);
		}
		return false;
	}

	private static void ConstructPurgeDialog(AdTaskDialog* dialog, AdTaskDialogVerificationHandler* handler)
	{
		// The slot is filled before registering, because the module keeps only the handler's
		// address.
		handler->vtable[0] = (delegate*<AdTaskDialogVerificationHandler*, AdActiveTaskDialog*, int, int, long, bool>)&Verify;
		Module1.AdSetTaskDialogVerificationHandler(handler);
		Module1.ConstructTaskDialog(dialog);
		fixed (char* purge = "Purge", skip = "Skip")
		{
			_TASKDIALOG_BUTTON* buttons = stackalloc _TASKDIALOG_BUTTON[] { new _TASKDIALOG_BUTTON { nButtonID = 100, pszButtonText = purge }, new _TASKDIALOG_BUTTON { nButtonID = 101, pszButtonText = skip } };
			Module1.SetTaskDialogButtons(dialog, buttons, 2);
		}
		Module1.SetTaskDialogDefaultButton(dialog, 101);
		// 42 is kept in the Imp and returns as Verify's last argument.
		Module1.SetTaskDialogCallbackData(dialog, 42L);
	}

	[Fact]
	public void HandlerDrivesAShownDialogUntilItIsCleared()
	{
		void** vtable = stackalloc void*[1];
		AdTaskDialogVerificationHandler handler = new AdTaskDialogVerificationHandler { vtable = vtable };
		AdTaskDialog dialog;
		ConstructPurgeDialog(&dialog, &handler);
		// The getter returns the same address that was registered.
		Assert.True(Module1.AdGetTaskDialogVerificationHandler() == &handler);

		bool verified;
		int radioButton;
		Assert.Equal(100, Module1.ShowTaskDialog(&dialog, null, &verified, &radioButton));
		// True because the handler checked the box during notification 0.
		Assert.True(verified);
		Assert.Equal("Purging 7 layers", new string(Module1.GetTaskDialogText(&dialog)));
		Assert.Equal("Purge now?", Module1.GetTaskDialog(dialog.imp).MainInstruction);
		// 2 is the notification that Show sends after choosing button 100.
		Assert.Equal(2, lastNotification);
		Assert.Equal(42L, lastCallbackData);

		Module1.AdSetTaskDialogVerificationHandler(null);
		Assert.True(Module1.AdGetTaskDialogVerificationHandler() == null);
		// Reset so the count covers only the next show.
		calls = 0;
		Module1.ShowTaskDialog(&dialog, null);
		// With no handler registered, HandleTaskDialogCallback returns before slot 0 is called.
		Assert.Equal(0, calls);
		Module1.DestructTaskDialog(&dialog);
	}

	[Fact]
	public void CallbackEntryPointsAnswerWithoutAnOwnerOrABoundDialog()
	{
		Assert.Equal(-2147467261, Module1.TaskDialogCallbackVista(null, 2u, 100uL, 0L, 0L));
		Assert.False(Module1.TaskDialogCallbackXp(null, new TaskDialogCallbackArgs(), 0L));
		AdActiveTaskDialog active;
		Module1.ConstructActiveTaskDialog(&active);
		fixed (char* content = "Purging 7 layers")
		{
			// Constructed but never bound to a dialog, so setting content returns false.
			Assert.False(Module1.SetActiveTaskDialogContent(&active, content));
		}

		void** vtable = stackalloc void*[1];
		AdTaskDialogVerificationHandler handler = new AdTaskDialogVerificationHandler { vtable = vtable };
		AdTaskDialog dialog;
		ConstructPurgeDialog(&dialog, &handler);
		calls = 0;
		// Passing the Imp's address as the last argument, as ShowManagedTaskDialog does through
		// CallbackData, reaches the handler exactly once with notification 2.
		Assert.Equal(0, Module1.TaskDialogCallbackVista(null, 2u, 100uL, 0L, (long)dialog.imp));
		Assert.Equal(1, calls);
		Assert.Equal(2, lastNotification);
		Module1.AdSetTaskDialogVerificationHandler(null);
		Module1.DestructTaskDialog(&dialog);
	}
}
