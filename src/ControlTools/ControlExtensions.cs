/*
 * Marshals actions onto the thread that owns a Windows Forms control. The Invoke variants block
 * until the action has run, and run it inline when the caller is already on that thread; the
 * BeginInvoke variants only queue it. The Safely variants accept a null control and skip controls
 * that are being or already disposed when called off-thread. They also swallow every exception
 * from marshaling or from the action itself, so failures are silent.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ControlTools
{
    internal static class ControlExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void BeginInvokeOnUi(this Control o, Action action)
        {
            // The action is queued to the control's thread, from the UI thread as well as off it.
            o.BeginInvoke(action);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InvokeOnUi(this Control o, Action action)
        {
            // This is also false when the control has no handle yet and no parent with one, and
            // then the action runs directly on the calling thread.
            if (o.InvokeRequired)
                o.Invoke(action);
            else
                action();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InvokeOnUiContainer(this ContainerControl o, Action action)
        {
            if (o.InvokeRequired)
                o.Invoke(action);
            else
                action();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void BeginInvokeSafely(this Control o, Action action)
        {
            if (o == null)
                return;
            if (o.InvokeRequired)
            {
                try
                {
                    // Calls to a disposed control throw, so this is checked before marshaling; the
                    // catch below still absorbs a disposal that happens after this check.
                    if (o.Disposing || o.IsDisposed)
                        return;
                    o.BeginInvoke(action);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    // Queued to the UI thread, like the call from another thread.
                    o.BeginInvoke(action);
                }
                catch (Exception)
                {
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InvokeSafely(this Control o, Action action)
        {
            if (o == null)
                return;
            if (o.InvokeRequired)
            {
                try
                {
                    if (o.Disposing || o.IsDisposed)
                        return;
                    o.Invoke(action);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    // Exceptions from the action are swallowed here too, so the caller cannot tell
                    // whether it completed.
                    action();
                }
                catch (Exception)
                {
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InvokeSafelyContainer(this ContainerControl o, Action action)
        {
            // Same rules as InvokeSafely, for ContainerControl receivers.
            if (o == null)
                return;
            if (o.InvokeRequired)
            {
                try
                {
                    if (o.Disposing || o.IsDisposed)
                        return;
                    o.Invoke(action);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    action();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
