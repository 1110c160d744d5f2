using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Almevex.Util
{
	/// <summary>
	/// Keeps track of background threads that must be joined, and joins them
	/// within an overall timeout.
	/// </summary>
	internal class ThreadJoinManager
	{
		/// <summary>
		/// The logger for this class.
		/// </summary>
		private static readonly Logger LOGGER = Logger.GetLogger(typeof(ThreadJoinManager));

		private readonly int timeoutMillis;
		private readonly object sync = new object();
		private readonly LinkedList<JoinableAlmevexThread> toJoin = new LinkedList<JoinableAlmevexThread>();

		/// <summary>
		/// Creates a manager that waits at most the given time for all registered threads.
		/// </summary>
		/// <param name="timeoutMillis">The overall join timeout; zero or less disables joining.</param>
		public ThreadJoinManager(int timeoutMillis)
		{
			this.timeoutMillis = timeoutMillis;
		}

		/// <summary>
		/// Registers threads to be joined later.
		/// </summary>
		public void RegisterThread(params AlmevexThread[] threads)
		{
			RegisterThread(false, threads);
		}

		/// <summary>
		/// Registers threads, optionally joining each of them straight away.
		/// </summary>
		public void RegisterThread(bool joinNow, params AlmevexThread[] threads)
		{
			Thread current = Thread.CurrentThread;
			foreach (AlmevexThread thread in threads)
			{
				if (thread == null)
					continue;
				bool joinThisNow = joinNow;
				// A thread cannot join itself because Join throws InvalidOperationException, so
				// the current thread is only queued for a later JoinAll.
				if (joinNow && thread.IsSameThread(current))
				{
					LOGGER.Debug("ThreadJoinManager will not immediately join the specified thread as requested because it is the current thread: " + thread);
					joinThisNow = false;
				}
				register(new JoinableAlmevexThread(thread), joinThisNow);
			}
		}

		/// <summary>
		/// Takes over all threads still waiting to be joined by another manager.
		/// </summary>
		public void RegisterThreadsFromManager(ThreadJoinManager other)
		{
			// Only the other manager's lock is held here; register takes this manager's lock
			// inside it and drops threads that have already terminated.
			lock (other.sync)
			{
				foreach (JoinableAlmevexThread thread in other.toJoin)
					register(thread, false);
				other.toJoin.Clear();
			}
		}

		/// <summary>
		/// Joins all registered threads within the timeout.
		/// </summary>
		/// <returns>true if all threads terminated in time.</returns>
		public bool JoinAll()
		{
			// With no positive timeout nothing is joined, and the queue is left as it is.
			if (timeoutMillis <= 0)
				return true;

			LOGGER.Debug("joinAll called...");
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			bool allJoined = true;
			int joined = 0;
			while (true)
			{
				JoinableAlmevexThread next;
				// One thread is taken off under the lock and joined outside it, so register can
				// keep adding threads while a join waits.
				lock (sync)
				{
					if (toJoin.First == null)
						break;
					next = toJoin.First.Value;
					toJoin.RemoveFirst();
				}

				// The timeout is shared by all threads, not given to each. With 5000 ms, a first
				// join that takes 3000 ms leaves 2000 ms for the rest.
				long remaining = timeoutMillis - stopwatch.ElapsedMilliseconds;
				if (remaining > 0L)
				{
					// doJoin comes first so that it still runs after an earlier thread failed to
					// end.
					allJoined = doJoin(next, (int)remaining) && allJoined;
					joined++;
				}
				else
				{
					// Once the time is spent, every thread still queued is warned about and
					// dropped without being joined.
					lock (sync)
					{
						logWarning(next, false);
						foreach (JoinableAlmevexThread thread in toJoin)
							logWarning(thread, false);
						toJoin.Clear();
					}
					return false;
				}
			}
			if (LOGGER.DebugEnabled())
				LOGGER.Debug("joinAll done, joined " + joined + " thread(s), after " + stopwatch.Elapsed);
			return allJoined;
		}

		private void register(JoinableAlmevexThread thread, bool joinNow)
		{
			if (thread.IsTerminated)
				return;
			if (joinNow)
			{
				LOGGER.Debug("Waiting for background thread to complete: " + thread);
				doJoin(thread, timeoutMillis);
			}
			if (!thread.IsTerminated)
			{
				LOGGER.Debug("Scheduling thread/service to be joined later: " + thread);
				lock (sync)
				{
					// Queuing also prunes entries that have ended in the meantime, so the list
					// does not keep dead threads.
					LinkedListNode<JoinableAlmevexThread> node = toJoin.First;
					while (node != null)
					{
						LinkedListNode<JoinableAlmevexThread> nextNode = node.Next;
						if (node.Value.IsTerminated)
							toJoin.Remove(node);
						node = nextNode;
					}
					toJoin.AddLast(thread);
				}
			}
		}

		private bool doJoin(JoinableAlmevexThread thread, int timeoutMillis)
		{
			bool interrupted = false;
			if (LOGGER.DebugEnabled())
				LOGGER.Debug("Now joining " + thread);
			// An interruption ends the wait early but is not rethrown; the result depends only on
			// whether the thread has ended.
			try
			{
				thread.Join(timeoutMillis);
			}
			catch (ThreadInterruptedException)
			{
				interrupted = true;
			}
			if (!thread.IsTerminated)
			{
				logWarning(thread, interrupted);
				return false;
			}
			return true;
		}

		private void logWarning(JoinableAlmevexThread thread, bool interrupted)
		{
			string reason = interrupted ? "Waiting thread was interrupted while" : "Timed out";
			if (!thread.IsTerminated)
				LOGGER.Warn(reason + " waiting for '" + thread + "' to terminate (timeout=" + timeoutMillis + "ms)");
		}

		/// <summary>
		/// Wraps a thread that is waiting to be joined.
		/// </summary>
		private class JoinableAlmevexThread
		{
			private readonly AlmevexThread thread;

			public JoinableAlmevexThread(AlmevexThread thread)
			{
				this.thread = thread;
			}

			public bool IsTerminated
			{
				get { return !thread.IsAlive; }
			}

			public void Join(int timeoutMillis)
			{
				if (thread.IsSameThread(Thread.CurrentThread))
					throw new InvalidOperationException("Cannot join thread from itself: " + thread.Name);
				thread.Join(timeoutMillis);
			}

			public override string ToString()
			{
				return thread.Name;
			}
		}
	}
}
