// Stand-in for the Unity engine (UnityEngine): the frame loop that calls the scripts' messages and
// resumes their coroutines, with time, the application and the log. The host and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float StepTime = 0.02f;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> dying = new List<Object>();
        static List<Routine> routines = new List<Routine>();
        internal static int frame;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public float wakeTime;
        }

        /// <summary>
        /// The scene's objects, prefabs under an inactive root included.
        /// </summary>
        public static IEnumerable<GameObject> Objects
        {
            get
            {
                return objects.ToArray();
            }
        }

        /// <summary>
        /// Destroys every object and starts the clock again, as loading a new scene does.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(go => go.transform.parent == null).ToArray())
                Object.DestroyImmediate(go);
            routines.Clear();
            dying.Clear();
            frame = 0;
            Application.quitRequested = false;
        }

        public static void Run(float seconds)
        {
            for (int i = Mathf.RoundToInt(seconds / StepTime); i > 0; i--)
                Step();
        }

        /// <summary>
        /// One step: time moves on, pending Starts run, then FixedUpdate, the coroutines whose wait
        /// is over, and the frame's Destroys.
        /// </summary>
        public static void Step()
        {
            frame++;
            var behaviours = objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).ToArray();
            foreach (Component c in behaviours.Where(c => c.live && !c.started))
            {
                c.started = true;
                Call(c, "Start");
            }
            foreach (Component c in behaviours.Where(c => c.live && c.started))
                Call(c, "FixedUpdate");
            foreach (Routine routine in routines.ToArray())
            {
                if (Time.time >= routine.wakeTime - 0.001f)
                    Resume(routine);
            }
            foreach (Object obj in dying.ToArray())
                Object.DestroyImmediate(obj);
            dying.Clear();
        }

        internal static void Resume(Routine routine)
        {
            routines.Remove(routine);
            if (!routine.owner || !routine.owner.gameObject.activeInHierarchy)
                return;
            try
            {
                if (!routine.steps.MoveNext())
                    return;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return;
            }
            var wait = routine.steps.Current as WaitForSeconds;
            routine.wakeTime = Time.time + (wait == null ? StepTime : wait.seconds);
            routines.Add(routine);
        }

        /// <summary>
        /// Calls a script's own message, public or private; an exception is logged, as Unity does.
        /// </summary>
        internal static void Call(Component c, string message)
        {
            MethodInfo method = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                method?.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        /// <summary>
        /// Sends Awake and OnEnable, or OnDisable, when a behaviour becomes live or stops being so.
        /// </summary>
        internal static void Refresh(Component c)
        {
            bool live = c is Behaviour b && b.isActiveAndEnabled;
            if (live == c.live || c.destroyed)
                return;
            c.live = live;
            if (live && !c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            Call(c, live ? "OnEnable" : "OnDisable");
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                Refresh(c);
            foreach (Transform child in go.transform.children.ToArray())
                RefreshTree(child.gameObject);
        }
    }

    public static class Time
    {
        public static float time
        {
            get
            {
                return Engine.frame * Engine.StepTime;
            }
        }
    }

    public static class Application
    {
        /// <summary>
        /// Set by the host: true while it plays the editor in play mode.
        /// </summary>
        public static bool isEditor;

        /// <summary>
        /// Read by the host's loop, which ends when it is set.
        /// </summary>
        public static bool quitRequested;

        public static void Quit()
        {
            quitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute
    {
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        HideAndDontSave = 61
    }
}
