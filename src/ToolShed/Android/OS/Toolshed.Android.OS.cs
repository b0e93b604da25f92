/*
 * Gives Unity code access to Android platform information. Build.Version asks Java for
 * android.os.Build.VERSION.SDK_INT once, in its static constructor, and caches the value. Vibrator
 * declares vibration calls that take a duration, a pattern or an effect.
 */
using System;
using UnityEngine;
using ToolShed.Android.Media;

namespace ToolShed.Android.OS
{
	public class Build
	{
		public static class Version
		{
			/// <summary>
			/// Runs the first time Version is touched, so the JNI lookup happens only once for each
			/// run.
			/// </summary>
			static Version()
			{
				using (var version = new AndroidJavaClass("android.os.Build$VERSION"))
				{
					api = version.GetStatic<int>("SDK_INT");
				}
			}

			/// <summary>
			/// The private setter keeps the cached API level fixed after the static constructor
			/// sets it.
			/// </summary>
			public static int api { get; private set; }
		}
	}

    public static class Vibrator
    {

        public static bool hasAmplitudeControl { get; private set; }
        public static bool hasVibrator { get; private set; }

        public static void Cancel() { }


        public static void Vibrate(long milliseconds, int amplitude = -1) { }

        public static void Vibrate(long[] pattern, int repeat) { }
        public static void Vibrate(long[] pattern, int repeat, AudioAttributes attributes) { }

        public static void Vibrate(VibrationEffect vibe) { }
        public static void Vibrate(VibrationEffect vibe, AudioAttributes attributes) { }
        public static void Vibrate(AndroidJavaObject vibe, AndroidJavaObject attributes = null) { }
    }

}
