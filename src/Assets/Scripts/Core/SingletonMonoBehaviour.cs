/*
 * Gives a MonoBehaviour subclass a static Instance that is found by searching the scene and then
 * cached.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

namespace QuavoTo
{
    public class SingletonMonoBehaviour<T>
        : MonoBehaviour where T : MonoBehaviour
    {
        static private T instance = null;

        static public T Instance
        {
            get
            {
                if (instance == null)
                    instance = (T)FindObjectOfType(typeof(T));

                return instance;
            }
        }

        /// <summary>
        /// Returns false until Instance has been read and found an object; the Equals check also
        /// treats a destroyed Unity object as absent.
        /// </summary>
        static public bool IsInstantiated()
        {
            return instance != null && !instance.Equals(null);
        }
    }
}
