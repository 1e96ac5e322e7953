/*
 * Adds a Forget extension on Task whose body is empty and leaves the task untouched.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace TaskExtensions
{
    internal static class TaskHelpers
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Forget(this Task task)
        {
        }
    }
}
