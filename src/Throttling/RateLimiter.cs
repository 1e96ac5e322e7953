/*
 * Spaces runs of a callback so that each run starts at least an interval after the midpoint of the
 * previous run, with times in Unix milliseconds. Sync calls serialize on a monitor lock and sleep,
 * while async calls serialize on a one-slot semaphore and delay, so each path is serialized only
 * against itself. Both paths share isRunning and lastRun. The Try variants return false instead of
 * waiting when a run is in progress or the interval has not passed, and the other variants wait. A
 * non-positive interval runs the callback at once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Throttling
{
	internal class RateLimiter : IDisposable
	{
		private readonly object syncRoot;

		private readonly SemaphoreSlim asyncLock;

		/// <summary>
		/// Try variants read this without the lock, so they refuse early instead of queueing behind
		/// a run that holds it.
		/// </summary>
		private volatile bool isRunning;

		/// <summary>
		/// Zero makes the elapsed time huge, so the first run never waits.
		/// </summary>
		private long lastRun;

		public bool IsEnabled { get; set; }

		public int Interval { get; set; }

		public long LastRunMilliseconds
		{
			get
			{
				return lastRun;
			}
			private set
			{
				lastRun = value;
			}
		}

		public RateLimiter()
			: this(0)
		{
		}

		public RateLimiter(int interval)
		{
			syncRoot = new object();
			asyncLock = new SemaphoreSlim(1, 1);
			IsEnabled = true;
			Interval = interval;
		}

		public void Dispose()
		{
			asyncLock.Dispose();
		}

		public void ResetLastRun()
		{
			// After a reset the next run starts without waiting.
			LastRunMilliseconds = 0L;
		}

		public bool TryExecute(Action action)
		{
			return TryExecuteWithInterval(action, Interval);
		}

		public bool TryExecuteWithInterval(Action action, int interval)
		{
			return ExecuteCore(action, interval, isIgnore: true);
		}

		public void Execute(Action action)
		{
			ExecuteWithInterval(action, Interval);
		}

		public void ExecuteWithInterval(Action action, int interval)
		{
			ExecuteCore(action, interval, isIgnore: false);
		}

		private bool ExecuteCore(Action action, int interval, bool isIgnore)
		{
			if (action == null || !IsEnabled || (isIgnore && isRunning))
			{
				return false;
			}
			if (interval > 0)
			{
				lock (syncRoot)
				{
					// Checked again because IsEnabled may have been cleared while this call waited
					// for the lock.
					if (!IsEnabled)
					{
						return false;
					}
					try
					{
						isRunning = true;
						long start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
						long elapsed = start - LastRunMilliseconds;
						if (elapsed < interval)
						{
							if (isIgnore)
							{
								return false;
							}
							// Example: interval 1000 and elapsed 300 give a wait of 700. If the
							// clock moved back and elapsed is -500, the wait is 1500, which is
							// above the interval, so the sleep is capped at 1000.
							int wait = (int)((interval - elapsed) & int.MaxValue);
							if (wait > interval)
							{
								// Start is advanced by the sleep so that it stands for when the
								// action began, without reading the clock again.
								start += interval;
								Thread.Sleep(interval);
							}
							else
							{
								start += wait;
								Thread.Sleep(wait);
							}
						}
						// If the action throws, LastRunMilliseconds keeps its old value, and the
						// exception propagates after isRunning is cleared.
						action();
						long end = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
						// This records the midpoint of the run. Start 1000 and end 1400 give 1200.
						LastRunMilliseconds = end - (end - start) / 2;
					}
					catch (Exception)
					{
						throw;
					}
					finally
					{
						isRunning = false;
					}
					return true;
				}
			}
			// With no positive interval, runs take no lock, skip the timing and leave
			// LastRunMilliseconds as it is.
			action();
			return true;
		}

		public Task<bool> TryExecuteAsync(Func<Task> taskFunc)
		{
			return ExecuteAsyncCore(taskFunc, Interval, isIgnore: true, CancellationToken.None);
		}

		public Task<bool> TryExecuteAsyncCancellable(Func<Task> taskFunc, CancellationToken token)
		{
			return ExecuteAsyncCore(taskFunc, Interval, isIgnore: true, token);
		}

		public Task<bool> TryExecuteAsyncWithIntervalToken(Func<Task> taskFunc, int interval, CancellationToken token)
		{
			return ExecuteAsyncCore(taskFunc, interval, isIgnore: true, token);
		}

		public Task<bool> TryExecuteAsyncWithInterval(Func<Task> taskFunc, int interval)
		{
			return ExecuteAsyncCore(taskFunc, interval, isIgnore: true, CancellationToken.None);
		}

		public Task ExecuteAsync(Func<Task> taskFunc)
		{
			return ExecuteAsyncCore(taskFunc, Interval, isIgnore: false, CancellationToken.None);
		}

		public Task ExecuteAsyncCancellable(Func<Task> taskFunc, CancellationToken token)
		{
			return ExecuteAsyncCore(taskFunc, Interval, isIgnore: false, token);
		}

		public Task ExecuteAsyncWithInterval(Func<Task> taskFunc, int interval)
		{
			return ExecuteAsyncCore(taskFunc, interval, isIgnore: false, CancellationToken.None);
		}

		public Task ExecuteAsyncWithIntervalToken(Func<Task> taskFunc, int interval, CancellationToken token)
		{
			return ExecuteAsyncCore(taskFunc, interval, isIgnore: false, token);
		}

		private async Task<bool> ExecuteAsyncCore(Func<Task> taskFunc, int interval, bool isIgnore, CancellationToken token)
		{
			if (taskFunc == null || !IsEnabled || (isIgnore && isRunning))
			{
				return false;
			}
			if (interval > 0)
			{
				if (!IsEnabled)
				{
					return false;
				}
				// The token also cancels the wait for the lock. That wait stays outside the try, so a
				// cancelled wait releases no lock it never took.
				await asyncLock.WaitAsync(token).ConfigureAwait(continueOnCapturedContext: false);
				try
				{
					isRunning = true;
					long start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
					long elapsed = start - LastRunMilliseconds;
					if (elapsed < interval)
					{
						if (isIgnore)
						{
							// Returning here still releases the semaphore through the finally
							// block.
							return false;
						}
						int wait = (int)((interval - elapsed) & int.MaxValue);
						if (wait > interval)
						{
							start += interval;
							// A cancelled delay throws before taskFunc runs, so
							// LastRunMilliseconds stays unchanged and the semaphore is still
							// released.
							await Task.Delay(interval, token).ConfigureAwait(continueOnCapturedContext: false);
						}
						else
						{
							start += wait;
							await Task.Delay(wait, token).ConfigureAwait(continueOnCapturedContext: false);
						}
					}
					await taskFunc().ConfigureAwait(continueOnCapturedContext: false);
					long end = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
					LastRunMilliseconds = end - (end - start) / 2;
					return true;
				}
				catch (Exception)
				{
					throw;
				}
				finally
				{
					isRunning = false;
					asyncLock.Release();
				}
			}
			// Here there is no semaphore, isRunning is not set, and no time is recorded, as on the
			// sync path.
			await taskFunc().ConfigureAwait(continueOnCapturedContext: false);
			return true;
		}
	}
}
