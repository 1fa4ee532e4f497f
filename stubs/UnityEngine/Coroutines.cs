// Stand-in for Unity's coroutines: YieldInstruction, Coroutine, WaitForSeconds and WaitForEndOfFrame.
// A coroutine runs at once up to its first yield, then the player loop (Host.cs) resumes it:
// `yield return null` (and anything unknown) next frame, WaitForSeconds once that much game time has
// passed, WaitForEndOfFrame at the end of the frame, a nested IEnumerator as a sub-coroutine started at
// once and waited for, a Coroutine when that one has finished. A waiter whose awaited routine finishes
// goes on in the same frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        private enum Wait { None, Frame, Seconds, EndOfFrame, Routine }

        private readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private readonly List<Coroutine> waiters = new List<Coroutine>();
        private Wait wait;
        private int resumeFrame;
        private float resumeTime;
        private Coroutine awaited;
        /// <summary>The sub-coroutine of a yielded IEnumerator: it is stopped with this one.</summary>
        private Coroutine nested;
        private bool running;
        internal bool done;

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal static Coroutine Launch(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            owner.coroutines.Add(c);
            Host.coroutines.Add(c);
            c.Advance();
            return c;
        }

        /// <summary>Resumed by the loop's coroutine step: a frame wait after its frame, a time wait once due.</summary>
        internal bool Due =>
            !done && !running && Host.frame >= resumeFrame &&
            (wait == Wait.Frame || (wait == Wait.Seconds && Time.time >= resumeTime - 1e-4f));

        internal bool WaitsForEndOfFrame => !done && !running && wait == Wait.EndOfFrame;

        /// <summary>Runs the routine until it yields something to wait for, or ends.</summary>
        internal void Advance()
        {
            if (done || running) return;
            running = true;
            try
            {
                while (true)
                {
                    wait = Wait.None;
                    awaited = null;
                    nested = null;
                    bool more;
                    try
                    {
                        more = routine.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Host.Report(e);
                        more = false;
                    }
                    if (done) return; // stopped from inside
                    if (!more)
                    {
                        Finish();
                        return;
                    }

                    object yielded = routine.Current;
                    Coroutine target = yielded as Coroutine;
                    if (yielded is IEnumerator sub)
                    {
                        if (owner.isDestroyed || !owner.gameObject.activeInHierarchy)
                        {
                            Stop();
                            return;
                        }
                        target = nested = Launch(owner, sub);
                    }
                    if (target != null)
                    {
                        if (target.done) continue;
                        wait = Wait.Routine;
                        awaited = target;
                        target.waiters.Add(this);
                        return;
                    }
                    resumeFrame = Host.frame + 1;
                    if (yielded is WaitForSeconds w)
                    {
                        wait = Wait.Seconds;
                        resumeTime = Time.time + w.seconds;
                    }
                    else if (yielded is WaitForEndOfFrame)
                    {
                        wait = Wait.EndOfFrame;
                        Host.endOfFrameWaiters.Add(this);
                    }
                    else
                    {
                        wait = Wait.Frame;
                    }
                    return;
                }
            }
            finally
            {
                running = false;
            }
        }

        private void Finish()
        {
            done = true;
            owner.coroutines.Remove(this);
            foreach (Coroutine w in waiters.ToArray())
                if (!w.done && w.wait == Wait.Routine && ReferenceEquals(w.awaited, this)) w.Advance();
            waiters.Clear();
        }

        /// <summary>Stops this routine and its nested sub-coroutine; those waiting for it keep waiting, as in Unity.</summary>
        internal void Stop()
        {
            if (done) return;
            done = true;
            owner.coroutines.Remove(this);
            nested?.Stop();
        }
    }
}
