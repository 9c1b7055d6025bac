// Stand-in for the host program's presenter base and shared event types
// (LANNOLOR.Amelia.Infrastructure.Interface).
using System;
using Microsoft.Practices.CompositeUI;

namespace LANNOLOR.Amelia.Infrastructure.Interface
{
    /// <summary>
    /// Base of the host's presenters: the work item is injected when the presenter is built, and
    /// setting the view calls OnViewSet.
    /// </summary>
    public abstract class Presenter<TView>
    {
        private TView _view;

        public WorkItem WorkItem { get; set; }

        public TView View
        {
            get { return _view; }
            set
            {
                _view = value;
                OnViewSet();
            }
        }

        protected virtual void OnViewSet()
        {
        }
    }

    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }
}

namespace LANNOLOR.Amelia.Infrastructure.Interface.Enum
{
    /// <summary>Why the host raised a project event such as MapInitialized.</summary>
    public enum InvokeReason
    {
        ProjectOpened
    }
}
