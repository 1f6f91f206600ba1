// Stand-in for the game's generated IL hook class IL.RegionState: each change to its manipulators edits
// the game method's body afresh (MonoMod.Cil.ILContext.Edit), and the game method runs the result.
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using MonoMod.Cil;

namespace IL
{
    public static class RegionState
    {
        static readonly List<ILManipulator> manipulators = new();
        /// <summary>The edited body that RegionState.AdaptRegionStateToWorld runs; null while no manipulator is added.</summary>
        public static DynamicMethod edited;

        public static event ILManipulator AdaptRegionStateToWorld
        {
            add { manipulators.Add(value); Apply(); }
            remove { manipulators.Remove(value); Apply(); }
        }

        static void Apply() => edited = manipulators.Count == 0 ? null : ILContext.Edit(
            typeof(global::RegionState).GetMethod("orig_AdaptRegionStateToWorld", BindingFlags.Instance | BindingFlags.NonPublic), manipulators);
    }
}
