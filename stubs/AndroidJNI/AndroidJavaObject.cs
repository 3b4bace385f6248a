// Stand-in for Unity's AndroidJavaObject and AndroidJavaClass (UnityEngine.AndroidJNIModule). There is no Android here:
// every call returns a default (a string "", a Java object an inert AndroidJavaObject so chained calls go on, others
// default(T)) and does nothing.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        private static T Default<T>()
        {
            if (typeof(T) == typeof(string))
            {
                return (T)(object)"";
            }
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject("java.lang.Object");
            }
            return default(T);
        }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return Default<T>(); }
        public T CallStatic<T>(string methodName, params object[] args) { return Default<T>(); }
        public T Get<T>(string fieldName) { return Default<T>(); }
        public T GetStatic<T>(string fieldName) { return Default<T>(); }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
