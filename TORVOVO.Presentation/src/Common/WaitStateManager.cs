using System;
using System.Windows.Input;

namespace TORVOVO.Common
{
	/// <summary>
	/// Shows the wait cursor for the life of the object StartWaitState returns. Nested wait states
	/// keep the cursor until the outermost one ends; StopWaitState ends them all.
	/// </summary>
	public sealed class WaitStateManager : IDisposable
	{
		private static readonly object Sync = new object();
		private static int _depth;
		private bool _disposed;

		private WaitStateManager()
		{
		}

		public static WaitStateManager StartWaitState()
		{
			lock (Sync)
			{
				_depth++;
			}
			Mouse.OverrideCursor = Cursors.Wait;
			return new WaitStateManager();
		}

		public static void StopWaitState()
		{
			lock (Sync)
			{
				_depth = 0;
			}
			Mouse.OverrideCursor = null;
		}

		public void Dispose()
		{
			if (_disposed) return;
			_disposed = true;
			bool last;
			lock (Sync)
			{
				if (_depth > 0) _depth--;
				last = _depth == 0;
			}
			if (last) Mouse.OverrideCursor = null;
		}
	}
}
