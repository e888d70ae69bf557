/*
 * Tracks whether the user is active by watching raw mouse input sent to a window and a low-level
 * keyboard hook, and raises UserActivityChanged when that state flips. Each input restarts a
 * one-shot timer, and if the timer elapses with no new input the user is marked inactive. The
 * owning form must pass its messages to WndProc so that WM_INPUT reaches ActivityDetected. Start
 * installs the hooks and arms the timer, and Stop removes them. Because active starts true, the
 * first event raised reports inactivity.
 */
using pelvovo.Common;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace myPBXwrap
{
	class UserAcitivityMonitor
	{
		/// <summary>
		/// In milliseconds; Start replaces it with its own interval.
		/// </summary>
		private const double DEFAULT_INTERVAL = 3000;

		private bool active = true;
		private bool running;
		private System.Timers.Timer timer;
		private System.Timers.ElapsedEventHandler timerHandler;
		private int keyboardHook;
		/// <summary>
		/// Held in a field so the delegate given to native code is not garbage-collected while the
		/// hook is installed.
		/// </summary>
		private User32.HookProc keyboardHookProcedure;

		public UserAcitivityMonitor()
		{
			timer = new System.Timers.Timer();
			// One-shot, so Enabled turns false when the timer elapses; TimerElapsed uses that to
			// tell whether input re-armed the timer.
			timer.AutoReset = false;
			timer.Interval = DEFAULT_INTERVAL;
			timerHandler = new System.Timers.ElapsedEventHandler(TimerElapsed);
		}

		public void Start(IntPtr hwnd, double interval)
		{
			if (!running && interval > 0)
			{
				running = true;
				active = true;
				timer.Interval = interval;
				timer.Elapsed += timerHandler;
				// The timer is armed only when both registrations succeed.
				if (RegisterMouseHook(hwnd) && RegisterKeyboardHook())
				{
					StartTimer();
				}
			}
		}

		public void Stop()
		{
			if (running)
			{
				UnregisterMouseHook();
				UnregisterKeyboardHook();
				StopTimer();
				timer.Elapsed -= timerHandler;
				running = false;
			}
		}

		public event UserActivityChangedHandler UserActivityChanged;

		private void StopTimer() => timer.Enabled = false;

		private void StartTimer()
		{
			// Toggling restarts the countdown from the full interval: with 3000 ms, input at 2900
			// ms moves inactivity to 5900 ms.
			timer.Enabled = false;
			timer.Enabled = true;
		}

		private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs args)
		{
			// Under the timer's lock with ActivityDetected: input that re-armed the timer since it
			// elapsed keeps the user active.
			lock (timer)
			{
				if (active && !timer.Enabled)
				{
					active = false;
					// Raised on a thread-pool thread while the lock is held, since no
					// SynchronizingObject is set.
					UserActivityChanged(this, new UserActivityChangedEventArgs(false));
				}
			}
		}

		private void ActivityDetected()
		{
			lock (timer)
			{
				if (!active)
				{
					active = true;
					UserActivityChanged(this, new UserActivityChangedEventArgs(true));
				}
				StartTimer();
			}
		}

		private bool RegisterKeyboardHook()
		{
			keyboardHookProcedure = new User32.HookProc(this.KeyboardHookProc);
			keyboardHook = User32.SetWindowsHookEx(User32.WH_KEYBOARD_LL, keyboardHookProcedure, IntPtr.Zero, 0);
			return keyboardHook != 0;
		}

		private bool RegisterMouseHook(IntPtr hwnd)
		{
			User32.RAWINPUTDEVICE[] Rid = new User32.RAWINPUTDEVICE[1];
			Rid[0].usUsagePage = User32.HID_USAGE_PAGE_GENERIC;
			Rid[0].usUsage = User32.HID_USAGE_GENERIC_MOUSE;
			// INPUTSINK delivers mouse input to hwnd even when it is not in the foreground.
			Rid[0].dwFlags = User32.RIDEV_INPUTSINK;
			Rid[0].hwndTarget = hwnd;

			return User32.RegisterRawInputDevices(Rid, (uint)Rid.Length, (uint)Marshal.SizeOf(Rid[0]));
		}

		private void UnregisterMouseHook()
		{
			User32.RAWINPUTDEVICE[] Rid = new User32.RAWINPUTDEVICE[1];
			Rid[0].usUsagePage = User32.HID_USAGE_PAGE_GENERIC;
			Rid[0].usUsage = User32.HID_USAGE_GENERIC_MOUSE;
			Rid[0].dwFlags = User32.RIDEV_REMOVE;
			// A removal request takes a null target window.
			Rid[0].hwndTarget = IntPtr.Zero;

			User32.RegisterRawInputDevices(Rid, (uint)Rid.Length, (uint)Marshal.SizeOf(Rid[0]));
		}

		private void UnregisterKeyboardHook()
		{
			if (keyboardHook != 0)
			{
				User32.UnhookWindowsHookEx(keyboardHook);
				keyboardHook = 0;
			}
		}

		public void WndProc(ref Message m)
		{
			if (m.Msg == User32.WM_INPUT)
			{
				ActivityDetected();
			}
		}

		private int KeyboardHookProc(int nCode, IntPtr wParam, IntPtr lParam)
		{
			ActivityDetected();
			// Passes the event on so other hooks and the target application still receive the
			// keystroke.
			return User32.CallNextHookEx(keyboardHook, nCode, wParam, lParam);
		}
	}
}
