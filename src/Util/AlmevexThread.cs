using System;
using System.Threading;

namespace Almevex.Util
{
	/// <summary>
	/// A named thread running <see cref="Run"/>, that can be asked to stop: <see cref="Cancel"/> sets
	/// <see cref="IsCancellationRequested"/>, signals <see cref="CancellationRequestWaitHandle"/> and cuts
	/// short a <see cref="SleepUnlessCancelled"/>.
	/// </summary>
	internal abstract class AlmevexThread
	{
		private static readonly Logger LOGGER = Logger.GetLogger(typeof(AlmevexThread));
		private readonly Thread thread;
		private readonly ManualResetEvent cancelled = new ManualResetEvent(false);
		private readonly AutoResetEvent wakeUp = new AutoResetEvent(false);

		protected AlmevexThread(string name)
		{
			thread = new Thread(RunThread);
			thread.Name = name;
			// A background thread never keeps the process alive at exit.
			thread.IsBackground = true;
		}

		protected abstract void Run();

		private void RunThread()
		{
			try
			{
				Run();
			}
			catch (Exception e)
			{
				// Logged and swallowed because an exception escaping a thread would end the
				// process.
				LOGGER.Error("Thread " + Name + " failed: ", e);
			}
		}

		public AlmevexThread Start()
		{
			thread.Start();
			return this;
		}

		public virtual void Cancel()
		{
			cancelled.Set();
		}

		public bool IsCancellationRequested
		{
			get { return cancelled.WaitOne(0); }
		}

		public WaitHandle CancellationRequestWaitHandle
		{
			get { return cancelled; }
		}

		/// <summary>Sleeps for the given time unless cancelled or woken up meanwhile.</summary>
		protected void SleepUnlessCancelled(int millis)
		{
			// Negative times are clamped to 0, so they return at once; otherwise -1 would wait
			// forever and other negatives would throw. wakeUp resets itself, so one
			// WakeUpIfSleeping ends one sleep, or the next if none is running. cancelled stays
			// set, so every sleep after Cancel returns immediately.
			WaitHandle.WaitAny(new WaitHandle[] { cancelled, wakeUp }, Math.Max(millis, 0));
		}

		public void WakeUpIfSleeping()
		{
			wakeUp.Set();
		}

		public string Name
		{
			get { return thread.Name; }
		}

		public bool IsBackground
		{
			get { return thread.IsBackground; }
			set { thread.IsBackground = value; }
		}

		public bool IsAlive
		{
			get { return thread.IsAlive; }
		}

		public bool IsSameThread(Thread other)
		{
			return thread == other;
		}

		public void Join()
		{
			thread.Join();
		}

		public bool Join(int millis)
		{
			return thread.Join(millis);
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// A thread that runs the work items queued on it one at a time, in the order queued, until cancelled
	/// and the queue is empty.
	/// </summary>
	internal class ExecutorThread : AlmevexThread
	{
		private readonly System.Collections.Generic.Queue<Action> work = new System.Collections.Generic.Queue<Action>();

		public ExecutorThread(string name) : base(name)
		{
		}

		public ExecutorThread StartThread()
		{
			Start();
			return this;
		}

		public void QueueUserWorkItem<T>(Action<T> task, T param)
		{
			lock (work)
			{
				work.Enqueue(delegate { task(param); });
				Monitor.PulseAll(work);
			}
		}

		public override void Cancel()
		{
			base.Cancel();
			lock (work)
			{
				// Pulsing under the lock makes a Run blocked in Monitor.Wait recheck cancellation.
				// Without it, Run would wait for the next queued item.
				Monitor.PulseAll(work);
			}
		}

		protected override void Run()
		{
			while (true)
			{
				Action next;
				lock (work)
				{
					while (work.Count == 0)
					{
						// Cancellation is checked only when the queue is empty, so items queued
						// before Cancel still run before Run returns.
						if (IsCancellationRequested) return;
						Monitor.Wait(work);
					}
					next = work.Dequeue();
				}
				// Runs outside the lock, so a task may queue more work. An exception here ends
				// Run, and later items do not run.
				next();
			}
		}
	}

	/// <summary>
	/// A process-wide source of message ids: thread-safe, increasing, and never 0 (0 means "no message id").
	/// </summary>
	internal class Counter
	{
		public static readonly Counter Instance = new Counter();
		private long value;

		public long NextValue()
		{
			long next = Interlocked.Increment(ref value);
			// The counter reaches 0 only after wrapping past long.MaxValue; one more increment
			// then keeps 0 free to mean "no message id".
			return next != 0 ? next : Interlocked.Increment(ref value);
		}
	}
}
