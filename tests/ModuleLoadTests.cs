/*
 * Checks the module's load-time state, the exit-handler list run at unload, the reference-counted
 * lock and the char allocator. Lock and exit state are shared by the whole process. That is why
 * parallel test runs are switched off and why the lock test restores the reference count it found.
 */
using System;
using Xunit;

// The module's state is process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class ModuleLoadTests
{
	private static int exits;

	private static void CountExit()
	{
		exits++;
	}

	[Fact]
	public void LoadSetsUpTheDomainAndUnloadRunsTheExitWorkOnce()
	{
		Assert.Equal(1, Module1.AppDomainInitialized);
		Assert.True(Module1.PerProcessInitialized);
		Assert.True(Module1.IsLockInitialized());
		// The end of the app-domain exit list is stored encoded, so it is decoded, CountExit goes
		// into the next slot, and the advanced end is encoded again for unload to reach it.
		void** end = (void**)Module1.DecodePointer(Module1.__onexitend_app_domain);
		*end = (delegate*<void>)&CountExit;
		Module1.__onexitend_app_domain = Module1.EncodePointer(end + 1);

		// One run must call CountExit exactly once, clear the per-process flag and null both list
		// starts.
		ModuleUninitializer._ModuleUninitializer.RunHandlers(null, EventArgs.Empty);
		Assert.Equal(1, Module1.ExitHandled);
		Assert.Equal(1, exits);
		Assert.False(Module1.PerProcessInitialized);
		Assert.True(Module1.__onexitbegin_m == null && Module1.__onexitbegin_app_domain == null);
		Module1.DomainUnload(null, EventArgs.Empty);
		Assert.Equal(0, Module1.LoadedDomainCount);
		Assert.False(Module1.IsLockInitialized());
	}

	[Fact]
	public void LockReferencesPairUpAndTheLastReleaseRemovesTheLock()
	{
		// Every held reference is released first so the lock is truly gone, and the same number is
		// taken back at the end so later tests see the count unchanged.
		int held = Module1.LockRefCount;
		for (int i = 0; i < held; i++)
		{
			Module1.TerminateLock();
		}
		Assert.False(Module1.TryEnterLock());
		Assert.False(Module1.TryExitLock());
		Assert.True(Module1.InitializeLock());
		Assert.True(Module1.InitializeLock());
		Assert.True(Module1.TryEnterLock());
		Assert.True(Module1.TryExitLock());
		// Two initializes mean two references: the first terminate leaves the lock in place and
		// the second removes it.
		Module1.TerminateLock();
		Assert.True(Module1.IsLockInitialized());
		Module1.TerminateLock();
		Assert.False(Module1.IsLockInitialized());
		for (int i = 0; i < held; i++)
		{
			Module1.InitializeLock();
		}
	}

	[Fact]
	public void AllocateCharsGivesNullForNoCharsAndBlocksOnEitherSideOfTheLargeBlockLine()
	{
		Assert.True(Module1.AllocateChars(null, 0uL) == null);
		// The two counts land on either side of the allocator's large-block line, so both paths
		// are filled end to end and freed with delete.
		foreach (int count in new[] { 100, 3000 })
		{
			char* block = Module1.AllocateChars(null, (ulong)count);
			for (int i = 0; i < count; i++)
			{
				block[i] = (char)('a' + i % 26);
			}
			Assert.Equal(count, new string(block, 0, count).Length);
			Assert.Equal((char)('a' + (count - 1) % 26), block[count - 1]);
			Module1.delete(block);
		}
	}
}
