// Stand-in for the Realm object database's TypeInfoHelper.
using System.Reflection;

namespace Realms
{
    public static class TypeInfoHelper
    {
        public static TypeInfo GetInfo<T>()
        {
            return typeof(T).GetTypeInfo();
        }
    }
}
