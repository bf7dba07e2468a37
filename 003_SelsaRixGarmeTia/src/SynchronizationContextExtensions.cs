/*
 * Extension methods that run delegates on a SynchronizationContext, either blocking until a result
 * is returned or queuing work without waiting.
 */
using System;
using System.Threading;

namespace SelsaRix.GarmeTia
{
    public static class SynchronizationContextExtensions
    {
        public static T Execute<T>(this SynchronizationContext context, Func<T> func)
        {

            T res = default(T);
            // Send runs the delegate synchronously, so res is assigned before it is returned.
            context.Send(state => res = func(), null);
            return res;
        }

        public static void ExecuteAsync(this SynchronizationContext context, Action func)
        {
            // Post queues the delegate and returns at once, so exceptions from it never reach this
            // caller.
            context.Post(state => func(), null);
        }

        public static void ExecuteAsync<T>(this SynchronizationContext context, Action<T> func, T param)
        {
            context.Post(state => func(param), null);
        }

        public static void ExecuteAsync<T1, T2>(this SynchronizationContext context, Action<T1, T2> func, T1 param1, T2 param2)
        {
            context.Post(state => func(param1, param2), null);
        }
    }
}
