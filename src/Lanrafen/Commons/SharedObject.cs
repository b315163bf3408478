/*
 * Reference-counts a disposable object: each use call adds one to the count and each unuse call
 * takes one away. The unuse call that brings the count to zero or below disposes the object and
 * returns true.
 */
using System;

namespace Lanrafen.Commons
{
    public class SharedObject<T> where T : IDisposable
    {
        // Referenced object
        private T target;

        // Number of reference
        private int counter = 0;

        public SharedObject(T _target)
        {
            target = _target;
        }

        public T use()
        {
            if (target == null) return default(T);

            // Locks on the target itself so that concurrent count changes stay consistent.
            lock (target)
            {
                counter++;
                return target;
            }
        }

        public bool unuse()
        {
            lock (target)
            {
                counter--;
                if (counter <= 0)
                {
                    target.Dispose();
                    return true;
                }
                else
                    return false;
            }
        }
    }
}
