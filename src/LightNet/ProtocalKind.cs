/*
 * Wire formats for LightNet; Binary implicitly takes the value 10353, one after Json.
 */
namespace LightNet
{
    public enum ProtocalKind
    {
        Json=10352,
        Binary,
    }
}
