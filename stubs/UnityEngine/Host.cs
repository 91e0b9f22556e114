// Stand-in for the Unity player loop. The start program (the host) registers scene builders and
// prefabs, loads a scene and runs frames; this file calls the messages the game's scripts define
// (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy), runs coroutines, destroys
// objects at the end of the frame, loads levels and clones objects the way Instantiate does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>
        /// Runs every scene object from shared static lists. Step sends Start to behaviours already
        /// woken, then Update; it resumes coroutines, advances animators, sends LateUpdate and
        /// OnGUI, destroys queued objects and last loads a requested scene. Components added while
        /// a scene builder or a clone is building wait in pendingAwake and get Awake and OnEnable
        /// once the build ends. Message methods are found by reflection and cached per type.
        /// </summary>
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly Dictionary<string, System.Action> sceneBuilders = new Dictionary<string, System.Action>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<Component> pendingAwake = new List<Component>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        private static int assetDepth;
        private static bool building;
        private static string pendingScene;

        public static string SceneName { get; private set; }
        public static bool QuitRequested { get; set; }

        internal static bool CreatingAssets { get { return assetDepth > 0; } }

        /// <summary>Registers what builds a scene, as the scene file would in Unity.</summary>
        public static void RegisterScene(string sceneName, System.Action build) { sceneBuilders[sceneName] = build; }

        public static bool HasScene(string sceneName) { return sceneBuilders.ContainsKey(sceneName); }

        /// <summary>Builds a prefab: an object tree that is not in any scene and gets no messages.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            assetDepth++;
            try
            {
                return build();
            }
            finally
            {
                assetDepth--;
            }
        }

        /// <summary>Loads a scene at once (the first scene); the game itself uses Application.LoadLevel.</summary>
        public static void LoadScene(string sceneName)
        {
            System.Action build;
            if (!sceneBuilders.TryGetValue(sceneName, out build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject go in objects.ToList())
            {
                if (!go.destroyed && go.transform.parent == null && !go.keptOnLoad)
                {
                    DestroyNow(go);
                }
            }
            GUI.ResetState();
            SceneName = sceneName;
            pendingScene = null;
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            WakePending(component => true);
        }

        /// <summary>Wakes the pending components (made while building) that `which` picks, in the order they were added.</summary>
        private static void WakePending(Func<Component, bool> which)
        {
            List<Component> toWake = pendingAwake.Where(which).ToList();
            pendingAwake.RemoveAll(component => which(component));
            foreach (Component component in toWake)
            {
                if (!component.destroyed && component.gameObject.activeInHierarchy)
                {
                    Wake(component);
                }
            }
        }

        internal static void RequestLoad(string sceneName) { pendingScene = sceneName; }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Time.BeginFrame();
            Input.BeginFrame();

            foreach (MonoBehaviour behaviour in Behaviours())
            {
                if (!behaviour.started && behaviour.awoken && !behaviour.destroyed && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            SendToStarted("Update");
            ResumeCoroutines();
            foreach (Animator animator in Object.FindObjectsOfType<Animator>())
            {
                if (animator.isActiveAndEnabled)
                {
                    animator.Advance(Time.deltaTime);
                }
            }
            SendToStarted("LateUpdate");
            GUI.BeginFrame();
            // OnGUI is sent once a frame here; Unity sends it once per GUI event, usually several
            // times a frame.
            SendToStarted("OnGUI");

            foreach (Object obj in destroyQueue.ToList())
            {
                DestroyNow(obj);
            }
            destroyQueue.Clear();
            if (pendingScene != null)
            {
                string sceneName = pendingScene;
                pendingScene = null;
                LoadScene(sceneName);
            }
        }

        /// <summary>Runs frames for the given game time (unscaled frames of 1/60 s).</summary>
        public static void Wait(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds * 60f - 0.001f));
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Step();
            }
        }

        public static IEnumerable<GameObject> SceneObjects { get { return objects.Where(go => !go.destroyed).ToList(); } }

        internal static IEnumerable<GameObject> ActiveObjects()
        {
            return objects.Where(go => !go.destroyed && go.activeInHierarchy).ToList();
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return objects.Where(go => !go.destroyed).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
        }

        /// <summary>As Unity's behaviour lists: one enabled while the pass runs gets the message from the next pass on.</summary>
        private static void SendToStarted(string message)
        {
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.started && b.isActiveAndEnabled).ToList())
            {
                if (!behaviour.destroyed && behaviour.isActiveAndEnabled)
                {
                    Send(behaviour, message);
                }
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            Dictionary<string, MethodInfo> messages;
            if (!messageCache.TryGetValue(type, out messages))
            {
                messages = new Dictionary<string, MethodInfo>();
                messageCache[type] = messages;
            }
            MethodInfo method;
            if (!messages.TryGetValue(message, out method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    // Only parameterless methods match; Unity's animation events can also call a
                    // method that takes one argument.
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[message] = method;
            }
            return method;
        }

        /// <summary>Calls the message on each behaviour of the object that has it (as an animation event does).</summary>
        internal static void SendMessage(GameObject go, string message)
        {
            foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
            {
                Send(behaviour, message);
            }
        }

        private static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = FindMessage(behaviour.GetType(), message);
            if (method == null)
            {
                // A missing method is skipped silently; Unity logs an error for an animation event
                // that finds no receiver.
                return;
            }
            try
            {
                // A Start that returns IEnumerator is not run as a coroutine: the returned
                // enumerator is dropped, so an iterator body never runs. Unity starts such a Start
                // as a coroutine.
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void ComponentAdded(Component component)
        {
            GameObject go = component.gameObject;
            if (go.isAsset)
            {
                return;
            }
            if (building)
            {
                pendingAwake.Add(component);
            }
            else if (go.activeInHierarchy)
            {
                Wake(component);
            }
        }

        private static void Wake(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (!component.awoken)
            {
                component.awoken = true;
                if (behaviour != null)
                {
                    Send(behaviour, "Awake");
                }
            }
            if (behaviour != null && behaviour.enabled && !behaviour.enableCalled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.enableCalled = true;
                Send(behaviour, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour behaviour)
        {
            if (behaviour.enableCalled)
            {
                behaviour.enableCalled = false;
                Send(behaviour, "OnDisable");
            }
        }

        private static IEnumerable<GameObject> Tree(GameObject root, bool activeOnly)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToList())
            {
                if (!activeOnly || child.gameObject.activeSelf)
                {
                    foreach (GameObject go in Tree(child.gameObject, activeOnly))
                    {
                        yield return go;
                    }
                }
            }
        }

        internal static void ActivationChanged(GameObject root, bool active)
        {
            foreach (GameObject go in Tree(root, true).ToList())
            {
                foreach (Component component in go.components.ToList())
                {
                    if (component.destroyed)
                    {
                        continue;
                    }
                    if (active)
                    {
                        if (building)
                        {
                            pendingAwake.Add(component);
                        }
                        else
                        {
                            Wake(component);
                        }
                    }
                    else if (component is MonoBehaviour)
                    {
                        StopCoroutines(c => c.owner == component);
                        Disable((MonoBehaviour)component);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            MonoBehaviour mono = behaviour as MonoBehaviour;
            if (mono == null || behaviour.gameObject == null || behaviour.gameObject.isAsset || !behaviour.awoken || !behaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            if (behaviour.enabled)
            {
                Wake(mono);
            }
            else
            {
                Disable(mono);
            }
        }

        internal static void KeepOnLoad(Object target)
        {
            Component component = target as Component;
            GameObject go = component != null ? component.gameObject : target as GameObject;
            if (go != null)
            {
                go.transform.root.gameObject.keptOnLoad = true;
            }
        }

        internal static void DestroyAtEndOfFrame(Object obj)
        {
            if (!Object.IsNull(obj) && !destroyQueue.Any(queued => ReferenceEquals(queued, obj)))
            {
                destroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                List<GameObject> tree = Tree(go, false).ToList();
                foreach (GameObject member in tree)
                {
                    foreach (Component component in member.components.ToList())
                    {
                        DestroyComponent(component);
                    }
                }
                go.transform.SetParent(null, false);
                foreach (GameObject member in tree)
                {
                    member.destroyed = true;
                    objects.Remove(member);
                }
                return;
            }
            Component single = obj as Component;
            if (single != null)
            {
                DestroyComponent(single);
                single.gameObject.components.RemoveAll(c => ReferenceEquals(c, single));
                return;
            }
            obj.destroyed = true;
        }

        private static void DestroyComponent(Component component)
        {
            if (component.destroyed)
            {
                return;
            }
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                StopCoroutines(c => c.owner == behaviour);
                Disable(behaviour);
                if (behaviour.awoken)
                {
                    Send(behaviour, "OnDestroy");
                }
            }
            component.destroyed = true;
        }

        // -- Coroutines ------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
            coroutine.stack.Push(routine);
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (Coroutine coroutine in coroutines.Where(which).ToList())
            {
                coroutine.done = true;
                coroutines.Remove(coroutine);
            }
        }

        private static void ResumeCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (coroutine.done || !IsReady(coroutine))
                {
                    continue;
                }
                if (Object.IsNull(coroutine.owner))
                {
                    StopCoroutines(c => c == coroutine);
                    continue;
                }
                Advance(coroutine);
            }
        }

        private static bool IsReady(Coroutine coroutine)
        {
            Coroutine inner = coroutine.waitingFor as Coroutine;
            if (inner != null)
            {
                return inner.done;
            }
            if (coroutine.waitingFor is WaitForSeconds)
            {
                return Time.time >= coroutine.resumeTime;
            }
            return Time.frameCount >= coroutine.resumeFrame;
        }

        private static void Advance(Coroutine coroutine)
        {
            while (!coroutine.done)
            {
                IEnumerator current = coroutine.stack.Peek();
                bool more;
                try
                {
                    more = current.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    coroutine.stack.Clear();
                }
                if (!more)
                {
                    if (coroutine.stack.Count > 0)
                    {
                        coroutine.stack.Pop();
                    }
                    if (coroutine.stack.Count == 0)
                    {
                        coroutine.done = true;
                        coroutines.Remove(coroutine);
                        return;
                    }
                    continue;
                }
                object yielded = current.Current;
                IEnumerator nested = yielded as IEnumerator;
                if (nested != null)
                {
                    coroutine.stack.Push(nested);
                    continue;
                }
                coroutine.waitingFor = yielded;
                // Any other yielded value, null included, waits until the next frame's coroutine
                // pass. Unity resumes some instructions at other points, such as WaitForEndOfFrame
                // after rendering in the same frame, and resumes an AsyncOperation only once it is
                // done.
                coroutine.resumeFrame = Time.frameCount + 1;
                WaitForSeconds wait = yielded as WaitForSeconds;
                if (wait != null)
                {
                    coroutine.resumeTime = Time.time + wait.seconds;
                }
                return;
            }
        }

        // -- Instantiate -----------------------------------------------------

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Component originalComponent = original as Component;
            GameObject originalObject = originalComponent != null ? originalComponent.gameObject : original as GameObject;
            if (originalObject == null)
            {
                return CloneAsset(original);
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            bool wasBuilding = building;
            building = true;
            GameObject clone;
            try
            {
                clone = CloneTree(originalObject, null, map);
                foreach (KeyValuePair<Object, Object> pair in map.ToList())
                {
                    if (pair.Key is Component)
                    {
                        CopySerializedFields(pair.Key, pair.Value, map);
                    }
                }
            }
            finally
            {
                building = wasBuilding;
            }
            clone.name = originalObject.name + "(Clone)";
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation.Value;
            }
            if (!building)
            {
                WakePending(c => c.gameObject.transform.root == clone.transform);
            }
            return originalComponent != null ? map[originalComponent] : clone;
        }

        private static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(original.name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            clone.tag = original.tag;
            clone.layer = original.layer;
            clone.SetActiveSilently(original.activeSelf);
            map[original] = clone;
            map[original.transform] = clone.transform;
            if (parent != null)
            {
                clone.transform.SetParent(parent, false);
            }
            foreach (Component component in original.components)
            {
                if (component is Transform || component.destroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.AttachComponent(copy);
                ComponentAdded(copy);
                map[component] = copy;
            }
            foreach (Transform child in original.transform.children)
            {
                CloneTree(child.gameObject, clone.transform, map);
            }
            return clone;
        }

        private static Object CloneAsset(Object original)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopySerializedFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsDefined(typeof(NonSerializedAttribute), false) && !field.IsInitOnly;
                    if (serialized && IsSerializable(field.FieldType))
                    {
                        yield return field;
                    }
                }
            }
        }

        private static bool IsSerializable(Type type)
        {
            // Arrays and lists nest to any depth here; Unity does not serialize a field whose
            // elements are themselves arrays or lists.
            if (type.IsArray)
            {
                return IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || typeof(Events.UnityEventBase).IsAssignableFrom(type) || type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static void CopySerializedFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in SerializedFields(from.GetType()))
            {
                field.SetValue(to, CopyValue(field.GetValue(from), map));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            // A null stays null here; Unity's serializer has no null for a serializable class
            // field and gives the clone a fresh instance instead.
            if (value == null)
            {
                return null;
            }
            Object obj = value as Object;
            if (!ReferenceEquals(obj, null))
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string)
            {
                return value;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            IList list = value as IList;
            if (list != null)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            Events.UnityEventBase unityEvent = value as Events.UnityEventBase;
            if (unityEvent != null)
            {
                return unityEvent.CloneWith(o => (Object)CopyValue(o, map));
            }
            // Copies by the value's own type, so a subclass survives; Unity serializes a plain
            // class field by its declared type and drops subclass data.
            object instance = type.IsValueType ? value : Activator.CreateInstance(type, true);
            foreach (FieldInfo field in SerializedFields(type))
            {
                field.SetValue(instance, CopyValue(field.GetValue(value), map));
            }
            return instance;
        }
    }
}
