namespace Zennetia.GeoBase.Util
{
    /// <summary>
    /// Function delegates whose result type parameter comes first, unlike Func.
    /// </summary>
    public delegate TResult Function<TResult>();

    public delegate TResult Function<TResult, T>(T arg);
}
