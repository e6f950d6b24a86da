// Stand-in for the device's main (UI) thread: one thread running a message loop, with a
// SynchronizationContext so that await and Device.BeginInvokeOnMainThread come back to it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace StandIn
{
	public static class MainThread
	{
		static readonly BlockingCollection<Action> _Queue = new BlockingCollection<Action>();
		static Thread _Thread;
		static int _Pending;

		public static bool IsMainThread => Thread.CurrentThread == _Thread;

		// Errors thrown by posted work, as the device's crash log would keep them.
		public static event Action<Exception> Error;

		public static void Start()
		{
			if (_Thread != null) return;
			_Thread = new Thread(() =>
			{
				SynchronizationContext.SetSynchronizationContext(new Context());
				foreach (var action in _Queue.GetConsumingEnumerable())
				{
					try { action(); }
					catch (Exception ex) { Error?.Invoke(ex); }
					finally { Interlocked.Decrement(ref _Pending); }
				}
			}) { IsBackground = true, Name = "main" };
			_Thread.Start();
		}

		public static void Post(Action action)
		{
			Start();
			Interlocked.Increment(ref _Pending);
			_Queue.Add(action);
		}

		// Runs the action on the main thread and waits for it.
		public static T Invoke<T>(Func<T> func)
		{
			if (IsMainThread) return func();
			T result = default(T);
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() => { try { result = func(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
				done.Wait();
			}
			if (error != null) throw new AggregateException(error);
			return result;
		}

		public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

		// Waits until the main thread has nothing left to run for a short quiet spell, or the timeout
		// passes; a web call in flight or work queued on the thread pool (a continuation on its way
		// back) counts as not idle.
		public static bool WaitIdle(int timeoutMs = 10000, int quietMs = 150)
		{
			var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			var quietSince = DateTime.UtcNow;
			while (DateTime.UtcNow < until)
			{
				if (Volatile.Read(ref _Pending) > 0 || ModernHttpClient.NativeMessageHandler.InFlight > 0 || ThreadPool.PendingWorkItemCount > 0) quietSince = DateTime.UtcNow;
				else if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMs) return true;
				Thread.Sleep(10);
			}
			return false;
		}

		class Context : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => MainThread.Invoke(() => d(state));
			public override SynchronizationContext CreateCopy() => this;
		}
	}
}
