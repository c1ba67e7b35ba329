using MelonLoader;

namespace Competitive
{
	public static partial class Patches
	{
		/// <summary>
		/// Logs exceptions passed to this finalizer.
		/// </summary>
		public static class Finalizer
		{
			/// <summary>
			/// Harmony finalizer: logs any exception from the patched method.
			/// </summary>
			public static void Handler(System.Exception __exception)
			{
				if (__exception == null) return;
				Melon<Competitive>.Logger.Error(__exception);
			}
		}
	}
}
