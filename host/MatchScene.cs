// The multiplayer match scene ("Game"): InGameSceneMP and its machine.
namespace Host
{
    public static partial class Scenes
    {
        static void Match()
        {
        }
    }
}
