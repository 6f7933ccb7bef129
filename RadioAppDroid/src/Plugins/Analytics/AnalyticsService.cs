/*
 * Implements the analytics interface by writing one info-level line per call to the Android log.
 * Each line starts with an upper-case word for the kind of call, followed by the call's arguments
 * separated by spaces. Nothing is sent anywhere else.
 */
using System;
using Android.Util;
using Radio.App.Plugins.Analytics;

namespace Radio.App.Droid.Plugins.Analytics
{
	/// <summary>
	/// Writes each analytics call to the Android log, under the ANALYTICS tag.
	/// </summary>
	public class AnalyticsService : IAnalyticsService
	{
		const string TAG = "ANALYTICS";

		public void SendTrace(string text, TraceLevel level)
		{
			Log.Info(TAG, "TRACE " + level + " " + text);
		}

		public void SendEvent(string category, string action, string label, int value = 0)
		{
			Log.Info(TAG, "EVENT " + category + " " + action + " " + label + " " + value);
		}

		public void SendException(string method, System.Exception ex, bool isFatal = false, params string[] tags)
		{
			// ex?.Message writes an empty message for a null exception, and the tags are joined
			// with commas, which gives an empty string when none are passed.
			Log.Info(TAG, "EXCEPTION " + method + (isFatal ? " FATAL " : " ") + ex?.Message + " " + string.Join(",", tags));
		}

		public void SendSocial(string network, string action, string target)
		{
			Log.Info(TAG, "SOCIAL " + network + " " + action + " " + target);
		}

		public void SendTiming(TimeSpan time, string category, string variable, string label)
		{
			// The cast truncates, so 12.9 ms prints as 12ms.
			Log.Info(TAG, "TIMING " + category + " " + variable + " " + label + " " + (int)time.TotalMilliseconds + "ms");
		}

		public void SendView(string screenName)
		{
			Log.Info(TAG, "VIEW " + screenName);
		}

		public void SetCustomDimension(int index, string value)
		{
			Log.Info(TAG, "DIMENSION " + index + " " + value);
		}

		public void SetCustomMetric(int index, int value)
		{
			Log.Info(TAG, "METRIC " + index + " " + value);
		}

		public void SetEndSession(bool value)
		{
			Log.Info(TAG, "END-SESSION " + value);
		}

		public void SetStartSession(bool value)
		{
			Log.Info(TAG, "START-SESSION " + value);
		}
	}
}
