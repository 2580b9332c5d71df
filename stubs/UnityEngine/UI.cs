// Stand-in for Unity's UI and event system (UnityEngine.UI Text, Image, Button;
// UnityEngine.EventSystems ExecuteEvents). Not the engine: the components hold the state the
// scripts set, and nothing is drawn.
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = string.Empty;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);
        public float fillAmount = 1;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public class BaseEventData { }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>Calls functor on each T of target; false when there is none.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            T[] handlers = target == null ? new T[0] : target.GetComponents<T>();
            foreach (T handler in handlers) {
                functor(handler, eventData);
            }
            return handlers.Any();
        }
    }
}
