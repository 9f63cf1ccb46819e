// Stands in for the Thread Ninja plug-in's Task (CielaSpike): a coroutine run through
// StartCoroutineAsync; Wait() gives a coroutine that ends when the task has run to its end.
using System.Collections;

namespace CielaSpike
{
    public class Task : IEnumerator
    {
        private readonly IEnumerator routine;
        private object current;
        private bool done;

        internal Task(IEnumerator routine)
        {
            this.routine = routine;
        }

        public object Current
        {
            get { return current; }
        }

        /// <summary>Runs the routine on to its next real yield, stepping over the thread markers.</summary>
        public bool MoveNext()
        {
            if (done)
            {
                return false;
            }
            try
            {
                while (routine.MoveNext())
                {
                    object yielded = routine.Current;
                    if (yielded == Ninja.JumpBack || yielded == Ninja.JumpToUnity)
                    {
                        continue;
                    }
                    current = yielded;
                    return true;
                }
            }
            catch
            {
                // A routine that throws has ended too (the coroutine runner reports the error).
                done = true;
                throw;
            }
            current = null;
            done = true;
            return false;
        }

        public void Reset()
        {
        }

        /// <summary>A coroutine that waits (a frame at a time) until the task has finished.</summary>
        public IEnumerator Wait()
        {
            while (!done)
            {
                yield return null;
            }
        }
    }
}
