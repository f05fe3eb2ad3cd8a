namespace Amazon.CloudDrive.Helpers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Reactive;
    using System.Reactive.Concurrency;
	using System.Reactive.Linq;
	using System.Reactive.Subjects;
	using Amazon.CloudDrive.Database;
	using Serilog;

	public static class ObservableExtensions
	{
		/// <summary>
		/// Holds back each window until its first element, error or completion, so an empty window
		/// that is still open is never handed downstream. Windows are replayed, so late subscribers
		/// still see all items.
		/// </summary>
		static IObservable<IObservable<TSource>> DelayWindowOpeningUntilFirstOnNext<TSource>(this IObservable<IObservable<TSource>> source)
		{
			return Observable.Create<IObservable<TSource>>(obs =>
			{
				var replay = new ReplaySubject<TSource>();
				var replayAnnounced = false;
				return source.Subscribe(x =>
				{
					x.Subscribe(
						y =>
						{
							replay.OnNext(y);
							if (!replayAnnounced)
							{
								replayAnnounced = true;
								obs.OnNext(replay);
							}
						},
						exc =>
						{
							replay.OnError(exc);
							if (!replayAnnounced)
							{
								replayAnnounced = true;
								obs.OnNext(replay);
							}
							// Reset so the next inner window gets a fresh replay subject and is
							// announced again.
							replayAnnounced = false;
							replay = new ReplaySubject<TSource>();
						},
						() =>
						{
							replay.OnCompleted();
							if (!replayAnnounced)
							{
								replayAnnounced = true;
								obs.OnNext(replay);
							}
							replayAnnounced = false;
							replay = new ReplaySubject<TSource>();
						});

				}, obs.OnError, obs.OnCompleted);
			});
		}
        
		/// <summary>
		/// Batches lists into one onNext call per acquired write lock. While the lock is held, new
		/// lists fill the next window and are written together on the following call. Empty lists
		/// are dropped.
		/// </summary>
		public static IDisposable BufferUntilDatabaseWriteConnectionLockAquired<TSource>(this IObservable<IList<TSource>> source, Action<IList<TSource>> onNext, BaseDatabase db, string reason, TimeSpan timeout)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (onNext == null)
				throw new ArgumentNullException("onNext");
			if (db == null)
				throw new ArgumentNullException("db");
			if (reason == null)
				throw new ArgumentNullException("reason");

			var closeWindow = new Subject<Unit>();

			return source
                .Where(x => x.Count != 0)
				.Window(() => closeWindow)
				.DelayWindowOpeningUntilFirstOnNext()
				.Subscribe(o =>
				{
					using (db.GetWriteConnectionLock(reason, timeout))
					{
						// Closes the current window before draining it, so Wait below can finish;
						// lists arriving later go to the next window.
						closeWindow.OnNext(Unit.Default);
						// Blocks while holding the lock until the closed window is drained and
						// flattens all its lists into one batch.
						var updates = o.SelectMany(x => x).ToList().Wait();
						onNext(updates);
					}
				});
		}

		/// <summary>
		/// Emits the last count items after every element, oldest first, as a new list. For
		/// example, count 3 over 1,2,3,4 gives [1],[1,2],[1,2,3],[2,3,4]. The queue is shared by
		/// all subscriptions.
		/// </summary>
		public static IObservable<List<TSource>> SlidingBuffer<TSource>(this IObservable<TSource> source, int count)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			var buffer = new Queue<TSource>();
			return Observable.Create<List<TSource>>(obs => source.Subscribe(t => {
				buffer.Enqueue(t);
				while (buffer.Count > count)
					buffer.Dequeue();
				obs.OnNext(new List<TSource>(buffer.ToArray()));
			}, obs.OnError, obs.OnCompleted));
		}
        
		/// <summary>
		/// Given a time window and a threshold, signals when the event
		/// count in the current time window reaches the threshold.
		/// After the threshold has been reached, the window is cleared and counting starts over.
		/// </summary>
		/// <param name="countFunc">A function to calculate how many events were in an single event parameter instance.</param>
		/// <param name="getTimeWindow">The sliding time window we will consider for checking threshold.</param>
		/// <param name="getThreshold">The number of events in the window at which a signal is published.</param>
		/// <param name="schedulers">Schedulers to use.</param>
		/// <returns>An observable that signals each time the threshold is reached.</returns>
		public static IObservable<Unit> PublishAfterExceedingThresholdInSlidingTimeBuffer<T>(this IObservable<T> source, Func<T, int> countFunc, Func<TimeSpan> getTimeWindow, Func<int> getThreshold, ISchedulers schedulers)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (countFunc == null)
				throw new ArgumentNullException("countFunc");
			if (getTimeWindow == null)
				throw new ArgumentNullException("getTimeWindow");
			if (getThreshold == null)
				throw new ArgumentNullException("getThreshold");
			if (schedulers == null)
				throw new ArgumentNullException(nameof(schedulers));

			return Observable.Create<Unit>(
				o =>
				{
					var buffer = new Queue<Timestamped<T>>();
					return source.Timestamp(schedulers.TaskpoolScheduler)
						.Subscribe(tx =>
						{
							// Window and threshold are read again on every element, so changes
							// apply from the next event.
							var window = getTimeWindow();
							var threshold = getThreshold();
							// Drops entries older than now minus window before adding the new one.
							// For example, with a 10s window at t=25s, entries stamped before 15s
							// are removed.
							var removeTime = schedulers.TaskpoolScheduler.Now - window;
							while (buffer.Count > 0 && buffer.Peek().Timestamp < removeTime)
								buffer.Dequeue();
							buffer.Enqueue(tx);
							var currentSum = buffer.Select(x => countFunc(x.Value)).Sum();
							App.Logger.Debug("added {0} events for {1} to the current window which has a count of {2}", countFunc(tx.Value), typeof (T).Name, currentSum);
							if (currentSum >= threshold)
							{
								o.OnNext(Unit.Default);
								// Counting restarts from zero after each signal.
								buffer.Clear();
							}
						}, o.OnError, o.OnCompleted);
				});
		}

		const string TraceFormat = "{0}{1}: {2}({3})";

		public static IObservable<TSource> Trace<TSource>(this IObservable<TSource> source, string name)
		{
		    if (source == null) throw new ArgumentNullException(nameof(source));
		    if (name == null) throw new ArgumentNullException(nameof(name));
		    return Trace(source, name, m => System.Diagnostics.Trace.WriteLine(m));
		}


		public static IObservable<TSource> Trace<TSource>(this IObservable<TSource> source, string name, ILogger logger)
		{
		    if (source == null) throw new ArgumentNullException(nameof(source));
		    if (name == null) throw new ArgumentNullException(nameof(name));
		    if (logger == null) throw new ArgumentNullException(nameof(logger));
		    return Trace(source, name, m => logger.Information(m));
		}

		/// <summary>
		/// Outputs a message when a sequence is subscribed, produces a value, errors, completes, or is disposed.
		/// </summary>
		/// <typeparam name="TSource">The type of the observable events.</typeparam>
		/// <param name="source">A sequence.</param>
		/// <param name="name">The name of this observable, used for identifying when multiple sequences are tracing.</param>
		/// <param name="traceOutput">An action that receives each formatted trace message.</param>
		/// <returns>The observable sequence.</returns>
		public static IObservable<TSource> Trace<TSource>(this IObservable<TSource> source, string name, Action<string> traceOutput)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (name == null)
				throw new ArgumentNullException("name");
			if (traceOutput == null)
				throw new ArgumentNullException("traceOutput");
			// Shared across subscriptions, so each subscription gets a numbered id such as "name1"
			// and "name2" in the output.
			var tracersCreated = 0;
			
			return
				Observable.Create<TSource>(
					observer =>
					{
                        var traceId = ++tracersCreated;
                        Action<string, object> trace =
							(m, v) =>
							{
							    traceOutput(string.Format(TraceFormat, name, traceId, m, v));
							};
						trace("Subscribe", "");
						var disposable = source.Subscribe(v =>
															  {
																  trace("OnNext", v);
																  observer.OnNext(v);
															  },
														  e =>
														  {
															  trace("OnError", "");
															  observer.OnError(e);
														  },
														  () =>
														  {
															  trace("OnCompleted", "");
															  observer.OnCompleted();
														  });
						return () =>
						{
							trace("Dispose", "");
							disposable.Dispose();
						};
					});
		}

		/// <summary>
		/// Passes the first value, then ignores the rest until sampleDuration after that value; the
		/// next value then opens a new window.
		/// </summary>
		public static IObservable<TSource> SampleFirst<TSource>(this IObservable<TSource> source, TimeSpan sampleDuration, IScheduler scheduler = null)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			scheduler = scheduler ?? Scheduler.Default;
			return source.Publish(ps => // publish values so that all subscribers get all the data
					ps.Window(() => // create a new window for each cycle
						ps.Delay(sampleDuration, scheduler) // with each sample duration starting with the first publish event.
					).SelectMany(o => o.Take(1))); // for each sampleDuration window, only get the first value.
		} 


		public static IDisposable SubscribeOnError<TSource>(this IObservable<TSource> source, Action<Exception> onError)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (onError == null)
				throw new ArgumentNullException(nameof(onError));
			// Values are ignored; only errors are handled. Completion is not observed.
			return source.Subscribe(_ => { }, onError);
		}

		public static IObservable<Unit> ToUnit<T>(this IObservable<T> source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			return source.Select(_ => Unit.Default);
		}

		public static IObservable<T> Delay<T>(this IObservable<T> source, Func<T,TimeSpan> durationSelector, IScheduler scheduler)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			if (durationSelector == null)
				throw new ArgumentNullException(nameof(durationSelector));
			if (scheduler == null)
				throw new ArgumentNullException(nameof(scheduler));

			// Each value gets its own timer, so output order follows due times rather than input
			// order.
			return source.SelectMany(t => Observable.Timer(durationSelector(t), scheduler).Select(_ => t));
		}
	}
}
