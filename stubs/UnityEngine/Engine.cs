// Stand-in for the Unity engine, written for this project: the host side. It holds the scene and
// runs the engine's loop in fixed steps, sending the scripts their messages by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float fixedDeltaTime = 0.02f;

        private class Invoke
        {
            public MonoBehaviour behaviour;
            public string methodName;
            public double due;
            public float rate;
            public bool cancelled;
        }

        // Live objects only: a destroyed object leaves it, and assets are never in it.
        internal static List<GameObject> scene = new List<GameObject>();
        internal static double time;
        private static List<Invoke> invokes = new List<Invoke>();
        private static List<KeyValuePair<GameObject, double>> destroys = new List<KeyValuePair<GameObject, double>>();
        private static Dictionary<long, Collider[]> contacts = new Dictionary<long, Collider[]>();
        private static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        // Empties the scene and resets the clock.
        public static void Reset()
        {
            scene.Clear();
            invokes.Clear();
            destroys.Clear();
            contacts.Clear();
            time = 0;
        }

        public static void Run(float seconds)
        {
            for (double end = time + seconds - fixedDeltaTime / 2; time < end; )
            {
                Step();
            }
        }

        // One fixed step: FixedUpdate, movement, contacts, Update, invokes, LateUpdate, destroys; new
        // behaviours are started before each phase.
        public static void Step()
        {
            // Each step runs FixedUpdate exactly once before Update, and Time.time advances 0.02 s
            // per step. In Unity, frames vary in length and a frame may run no fixed update or
            // several.
            sendAll("FixedUpdate");
            foreach (GameObject gameObject in scene.ToArray())
            {
                Rigidbody body = gameObject.rigidbody;
                if ((object)body != null)
                {
                    body.velocity *= Math.Max(0, 1 - body.drag * fixedDeltaTime);
                    gameObject.transform.position += body.velocity * fixedDeltaTime;
                }
            }
            updateContacts();
            sendAll("Update");
            startNew();
            foreach (Invoke invoke in invokes.ToArray())
            {
                if (!invoke.cancelled && invoke.due <= time + 1e-6)
                {
                    invoke.due += invoke.rate;
                    send(invoke.behaviour, invoke.methodName, null);
                }
            }
            sendAll("LateUpdate");
            foreach (KeyValuePair<GameObject, double> destroy in destroys.ToArray())
            {
                if (destroy.Value <= time + 1e-6)
                {
                    destroys.Remove(destroy);
                    remove(destroy.Key);
                }
            }
            time += fixedDeltaTime;
        }

        // A click on the object, as the mouse would give.
        public static void Click(GameObject gameObject)
        {
            gameObject.transform.SendMessage("OnMouseDown", null, SendMessageOptions.DontRequireReceiver);
        }

        internal static IEnumerable<Collider> colliders()
        {
            foreach (GameObject gameObject in scene.ToArray())
            {
                foreach (Collider collider in gameObject.GetComponents<Collider>())
                {
                    yield return collider;
                }
            }
        }

        internal static void invokeRepeating(MonoBehaviour behaviour, string methodName, float delay, float rate)
        {
            invokes.Add(new Invoke { behaviour = behaviour, methodName = methodName, due = time + delay, rate = rate });
        }

        internal static void cancelInvoke(MonoBehaviour behaviour, string methodName)
        {
            foreach (Invoke invoke in invokes.ToArray())
            {
                if (invoke.behaviour == behaviour && (methodName == null || invoke.methodName == methodName))
                {
                    invoke.cancelled = true;
                    invokes.Remove(invoke);
                }
            }
        }

        internal static void destroyLater(GameObject gameObject, float delay)
        {
            destroys.Add(new KeyValuePair<GameObject, double>(gameObject, time + delay));
        }

        // Calls the named method, private ones included, if the behaviour has it; Start runs first.
        internal static bool send(MonoBehaviour behaviour, string methodName, object value)
        {
            if (behaviour.destroyed)
            {
                return false;
            }
            // Start runs before the first message of any kind, including a SendMessage, a click or
            // a contact. Unity calls Start only before the first Update or FixedUpdate, and a
            // SendMessage does not start a behaviour there. Nothing in this class sends Awake or
            // OnEnable.
            ensureStarted(behaviour);
            return call(behaviour, methodName, value);
        }

        private static bool call(MonoBehaviour behaviour, string methodName, object value)
        {
            MethodInfo method = findMethod(behaviour.GetType(), methodName);
            if (method == null)
            {
                return false;
            }
            try
            {
                method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new object[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
            return true;
        }

        private static MethodInfo findMethod(Type type, string methodName)
        {
            string key = type.FullName + "." + methodName;
            MethodInfo found;
            if (methods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == methodName && method.GetParameters().Length <= 1)
                    {
                        found = method;
                    }
                }
            }
            methods[key] = found;
            return found;
        }

        private static void ensureStarted(MonoBehaviour behaviour)
        {
            if (!behaviour.started)
            {
                behaviour.started = true;
                call(behaviour, "Start", null);
            }
        }

        // Starts the behaviours that are new to the scene; each phase of a step begins with it.
        private static List<MonoBehaviour> startNew()
        {
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject gameObject in scene.ToArray())
            {
                behaviours.AddRange(gameObject.GetComponents<MonoBehaviour>());
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                ensureStarted(behaviour);
            }
            return behaviours;
        }

        private static void sendAll(string methodName)
        {
            foreach (MonoBehaviour behaviour in startNew())
            {
                send(behaviour, methodName, null);
            }
        }

        // Sends enter and exit messages for each pair of colliders, one with a body, that begins or
        // ends overlapping.
        private static void updateContacts()
        {
            List<Collider> all = new List<Collider>(colliders());
            Dictionary<long, Collider[]> now = new Dictionary<long, Collider[]>();
            foreach (Collider a in all)
            {
                if ((object)a.gameObject.rigidbody == null)
                {
                    continue;
                }
                foreach (Collider b in all)
                {
                    long key = Math.Min(a.id, b.id) * (long)int.MaxValue + Math.Max(a.id, b.id);
                    // Overlap is judged only from the positions and the sphere extents, with
                    // layers ignored. Unity also filters contacts by its layer collision matrix.
                    if (a.gameObject != b.gameObject && !now.ContainsKey(key)
                        && Vector3.Distance(a.bounds.center, b.bounds.center) < a.extent + b.extent)
                    {
                        now[key] = new Collider[] { a, b };
                    }
                }
            }
            foreach (KeyValuePair<long, Collider[]> pair in now)
            {
                if (!contacts.ContainsKey(pair.Key))
                {
                    contact(pair.Value[0], pair.Value[1], "Enter");
                }
            }
            foreach (KeyValuePair<long, Collider[]> pair in contacts)
            {
                if (!now.ContainsKey(pair.Key) && !pair.Value[0].destroyed && !pair.Value[1].destroyed)
                {
                    contact(pair.Value[0], pair.Value[1], "Exit");
                }
            }
            contacts = now;
        }

        private static void contact(Collider a, Collider b, string phase)
        {
            bool trigger = a.isTrigger || b.isTrigger;
            foreach (Collider[] pair in new Collider[][] { new Collider[] { a, b }, new Collider[] { b, a } })
            {
                object other = trigger ? (object)pair[1] : new Collision { collider = pair[1] };
                foreach (MonoBehaviour behaviour in pair[0].gameObject.GetComponents<MonoBehaviour>())
                {
                    // Contact messages go only to behaviours on the collider's own game object.
                    // Unity also sends them to the game object of the attached rigidbody when that
                    // is a parent.
                    send(behaviour, (trigger ? "OnTrigger" : "OnCollision") + phase, other);
                }
            }
        }

        private static void remove(GameObject gameObject)
        {
            foreach (Transform part in gameObject.GetComponentsInChildren<Transform>())
            {
                part.gameObject.destroyed = true;
                scene.Remove(part.gameObject);
                foreach (Component component in part.gameObject.components)
                {
                    component.destroyed = true;
                    if (component is MonoBehaviour)
                    {
                        cancelInvoke((MonoBehaviour)component, null);
                    }
                }
            }
        }
    }
}
