/*
 * Releases a resource held in a field once: Interlocked.Exchange swaps in the empty value and
 * returns the old one, so only a caller receiving a non-empty value runs the deleter.
 */
using System;
using System.Threading;
using Android.OS;

namespace Gem.Droid
{
	public static class DeleteUtils
	{
		public static void Delete(ref IntPtr pointer, IntPtr emptyValue, Action<IntPtr> deleter)
		{
			var handle = Interlocked.Exchange(ref pointer, emptyValue);
			if (!emptyValue.Equals(handle))
			{
				deleter(handle);
			}
		}

		public static void Delete(ref int pointer, int emptyValue, Action<int> deleter)
		{
			var handle = Interlocked.Exchange(ref pointer, emptyValue);
			if (!emptyValue.Equals(handle))
			{
				deleter(handle);
			}
		}

		public static void Delete<T>(ref T obj, Action<T> deleter) where T : class
		{
			var local = Interlocked.Exchange(ref obj, null);
			if (local != null)
			{
				// Errors from the deleter are logged here instead of thrown.
				try
				{
					deleter(local);
				}
				catch (Exception ex)
				{
					Gem.Droid.DebugUtils.LogException(ex);
				}
			}		
		}
	}
}
