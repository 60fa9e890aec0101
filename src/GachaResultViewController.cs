using System.Linq;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace Alritix.AOM
{
    public class GachaResultViewController : MonoBehaviour
    {
        public Image itemIcon;
        public Text itemDesc;

        /// <summary>
        /// Shows a good: a purchased item's icon comes from the diamond sheet, an artifact's or
        /// spirit's from the artifact sheet.
        /// </summary>
        public void SetItemId(AOMCachedBalanceVG itemVG, GachaType gachaType)
        {
            string sheet = gachaType == GachaType.Purchase ? "Sprites/table_ui_diamond/table_ui_diamond" : "Sprites/overlay_icon_artifact/overlay_icon_artifact";
            ShowGachaEffect(Resources.LoadAll<Sprite>(sheet).FirstOrDefault((s) => s.name == itemVG.ItemId), LanguageManager.Instance.GetTextValue(itemVG.ItemId + "_name"));
        }

        public void ShowGachaEffect(Sprite icon, string desc)
        {
            SoundManager.Instance.PlaySoundWithType(SoundType.GachaResult);
            itemIcon.sprite = icon;
            itemDesc.text = desc;
        }

        public void CloseView()
        {
            Destroy(gameObject);
        }
    }
}
