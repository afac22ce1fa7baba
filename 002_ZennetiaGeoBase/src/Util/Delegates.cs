/*
 * Generic delegates that return T from zero to three arguments; the two- and three-argument forms
 * are internal.
 */
namespace Zennetia.GeoBase.Util
{
    public delegate T Function<T>();
    public delegate T Function<T, T1>(T1 arg1);
    internal delegate T Function<T, T1, T2>(T1 arg1, T2 arg2);
    internal delegate T Function<T, T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
}
