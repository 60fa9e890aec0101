/*
 * Fills one promotional offer row. Init builds the name, the description and the icon for one item
 * id from localization, the artifact list and the container's thumbnail map. The StringBuilder is
 * reused and cleared before each text is built.
 */
using System.Text;
using System.Linq;
using SmartLocalization;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;

namespace Alritix.AOM
{
    public class PromotionalPackTableCell : SelectionObjectController
    {
        public PromotionalOfferViewController containerTableViewController;

        public Text itemName, itemDesc;
        public Image icon;

        StringBuilder sb = new StringBuilder();

        public void Init(PromotionalOfferViewController containerTableViewController, string itemId)
        {
            this.containerTableViewController = containerTableViewController;

            sb.Clear();
            sb.Append(itemId);
            sb.Append("_name");
            itemName.text = LanguageManager.Instance.GetTextValue(sb.ToString());

            sb.Clear();
            // Ids containing "AR" (a case-sensitive match) are looked up in
            // ArtifactAssets.Artifacts, where First throws if no artifact has that id. Effect
            // values are shown as percents, so 0.25 becomes "25".
            if (itemId.Contains("AR"))
            {
                ArtifactVG item = ArtifactAssets.Artifacts.First((a) => a.ItemId == itemId);
                sb.Append(string.Format(LanguageManager.Instance.GetTextValue(itemId + "_skill_desc"), (item.BaseEffectValue * 100.0f).ToString()));
                sb.Append("\n");
                sb.Append(string.Format(LanguageManager.Instance.GetTextValue("Artifact_all_dmg"), (item.BaseAllDamageValue * 100.0f).ToString()));
                itemDesc.text = sb.ToString();
            }
            else
            {
                sb.Append(itemId);
                sb.Append("_desc");
                itemDesc.text = LanguageManager.Instance.GetTextValue(sb.ToString());
            }

            // The checks run in this order, so an id containing both "diamond" and "AR" maps to
            // "Gems". Artifact ids use the id itself as the key, and an id matching no test keeps
            // the initial key, so the thumbnail map must hold every key produced here.
            string type = string.Empty;
            if (itemId.Contains("diamond")) { type = "Gems"; }
            else if (itemId.Contains("gold")) { type = "Gold"; }
            else if (itemId.Contains("moeCrystal")) { type = "MoeCrystal"; }
            else if (itemId.Contains("no_ads")) { type = "AdFree"; }
            else if (itemId.Contains("AR")) { type = itemId; }

            icon.sprite = containerTableViewController.thumbnail[type];
        }
    }
}
