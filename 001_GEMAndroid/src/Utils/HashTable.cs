/*
 * A dictionary wrapper whose put, get and remove each run under one lock, plus a single lazily
 * created UrlImageCache of drawables keyed by string.
 */
namespace Gem.Droid {
  using Android.Graphics.Drawables;
  using System.Collections.Generic;

  public class HashTable<TKey, TValue> {
    private object lockObj = new object();
    private Dictionary<TKey, TValue> hashset = new Dictionary<TKey, TValue>();

    public HashTable() {
    }

    /// <summary>
    /// Inserts a new key or replaces the existing value.
    /// </summary>
    public void Put(TKey key, TValue value) {
      lock (lockObj) {
        if (hashset.ContainsKey(key)) {
          hashset[key] = value;
        } else {
          hashset.Add(key, value);
        }
      }
    }

    /// <summary>
    /// Returns default (null for reference types) for a missing key, which cannot be told apart
    /// from a stored default.
    /// </summary>
    public TValue Get(TKey key) {
      var value = default(TValue);
      lock (lockObj) {
        if (hashset.ContainsKey(key)) {
          value = hashset[key];
        }
      }
      return value;
    }

    /// <summary>
    /// Removing a key that is absent does nothing.
    /// </summary>
    public void Remove(TKey key) {
      lock (lockObj) {
        hashset.Remove(key);
      }
    }
  }

  public class UrlImageCache : SoftReferenceHashTable<string, Drawable> {
    private static UrlImageCache instance;

    public UrlImageCache() {
    }

    /// <summary>
    /// Created on first access and shared afterwards.
    /// </summary>
    public static UrlImageCache Instance {
      get {
        if (instance == null) {
          instance = new UrlImageCache();
        }

        return instance;
      }
    }
  }
}
