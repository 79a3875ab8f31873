// Stand-in for Unity's engine (UnityEngine), not Unity itself: GameObjects, components, a Transform hierarchy
// with no scale, MonoBehaviours with coroutines started by name, and the player loop that plays one frame.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        // Copies the GameObject's name, tag, layer, pose and active state; the bullet prefab holds no other component.
        public static GameObject Instantiate(GameObject original)
        {
            var clone = new GameObject(original.name + "(Clone)") { tag = original.tag, layer = original.layer };
            clone.transform.position = original.transform.position;
            clone.transform.rotation = original.transform.rotation;
            clone.SetActive(original.activeSelf);
            return clone;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            PlayerLoop.sceneObjects.Add(this);
        }

        public string name { get; set; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public T AddComponent<T>() where T : Component, new()
        {
            // Adding a component does nothing more here. Unity calls Awake on a new MonoBehaviour
            // at once, but this code never calls Awake or OnEnable.
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Only the flag is set here. Unity also sends OnEnable or OnDisable, and the children's
        /// active-in-hierarchy state follows the parent.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        // The active GameObjects with that tag.
        public static GameObject[] FindGameObjectsWithTag(string tag) => PlayerLoop.sceneObjects.Where(o => o.activeSelf && o.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class Transform : Component
    {
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        // Along the transform's own axes.
        public void Translate(Vector3 translation) => position += rotation * translation;

        public void LookAt(Transform target) => LookAt(target.position);

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parentTransform = newParent;
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }
    }

    public class MonoBehaviour : Component
    {
        internal class Routine
        {
            public string name;
            public IEnumerator steps;
            public double resumeAt;
        }

        const BindingFlags AnyInstanceMethod = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal readonly List<Routine> routines = new List<Routine>();
        internal bool started;

        // Finds the method by its name and runs it at once to its first yield.
        public void StartCoroutine(string methodName)
        {
            var routine = new Routine { name = methodName, steps = (IEnumerator)GetType().GetMethod(methodName, AnyInstanceMethod).Invoke(this, null) };
            routines.Add(routine);
            Step(routine);
        }

        // Ends every running coroutine of that name; one that stops itself runs on only to its next yield.
        public void StopCoroutine(string methodName) => routines.RemoveAll(r => r.name == methodName);

        internal void Step(Routine routine)
        {
            if (!routine.steps.MoveNext())
            {
                routines.Remove(routine);
            }
            else
            {
                // Any yield other than WaitForSeconds resumes on the next frame's coroutine pass.
                // In Unity, WaitForEndOfFrame resumes at the end of the same frame instead.
                routine.resumeAt = PlayerLoop.time + (routine.steps.Current is WaitForSeconds wait ? wait.seconds : 0);
            }
        }

        internal void SendMessage(string methodName) => GetType().GetMethod(methodName, AnyInstanceMethod)?.Invoke(this, null);
    }

    public class WaitForEndOfFrame
    {
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    // Unity's own part: the scene's objects and the loop that plays one frame.
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static double time;

        // Empties the scene, as loading a new one does.
        public static void NewScene()
        {
            sceneObjects.Clear();
            time = 0;
        }

        // Start once on each behaviour of each active GameObject, then Update, then the coroutines that are due.
        public static void Frame(float deltaTime)
        {
            time += deltaTime;
            Time.deltaTime = deltaTime;
            var behaviours = sceneObjects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (var behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.SendMessage("Start");
            }
            behaviours.ForEach(b => b.SendMessage("Update"));
            // A coroutine started in this frame's Update whose first yield is null is stepped
            // again in this same pass, because its resumeAt equals time. Unity resumes such a
            // yield only on the next frame.
            var due = behaviours.SelectMany(b => b.routines.Where(r => time >= r.resumeAt).Select(r => (b, r))).ToList();
            foreach (var (behaviour, routine) in due.Where(d => d.b.routines.Contains(d.r)))
            {
                behaviour.Step(routine);
            }
        }
    }
}
