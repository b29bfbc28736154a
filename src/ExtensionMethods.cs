using UnityEngine;

namespace ExtensionMethods
{
    /// <summary>
    /// Shows or hides a widget's object through the component.
    /// </summary>
    public static class ComponentExtensions
    {
        public static bool GetActive(this Component c)
        {
            return c.gameObject.activeSelf;
        }

        public static void SetActive(this Component c, bool active)
        {
            NGUITools.SetActive(c.gameObject, active);
        }
    }
}
