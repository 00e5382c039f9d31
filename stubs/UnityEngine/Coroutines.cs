// Stand-in for the Unity engine: coroutines and what they can wait for.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal double until;
        internal int frame;
        internal Coroutine waiter;
        internal bool done;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool done;

        public bool isDone { get => done; internal set => done = value; }
    }

    // Runs as a nested coroutine that ends once the predicate is false.
    public sealed class WaitWhile : IEnumerator
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public object Current => null;
        public bool MoveNext() => predicate();
        public void Reset()
        {
        }
    }
}
