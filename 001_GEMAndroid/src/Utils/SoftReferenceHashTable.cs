namespace Gem.Droid {
  using System;
  using System.Collections.Generic;

  // A table whose values may be collected when nothing else holds them (a cache); Get then answers null.
  public class SoftReferenceHashTable<TKey, TValue> where TValue : class {
    private Dictionary<TKey, WeakReference<TValue>> table = new Dictionary<TKey, WeakReference<TValue>>();

    public void Put(TKey key, TValue value) {
      // Both methods take this lock, as Dictionary is not built for concurrent use.
      lock (table) {
        table[key] = new WeakReference<TValue>(value);
      }
    }

    public TValue Get(TKey key) {
      lock (table) {
        WeakReference<TValue> reference;
        TValue value;
        if (table.TryGetValue(key, out reference) && reference.TryGetTarget(out value)) {
          return value;
        }
        // A collected entry is removed only when its key is looked up again.
        table.Remove(key);
        return null;
      }
    }
  }
}
