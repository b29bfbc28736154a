/*
 * One tab of the company menu bar. A bold label font and a visible highlight line mark the tab as
 * active, and the normal font with a hidden line marks it inactive.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CompanyBottomMenuButton : MonoBehaviour
    {
        public GameObject _highlightLine;
        public UILabel _label;
        public Font _boldFont;
        public Font _normalFont;

        /// <summary>
        /// CompanyMenuBar calls this for the current tab. Each part is changed only if its
        /// reference and font are assigned.
        /// </summary>
        public void Activate()
        {
            if(_label && _boldFont)
            {
                _label.trueTypeFont = _boldFont;
            }

            if(_highlightLine)
            {
                NGUITools.SetActive(_highlightLine, true);
            }
        }

        public void Deactivate()
        {
            if (_label && _normalFont)
            {
                _label.trueTypeFont = _normalFont;
            }

            if (_highlightLine)
            {
                NGUITools.SetActive(_highlightLine, false);
            }
        }
    }
}
