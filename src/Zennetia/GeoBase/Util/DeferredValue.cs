namespace Zennetia.GeoBase.Util
{
    /// <summary>
    /// A value computed by its function on the first successful GetValue and kept afterwards.
    /// </summary>
    public class DeferredValue<T>
    {
        private readonly object sync = new object();
        private Function<T> factory;
        private T value;

        public DeferredValue(Function<T> factory)
        {
            this.factory = factory;
        }

        public T GetValue()
        {
            lock (sync)
            {
                if (factory != null)
                {
                    value = factory();
                    factory = null;
                }
                return value;
            }
        }
    }
}
