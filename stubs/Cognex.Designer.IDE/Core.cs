// Stand-in for the Cognex Designer's core: the attributes its property grid reads, references to
// project objects by address, the service locator, the runtime and the system log. The Designer
// itself is not rebuilt; each member does the plain thing.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Cognex.Designer.Core
{
    /// <summary>
    /// Display name of a property or element, from a resource.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(Type resources, string key)
        {
            Resources = resources;
            Key = key;
        }

        public Type Resources { get; }

        public string Key { get; }
    }

    /// <summary>
    /// Description of an element, from a resource.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DescriptionAttribute : DisplayNameAttribute
    {
        public DescriptionAttribute(Type resources, string key) : base(resources, key)
        {
        }
    }

    /// <summary>
    /// The toolbox category of an element.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CategoryAttribute : Attribute
    {
        public CategoryAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// A property the user edits in the property grid, with its editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EditableAttribute : Attribute
    {
        public EditableAttribute(int editor)
        {
            Editor = editor;
        }

        public int Editor { get; }
    }

    /// <summary>
    /// A property that can be bound to a project value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BindableAttribute : Attribute
    {
    }

    /// <summary>
    /// A property saved with the project.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SavedAttribute : Attribute
    {
    }

    /// <summary>
    /// The objects of the open project, by address.
    /// </summary>
    public static class Project
    {
        private static readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        public static void Add(string address, object item)
        {
            lock (objects)
            {
                objects[address] = item;
            }
        }

        public static object Find(string address)
        {
            lock (objects)
            {
                return address != null && objects.TryGetValue(address, out var item) ? item : null;
            }
        }
    }

    /// <summary>
    /// A reference to a project object, saved as its address.
    /// </summary>
    public class Reference<T> where T : class
    {
        private readonly T source;

        public Reference(T source)
        {
            this.source = source;
        }

        public string Address { get; set; }

        /// <summary>
        /// The object, found by address when the reference was made from one.
        /// </summary>
        public T Source => source ?? Project.Find(Address) as T;
    }
}

namespace Cognex.Designer.Core.Internal
{
    /// <summary>
    /// The Designer's log.
    /// </summary>
    public static class SystemLog
    {
        public static void WriteException(string message, Exception exception)
        {
            Trace.TraceError("{0}: {1}", message, exception);
        }
    }
}

namespace Cognex.Designer.Sequences
{
    /// <summary>
    /// The project's runtime, started and stopped by the user.
    /// </summary>
    public interface IRuntime
    {
        event EventHandler Starting;

        event EventHandler Stopping;
    }
}

namespace Cognex.Designer.VisionPro.Interfaces
{
    /// <summary>
    /// Whether the project runs deployed.
    /// </summary>
    public interface IDeploymentStatus
    {
        bool IsDeployed { get; }
    }
}

namespace Cognex.ServiceLocator
{
    /// <summary>
    /// The Designer's services, registered by instance.
    /// </summary>
    public class Locator
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static Locator Current { get; } = new Locator();

        public void Register<T>(T instance)
        {
            lock (instances)
            {
                instances[typeof(T)] = instance;
            }
        }

        /// <exception cref="InvalidOperationException">Nothing is registered for T.</exception>
        public T GetInstance<T>()
        {
            lock (instances)
            {
                return instances.TryGetValue(typeof(T), out var instance) ? (T)instance : throw new InvalidOperationException($"No {typeof(T).Name} is registered.");
            }
        }

        public T GetInstanceOrDefault<T>(T defaultValue)
        {
            lock (instances)
            {
                return instances.TryGetValue(typeof(T), out var instance) ? (T)instance : defaultValue;
            }
        }
    }
}
