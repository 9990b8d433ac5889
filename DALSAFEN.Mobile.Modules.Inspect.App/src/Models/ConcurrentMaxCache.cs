/*
 * Keeps at most maxSize entries, evicting the earliest-added key once the count goes over the
 * limit. Reads do not change that order, so eviction follows insertion, not use.
 */
using System.Collections.Concurrent;

namespace DALSAFEN.Mobile.Modules.Inspect.App.Models;

internal class ConcurrentMaxCache<T1, T2>
{
    private readonly int _maxSize;
    private readonly ConcurrentDictionary<T1, T2> _cache = new();
    private readonly ConcurrentQueue<T1> _order = new();
    private readonly object _lock = new();

    public ConcurrentMaxCache(int maxSize) => _maxSize = maxSize;

    public T2 Get(T1 key)
    {
        if (!_cache.TryGetValue(key, out var value))
        {
            return default;
        }

        return value;
    }

    /// <summary>
    /// Only a new key is queued; adding a key already present leaves its value unchanged. With
    /// maxSize 2, adding A, B and then C makes the count 3, so A is dequeued and removed.
    /// </summary>
    public void Add(T1 key, T2 value)
    {
        if (_cache.TryAdd(key, value))
        {
            _order.Enqueue(key);
            lock (_lock) // Only lock during potential eviction
            {
                if (_cache.Count > _maxSize && _order.TryDequeue(out var keyToRemove))
                {
                    _cache.TryRemove(keyToRemove, out _);
                }
            }
        }
    }

    public void Clear()
    {
        while (_order.TryDequeue(out _)) { }
        _cache.Clear();
    }
}
