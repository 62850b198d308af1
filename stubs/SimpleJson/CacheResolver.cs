// Stands in for SimpleJson's reflection cache: only the type names that src's MemberMapLoader delegate uses.
namespace SimpleJson.Reflection
{
    public class CacheResolver
    {
        public class MemberMap { }
    }
}
