/// <summary>
/// Callback signatures shared by the UI, the HTTP layer and the network clients.
/// </summary>
namespace Delegates
{
    public delegate void VoidCallback();
    public delegate void IntCallback(int value);
    public delegate void FloatCallback(float value);
    public delegate void ObjectCallback<T>(T obj);
    public delegate void ObjectCallback2<T1, T2>(T1 obj1, T2 obj2);
}
