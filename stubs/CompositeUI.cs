// Stand-in for the composite-UI framework (Microsoft.Practices.CompositeUI, its event broker and
// smart parts, and ObjectBuilder's [CreateNew]) that the host program builds and wires its panels
// with. Only what the profile plot panel and its host use is here: services, smart parts built
// with their [CreateNew] properties, named workspaces and event topics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;

namespace Microsoft.Practices.CompositeUI
{
    /// <summary>
    /// The host's work item: the services, smart parts, workspaces and event topics of one
    /// running program. The host has a single work item, so it is its own root.
    /// </summary>
    public class WorkItem
    {
        public WorkItem()
        {
            Services = new ServiceCollection();
            SmartParts = new ManagedObjectCollection(this);
            Workspaces = new Dictionary<string, IWorkspace>();
            EventTopics = new EventTopicCollection();
        }

        public WorkItem RootWorkItem
        {
            get { return this; }
        }

        public ServiceCollection Services { get; private set; }

        public ManagedObjectCollection SmartParts { get; private set; }

        /// <summary>The workspaces the host added, by name.</summary>
        public Dictionary<string, IWorkspace> Workspaces { get; private set; }

        public EventTopicCollection EventTopics { get; private set; }
    }

    public class ServiceCollection
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public void Add<T>(T service)
        {
            _services[typeof(T)] = service;
        }

        /// <summary>The service registered as T, or null when there is none.</summary>
        public T Get<T>()
        {
            return Get<T>(false);
        }

        /// <summary>The service registered as T; with ensureExists a missing service throws.</summary>
        public T Get<T>(bool ensureExists)
        {
            object service;
            if (_services.TryGetValue(typeof(T), out service))
                return (T)service;
            if (ensureExists)
                throw new InvalidOperationException("Service " + typeof(T).Name + " is not available.");
            return default(T);
        }
    }

    /// <summary>
    /// The smart parts of a work item. AddNew builds an object the way the framework does: each
    /// property marked [CreateNew] gets a new, itself built, instance of its type, and a writable
    /// WorkItem property gets the work item before the object is handed on. Built objects have
    /// their [EventSubscription] methods subscribed until they are removed.
    /// </summary>
    public class ManagedObjectCollection
    {
        private readonly WorkItem _workItem;
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        internal ManagedObjectCollection(WorkItem workItem)
        {
            _workItem = workItem;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public T AddNew<T>(string id)
        {
            var item = (T)Build(typeof(T));
            _items.Add(id, item);
            return item;
        }

        public void Remove(object item)
        {
            foreach (var pair in _items.Where(p => ReferenceEquals(p.Value, item)).ToList())
                _items.Remove(pair.Key);
            _workItem.EventTopics.Unsubscribe(item);
        }

        private object Build(Type type)
        {
            object item = Activator.CreateInstance(type);
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var property in properties.Where(p => p.PropertyType == typeof(WorkItem) && p.CanWrite))
                property.SetValue(item, _workItem);
            foreach (var property in properties.Where(p => p.IsDefined(typeof(CreateNewAttribute), true)))
                property.SetValue(item, Build(property.PropertyType));
            _workItem.EventTopics.Subscribe(item);
            return item;
        }
    }

    public class EventTopicCollection
    {
        private readonly Dictionary<string, EventTopic> _topics = new Dictionary<string, EventTopic>();

        public EventTopic this[string topic]
        {
            get
            {
                EventTopic eventTopic;
                if (!_topics.TryGetValue(topic, out eventTopic))
                    _topics[topic] = eventTopic = new EventTopic();
                return eventTopic;
            }
        }

        internal void Subscribe(object subscriber)
        {
            foreach (var method in subscriber.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                foreach (EventSubscriptionAttribute attribute in method.GetCustomAttributes(typeof(EventSubscriptionAttribute), true))
                    this[attribute.Topic].Subscribers.Add(new KeyValuePair<object, MethodInfo>(subscriber, method));
            }
        }

        internal void Unsubscribe(object subscriber)
        {
            foreach (var topic in _topics.Values)
                topic.Subscribers.RemoveAll(s => ReferenceEquals(s.Key, subscriber));
        }
    }
}

namespace Microsoft.Practices.CompositeUI.EventBroker
{
    public enum ThreadOption
    {
        UserInterface
    }

    public enum PublicationScope
    {
        Global
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class EventSubscriptionAttribute : Attribute
    {
        public EventSubscriptionAttribute(string topic, ThreadOption thread)
        {
            Topic = topic;
            Thread = thread;
        }

        public string Topic { get; private set; }

        public ThreadOption Thread { get; private set; }
    }

    /// <summary>
    /// A named topic: Fire calls every subscribed method with (sender, e). A subscriber that is a
    /// control is called on its own thread, as ThreadOption.UserInterface asks.
    /// </summary>
    public class EventTopic
    {
        internal readonly List<KeyValuePair<object, MethodInfo>> Subscribers = new List<KeyValuePair<object, MethodInfo>>();

        public void Fire(object sender, EventArgs e, WorkItem workItem, PublicationScope scope)
        {
            foreach (var subscriber in Subscribers.ToList())
            {
                var control = subscriber.Key as Control;
                var arguments = new object[] { sender, e };
                if (control != null && control.InvokeRequired)
                    control.Invoke(new Action(() => subscriber.Value.Invoke(subscriber.Key, arguments)));
                else
                    subscriber.Value.Invoke(subscriber.Key, arguments);
            }
        }
    }
}

namespace Microsoft.Practices.CompositeUI.SmartParts
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SmartPartAttribute : Attribute
    {
    }

    public interface ISmartPartInfo
    {
        string Title { get; set; }
    }

    public interface ISmartPartInfoProvider
    {
        ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType);
    }

    public interface IWorkspace
    {
        event EventHandler<WorkspaceCancelEventArgs> SmartPartClosing;

        void Show(object smartPart);
    }

    public class WorkspaceCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
        public WorkspaceCancelEventArgs(object smartPart)
        {
            SmartPart = smartPart;
        }

        public object SmartPart { get; private set; }
    }
}

namespace Microsoft.Practices.ObjectBuilder
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public class CreateNewAttribute : Attribute
    {
    }
}
