// Stand-in for Unity UI's EventSystem and event data types (not the real package): selection and pointer-click plumbing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The eventSystem argument is dropped here, unlike Unity, whose event data keeps it for
        /// its selection and input module.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected UIBehaviour() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    /// <summary>
    /// EventSystem.current is the last enabled EventSystem; if the scene has none, reading it creates one on a hidden
    /// "EventSystem" object (so game code that assumes the scene's EventSystem works in tests).
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        internal static EventSystem s_Current;
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        GameObject m_Selected;

        public static EventSystem current
        {
            get
            {
                if (s_Current == null)
                {
                    s_Current = null;
                    foreach (var s in s_Systems) if (s != null && s.isActiveAndEnabled) s_Current = s;
                    if (s_Current == null) new GameObject("EventSystem").AddComponent<EventSystem>();
                }
                return s_Current;
            }
            set => s_Current = value;
        }
        protected virtual void OnEnable() { s_Systems.Add(this); s_Current = this; }
        protected virtual void OnDisable() { s_Systems.Remove(this); if (s_Current == this) s_Current = null; }

        public bool alreadySelecting { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A call made while already selecting returns silently here; Unity logs an error
            // before returning.
            if (alreadySelecting || selected == m_Selected) return;
            alreadySelecting = true;
            try
            {
                var old = m_Selected;
                // Handlers on disabled components are called too, unlike Unity's ExecuteEvents,
                // which skips inactive behaviours.
                if (old != null) foreach (var h in old.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer ?? new BaseEventData(this));
                m_Selected = selected;
                if (selected != null) foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer ?? new BaseEventData(this));
            }
            finally { alreadySelecting = false; }
        }
    }
}
