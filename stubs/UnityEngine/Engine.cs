// A stand-in for the Unity engine: its own part, which the host calls to load scenes and run frames.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        static Action[] buildList;
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<Object> destroyed = new List<Object>();
        internal static int activeScene;
        internal static int pendingScene = -1;
        internal static bool loading;
        static bool keyPressed;

        public static bool HasQuit { get; internal set; }

        /// <summary>Takes the build list, each scene as code that creates its objects, and loads scene 0.</summary>
        public static void Start(params Action[] scenes)
        {
            buildList = scenes;
            HasQuit = false;
            keyPressed = false;
            Load(0);
        }

        public static void PressKey()
        {
            keyPressed = true;
        }

        public static void Frame(float deltaTime)
        {
            if (pendingScene >= 0)
            {
                Load(pendingScene);
            }
            Time.deltaTime = deltaTime;
            Time.fixedTime += deltaTime;
            Input.anyKeyDown = keyPressed;
            keyPressed = false;

            // Only Start, Update and OnEnable are ever sent. Unlike Unity, there is no Awake,
            // FixedUpdate, LateUpdate, OnDisable or OnDestroy, and a scene load drops the old
            // objects without any message.
            List<MonoBehaviour> behaviours = Active().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started && b.gameObject.activeInHierarchy).ToList())
            {
                b.started = true;
                b.Send("Start");
            }
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.started && b.gameObject.activeInHierarchy)
                {
                    b.Send("Update");
                }
            }

            foreach (Object o in destroyed)
            {
                o.DestroyNow();
            }
            destroyed.Clear();
            Input.anyKeyDown = false;
        }

        static void Load(int index)
        {
            pendingScene = -1;
            roots.Clear();
            destroyed.Clear();
            activeScene = index;
            loading = true;
            buildList[index]();
            loading = false;
            foreach (Transform t in roots.ToList())
            {
                t.gameObject.Enable();
            }
        }

        /// <summary>Every object active in the hierarchy of the loaded scene, parents before children.</summary>
        internal static IEnumerable<GameObject> Active()
        {
            return roots.ToList().SelectMany(t => t.gameObject.ActiveTree());
        }
    }
}
