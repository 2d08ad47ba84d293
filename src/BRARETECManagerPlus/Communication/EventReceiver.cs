/*
 * Polls the web API for notifications every ten seconds through one lazily created shared
 * instance, and raises Notified with each non-empty result. Start creates and runs the timer; each
 * tick reads the latest login, does nothing when there is none, and passes the request to
 * WebApiClient.GetNotificationAsync, whose list goes to NotifyEvent. Release disposes the shared
 * instance so the next Instance access builds a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

namespace Garlatix.BRARETECManagerPlus.Communication
{
	public class EventReceiver : IDisposable
	{
		/// <summary>
		/// 10 * 1000 ms gives a 10-second wait between ticks, counted again from each restart after
		/// a request.
		/// </summary>
		private const int INTERVAL_MSEC = 10 * 1000;

		private static EventReceiver _receiver;
		public static EventReceiver Instance {
			get {
				if (_receiver == null) {
					_receiver = new EventReceiver();
				}
				return _receiver;
			}
		}

		private System.Timers.Timer _timer;

		public event EventHandler<List<NotificationInfo>> Notified;

		private EventReceiver()
		{
		}

		public static void Release()
		{
			if (_receiver != null) {
				_receiver.Dispose();
				_receiver = null;
			}
		}

		public void Dispose()
		{
			if (_timer != null) {
				_timer.Stop();
				_timer.Elapsed -= OnTimerFired;
				_timer = null;
			}
		}

		public void Start()
		{
			_timer = new System.Timers.Timer(INTERVAL_MSEC);
			_timer.Elapsed += OnTimerFired;
			_timer.Start();
		}

		/// <summary>
		/// Timer ticks arrive on a thread-pool thread, and the continuation below also runs off the
		/// UI thread, so Notified handlers are raised there too.
		/// </summary>
		private void OnTimerFired(object sender, EventArgs e)
		{
			LoginData loginData = LoginDataManager.Instance.LatestLogin;
			if (loginData == null) {
				return;
			}

			// The timer is stopped while a request is pending so polls never overlap; it restarts
			// after the result is handled, also when the request failed, unless disposed meanwhile.
			_timer.Stop();

			var client = new WebApiClient();
			client.GetNotificationAsync(loginData).ContinueWith(task => {
				try {
					NotifyEvent(task.Result);
				} finally {
					_timer?.Start();
				}
			});

		}

		private void NotifyEvent(List<NotificationInfo> list)
		{
			// A failed request (null) and an empty list raise nothing, so handlers always receive
			// at least one item.
			if (list == null || list.Count == 0) {
				return;
			}
			Notified?.Invoke(this, list);
		}
	}
}
