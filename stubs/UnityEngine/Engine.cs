// Stand-in for the Unity engine: frame loop, coroutines, objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static int lastTouchCount;

        public static void Step()
        {
            Time.frameCount++;
            Input.mouseDown = Input.touchCount > 0 && lastTouchCount == 0;
            Input.mouseUp = Input.touchCount == 0 && lastTouchCount > 0;
            lastTouchCount = Input.touchCount;
            foreach (var b in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (!b.started)
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator e) b.StartCoroutine(e);
                }
                Call(b, "Update");
            }
            foreach (var c in coroutines.ToArray()) if (c.Due(false)) c.Run();
            foreach (var c in coroutines.ToArray()) if (c.Due(true)) c.Run();
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < (int)(seconds * 30 + 0.5f); i++) Step();
        }

        public static void Reset()
        {
            foreach (var b in objects.SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray()) Call(b, "OnDestroy");
            objects.Clear();
            coroutines.Clear();
            Time.frameCount = lastTouchCount = 0;
            Input.touches.Clear();
            Input.deviceOrientation = DeviceOrientation.Portrait;
            Input.gyro = new Gyroscope();
        }

        internal static object Call(object target, string method)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Fixed at 1/30 s here; Unity measures each frame.
        /// </summary>
        public static float deltaTime => 1f / 30;
        public static float time => frameCount / 30f;
    }

    public class YieldInstruction
    {
        internal Func<bool> ready = () => true;
    }

    public class WaitForSeconds : YieldInstruction
    {
        public WaitForSeconds(float seconds)
        {
            float end = Time.time + seconds - 0.001f;
            ready = () => Time.time >= end;
        }
    }

    public class WaitForSecondsRealtime : WaitForSeconds
    {
        public WaitForSecondsRealtime(float time) : base(time) { }
    }

    public class WaitUntil : YieldInstruction
    {
        public WaitUntil(Func<bool> predicate) { ready = predicate; }
    }

    public class WaitForEndOfFrame : YieldInstruction { }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string name;
        int frame;
        YieldInstruction wait;
        Stack<IEnumerator> stack = new Stack<IEnumerator>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            this.owner = owner;
            this.name = name;
            stack.Push(routine);
            ready = () => !Engine.coroutines.Contains(this);
            Engine.coroutines.Add(this);
            Run();
        }

        internal bool Due(bool endOfFrame)
        {
            return Engine.coroutines.Contains(this) && (wait is WaitForEndOfFrame) == endOfFrame
                && (endOfFrame || frame < Time.frameCount && (wait == null || wait.ready()));
        }

        internal void Run()
        {
            frame = Time.frameCount;
            try
            {
                while (stack.Count > 0)
                {
                    if (!stack.Peek().MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    wait = stack.Peek().Current as YieldInstruction;
                    if (stack.Peek().Current is IEnumerator nested) stack.Push(nested);
                    else return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            Engine.coroutines.Remove(this);
        }
    }

    public class Object
    {
        public static void Destroy(Object obj)
        {
            // Handles only components here, and at once; Unity also destroys GameObjects and
            // defers destruction to the frame's end.
            var c = (Component)obj;
            c.gameObject.components.Remove(c);
            Engine.Call(c, "OnDestroy");
        }

        public static T[] FindObjectsOfType<T>()
        {
            return Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        public string name;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here; Unity gives a plain Transform to non-UI
            // objects.
            transform = AddComponent<RectTransform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag here: no OnEnable or OnDisable is called, and coroutines keep
        /// running, unlike Unity.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            // Awake runs even on an inactive object here; Unity waits until the object is active.
            Engine.Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => new Coroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => new Coroutine(this, (IEnumerator)Engine.Call(this, methodName), methodName);

        public void StopCoroutine(Coroutine routine) { Engine.coroutines.Remove(routine); }

        public void StopCoroutine(string methodName) { Engine.coroutines.RemoveAll(c => c.owner == this && c.name == methodName); }

        public void CancelInvoke() { }
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position
        {
            // Parent localScale is ignored here; Unity's world position includes it.
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : parent.rotation.Inverse() * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : parent.rotation.Inverse() * value;
        }

        public Vector3 localEulerAngles { set => localRotation = Quaternion.Euler(value.x, value.y, value.z); }

        public void SetParent(Transform p)
        {
            var pos = position;
            var rot = rotation;
            parent = p;
            position = pos;
            rotation = rot;
        }

        public void LookAt(Vector3 worldPosition)
        {
            var f = worldPosition - position;
            double yaw = Math.Atan2(f.x, f.z), pitch = Math.Atan2(-f.y, Math.Sqrt(f.x * f.x + f.z * f.z));
            rotation = Quaternion.Euler((float)(pitch * 180 / Math.PI), (float)(yaw * 180 / Math.PI), 0);
        }
    }

    public class RectTransform : Transform { }
}
