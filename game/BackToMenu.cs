using UnityEngine;

/// <summary>
/// Returns to a working menu: the menu kept across loads goes and level 0 is loaded, which builds
/// exactly one new menu.
/// </summary>
public class BackToMenu
{
    public void LoadMenu(bool restoreSound)
    {
        if (restoreSound)
        {
            AudioListener.volume = 1;
        }
        Object.Destroy(Object.FindObjectOfType<MainMenu>().gameObject);
        Application.LoadLevel(0);
    }
}
