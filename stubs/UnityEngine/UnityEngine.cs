// Stand-in for the Unity engine (UnityEngine.dll), which can't be had here: a plain registry of
// game objects and their components, with only the members that the add-on and the game's
// stand-in use. Nothing is rendered or simulated.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name = "";
        internal bool m_bDestroyed;

        /// <summary>
        /// Unity destroys an object at the end of the current frame. Here it leaves the scene list,
        /// or its owner's component list, at once, and the children of a destroyed game object stay
        /// in the scene.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.m_bDestroyed = true;
            if (obj is GameObject) GameObject.s_Scene.Remove((GameObject)obj);
            if (obj is Component) ((Component)obj).gameObject.m_Components.Remove((Component)obj);
        }

        /// <summary>
        /// Copies a game object and its components (not its children) to the scene's root.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject org = (GameObject)original;
            // The copy keeps the original's name, whereas Unity adds "(Clone)" to it.
            GameObject go = new GameObject(org.name);
            go.tag = org.tag;
            go.layer = org.layer;
            go.m_bActive = org.m_bActive;
            go.m_Components.Clear();
            foreach (Component c in org.m_Components)
            {
                Component copy = (Component)c.MemberwiseClone();
                copy.gameObject = go;
                go.m_Components.Add(copy);
            }
            go.transform = go.GetComponent<Transform>();
            go.transform.parent = null;
            go.transform.position = position;
            go.transform.rotation = rotation;
            return go;
        }

        /// <summary>
        /// Active game objects of the scene, and the components on them, of type T.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> ls = new List<T>();
            foreach (GameObject go in GameObject.s_Scene)
            {
                if (!go.activeInHierarchy) continue;
                if (go is T) ls.Add(go as T);
                ls.AddRange(go.GetComponents<T>());
            }
            return ls.ToArray();
        }
    }

    public class GameObject : Object
    {
        /// <summary>
        /// The scene's objects; the host clears it when it builds a new world.
        /// </summary>
        public static List<GameObject> s_Scene = new List<GameObject>();

        internal List<Component> m_Components = new List<Component>();
        internal bool m_bActive = true;
        public string tag = "Untagged";
        public int layer;
        public Transform transform;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            s_Scene.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return m_bActive && !m_bDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool bActive)
        {
            m_bActive = bActive;
        }

        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            return s_Scene.Find(go => go.tag == tag && go.activeInHierarchy);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindWithTag(tag);
        }

        public Component AddComponent(Type t)
        {
            Component c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = this;
            m_Components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>()
        {
            T[] a = GetComponents<T>();
            return a.Length > 0 ? a[0] : default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> ls = new List<T>();
            foreach (Component c in m_Components)
            {
                if (c is T) ls.Add((T)(object)c);
            }
            return ls.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] a = GetComponentsInChildren<T>();
            return a.Length > 0 ? a[0] : default(T);
        }

        /// <summary>
        /// This object's components first, then those of every object whose parent chain leads here.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            // Inactive descendants are included here, whereas Unity's call without arguments skips
            // them.
            List<T> ls = new List<T>(GetComponents<T>());
            foreach (GameObject go in s_Scene)
            {
                for (Transform t = go.transform.parent; t != null; t = t.parent)
                {
                    if (t == transform) { ls.AddRange(go.GetComponents<T>()); break; }
                }
            }
            return ls.ToArray();
        }

        /// <summary>
        /// Calls the named method on each component that has it, with the value if it takes one.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            // When no component has the method, nothing happens. Unity's default SendMessage logs
            // an error instead.
            foreach (Component c in m_Components.ToArray())
            {
                MethodInfo mi = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (mi == null) continue;
                mi.Invoke(c, mi.GetParameters().Length == 0 ? null : new object[] { value });
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Transform parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localEulerAngles;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// The parent's position plus the local one; rotation and scale are not applied.
        /// </summary>
        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public Quaternion rotation
        {
            // Only the local rotation is read and written, whereas Unity's rotation combines the
            // parents' rotations.
            get { return localRotation; }
            set { localRotation = value; }
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x; this.y = y; this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

        public override string ToString()
        {
            return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity
        {
            get { return new Quaternion { w = 1f }; }
        }
    }

    public static class Application
    {
        public static string loadedLevelName = "";
        public static int loadedLevel = -1;

        /// <summary>
        /// Loads at once and sends OnLevelWasLoaded to every active object; nothing is unloaded.
        /// </summary>
        public static void LoadLevel(string name)
        {
            loadedLevelName = name;
            // A count of loads, whereas Unity gives the build index of the loaded level.
            loadedLevel++;
            foreach (GameObject go in GameObject.s_Scene.ToArray())
            {
                if (go.activeInHierarchy) go.SendMessage("OnLevelWasLoaded", loadedLevel);
            }
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
    }

    public class AssetBundle : Object
    {
        /// <summary>
        /// The bundle's assets, by name. They are not in the scene.
        /// </summary>
        public Dictionary<string, Object> m_Assets = new Dictionary<string, Object>();

        public void Add(GameObject asset)
        {
            GameObject.s_Scene.Remove(asset);
            m_Assets[asset.name] = asset;
        }

        public Object Load(string name)
        {
            Object obj;
            return m_Assets.TryGetValue(name, out obj) ? obj : null;
        }
    }

    /// <summary>
    /// Reads local files only ("file:///" URLs).
    /// </summary>
    public class WWW
    {
        public string url;

        public WWW(string url)
        {
            this.url = url;
        }

        public AudioClip audioClip
        {
            get
            {
                string sPath = url.Substring("file:///".Length);
                if (!File.Exists(sPath)) return null;
                return new AudioClip { name = Path.GetFileNameWithoutExtension(sPath), m_Data = File.ReadAllBytes(sPath) };
            }
        }
    }

    public class AudioClip : Object
    {
        public byte[] m_Data;

        /// <summary>
        /// Seconds of an Ogg Vorbis clip: the last page's granule position over the sample rate.
        /// </summary>
        public float length
        {
            get
            {
                int iHead = IndexOf(m_Data, "\u0001vorbis", 0);
                if (iHead < 0) return 0f;
                int iRate = BitConverter.ToInt32(m_Data, iHead + 12);
                int iLast = -1;
                for (int i = IndexOf(m_Data, "OggS", 0); i >= 0; i = IndexOf(m_Data, "OggS", i + 1)) iLast = i;
                return iRate == 0 ? 0f : BitConverter.ToInt64(m_Data, iLast + 6) / (float)iRate;
            }
        }

        static int IndexOf(byte[] aData, string sFind, int iStart)
        {
            for (int i = iStart; i + sFind.Length <= aData.Length; i++)
            {
                int j = 0;
                while (j < sFind.Length && aData[i + j] == sFind[j]) j++;
                if (j == sFind.Length) return i;
            }
            return -1;
        }
    }

    public class AudioSource : Behaviour
    {
        public float minDistance = 1f;
        public bool playOnAwake = true;
        public float volume = 1f;
        public bool ignoreListenerVolume;
        public AudioClip clip;
        public bool loop;
        public bool isPlaying;

        public void Play()
        {
            // Only sets isPlaying. Unlike Unity, no sound plays, and isPlaying stays true after a
            // clip would have ended.
            isPlaying = clip != null;
        }
    }

    public class Animation : Behaviour
    {
    }

    public class CharacterController : Component
    {
    }
}
