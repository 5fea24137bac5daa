/*
 * Wraps another reference counter and passes counting straight through to it, but runs a callback
 * just before the release that takes the count down from one.
 */
using System;

namespace TelnoRen.Utilities.Ref
{
	public sealed class CallbackReferenceCounter : ReferenceCounterBase
	{

		public CallbackReferenceCounter(ReferenceCounterBase inner, Action callback)
		{
			_inner = inner;
			_callback = callback;
		}

		public override long Counter => _inner.Counter;

		public override long Use() => _inner.Use();

		public override bool TryUse() => _inner.TryUse();

		public override long Release()
		{
			lock (_releaseLock)
			{
				// The callback runs while the count is still 1, before the inner release, and the
				// lock stops two Release calls on this wrapper from both seeing 1.
				if (_inner.Counter == 1)
					_callback();
				return _inner.Release();
			}
		}

		private readonly object _releaseLock = new object();

		private ReferenceCounterBase _inner;

		private Action _callback;
	}
}
