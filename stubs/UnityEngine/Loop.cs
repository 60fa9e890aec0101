// Stand-in for the Unity engine's player loop, time and coroutines. The host runs frames with
// PlayerLoop.RunFrames or RunUntil; game time moves a fixed step a frame, scaled by Time.timeScale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives behaviours and coroutines one frame at a time, but sends behaviours only Start and
    /// Update: Unity's OnEnable, FixedUpdate, LateUpdate and other messages are never called.
    /// </summary>
    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitingOn;
        private float _resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal bool Done { get; private set; }

        private bool Ready
        {
            get
            {
                if (_waitingOn is WaitForSeconds) return Time.time >= _resumeAt;
                if (_waitingOn is CustomYieldInstruction) return !((CustomYieldInstruction)_waitingOn).keepWaiting;
                if (_waitingOn is Coroutine) return ((Coroutine)_waitingOn).Done;
                return true;
            }
        }

        internal void Tick()
        {
            if (_owner == null || !_owner.gameObject.activeInHierarchy)
            {
                Done = true;
            }
            else if (Ready)
            {
                Step();
            }
        }

        // Runs the routine (and the routines it yields) to its next wait.
        internal void Step()
        {
            try
            {
                while (_stack.Count > 0)
                {
                    IEnumerator top = _stack.Peek();
                    if (!top.MoveNext())
                    {
                        _stack.Pop();
                        continue;
                    }
                    if (top.Current is IEnumerator)
                    {
                        _stack.Push((IEnumerator)top.Current);
                        continue;
                    }
                    _waitingOn = top.Current;
                    if (_waitingOn is WaitForSeconds)
                    {
                        _resumeAt = Time.time + ((WaitForSeconds)_waitingOn).seconds;
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            _stack.Clear();
            Done = true;
        }
    }

    /// <summary>The host's side of the engine: it runs frames and clears the scene between runs.</summary>
    public static class PlayerLoop
    {
        public const float FrameStep = 1f / 30f;

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int pendingDownloads;

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        /// <summary>Runs frames until the condition holds, at most maxFrames; returns the condition.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
            {
                Frame();
            }
            return done();
        }

        /// <summary>Destroys every object and stops every coroutine; time starts again at 0.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.live.ToList())
            {
                Object.Destroy(go);
            }
            behaviours.Clear();
            coroutines.Clear();
            Time.time = 0f;
            Time.timeScale = 1f;
        }

        private static void Frame()
        {
            if (pendingDownloads > 0)
            {
                System.Threading.Thread.Sleep(1);
            }
            Time.deltaTime = FrameStep * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (MonoBehaviour b in behaviours.ToList())
            {
                if (b == null || !b.enabled || !b.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (!b.started)
                {
                    b.started = true;
                    Invoke(b, "Start");
                }
                Invoke(b, "Update");
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                c.Tick();
            }
            coroutines.RemoveAll(c => c.Done);
        }

        internal static void Invoke(MonoBehaviour b, string message)
        {
            for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    try
                    {
                        m.Invoke(b, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }
                    return;
                }
            }
        }
    }
}
