using System;
using System.Collections.Generic;
using System.Threading;
using Zennetia.GeoBase.Diagnostics;

namespace Zennetia.GeoBase.Navigation.Announcements
{
	/// <summary>
	/// Plays announcements one after another on its own thread: the items queued by Play are
	/// handed in order to PlaySyncImpl, which a wave or text-to-speech announcer implements.
	/// </summary>
	public abstract class Announcer : IAnnouncer
	{
		/// <summary>
		/// One announcement: its text (the words, or the sound names for a wave announcer), the
		/// folder of its sounds, and whether it is waiting in the queue.
		/// </summary>
		public class PlayItem
		{
			public string Path { get; set; } = string.Empty;
			public LazyString Text { get; set; } = LazyString.Empty;
			public bool Queued { get; internal set; }
		}

		/// <summary>Raised on the playing thread around each sound of an item.</summary>
		public event Action<PlayItem, string> BeginSound;
		public event Action<PlayItem, string> EndSound;

		readonly Queue<PlayItem> _queue = new Queue<PlayItem>();
		readonly Thread _thread;
		readonly bool _printFiles;
		bool _playing;
		bool _disposed;
		IExecutionContext _executionContext;

		internal AnnouncementGenerator AnnouncementGenerator;

		protected Announcer(string threadName, bool printFiles)
		{
			_printFiles = printFiles;
			BellEnabled = true;
			_thread = new Thread(PlayLoop) { Name = threadName, IsBackground = true };
			_thread.Start();
		}

		public UnitSystem Units { get; set; }

		public abstract ushort Volume { get; set; }

		public bool BellEnabled { get; set; }

		/// <summary>True while an item is queued or playing.</summary>
		public bool IsAnnouncementScheduled
		{
			get
			{
				lock (_queue)
					return _playing || _queue.Count > 0;
			}
		}

		/// <summary>Plays one item to its end on the calling thread.</summary>
		protected abstract void PlaySyncImpl(PlayItem item);

		/// <summary>Queues an item behind the ones already waiting.</summary>
		public void Play(PlayItem item)
		{
			lock (item)
				item.Queued = true;
			lock (_queue)
			{
				if (_disposed)
					throw new ObjectDisposedException(GetType().Name);
				_queue.Enqueue(item);
				Monitor.Pulse(_queue);
			}
		}

		protected void RaiseBeginSound(PlayItem item, string sound)
		{
			if (_printFiles)
				Log.Info("Playing {0}", sound);
			var handler = BeginSound;
			if (handler != null)
				handler(item, sound);
		}

		protected void RaiseEndSound(PlayItem item, string sound)
		{
			var handler = EndSound;
			if (handler != null)
				handler(item, sound);
		}

		void PlayLoop()
		{
			while (true)
			{
				PlayItem item;
				lock (_queue)
				{
					while (_queue.Count == 0 && !_disposed)
						Monitor.Wait(_queue);
					if (_disposed)
						return;
					item = _queue.Dequeue();
					_playing = true;
				}
				try
				{
					if (_executionContext != null)
						_executionContext.Execute(() => PlaySyncImpl(item));
					else
						PlaySyncImpl(item);
				}
				catch (Exception e)
				{
					Log.LogException(e, "Announcement failed");
				}
				finally
				{
					lock (item)
						item.Queued = false;
					lock (_queue)
						_playing = false;
				}
			}
		}

		public virtual void Bell()
		{
			if (BellEnabled && AnnouncementGenerator != null)
				Play(new PlayItem { Text = AnnouncementGenerator.GetBellAnnouncement() });
		}

		public virtual void Click()
		{
			if (AnnouncementGenerator != null)
				Play(new PlayItem { Text = AnnouncementGenerator.GetClickAnnouncement() });
		}

		public void SetAnnouncementExecutionContext(IExecutionContext executionContext)
		{
			_executionContext = executionContext;
		}

		public void SayMovement(NavigationEvent firstEvent, NavigationEvent secondEvent)
		{
			SayMovement(firstEvent, secondEvent, false);
		}

		public void SayMovement(NavigationEvent firstEvent, NavigationEvent secondEvent, bool force)
		{
			// One announcement at a time: a new one waits for none, it is dropped unless forced.
			if (AnnouncementGenerator == null || firstEvent == null || (!force && IsAnnouncementScheduled))
				return;
			Play(CreateMovementItem(firstEvent, secondEvent, DefaultMaxDistanceMovement1, DefaultMaxDistanceMovement2));
		}

		public string GetMovementInstuctions(NavigationEvent firstEvent, NavigationEvent secondEvent,
			double maxDistanceMovement1 = 300d, double maxDistanceMovement2 = 500d)
		{
			if (AnnouncementGenerator == null || firstEvent == null)
				return string.Empty;
			return CreateMovementItem(firstEvent, secondEvent, maxDistanceMovement1, maxDistanceMovement2).Text.ToString();
		}

		const double DefaultMaxDistanceMovement1 = 300d;
		const double DefaultMaxDistanceMovement2 = 500d;

		/// <summary>
		/// The first movement is said with its distance (only the distance when it is further than
		/// maxDistanceMovement1); the second follows it ("then ...") when it comes within
		/// maxDistanceMovement2 of the first.
		/// </summary>
		PlayItem CreateMovementItem(NavigationEvent firstEvent, NavigationEvent secondEvent,
			double maxDistanceMovement1, double maxDistanceMovement2)
		{
			if (secondEvent != null && secondEvent.GetDistance(DistanceUnit.METERS) <= maxDistanceMovement2
				&& firstEvent.GetDistance(DistanceUnit.METERS) <= maxDistanceMovement1)
				return AnnouncementGenerator.CreatePlayItem(firstEvent, true, secondEvent, false, (int)maxDistanceMovement1, Units);
			return AnnouncementGenerator.CreatePlayItem(firstEvent, true, (int)maxDistanceMovement1, Units);
		}

		public void SayMovementNote(NavigationEvent navEvent)
		{
			if (AnnouncementGenerator == null || navEvent == null || navEvent.IsNoteAnnounced)
				return;
			var instruction = AnnouncementGenerator.CreateInstruction();
			instruction.Event = navEvent;
			instruction.units = Units;
			navEvent.IsNoteAnnounced = true;
			Play(new PlayItem { Text = instruction.InstructionString });
		}

		public void SayArrival(NavigationEvent arrivalEvent)
		{
			if (AnnouncementGenerator == null || arrivalEvent == null)
				return;
			var instruction = AnnouncementGenerator.CreateInstruction();
			instruction.Event = arrivalEvent;
			instruction.units = Units;
			instruction.type = InstructionType.ReachedDest;
			Play(new PlayItem { Text = instruction.InstructionString });
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			lock (_queue)
			{
				_disposed = true;
				_queue.Clear();
				Monitor.PulseAll(_queue);
			}
		}
	}
}
