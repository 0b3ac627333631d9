// A stand-in for Unity: the few engine types that the project's code calls.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
    }

    public class ScriptableObject : Object
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
    }

    public static class Resources
    {
        // Unity answers null when no asset lies at the path.
        public static T Load<T>(string path) where T : Object
        {
            return AssetStore.Find<T>(path).FirstOrDefault();
        }
    }
}
