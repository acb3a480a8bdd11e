/*
 * Lets the player drag an on-screen button and keeps its spot in PlayerPrefs, under keys built
 * from the GameObject's name. Awake restores a saved spot, and OnDrag moves the button.
 * SavePosition and ResetPosition are called from outside to write or delete the keys.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonPositionSetting : MonoBehaviour,
    IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private RectTransform rectTransform;
    public Camera cam;

    private void Awake()
    {
        print("AWAKE");
        cam = GameObject.Find("Setting").GetComponent<Camera>();
        rectTransform = GetComponent<RectTransform>();
        // Only the x key is checked; the y value is read on the assumption that it was saved along
        // with x.
        if (PlayerPrefs.HasKey("buttonPosition_" + name + "_x"))
        {
            rectTransform.anchoredPosition = new Vector2(PlayerPrefs.GetFloat("buttonPosition_" + name + "_x"), PlayerPrefs.GetFloat("buttonPosition_" + name + "_y"));
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Dividing by the parent's x scale turns the pointer's pixel delta into local units, so
        // the button stays under the finger. With a parent scale of 0.5, a 10 pixel drag moves it
        // 20 units.
        float scale = 1 / transform.parent.GetComponent<RectTransform>().localScale.x;
        rectTransform.localPosition +=
           new Vector3(
            eventData.delta.x,
            eventData.delta.y,
             0) * scale;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }

    public void SavePosition()
    {
        PlayerPrefs.SetFloat("buttonPosition_" + name + "_x", rectTransform.anchoredPosition.x);
        PlayerPrefs.SetFloat("buttonPosition_" + name + "_y", rectTransform.anchoredPosition.y);
    }

    public void ResetPosition()
    {
        PlayerPrefs.DeleteKey("buttonPosition_" + name + "_x");
        PlayerPrefs.DeleteKey("buttonPosition_" + name + "_y");
    }
}
