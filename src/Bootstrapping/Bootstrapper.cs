/*
 * Constructing a Bootstrapper only calls Runtime.NoOpHost.Initialize.
 */
namespace Bootstrapping
{
	class Bootstrapper
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Bootstrapper()
		{
			Runtime.NoOpHost.Initialize();
		}
	}
}
