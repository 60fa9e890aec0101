// Stand-in for Zenject, the dependency-injection framework: IInitializable, [Inject] for constructors
// and methods, installers, and a small container (bind as single, resolve, instantiate, inject).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    public interface IInitializable
    {
        void Initialize();
    }

    /// <summary>
    /// Only constructors and methods take [Inject] here; Zenject also injects into marked fields
    /// and properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
    public class InjectAttribute : Attribute
    {
    }

    public abstract class Installer
    {
        public DiContainer Container { get; internal set; }

        public abstract void InstallBindings();
    }

    public class BindStatement
    {
        internal Type concrete;
        internal object instance;
        internal bool single;

        public BindStatement To<TConcrete>()
        {
            concrete = typeof(TConcrete);
            return this;
        }

        public BindStatement AsSingle()
        {
            single = true;
            return this;
        }
    }

    public class DiContainer
    {
        private readonly Dictionary<Type, List<BindStatement>> _bindings = new Dictionary<Type, List<BindStatement>>();
        private readonly Dictionary<Type, object> _singles = new Dictionary<Type, object>();

        public DiContainer()
        {
            BindInstance(this);
        }

        public BindStatement Bind<TContract>()
        {
            return Add(new BindStatement { concrete = typeof(TContract) }, typeof(TContract));
        }

        public BindStatement BindInterfacesAndSelfTo<T>()
        {
            return Add(new BindStatement { concrete = typeof(T) }, typeof(T).GetInterfaces().Append(typeof(T)).ToArray());
        }

        public void BindInstance<T>(T instance)
        {
            Add(new BindStatement { concrete = instance.GetType(), instance = instance, single = true }, typeof(T));
        }

        public void Install<TInstaller>() where TInstaller : Installer, new()
        {
            new TInstaller { Container = this }.InstallBindings();
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type contract)
        {
            List<BindStatement> list;
            if (!_bindings.TryGetValue(contract, out list))
            {
                throw new InvalidOperationException("Unable to resolve " + contract);
            }
            // With several bindings for one contract, this gives the first one bound; Zenject's
            // Resolve throws when more than one matches.
            return Provide(list[0]);
        }

        public List<T> ResolveAll<T>()
        {
            List<BindStatement> list;
            return _bindings.TryGetValue(typeof(T), out list) ? list.Select(b => (T)Provide(b)).ToList() : new List<T>();
        }

        public T Instantiate<T>()
        {
            return (T)Instantiate(typeof(T));
        }

        public object Instantiate(Type type)
        {
            ConstructorInfo[] ctors = type.GetConstructors();
            ConstructorInfo ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute))) ?? ctors.OrderByDescending(c => c.GetParameters().Length).First();
            object obj = ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
            Inject(obj);
            return obj;
        }

        /// <summary>Calls the [Inject] methods of the object with resolved arguments.</summary>
        public void Inject(object obj)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.IsDefined(typeof(InjectAttribute)))
                    {
                        m.Invoke(obj, m.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
                    }
                }
            }
        }

        /// <summary>Injects every component of the object and of its children.</summary>
        public void InjectGameObject(GameObject gameObject)
        {
            foreach (MonoBehaviour mb in gameObject.BehavioursInChildren())
            {
                Inject(mb);
            }
        }

        public GameObject InstantiatePrefab(UnityEngine.Object prefab)
        {
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
            InjectGameObject(go);
            return go;
        }

        private BindStatement Add(BindStatement b, params Type[] contracts)
        {
            foreach (Type c in contracts)
            {
                if (!_bindings.ContainsKey(c))
                {
                    _bindings[c] = new List<BindStatement>();
                }
                _bindings[c].Add(b);
            }
            return b;
        }

        private object Provide(BindStatement b)
        {
            if (b.instance != null)
            {
                return b.instance;
            }
            if (!b.single)
            {
                return Instantiate(b.concrete);
            }
            object single;
            if (!_singles.TryGetValue(b.concrete, out single))
            {
                single = Instantiate(b.concrete);
                _singles[b.concrete] = single;
            }
            return single;
        }
    }
}
