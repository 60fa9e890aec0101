/*
 * Draws a grid cell for one artifact item and opens its details. InitItem sets the level text, up
 * to three rarity stars and a border from the public item and isMoetifact fields, and
 * OpenDetailMenu opens the detail overlay for the same item through the injected UIViewLoader.
 * item must be assigned before InitItem, which reads it without a null check.
 */
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Alritix.AOM
{
    public class MoetifactAndMoeSpiritTableCell : SelectionObjectController
    {
        private UIViewLoader _uiViewLoader;
        
        public GameObject levelGroup;
        public Text levelText;
        public GameObject rareLevelStar1, rareLevelStar2, rareLevelStar3;
        public ArtifactVG item = null;
        public bool isMoetifact = false;
        public Image rareStarBorder;

        [Inject]
        public void Construct(UIViewLoader uiViewLoader)
        {
            _uiViewLoader = uiViewLoader;
        }

        public void InitItem()
        {
            // The balance serves as the level: the level group is hidden at 0, and "LV.Max"
            // replaces the number when the balance equals MaxLevel.
            levelGroup.SetActive(item.GetBalance() > 0);
            levelText.text = item.GetBalance() == item.MaxLevel ? "LV.Max" : "LV." + item.GetBalance();
            // One star shows per RareLevel step, up to three, and the positions below center the
            // visible stars, for example two stars at x -40 and 40; any other RareLevel keeps the
            // current positions.
            rareLevelStar1.SetActive(item.RareLevel > 0);
            rareLevelStar2.SetActive(item.RareLevel > 1);
            rareLevelStar3.SetActive(item.RareLevel > 2);

            if (item.RareLevel == 1)
            {
                rareLevelStar1.transform.localPosition = new Vector3(0f, 25f, 0f);
            }
            else if (item.RareLevel == 2)
            {
                rareLevelStar1.transform.localPosition = new Vector3(-40f, 25f, 0f);
                rareLevelStar2.transform.localPosition = new Vector3(40f, 25f, 0f);
            }
            else if (item.RareLevel == 3)
            {
                rareLevelStar1.transform.localPosition = new Vector3(-70f, 25f, 0f);
                rareLevelStar2.transform.localPosition = new Vector3(0f, 25f, 0f);
                rareLevelStar3.transform.localPosition = new Vector3(70f, 25f, 0f);
            }

            // All three stars are grayed to half brightness while the balance is 0 and are white
            // otherwise, whether or not they are shown.
            rareLevelStar1.GetComponent<Image>().color = item.GetBalance() > 0 ? new Color(1.0f, 1.0f, 1.0f, 1.0f) : new Color(0.5f, 0.5f, 0.5f, 1.0f);
            rareLevelStar2.GetComponent<Image>().color = item.GetBalance() > 0 ? new Color(1.0f, 1.0f, 1.0f, 1.0f) : new Color(0.5f, 0.5f, 0.5f, 1.0f);
            rareLevelStar3.GetComponent<Image>().color = item.GetBalance() > 0 ? new Color(1.0f, 1.0f, 1.0f, 1.0f) : new Color(0.5f, 0.5f, 0.5f, 1.0f);

            rareStarBorder.enabled = isMoetifact;

        }

        public void OpenDetailMenu()
        {
            if (item != null)
            {
                // Runs only when an item is set, and passes true as the last argument while
                // Time.timeScale is 0.
                GameObject detailPopup = _uiViewLoader.LoadOverlayView("MoetifactAndMoeSpiritDetailView", null, false, Time.timeScale == 0);
                MoetifactAndMoeSpiritDetailViewController detailController = detailPopup.GetComponent<MoetifactAndMoeSpiritDetailViewController>();
                detailController.SetDisplayItem(item, isMoetifact, true);
            }
        }
    }
}
