/*
 * Fills an artifact detail popup from an ArtifactVG: localized name, skill text, level, icon, and
 * a star border that is shown only for moetifacts.
 */
using System.Linq;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace Alritix.AOM
{
    public class MoetifactAndMoeSpiritDetailViewController : MonoBehaviour
    {
        public Text itemName, itemDesc, itemLevel;
        public Image itemIcon, rareStarBorder;

        public void SetDisplayItem(ArtifactVG item, bool isMoetifact, bool showLevel)
        {
            itemName.text = LanguageManager.Instance.GetTextValue(item.ItemId + "_name");
            // The skill text is a format string whose placeholder receives the base effect times
            // 100, so 0.25 shows as 25.
            itemDesc.text = string.Format(LanguageManager.Instance.GetTextValue(item.ItemId + "_skill_desc"), (item.BaseEffectValue * 100.0f).ToString());
            itemLevel.text = item.GetBalance() == item.MaxLevel ? "LV.Max" : "LV." + item.GetBalance();
            itemLevel.gameObject.SetActive(showLevel);
            // The icon is the sprite in the artifact sheet whose name equals the item id, or no
            // sprite if none matches.
            itemIcon.sprite = Resources.LoadAll<Sprite>("Sprites/overlay_icon_artifact/overlay_icon_artifact").FirstOrDefault((s) => s.name == item.ItemId);
            rareStarBorder.enabled = isMoetifact;
        }

        public void CloseView()
        {
            Destroy(gameObject);
        }
    }
}
