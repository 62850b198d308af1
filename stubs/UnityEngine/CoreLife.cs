// Engine stand-in: the scheduler behind the object model (lifecycle messages, coroutines, invokes, destroys, Instantiate).
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause }

    internal sealed class Invocation
    {
        public MonoBehaviour Owner; public string Name; public MethodInfo Method; public double Due; public float Rate; public bool Dead;
    }

    internal static class Life
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal static readonly List<Component> Live = new List<Component>();
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();
        internal static readonly List<Invocation> Invokes = new List<Invocation>();
        internal static readonly List<KeyValuePair<Object, double>> Destroys = new List<KeyValuePair<Object, double>>();
        static readonly Queue<Component> Deferred = new Queue<Component>();
        internal static int Deferring;
        internal static Scene ActiveScene = new Scene("", -1);
        internal static readonly Scene DdolScene = new Scene("DontDestroyOnLoad", -1);
        static readonly Dictionary<Type, MethodInfo[]> s_Msgs = new Dictionary<Type, MethodInfo[]>();
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        internal static List<GameObject> AllObjects() { All.RemoveAll(g => g.m_Destroyed); return All; }

        // ---- lifecycle messages ----
        static MethodInfo[] Msgs(Type t)
        {
            if (s_Msgs.TryGetValue(t, out var a)) return a;
            a = new MethodInfo[8];
            for (int i = 0; i < a.Length; i++)
            {
                var args = i == (int)Msg.OnApplicationPause ? new[] { typeof(bool) } : Type.EmptyTypes;
                for (var x = t; x != null && x != typeof(Object) && a[i] == null; x = x.BaseType)
                    a[i] = x.GetMethod(((Msg)i).ToString(), Members, null, args, null);
            }
            return s_Msgs[t] = a;
        }

        internal static object Call(Component c, Msg m, params object[] args)
        {
            var mi = Msgs(c.GetType())[(int)m];
            return mi == null ? null : Run(mi, c, args.Length == 0 ? null : args);
        }

        static object Run(MethodInfo mi, object target, object[] args)
        {
            try { return mi.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        internal static bool Alive(Component c)
        {
            var go = c.m_GameObject;
            return !c.m_Destroyed && !c.m_Dying && go != null && !go.m_Dying && !go.m_Destroyed && go.activeInHierarchy && !go.IsPrefab;
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object's state.
        internal static void Refresh(Component c)
        {
            bool alive = Alive(c);
            if (alive && !c.m_Awoken)
            {
                if (Deferring > 0) { if (!c.m_Queued) { c.m_Queued = true; Deferred.Enqueue(c); } return; }
                c.m_Awoken = true;
                Call(c, Msg.Awake);
                alive = Alive(c);
            }
            bool want = alive && c.m_Awoken && (!(c is Behaviour b) || b.m_Enabled);
            if (!alive && c is MonoBehaviour mb && mb.m_Routines > 0) StopRoutines(mb, null);
            if (want == c.m_Live) return;
            c.m_Live = want;
            if (want)
            {
                var ms = Msgs(c.GetType());
                if (!c.m_InLive && (ms[2] ?? ms[3] ?? ms[4] ?? ms[7]) != null) { c.m_InLive = true; Live.Add(c); }
                Call(c, Msg.OnEnable);
            }
            else Call(c, Msg.OnDisable);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray()) Refresh(c);
            foreach (var t in go.transform.m_Children.ToArray()) RefreshTree(t.m_GameObject);
        }

        internal static void Flush()
        {
            while (Deferring == 0 && Deferred.Count > 0) { var c = Deferred.Dequeue(); c.m_Queued = false; Refresh(c); }
        }

        internal static void StartPass()
        {
            Live.RemoveAll(c => { if (c.m_Live) return false; c.m_InLive = false; return true; });
            for (int pass = 0; pass < 8; pass++)
            {
                var todo = Live.Where(c => c.m_Live && !c.m_Started).ToArray();
                if (todo.Length == 0) break;
                foreach (var c in todo)
                {
                    if (!c.m_Live || c.m_Started) continue;
                    c.m_Started = true;
                    if (Call(c, Msg.Start) is IEnumerator e && c is MonoBehaviour mb && Alive(mb)) StartRoutine(mb, e);
                }
            }
        }

        internal static void UpdatePass(Msg m)
        {
            foreach (var c in Live.ToArray()) if (c.m_Live && c.m_Started) Call(c, m);
        }

        internal static void Broadcast(Msg m, params object[] args)
        {
            foreach (var c in Live.ToArray()) if (c.m_Live) Call(c, m, args);
        }

        // ---- coroutines ----
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator e)
        {
            var c = new Coroutine { m_Routine = e, m_Owner = owner };
            owner.m_Routines++;
            Routines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            if (c.m_Done) return;
            bool more;
            try { more = c.m_Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (c.m_Done) return;
            if (!more)
            {
                EndRoutine(c);
                var p = c.m_Parent;
                if (p != null && !p.m_Done && p.m_Wait == c) Step(p);
                return;
            }
            object y = c.m_Routine.Current;
            c.m_Wait = y;
            c.m_Frame = Time.s_Frame;
            if (y is WaitForSeconds w) c.m_Until = Time.s_Time + w.m_Seconds;
            else if (y is Coroutine child) { if (child.m_Done) c.m_Wait = null; else if (child.m_Parent == null) child.m_Parent = c; }
            else if (y is IEnumerator nested)
            {
                var n = StartRoutine(c.m_Owner, nested);
                if (n.m_Done) c.m_Wait = null; else { n.m_Parent = c; c.m_Wait = n; }
            }
        }

        internal static void EndRoutine(Coroutine c)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            c.m_Owner.m_Routines--;
        }

        internal static void StopRoutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in Routines.ToArray())
                if (c.m_Owner == (object)owner && (routine == null || c.m_Routine == routine)) EndRoutine(c);
        }

        internal static void ResumeRoutines(bool endOfFrame)
        {
            Routines.RemoveAll(c => c.m_Done);
            foreach (var c in Routines.ToArray())
            {
                if (c.m_Done) continue;
                if (!Alive(c.m_Owner)) { EndRoutine(c); continue; }
                if ((c.m_Wait is WaitForEndOfFrame) != endOfFrame) continue;
                if (!endOfFrame)
                {
                    if (c.m_Frame >= Time.s_Frame) continue;
                    if (c.m_Wait is WaitForSeconds && Time.s_Time < c.m_Until) continue;
                    if (c.m_Wait is AsyncOperation op && !op.isDone) continue;
                    if (c.m_Wait is Coroutine ch && !ch.m_Done) continue;
                }
                Step(c);
            }
        }

        // ---- invokes ----
        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
        {
            MethodInfo mi = null;
            for (var x = owner.GetType(); x != null && mi == null; x = x.BaseType) mi = x.GetMethod(name, Members, null, Type.EmptyTypes, null);
            if (mi == null) { Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called."); return; }
            Invokes.Add(new Invocation { Owner = owner, Name = name, Method = mi, Due = Time.s_Time + time, Rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            foreach (var i in Invokes) if (i.Owner == (object)owner && (name == null || i.Name == name)) i.Dead = true;
        }

        internal static void RunInvokes()
        {
            foreach (var i in Invokes.OrderBy(i => i.Due).ToArray())
            {
                if (i.Dead || i.Due > Time.s_Time) continue;
                if (i.Owner.m_Destroyed || i.Owner.m_Dying) { i.Dead = true; continue; }
                if (i.Rate < 0) i.Dead = true;
                else i.Due = i.Rate > 0 ? i.Due + i.Rate : Time.s_Time + 1e-6;
                Run(i.Method, i.Owner, null);
            }
            Invokes.RemoveAll(i => i.Dead);
        }

        // ---- destroy ----
        internal static void ProcessDestroys()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                var due = Destroys.Where(d => d.Value <= Time.s_Time).ToArray();
                if (due.Length == 0) break;
                Destroys.RemoveAll(d => d.Value <= Time.s_Time);
                foreach (var d in due) DestroyNow(d.Key);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.m_Destroyed || o.m_Dying) return;
            if (o is GameObject go)
            {
                var gos = new List<GameObject>();
                Collect(go, gos);
                foreach (var g in gos) g.m_Dying = true;
                foreach (var g in gos) foreach (var c in g.m_Components.ToArray()) Kill(c);
                foreach (var g in gos) g.m_Destroyed = true;
                var p = go.transform.m_Parent;
                if (p != null) { p.m_Children.Remove(go.transform); go.transform.m_Parent = null; }
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
            else if (o is Component c)
            {
                Kill(c);
                c.m_GameObject?.m_Components.Remove(c);
            }
            else o.m_Destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var t in go.transform.m_Children) Collect(t.m_GameObject, list);
        }

        static void Kill(Component c)
        {
            if (c.m_Destroyed) return;
            c.m_Dying = true;
            if (c.m_Live) { c.m_Live = false; Call(c, Msg.OnDisable); }
            if (c.m_Awoken) Call(c, Msg.OnDestroy);
            if (c is MonoBehaviour mb) { if (mb.m_Routines > 0) StopRoutines(mb, null); CancelInvoke(mb, null); }
            c.m_Destroyed = true;
        }

        internal static void Reset()
        {
            foreach (var g in All.ToArray()) if (!g.m_Destroyed && g.transform.m_Parent == null) DestroyNow(g);
            All.Clear(); Live.Clear(); Routines.Clear(); Invokes.Clear(); Destroys.Clear(); Deferred.Clear();
            Deferring = 0;
            ActiveScene = new Scene("", -1);
        }

        // ---- Instantiate ----
        internal static Object Instantiate(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.m_GameObject;
            if (src == null) { var o = original.CloneShallow(); o.m_Name = original.m_Name + "(Clone)"; return o; }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            Deferring++;
            try
            {
                copy = CopyTree(src, null, map);
                copy.m_Name = src.m_Name + "(Clone)";
                copy.transform.m_LocalPosition = src.transform.position;
                copy.transform.m_LocalRotation = src.transform.rotation;
                foreach (var pair in map.Where(p => p.Key is Component).ToArray()) CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
                RefreshTree(copy);
            }
            finally { Deferring--; }
            Flush();
            return original is Component ? (Object)map[original] : copy;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var g = new GameObject(src.m_Name, false) { m_ActiveSelf = src.m_ActiveSelf, tag = src.tag, hideFlags = src.hideFlags };
            map[src] = g;
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_GameObject = g;
                n.hideFlags = c.hideFlags;
                if (n is Behaviour nb) nb.m_Enabled = ((Behaviour)c).m_Enabled;
                g.m_Components.Add(n);
                map[c] = n;
            }
            Transform st = src.transform, t = g.transform;
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            if (parent != null) { t.m_Parent = parent; parent.m_Children.Add(t); }
            foreach (var child in st.m_Children) CopyTree(child.m_GameObject, t, map);
            return g;
        }

        static bool CoreBase(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ValueType);
        }

        // Engine stand-in fields are all copied; the game's fields follow Unity's rules (public or [SerializeField]).
        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            if (f.DeclaringType.Assembly == s_Engine) return true;
            return !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Allowed(f.FieldType);
        }

        static bool Allowed(Type t)
        {
            // Any value type passes here, so a custom struct without [Serializable] counts as
            // serialized, as do decimal, DateTime and Nullable. Unity skips such structs and does
            // not serialize those three types.
            if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t == typeof(object)) return false;
            // Arrays of arrays, multidimensional arrays and lists of lists pass when their
            // innermost element type does. Unity serializes none of these, so such fields are
            // copied by Instantiate here but are left at their defaults in Unity.
            if (t.IsArray) return Allowed(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Allowed(t.GetGenericArguments()[0]);
            if (t.Assembly == s_Engine) return true;
            if (t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System")) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            for (var t = type; !CoreBase(t); t = t.BaseType)
                foreach (var f in t.GetFields(Members))
                    if (Serialized(f)) f.SetValue(dst, CloneValue(f.GetValue(src), map));
        }

        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static object CloneValue(object v, Dictionary<object, object> map)
        {
            if (v is null || v is string || v is Type || v is MemberInfo) return v;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Delegate d) return Remap(d, map);
            if (t.IsValueType)
            {
                if (t.Assembly == s_Engine || t.Assembly == typeof(object).Assembly) return v;
                var box = s_MemberwiseClone.Invoke(v, null);
                CopyFields(v, box, t, map);
                return box;
            }
            // The map makes two fields that point at one serializable class instance still share a
            // single copy, and it keeps cycles intact. Unity serializes such classes by value:
            // after Instantiate it gives each field its own separate copy, and it cuts cycles at
            // its depth limit.
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = (Array)a.Clone();
                map[v] = na;
                var et = t.GetElementType();
                if (a.Rank == 1 && !(et.IsValueType && (et.Assembly == s_Engine || et.Assembly == typeof(object).Assembly)) && !et.IsEnum && et != typeof(string))
                    for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
            {
                var n = Activator.CreateInstance(t);
                map[v] = n;
                if (n is IList list) foreach (var e in (IList)v) list.Add(CloneValue(e, map));
                else foreach (DictionaryEntry e in (IDictionary)v) ((IDictionary)n)[CloneValue(e.Key, map)] = CloneValue(e.Value, map);
                return n;
            }
            if (t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System")) return v;
            object copy;
            try { copy = Activator.CreateInstance(t, true); } catch { copy = RuntimeHelpers.GetUninitializedObject(t); }
            map[v] = copy;
            CopyFields(v, copy, t, map);
            return copy;
        }

        static object Remap(Delegate d, Dictionary<object, object> map)
        {
            Delegate r = null;
            foreach (var x in d.GetInvocationList())
            {
                var y = x.Target is Object o && map.TryGetValue(o, out var nt) && !x.Method.IsStatic
                    ? Delegate.CreateDelegate(x.GetType(), nt, x.Method, false) ?? x : x;
                r = Delegate.Combine(r, y);
            }
            return r;
        }

        // Unity's serializer leaves no serialized string, array, list or serializable class field null; nor does AddComponent here.
        internal static void Fill(object o, int depth = 0)
        {
            // Nested serializable class fields are created only for eight levels here (depth 0 to
            // 7). Unity's by-value serializer goes to its depth limit of 10 before it stops
            // creating nested instances.
            if (depth > 7) return;
            for (var t = o.GetType(); !CoreBase(t); t = t.BaseType)
            {
                if (t.Assembly == s_Engine) continue;
                foreach (var f in t.GetFields(Members))
                {
                    if (!Serialized(f) || f.GetValue(o) != null) continue;
                    var ft = f.FieldType;
                    object v = null;
                    if (ft == typeof(string)) v = "";
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (!typeof(Object).IsAssignableFrom(ft) && !ft.IsAbstract && !ft.IsValueType)
                    {
                        try { v = Activator.CreateInstance(ft, true); } catch { v = null; }
                        if (v != null) Fill(v, depth + 1);
                    }
                    if (v != null) f.SetValue(o, v);
                }
            }
        }
    }
}
