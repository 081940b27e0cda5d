// Stand-in for the two members that only the mod loader's own build of Harmony has; both hand on
// to the real Lib.Harmony package.
namespace HarmonyLib
{
	public static class LoaderHarmonyExtensions
	{
		/// <summary>Applies the patch methods declared on one class, by their method-level attributes.</summary>
		public static void PatchAll(this Harmony harmony, System.Type type)
		{
			harmony.CreateClassProcessor(type).Patch();
		}

		public static void UnpatchSelf(this Harmony harmony)
		{
			harmony.UnpatchAll(harmony.Id);
		}
	}
}
