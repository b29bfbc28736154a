/*
 * On click, switches the GUI to the panel chosen in _panel, but only if a GUIManager instance
 * exists.
 */
using UnityEngine;

public class CompanyOpenSettingsPanel : MonoBehaviour
{
    private void OnClick()
    {
        if(GUIManager.instance)
        {
            GUIManager.instance.ChangeTo(_panel);
        }
    }

    public GUIManager.Panel _panel;
}
