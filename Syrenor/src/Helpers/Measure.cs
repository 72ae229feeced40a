using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Syrenor.Helpers
{
	/// <summary>
	/// Times a storage call from its creation and writes the duration to the trace. It never
	/// throws, since it wraps every storage call.
	/// </summary>
	internal class Measure : IDisposable
	{
		private readonly Stopwatch _watch = Stopwatch.StartNew();

		private readonly string _caller;

		private bool _logged;

		public Measure([CallerMemberName] string caller = "")
		{
			_caller = caller;
		}

		public void LogDuration()
		{
			try
			{
				_logged = true;
				Trace.WriteLine(string.Format("{0}: {1} ms", _caller, _watch.Elapsed.TotalMilliseconds));
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Logs the duration unless LogDuration already did.
		/// </summary>
		public void Dispose()
		{
			if (!_logged)
			{
				LogDuration();
			}
		}
	}
}
