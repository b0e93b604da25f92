/*
 * Declares two empty classes, AudioAttributes and VibrationEffect, without members.
 */
namespace ToolShed.Android.Media
{
	public class AudioAttributes
	{
	}

	public class VibrationEffect
	{
	}
}
