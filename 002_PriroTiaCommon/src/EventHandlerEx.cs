namespace PriroTia.Common
{
    public static class EventHandlerEx
    {
        /// <summary>
        /// Each subscriber is invoked in its own try, so one failing handler is logged without
        /// stopping the rest. The outer try covers failures from obtaining the invocation list.
        /// </summary>
        public static void InvokeSafe(this EventHandler eventHandler, object sender, EventArgs e)
        {
            if (eventHandler == null) return;

            try
            {
                foreach (var target in eventHandler.GetInvocationList())
                {
                    try { target.DynamicInvoke(sender, e); }
                    catch (Exception ex) { Log.Error(ex, suppress: false); }
                }
            }
            catch (Exception ex) { Log.Error(ex, suppress: false); }
        }

        /// <summary>
        /// Same per-subscriber isolation as the non-generic overload.
        /// </summary>
        public static void InvokeSafe<T>(this EventHandler<T> eventHandler, object sender, T e)
        {
            if (eventHandler == null) return;

            try
            {
                foreach (var target in eventHandler.GetInvocationList())
                {
                    try { target.DynamicInvoke(sender, e); }
                    catch (Exception ex) { Log.Error(ex, suppress: false); }
                }
            }
            catch (Exception ex) { Log.Error(ex, suppress: false); }
        }

        /// <summary>
        /// Same per-subscriber isolation as InvokeSafe for event handlers; DynamicInvoke wraps
        /// subscriber exceptions in TargetInvocationException before logging.
        /// </summary>
        public static void InvokeSafe(this Action eventHandler)
        {
            if (eventHandler == null)
                return;

            try
            {
                foreach (var target in eventHandler.GetInvocationList())
                {
                    try { target.DynamicInvoke(); }
                    catch (Exception ex) { Log.Error(ex, suppress: false); }
                }
            }
            catch (Exception ex) { Log.Error(ex, suppress: false); }
        }

        public static void InvokeSafe<T1>(this Action<T1> eventHandler, T1 p1)
        {
            if (eventHandler == null)
                return;

            try
            {
                foreach (var target in eventHandler.GetInvocationList())
                {
                    try { target.DynamicInvoke(p1); }
                    catch (Exception ex) { Log.Error(ex, suppress: false); }
                }
            }
            catch (Exception ex) { Log.Error(ex, suppress: false); }
        }

        public static void InvokeSafe<T1, T2>(this Action<T1, T2> eventHandler, T1 p1, T2 p2)
        {
            if (eventHandler == null)
                return;

            try
            {
                foreach (var target in eventHandler.GetInvocationList())
                {
                    try { target.DynamicInvoke(p1, p2); }
                    catch (Exception ex) { Log.Error(ex, suppress: false); }
                }
            }
            catch (Exception ex) { Log.Error(ex, suppress: false); }
        }

        public static void InvokeSafe<T1, T2, T3>(this Action<T1, T2, T3> eventHandler, T1 p1, T2 p2, T3 p3)
        {
            if (eventHandler == null)
                return;

            try
            {
                foreach (var target in eventHandler.GetInvocationList())
                {
                    try { target.DynamicInvoke(p1, p2, p3); }
                    catch (Exception ex) { Log.Error(ex, suppress: false); }
                }
            }
            catch (Exception ex) { Log.Error(ex, suppress: false); }
        }
    }
}
