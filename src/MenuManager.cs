/*
 * Base panel toggler: ShowMenu activates menuPanel and plays a popup sound, HideMenu deactivates
 * it, and both can be overridden.
 */
using UnityEngine;

namespace Alritix.AOM
{
    public class MenuManager : MonoBehaviour {
        public GameObject menuPanel;

        public virtual void ShowMenu()
        {
            menuPanel.SetActive(true);
            SoundManager.Instance.PlaySoundWithType(SoundType.PopupShow_1);
        }

        public virtual void HideMenu(bool haveSFX)
        {
            menuPanel.SetActive(false);
        }
    }
}
