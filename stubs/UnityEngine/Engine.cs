// Stand-in for the Unity engine's frame loop, time, coroutines and console log. EngineLoop.Step
// is the host's side: it plays one frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();

        /// <summary>
        /// Advances the host's time, runs Start where it is due, then Update on every running
        /// behaviour, then resumes the coroutines that are due.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;

            var behaviours = new List<MonoBehaviour>();
            foreach (GameObject gameObject in GameObject.SceneObjects.ToArray())
            {
                foreach (Component component in gameObject.components)
                {
                    if (component is MonoBehaviour behaviour && behaviour.Running)
                    {
                        behaviours.Add(behaviour);
                    }
                }
            }

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.Running)
                {
                    behaviour.StartOnce();
                }
            }

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.Running)
                {
                    behaviour.Send("Update");
                }
            }

            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                if (!coroutine.Owner || (coroutine.Due && !coroutine.Advance()))
                {
                    Coroutines.Remove(coroutine);
                }
            }
        }
    }

    public sealed class Coroutine
    {
        private readonly IEnumerator routine;
        private int resumeFrame;
        private float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            this.routine = routine;
        }

        internal MonoBehaviour Owner { get; }

        internal bool Due
        {
            get { return Time.frameCount >= resumeFrame && Time.time >= resumeTime; }
        }

        /// <summary>
        /// Runs to the next yield: null waits for the next frame, WaitForSeconds for the host's
        /// time. False once the routine has ended or thrown.
        /// </summary>
        internal bool Advance()
        {
            try
            {
                if (!routine.MoveNext())
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }

            resumeFrame = Time.frameCount + 1;
            resumeTime = routine.Current is WaitForSeconds wait ? Time.time + wait.Seconds : 0f;
            return true;
        }
    }

    public sealed class WaitForSeconds
    {
        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }

        internal float Seconds { get; }
    }

    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine("[Info] " + message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("[Warning] " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("[Error] " + message);
        }
    }
}
