// Stand-in for the Ninject library (not served by any registry here): the members that
// torsatra.Common's Configuration/Ninject*.cs call, a small type-to-type container.
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Modules;

namespace Ninject
{
    public interface IKernel
    {
        T Get<T>();
        T Get<T>(string name);
        T TryGet<T>();
        T TryGet<T>(string name);
    }

    public class StandardKernel : IKernel
    {
        private readonly List<Binding> _bindings = new List<Binding>();

        public StandardKernel(params NinjectModule[] modules)
        {
            foreach (NinjectModule module in modules)
            {
                module.Load();
                _bindings.AddRange(module.Bindings);
            }
        }

        public T Get<T>() { return (T)Resolve(typeof(T), null, true); }
        public T Get<T>(string name) { return (T)Resolve(typeof(T), name, true); }
        public T TryGet<T>() { return (T)Resolve(typeof(T), null, false); }
        public T TryGet<T>(string name) { return (T)Resolve(typeof(T), name, false); }

        private object Resolve(Type service, string name, bool required)
        {
            // When several bindings match, the last one is used here, while Ninject's Get throws
            // an ActivationException for more than one match.
            Binding binding = _bindings.LastOrDefault(b => b.Service == service && (name == null || b.Name == name));
            if (binding != null)
            {
                // Only a public parameterless constructor works here; Ninject picks a constructor
                // and injects its arguments from the kernel.
                return Activator.CreateInstance(binding.Target);
            }
            if (name == null && !service.IsAbstract && !service.IsInterface)
            {
                return Activator.CreateInstance(service);
            }
            if (required)
            {
                throw new ActivationException(string.Format("No matching bindings are available for {0}{1}.", service.FullName, name == null ? "" : " named " + name));
            }
            return null;
        }
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    public class Binding
    {
        public Type Service { get; set; }
        public Type Target { get; set; }
        public string Name { get; set; }

        public Binding To(Type target) { Target = target; return this; }
        public Binding Named(string name) { Name = name; return this; }
    }
}

namespace Ninject.Modules
{
    public abstract class NinjectModule
    {
        private readonly List<Binding> _bindings = new List<Binding>();

        public ICollection<Binding> Bindings { get { return _bindings; } }

        public abstract void Load();

        protected Binding Bind(Type service)
        {
            Binding binding = new Binding { Service = service, Target = service };
            _bindings.Add(binding);
            return binding;
        }
    }
}
