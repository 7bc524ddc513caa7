// Stand-in for Il2CppInterop, the bridge between the plug-in's managed code and the game's IL2CPP
// objects. Here the "game" is managed too, so a delegate converts by rebinding and an
// Il2CppStructArray wraps a plain array.
using System;

namespace Il2CppInterop.Runtime
{
    public static class DelegateSupport
    {
        public static T ConvertDelegate<T>(Delegate d) where T : Delegate =>
            (T)Delegate.CreateDelegate(typeof(T), d.Target, d.Method);
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStructArray<T> where T : unmanaged
    {
        internal Il2CppStructArray(T[] items) => Items = items;

        internal T[] Items { get; }

        public static implicit operator Il2CppStructArray<T>(T[] items) => new Il2CppStructArray<T>(items);
    }
}
