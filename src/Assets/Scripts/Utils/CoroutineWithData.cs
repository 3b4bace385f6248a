/*
 * Starts the enumerator as a coroutine on the owner at once and stores each yielded value in
 * result. IsSuccess is true only while the last yielded value, or none yet, is null.
 */
using System.Collections;
using UnityEngine;

namespace QuavoTo
{
    public class CoroutineWithData
    {
        public Coroutine Coroutine { get; private set; }
        public object result;
        private IEnumerator _target;
        public bool IsSuccess { get { return result == null; } }

        public CoroutineWithData(MonoBehaviour owner_, IEnumerator target_)
        {
            _target = target_;
            Coroutine = owner_.StartCoroutine(Run());
        }

        private IEnumerator Run()
        {
            while (_target.MoveNext())
            {
                result = _target.Current;
                // Passing the target's value on to Unity keeps its waits, such as WaitForSeconds,
                // working.
                yield return result;
            }
        }
    } 
}
