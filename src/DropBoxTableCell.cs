/*
 * Shows one dropbox row and grants its reward. Init turns a DropBoxItem into a localized title, a
 * countdown, a description and an icon. CollectItem either calls GiveItem directly or, when the
 * item carries a message, passes the row to the container. GiveItem grants the reward by item type
 * only after container.CollectItemChecking passes, then opens a result overlay, has the container
 * remove the record and raises EventManager.TableRefresh. Init must run before CollectItem or
 * GiveItem, because both read the data, itemType and icon that Init sets.
 */
using System;
using Parse;
using SmartLocalization;
using Soomla.Store;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

namespace Alritix.AOM
{
    public class DropBoxTableCell : SelectionObjectController
    {
        /// <summary>
        /// Injected by Zenject through Construct and used only to grant Moetifacts items.
        /// </summary>
        ArtifactCore _artifactCore;

        DropBoxTableViewController container;
        DropBoxItem data;
        DropBoxItemType itemType;

        public Text itemTitle, itemDesc, itemTimeRemain, itemBtnLabel;
        public Image itemIcon;
        public Button btnCollect;

        /// <summary>
        /// LoadThumbnailIcon fills these two arrays in parallel: thumbnailIconName[i] is the name
        /// of thumbnailIcon[i], so Array.IndexOf on the names gives the index of a sprite.
        /// </summary>
        private Sprite[] thumbnailIcon;
        private string[] thumbnailIconName;

        [Inject]
        public void Construct(ArtifactCore artifactCore)
        {
            _artifactCore = artifactCore;
        }

        public DropBoxItem Data { get { return data; } }

        public void Init(DropBoxTableViewController container, DropBoxItem data) {

		    this.container = container;
            this.data = data;

            // Enum.Parse throws when data.Type is not the exact, case-sensitive name of a
            // DropBoxItemType member, so the record type must match an enum name.
            itemType = (DropBoxItemType)Enum.Parse(typeof(DropBoxItemType), data.Type);

            // Title is a map keyed by the loaded language, and a record with no title falls back
            // to the localized free gift text.
            itemTitle.text = data.Title != null ? data.Title[LanguageManager.Instance.LoadedLanguage] : LanguageManager.Instance.GetTextValue("dropbox_item_freeGift");
        
            // Each item counts down seven days from CreatedAt, so one created 2 days 3 hours ago
            // has 4 days 21 hours left; after the seven days the TimeSpan and all its parts are
            // negative.
            TimeSpan remainTime = DateTime.Parse(data.CreatedAt.ToString()).AddDays(7).Subtract(System.DateTime.UtcNow);
            // Days is printed as is, while hours, minutes and seconds are padded to two digits,
            // giving for example 4, "21", "05", "09".
            itemTimeRemain.text = string.Format(LanguageManager.Instance.GetTextValue("dropbox_item_timeRemain"), remainTime.Days, remainTime.Hours.ToString("00"), remainTime.Minutes.ToString("00"), remainTime.Seconds.ToString("00"));
        
            // A null or empty Msg means the item is collected directly, and any other Msg labels
            // the button as a view action; CollectItem branches on the same test.
            itemBtnLabel.text = LanguageManager.Instance.GetTextValue(data.Msg == null || data.Msg == String.Empty ? "dropbox_item_collectBtn" : "dropbox_item_collectBtn_view");

            // Each case loads one sprite set from Resources and picks a sprite by name, and a type
            // with no case leaves the icon and description unchanged.
            switch (itemType)
            {
                case DropBoxItemType.AdFree:
                    LoadThumbnailIcon("Sprites/table_ui_dropbox/table_ui_dropbox");

                    // The sprite set must hold a sprite named exactly like data.Type, otherwise
                    // IndexOf returns -1 and the array access throws.
                    itemIcon.sprite = thumbnailIcon[Array.IndexOf(thumbnailIconName, data.Type)];
                    itemDesc.text = LanguageManager.Instance.GetTextValue("dropbox_item_" + itemType);
                    break;
                case DropBoxItemType.Gold:
                case DropBoxItemType.Gems:
                case DropBoxItemType.MoeCrystal:
                    LoadThumbnailIcon("Sprites/table_ui_dropbox/table_ui_dropbox");

                    itemIcon.sprite = thumbnailIcon[Array.IndexOf(thumbnailIconName, data.Type)];
                    // For counted rewards, data.Value fills the {0} slot of the localized
                    // description.
                    itemDesc.text = string.Format(LanguageManager.Instance.GetTextValue("dropbox_item_" + itemType), data.Value);
                    break;
                case DropBoxItemType.MoetanPackages:
                    LoadThumbnailIcon("Sprites/table_ui_diamond/table_ui_diamond");

                    // Here data.Value is an item id that names both the sprite and the "<id>_name"
                    // localization key placed into the description.
                    itemIcon.sprite = thumbnailIcon[Array.IndexOf(thumbnailIconName, data.Value)];
                    itemDesc.text = string.Format(LanguageManager.Instance.GetTextValue("dropbox_item_" + itemType), LanguageManager.Instance.GetTextValue(data.Value + "_name"));
                    break;
                case DropBoxItemType.Moetifacts:
                    LoadThumbnailIcon("Sprites/overlay_icon_artifact/overlay_icon_artifact");

                    itemIcon.sprite = thumbnailIcon[Array.IndexOf(thumbnailIconName, data.Value)];
                    itemDesc.text = string.Format(LanguageManager.Instance.GetTextValue("dropbox_item_" + itemType), LanguageManager.Instance.GetTextValue(data.Value + "_name"));
                    break;
            }

            // The button image comes from the button's own sprite state: highlightedSprite for
            // direct collect and pressedSprite for items with a message.
            btnCollect.GetComponent<Image>().sprite = data.Msg == null || data.Msg == String.Empty ? btnCollect.spriteState.highlightedSprite : btnCollect.spriteState.pressedSprite;
        }

