// Stand-in for Unity's UI (UnityEngine.UI) and event system (UnityEngine.EventSystems), not the
// real ones: the components keep what the game sets, and the host calls the drag handlers.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Text : UIBehaviour
    {
        public string text = "";
    }

    public class InputField : UIBehaviour
    {
        public string text = "";
    }

    public class Button : UIBehaviour
    {
    }

    public class RawImage : UIBehaviour
    {
        public Texture2D texture;
        public Color color = Color.white;
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : Behaviour
    {
        internal override bool IsUI { get { return true; } }
    }

    public class PointerEventData
    {
        public Vector2 delta;
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
