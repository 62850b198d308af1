// Engine stand-in: UnityEngine.Assertions (src only imports the namespace).
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
