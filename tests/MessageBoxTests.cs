/*
 * Creates a message box through a provider, calls its first two vtable slots as function pointers,
 * then destroys it, including a call with null.
 */
using Xunit;

public unsafe class MessageBoxTests
{
	[Fact]
	public void CreatedBoxAnswersThroughItsVtableUntilDestroyed()
	{
		MessageBoxProvider provider;
		IMessageBox* box = Module1.CreateMessageBox(&provider);
		var show = (delegate*<IMessageBox*, HWND__*, char*, char*, int, int>)box->vtable[0];
		var getText = (delegate*<IMessageBox*, char*, int, int>)box->vtable[1];
		fixed (char* text = "Save changes?", caption = "Drawing")
		{
			Assert.Equal(4, show(box, null, text, caption, 4 | 8));
			Assert.Equal(2, show(box, null, text, caption, 2 | 16));
			// A null buffer of length 0 makes the text slot return -1.
			Assert.Equal(-1, getText(box, null, 0));
		}
		Module1.DestroyMessageBox(&provider, box);
		// Destroying null is expected to return without throwing.
		Module1.DestroyMessageBox(&provider, null);
	}
}
