/*
 * Null-conditional extension methods: `_` runs the action or function only when the receiver is
 * non-null, and the function form otherwise returns default(TResult).
 */
using System;

namespace Torteza {
    public static class NullObject {
        public static void _<T>(this T obj, Action<T> action) {
            if (obj != null) {
                action(obj);
            }
        }

        public static TResult _<TSource, TResult>(this TSource obj, Func<TSource, TResult> func) {
            return obj == null ? default(TResult) : func(obj);
        }
    }
}