        /// <summary>
        /// Loads every sprite under a Resources path and records their names in the same order;
        /// each Init call replaces the previous arrays.
        /// </summary>
        void LoadThumbnailIcon(string path)
        {
            thumbnailIcon = Resources.LoadAll<Sprite>(path);
            thumbnailIconName = new string[thumbnailIcon.Length];
            for (int i = 0; i < thumbnailIconName.Length; i++)
            {
                thumbnailIconName[i] = thumbnailIcon[i].name;
            }
        }

        public void CollectItem()
        {
            SoundManager.Instance.PlaySoundWithType(SoundType.ButtonTouch_1);

            // Uses the same empty-message test as Init, so the button label and the action agree.
            if (data.Msg == null || data.Msg == String.Empty)
            {
                GiveItem();
            }
            else
            {
                // Nothing is granted on this path; the container receives this cell, its icon and
                // the message.
                container.LoadAttachment(this, itemIcon.sprite, data.Msg);
            }
        }

        public void GiveItem()
        {
            // Nothing is granted unless the container's check passes.
            if (container.CollectItemChecking())
            {
                switch (itemType)
                {
                    // Sets the ad-free flag on AdMobManager and uses the description text as the
                    // popup text.
                    case DropBoxItemType.AdFree:
                        AdMobManager.Instance.ShouldNoADs = true;
                        ShowConsumableItemCollectedPopup(itemIcon.sprite, itemDesc.text);
                        
                        //Delete 從Parse資料庫移除該掉寶物品
                        container.RemoveParseData(this, data);
                        
                        //刷新漢堡清單(清空判斷有線上資料submit)
                        EventManager.TableRefresh();
                        break;
                    case DropBoxItemType.Gems:
                        // Gems and MoeCrystal are granted through UserManager with a callback, and
                        // the popup, record removal and refresh run only inside that callback.
                        // Int32.Parse throws when Value is not an integer.
                        UserManager.Instance.GiveGems(Int32.Parse(data.Value), () =>
                        {
                            ShowConsumableItemCollectedPopup(itemIcon.sprite, itemDesc.text);

                            //Delete 從Parse資料庫移除該掉寶物品
                            container.RemoveParseData(this, data);

                            //刷新漢堡清單 (清空判斷有線上資料submit)
                            EventManager.TableRefresh();
                        }, true);
                        break;
                    case DropBoxItemType.Gold:
                        // Gold is granted at once with Value parsed as a double, so the steps
                        // after it run straight away.
                        AOMStoreInventory.GiveGold(double.Parse(data.Value));
                        ShowConsumableItemCollectedPopup(itemIcon.sprite, itemDesc.text);
                        
                        //Delete 從Parse資料庫移除該掉寶物品
                        container.RemoveParseData(this, data);

                        //刷新漢堡清單(清空判斷有線上資料submit)
                        EventManager.TableRefresh();
                        break;
                    case DropBoxItemType.MoeCrystal:
                        UserManager.Instance.GiveMoecrystals(Int32.Parse(data.Value), () =>
                        {
                            ShowConsumableItemCollectedPopup(itemIcon.sprite, itemDesc.text);

                            //Delete 從Parse資料庫移除該掉寶物品
                            container.RemoveParseData(this, data);

                            //刷新漢堡清單 (清空判斷有線上資料submit)
                            EventManager.TableRefresh();
                        }, true);
                        break;
                    case DropBoxItemType.MoetanPackages:
                        // Value is the virtual good id: one unit is given, and its key is unlocked
                        // in the enemy pool only when a GameManager instance exists.
                        var itemVG = AOMAssets.GetGameItemVGFromItemId(data.Value);
                        itemVG.Give(1);
                        if (GameManager.Instance != null)
                        {
                            GameManager.Instance.enemyPool.KeyUnlock(data.Value);
                        }
                        ShowGameItemCollectedPopup(itemVG, GachaType.Purchase);

                        //Delete 從Parse資料庫移除該掉寶物品
                        container.RemoveParseData(this, data);

                        //刷新漢堡清單 (清空判斷有線上資料submit)
                        EventManager.TableRefresh();
                        break;
                    case DropBoxItemType.Moetifacts:
                        // Grants one unit of the artifact whose id is Value through the injected
                        // ArtifactCore and shows it as a Moetifact result.
                        ArtifactVG artifact = _artifactCore.GiveById(data.Value, 1);
                        ShowGameItemCollectedPopup(artifact, GachaType.Moetifact);

                        //Delete 從Parse資料庫移除該掉寶物品
                        container.RemoveParseData(this, data);

                        //刷新漢堡清單 (清空判斷有線上資料submit)
                        EventManager.TableRefresh();
                        break;

                    // A type with no case grants nothing and leaves the record in place.
                    default:
                        break;
                }
            }
        }

        public void ShowConsumableItemCollectedPopup(Sprite itemIcon, string itemDesc = "")
        {
            // Both popup helpers load the same overlay view and pass true as the last argument
            // while Time.timeScale is 0; the cast expects that view's controller to be a
            // GachaResultViewController.
            GachaResultViewController resultPopup = (GachaResultViewController)container.LoadOverlayViewController("GachaResultMenuView", false, Time.timeScale == 0);
            resultPopup.ShowGachaEffect(itemIcon, itemDesc);
        }

        public void ShowGameItemCollectedPopup(AOMCachedBalanceVG itemVG, GachaType gachaType)
        {
            GachaResultViewController resultPopup = (GachaResultViewController)container.LoadOverlayViewController("GachaResultMenuView", false, Time.timeScale == 0);
            // This popup is described by the item object and the gacha type, where the consumable
            // popup uses a sprite and text.
            resultPopup.SetItemId(itemVG, gachaType);
        }
    }
}
