/*
 * Wraps a value-producing delegate so that reads within a set number of milliseconds of the last
 * fetch return the stored value instead of calling the delegate again.
 */
using System;
namespace PritaNoService.Util.Streamlabs
{
    class CachedItem<T>
    {
        private readonly Func<T> getter;
        private readonly long cacheTimeMS;
        private T value;
        private long lastUpdated = 0;

        public CachedItem(Func<T> getter, long cacheTimeMS)
        {
            this.getter = getter;
            this.cacheTimeMS = cacheTimeMS;
        }

        public T GetValue()
        {
            long currentTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            // lastUpdated starts at 0, so the first call fetches. With cacheTimeMS 500, a read 400
            // ms after a fetch returns the stored value, and a read at 600 ms fetches again.
            if (currentTime - lastUpdated > cacheTimeMS)
            {
                value = getter.Invoke();
                lastUpdated = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            }
            return value;
        }
    }
}
