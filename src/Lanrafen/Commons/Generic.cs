/*
 * Creates instances of T by finding the public constructor whose parameter types exactly equal the
 * generic arguments, then invoking it through reflection.
 */
using System;
using System.Runtime.CompilerServices;

namespace Lanrafen.Commons
{
    public static class Generic
    {
        public static T Construct<T, P1>(params P1[] p1)
        {
            // The array overload looks for a constructor that takes P1[]; if no constructor
            // matches, GetConstructor returns null and the Invoke call throws.
            return (T)typeof(T).GetConstructor(new Type[] { typeof(P1[]) }).Invoke(new object[] { p1 });
        }

        public static T Construct<T>() where T : new()
        {
            return new T();
        }

        public static T Construct<T, P1>(P1 p1)
        {
            return (T)typeof(T).GetConstructor(new Type[] { typeof(P1) }).Invoke(new object[] { p1 });
        }

        public static T Construct<T, P1, P2>(P1 p1, P2 p2)
        {
            return (T)typeof(T).GetConstructor(new Type[] { typeof(P1), typeof(P2) }).Invoke(new object[] { p1, p2 });
        }

        public static T Construct<T, P1, P2, P3>(P1 p1, P2 p2, P3 p3)
        {
            return (T)typeof(T).GetConstructor(new Type[] { typeof(P1), typeof(P2), typeof(P3) }).Invoke(new object[] { p1, p2, p3 });
        }
    }
}
