/*
 * Shows one promotional pack chosen by id: InitPromotionalItemPack titles the view and adds one
 * injected cell per item listed for the pack, and BuyPack starts the market purchase. The view
 * listens for the purchase event from Awake until CloseView. When its own pack's event arrives, it
 * records the purchase, gives the pack's artifacts and closes.
 */
using System.Collections.Generic;
using SmartLocalization;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Alritix.AOM
{
    /// <summary>
    /// Offers one promotional pack: a row per item it holds, and a buy button that goes to the
    /// market.
    /// </summary>
    public class PromotionalOfferViewController : MonoBehaviour
    {
        /// <summary>
        /// Keys must match the promotional pack ids in AOMAssets; an id missing here throws
        /// KeyNotFoundException in both InitPromotionalItemPack and PackPurchased.
        /// </summary>
        private static readonly Dictionary<string, string[]> PackItems = new Dictionary<string, string[]>
        {
            { "promotional_goldpack", new[] { "promotional_goldpack_diamond", "no_ads", "AR030" } },
            { "promotional_silverpack", new[] { "promotional_silverpack_diamond", "no_ads" } },
            { "promotional_bronzepack", new[] { "promotional_bronzepack_diamond", "no_ads" } }
        };

        /// <summary>
        /// Icons by DropBoxItemType name for currencies and ad-free, by item id for artifacts.
        /// </summary>
        public Dictionary<string, Sprite> thumbnail = new Dictionary<string, Sprite>();
        public Text packTitle;
        public Transform tableContent;

        private DiContainer _container;
        private ArtifactCore _artifactCore;
        private string _packId;

        public List<PromotionalPackTableCell> Cells { get; private set; }

        [Inject]
        public void Construct(DiContainer container, ArtifactCore artifactCore)
        {
            _container = container;
            _artifactCore = artifactCore;
        }

        private void Awake()
        {
            Cells = new List<PromotionalPackTableCell>();
            foreach (Sprite sprite in Resources.LoadAll<Sprite>("Sprites/table_ui_dropbox/table_ui_dropbox"))
            {
                thumbnail[sprite.name] = sprite;
            }
            // Artifact sprites load after the drop box ones, so a name found in both sheets ends
            // up mapped to the artifact sprite.
            foreach (Sprite sprite in Resources.LoadAll<Sprite>("Sprites/overlay_icon_artifact/overlay_icon_artifact"))
            {
                thumbnail[sprite.name] = sprite;
            }
            // CloseView removes this handler before destroying the view, so closing has to go
            // through it for the static event to let go of the view.
            EventManager.OnPromotionalPackPurchased += PackPurchased;
        }

        public void InitPromotionalItemPack(string itemPackId)
        {
            _packId = itemPackId;
            packTitle.text = LanguageManager.Instance.GetTextValue(itemPackId + "_name");
            // Earlier cells are not cleared, so each call adds another full set of rows.
            foreach (string itemId in PackItems[itemPackId])
            {
                GameObject row = _container.InstantiatePrefab(Resources.Load("UI/Prefab/Cell/PromotionalPackTableCell"));
                row.transform.SetParent(tableContent);
                PromotionalPackTableCell cell = row.GetComponent<PromotionalPackTableCell>();
                cell.Init(this, itemId);
                Cells.Add(cell);
            }
        }

        public void BuyPack()
        {
            SoundManager.Instance.PlaySoundWithType(SoundType.ButtonTouch_1);
            // The outcome is handled later, in PackPurchased, when the purchase event is raised
            // for this id.
            SoomlaStore.BuyMarketItem(_packId, string.Empty);
        }

        /// <summary>
        /// Once paid, the pack is recorded as bought so it is not offered again, and its
        /// artifacts are given; its diamonds come with the currency pack itself.
        /// </summary>
        private void PackPurchased(string itemPackId)
        {
            if (itemPackId != _packId)
            {
                return;
            }
            // This is the same key that CloudDataManager saves and restores, set to 1.
            PlayerPrefs.SetInt(itemPackId + "_PURCHASED", 1);
            PlayerPrefs.Save();
            foreach (string itemId in PackItems[itemPackId])
            {
                // Only ids containing AR go to ArtifactCore, one of each; the pack's other entries
                // are not handled here.
                if (itemId.Contains("AR"))
                {
                    _artifactCore.GiveById(itemId, 1);
                }
            }
            CloseView();
        }

        public void CloseView()
        {
            EventManager.OnPromotionalPackPurchased -= PackPurchased;
            Destroy(gameObject);
        }
    }
}
