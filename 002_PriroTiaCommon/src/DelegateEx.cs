using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PriroTia.Common
{
    /// <summary>
    /// Conditional helpers that let a bool drive an action or value selection; only the chosen
    /// branch is ever evaluated.
    /// </summary>
    public static class DelegateEx
    {
        public static void If(this bool cond, Action thenExpr)
        {
            if (cond) thenExpr();
        }

        public static void If(this bool cond, Action thenExpr, Action elseExpr)
        {
            if (cond) thenExpr();
            else elseExpr();
        }

        public static T If<T>(this bool cond, Func<T> thenExpr, Func<T> elseExpr)
            => cond ? thenExpr() : elseExpr();

        /// <summary>
        /// Inverse of If: thenExpr runs when cond is false, elseExpr when it is true.
        /// </summary>
        public static T Unless<T>(this bool cond, Func<T> thenExpr, Func<T> elseExpr)
            => cond ? elseExpr() : thenExpr();

        /// <summary>
        /// Invokes each subscriber in order and folds its return value into initialValue with
        /// aggregator. One throwing subscriber aborts the whole fold, is logged and yields false
        /// with default result.
        /// </summary>
        public static bool TryMulticastInvokeSafe<T>(this Func<T> @event, T argument, T initialValue, Func<T, T, T> aggregator, [MaybeNullWhen(false)] out T result)
        {
            if (@event != null)
            {
                try
                {
                    result = initialValue;
                    // Walking the invocation list is needed because invoking a multicast Func
                    // directly would keep only the last return value.
                    foreach (var target in @event.GetInvocationList())
                        result = aggregator(result, (T)target.DynamicInvoke());

                    return true;
                }
                catch (Exception ex) { Log.Error(ex, suppress: false); }
            }

            // Reached on a null delegate or after any failure, so callers must check the return
            // value before using result.
            result = default;
            return false;
        }

        /// <summary>
        /// Same fold as above for a one-argument Func whose return type differs from its argument
        /// type.
        /// </summary>
        public static bool TryMulticastInvokeSafe<T1, T2>(this Func<T1, T2> @event, T1 argument, T2 initialValue, Func<T2, T2, T2> aggregator, [MaybeNullWhen(false)] out T2 result)
        {
            if (@event != null)
            {
                try
                {
                    result = initialValue;
                    foreach (var target in @event.GetInvocationList())
                        result = aggregator(result, (T2)target.DynamicInvoke(argument));

                    return true;
                }
                catch (Exception ex) { Log.Error(ex, suppress: false); }
            }

            result = default;
            return false;
        }

        [return: NotNullIfNotNull(nameof(source))]
        public static Delegate Cast(this Delegate source, Type type)
        {
            if (source == null) return null;

            // Rebinds the same target and method to another delegate type; the signatures must be
            // compatible or CreateDelegate throws.
            return Delegate.CreateDelegate(type, source.Target, source.Method);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)][return: NotNullIfNotNull(nameof(source))]
        public static T Cast<T>(this Delegate source) where T : Delegate
            => source.Cast(typeof(T)) as T;

        /// <summary>
        /// Rewrites runtime-internal delegate fields by name via reflection. The method pointer is
        /// taken from the auxiliary pointer, which is then zeroed, so the order of these writes
        /// matters.
        /// </summary>
        public static void SetTarget(this Delegate del, object target)
        {
            var targetField = del.GetType().GetField("_target", BindingFlags.Instance | BindingFlags.NonPublic);
            targetField.SetValue(del, target);

            var ptrField = del.GetType().GetField("_methodPtr", BindingFlags.Instance | BindingFlags.NonPublic);
            var auxField = del.GetType().GetField("_methodPtrAux", BindingFlags.Instance | BindingFlags.NonPublic);
            ptrField.SetValue(del, auxField.GetValue(del));
            auxField.SetValue(del, IntPtr.Zero);
        }
    }
}
