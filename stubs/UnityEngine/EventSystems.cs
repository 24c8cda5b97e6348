// Stand-in for the Unity engine's event system: the handler interfaces and event data that the
// scripts use. The host calls the handlers with the player's input.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public bool used { get; private set; }

        public void Use() => used = true;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right }

        public InputButton button;
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }

    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }

    public interface ISubmitHandler { void OnSubmit(BaseEventData eventData); }

    public interface ICancelHandler { void OnCancel(BaseEventData eventData); }

    public interface ISelectHandler { void OnSelect(BaseEventData eventData); }

    public interface IDeselectHandler { void OnDeselect(BaseEventData eventData); }
}
