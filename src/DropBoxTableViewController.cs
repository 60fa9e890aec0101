/*
 * Builds the drop box list once, at Start: it queries the current user's items oldest first, then
 * creates one injected cell per item under tableContent and keeps each in Cells. A cell asks the
 * controller to show its attachment panel, and ConfirmAttachment hides the panel and tells that
 * same cell to give its item. Removal drops the row at once and deletes the server row in the
 * background.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Parse;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Alritix.AOM
{
    /// <summary>
    /// Lists the signed-in user's drop box items, a DropBoxTableCell each, and shows an item's
    /// attached message before it is collected.
    /// </summary>
    public class DropBoxTableViewController : MonoBehaviour
    {
        public Transform tableContent;
        public GameObject attachmentPanel;
        public Image attachmentIcon;
        public Text attachmentMsg;

        private UIViewLoader _uiViewLoader;
        private DiContainer _container;
        private DropBoxTableCell _attachmentCell;

        public List<DropBoxTableCell> Cells { get; private set; }

        [Inject]
        public void Construct(UIViewLoader uiViewLoader, DiContainer container)
        {
            _uiViewLoader = uiViewLoader;
            _container = container;
        }

        private void Awake()
        {
            Cells = new List<DropBoxTableCell>();
            attachmentPanel.SetActive(false);
        }

        private void Start()
        {
            StartCoroutine(LoadItems());
        }

        private IEnumerator LoadItems()
        {
            // When signed out, the list stays empty and no query is made.
            if (ParseUser.CurrentUser == null)
            {
                yield break;
            }

            Task<IEnumerable<DropBoxItem>> task = new ParseQuery<DropBoxItem>().WhereEqualTo("user", ParseUser.CurrentUser).OrderBy("createdAt").FindAsync();
            // Polling IsCompleted once per frame keeps the cell creation below on Unity's main
            // thread, where scene objects must be made.
            while (!task.IsCompleted)
            {
                yield return null;
            }

            if (task.IsFaulted || task.IsCanceled)
            {
                Debug.LogError("Load drop box fail");
                yield break;
            }

            foreach (DropBoxItem item in task.Result)
            {
                // Creating the row through the container injects the cell's dependencies. Rows are
                // appended in query order, so the oldest item sits at the top.
                GameObject row = _container.InstantiatePrefab(Resources.Load("UI/Prefab/Cell/DropBoxTableCell"));
                row.transform.SetParent(tableContent);
                DropBoxTableCell cell = row.GetComponent<DropBoxTableCell>();
                cell.Init(this, item);
                Cells.Add(cell);
            }
        }

        public void LoadAttachment(DropBoxTableCell cell, Sprite icon, string msg)
        {
            // Only one attachment is pending at a time; a second call replaces the remembered cell
            // before the first one is confirmed.
            _attachmentCell = cell;
            attachmentIcon.sprite = icon;
            attachmentMsg.text = msg;
            attachmentPanel.SetActive(true);
        }

        public void ConfirmAttachment()
        {
            attachmentPanel.SetActive(false);
            // LoadAttachment must have run first, otherwise _attachmentCell is null here.
            _attachmentCell.GiveItem();
        }

        /// <summary>
        /// A collect needs the server: offline it tells the player so and allows nothing.
        /// </summary>
        public bool CollectItemChecking()
        {
            if (SocialManager.CheckForInternetConnection())
            {
                return true;
            }
            // The last argument matches the overlay's pause flag to the game: when timeScale is
            // already 0, the popup opens as a pausing one.
            MsgPopupViewController popup = _uiViewLoader.LoadOverlayView("MsgPopupOverlay", null, false, Time.timeScale == 0).GetComponent<MsgPopupViewController>();
            popup.InputMsg(LanguageManager.Instance.GetTextValue("no_internet_title"), LanguageManager.Instance.GetTextValue("no_internet_msg"), "btn_ok");
            return false;
        }

        public void RemoveParseData(DropBoxTableCell cell, DropBoxItem item)
        {
            // The delete is not awaited. A failure is only logged, by which time the row is
            // already gone from the list.
            item.DeleteAsync().ContinueWith((t) =>
            {
                if (t.IsFaulted)
                {
                    Debug.LogError("Remove drop box item fail - " + t.Exception.InnerException.Message);
                }
            });
            Cells.Remove(cell);
            Destroy(cell.gameObject);
        }

        public MonoBehaviour LoadOverlayViewController(string viewName, bool animated, bool pauseGame)
        {
            return _uiViewLoader.LoadOverlayView(viewName, null, animated, pauseGame).GetComponent<MonoBehaviour>();
        }
    }
}
