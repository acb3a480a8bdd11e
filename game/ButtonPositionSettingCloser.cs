/*
 * Ends the button layout screen. Close saves the position of each listed button, and Reset deletes
 * the saved keys instead. Both then call the Setting component with false and destroy this object.
 */
using UnityEngine;

public class ButtonPositionSettingCloser : MonoBehaviour
{
    public ButtonPositionSetting[] btns;
    public void Close()
    {
        foreach (ButtonPositionSetting b in btns)
        {
            b.SavePosition();
        }
        GameObject.Find("Setting").GetComponent<Setting>().ButtonPositionSetting(false);
        Destroy(this.gameObject);
    }

    public void Reset()
    {
        foreach (ButtonPositionSetting b in btns)
        {
            b.ResetPosition();
        }
        GameObject.Find("Setting").GetComponent<Setting>().ButtonPositionSetting(false);
        Destroy(this.gameObject);
    }
}
