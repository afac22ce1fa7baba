/*
 * One cached empty delegate for places that need an Action that does nothing.
 */
using System;

namespace Zennetia.Navigation.Util
{
    public static class NoOpAction
    {
        private static readonly Action _instance = () => { };
        public static Action Instance => _instance;
    }
}
