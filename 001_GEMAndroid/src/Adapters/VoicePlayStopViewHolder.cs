/*
 * Groups an ImageView, a path string and a playing flag in one Java.Lang.Object subclass, so
 * Android APIs that take Java objects can hold it.
 */
using System;
using Android.Animation;
using Android.Media;
using Android.Views;
using Android.Graphics;
using Android.Widget;
using Android.Content;

using Java;
using Java.Lang;
using Math = System.Math;

namespace Gem.Droid
{
	public class VoicePlayStopViewHolder : Java.Lang.Object
	{
		public ImageView Image { get; set; }

		public string Path { get; set; }

		public bool IsPlaying { get; set; }
	}
}
