// The tutorial scenes that the guide table names: InGameSceneSP and its machines.
namespace Host
{
    public static partial class Scenes
    {
        static void Tutorial(string scene)
        {
        }
    }
}
