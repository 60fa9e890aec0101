/*
 * Builds the duel menu table at Start and passes row actions on to the services. Start adds the
 * NPC row, then, only for a signed-in user, runs two independent chains. The first goes from
 * friend relations to their summaries and then to the latest sent log per friend; the second gives
 * each received challenge a row once its sender's summary arrives. Rows join tableContent and
 * Cells in the order their callbacks run. The reset and remove dialogs remember the row that
 * opened them, so each Confirm method needs its Open method called first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parse;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Alritix.AOM
{
    /// <summary>
    /// The friend duel menu: the NPC row, a row per friend with the latest challenge sent to them,
    /// and a row per challenge received. The rows call back here for what needs the server.
    /// </summary>
    public class PvPMenuViewController : MonoBehaviour
    {
        public const string PVP_BATTLE_SCENE = "PvPBattleScene";

        /// <summary>
        /// Awake fills this from the sprites under Sprites/pvp_action_btn, keyed by the PvPStatus
        /// that each sprite's name gives.
        /// </summary>
        public Dictionary<PvPStatus, Sprite> sp_actionBtn = new Dictionary<PvPStatus, Sprite>();
        public Transform fpPos, tableContent;
        public Text fpLabel;
        public GameObject waitingReceiveCDPanel, resetChallengeCDPanel, removeFriendPanel;
        public Text waitingReceiveCDText, resetChallengeCDText, removeFriendText;

        private IPvPChallengeService _pvpChallengeService;
        private IFriendService _friendService;
        private IUserService _userService;
        private UIViewLoader _uiViewLoader;
        private DiContainer _container;
        private PvPTableCell _resetCell, _removeCell;

        public List<PvPTableCell> Cells { get; private set; }

        [Inject]
        public void Construct(IPvPChallengeService pvpChallengeService, IFriendService friendService, IUserService userService,
            UIViewLoader uiViewLoader, DiContainer container)
        {
            _pvpChallengeService = pvpChallengeService;
            _friendService = friendService;
            _userService = userService;
            _uiViewLoader = uiViewLoader;
            _container = container;
        }

        private void Awake()
        {
            Cells = new List<PvPTableCell>();
            foreach (Sprite sprite in Resources.LoadAll<Sprite>("Sprites/pvp_action_btn/pvp_action_btn"))
            {
                // Enum.Parse throws ArgumentException for a sprite name that is not a PvPStatus
                // member, which ends Awake before the panels are hidden; a repeated name keeps the
                // last sprite.
                sp_actionBtn[(PvPStatus)Enum.Parse(typeof(PvPStatus), sprite.name)] = sprite;
            }
            waitingReceiveCDPanel.SetActive(false);
            resetChallengeCDPanel.SetActive(false);
            removeFriendPanel.SetActive(false);
        }

        private void Start()
        {
            // The NPC row comes first and is added for every player, signed in or not.
            NewCell().InitNPC(this);

            if (ParseUser.CurrentUser == null)
            {
                return;
            }

            _userService.FindUserSummary((UserSummary userSummary) => ShowFP(userSummary));

            _friendService.FindAllFriendRelation((IList<FriendRelation> relations) =>
            {
                _friendService.FindAllFriendUserSummary(relations.Select((r) => r.Friend).ToList(), (IList<UserSummary> summaries) =>
                {
                    List<PvPTableCell> friendCells = new List<PvPTableCell>();
                    foreach (FriendRelation relation in relations)
                    {
                        // A relation whose friend has no matching summary gets no row.
                        UserSummary summary = summaries.FirstOrDefault((s) => s.User.ObjectId == relation.Friend.ObjectId);
                        if (summary != null)
                        {
                            PvPTableCell cell = NewCell();
                            cell.InitFriendRelation(this, relation, summary);
                            friendCells.Add(cell);
                        }
                    }

                    _pvpChallengeService.FindLatestBattleLogPerFriend((IList<BattleLog> logs) =>
                    {
                        foreach (PvPTableCell cell in friendCells)
                        {
                            // A friend with no sent log is passed null here.
                            cell.UpdateLatestBattleRecord(logs.FirstOrDefault((log) => log.Receiver.ObjectId == cell.friendUser.ObjectId));
                        }
                    }, LogError);
                }, LogError);
            }, LogError);

            // This chain runs alongside the friend chain, so received rows may land before,
            // between or after friend rows.
            _pvpChallengeService.FindAllReceivedChallenge((IList<BattleLog> received) =>
            {
                foreach (BattleLog log in received)
                {
                    _friendService.FindFriendUserSummary(log.Sender, (UserSummary summary) =>
                    {
                        NewCell().InitReceivedChallenge(this, summary, log);
                    }, LogError);
                }
            }, LogError);
        }

        private PvPTableCell NewCell()
        {
            // Every row comes from the same prefab, instantiated through the container so its
            // injected fields are filled, and stays in Cells until RemoveBattleRecord.
            GameObject row = _container.InstantiatePrefab(Resources.Load("UI/Prefab/Cell/PvPTableCell"));
            row.transform.SetParent(tableContent);
            PvPTableCell cell = row.GetComponent<PvPTableCell>();
            Cells.Add(cell);
            return cell;
        }

        /// <summary>
        /// Selects the duel and opens the battle.
        /// </summary>
        public void InitChallenge(ParseUser friendUser, string displayName, BattleLog challengeRecord)
        {
            // The scene loads in the callback, after the service holds the selection.
            _pvpChallengeService.InitChallenge(friendUser, displayName, challengeRecord, () => Application.LoadLevel(PVP_BATTLE_SCENE));
        }

        public void OpenWaitingReceiveCDPanel(TimeSpan remain)
        {
            // hh shows only the hours part of the TimeSpan, so 1 day 2 h 3 min 4 s prints as
            // 02:03:04.
            waitingReceiveCDText.text = string.Format(LanguageManager.Instance.GetTextValue("pvp_waiting_receive_cd"), remain.ToString(@"hh\:mm\:ss"));
            waitingReceiveCDPanel.SetActive(true);
        }

        public void OpenResetChallengeCDPanel(TimeSpan remain, PvPTableCell cell)
        {
            // Kept for ConfirmResetChallengeCD, which acts on this row.
            _resetCell = cell;
            resetChallengeCDText.text = string.Format(LanguageManager.Instance.GetTextValue("pvp_reset_challenge_cd"), remain.ToString(@"hh\:mm\:ss"));
            resetChallengeCDPanel.SetActive(true);
        }

        public void ConfirmResetChallengeCD()
        {
            resetChallengeCDPanel.SetActive(false);
            _resetCell.ResetChallengeCD();
        }

        public void UpdateUserFP(int additionalFp)
        {
            _userService.UpdateFriendPoint(additionalFp, (UserSummary userSummary) => ShowFP(userSummary));
        }

        public void AcceptChallengeResult(string recordId, bool isSender)
        {
            // Success does nothing; only failures are logged.
            _pvpChallengeService.AcceptChallengeResult(recordId, isSender, () => { }, LogError);
        }

        public void SetChallengeExpired(string recordId)
        {
            _pvpChallengeService.SetChallengeExpired(recordId, () => { }, LogError);
        }

        public void RemoveBattleRecord(PvPTableCell cell)
        {
            Cells.Remove(cell);
            // The row leaves Cells before it is destroyed, so Cells keeps no reference to it.
            Destroy(cell.gameObject);
        }

        public void ShowNoInternetPopup()
        {
            // The last argument is true when the game is already paused (timeScale 0).
            MsgPopupViewController popup = _uiViewLoader.LoadOverlayView("MsgPopupOverlay", null, false, Time.timeScale == 0).GetComponent<MsgPopupViewController>();
            popup.InputMsg(LanguageManager.Instance.GetTextValue("no_internet_title"), LanguageManager.Instance.GetTextValue("no_internet_msg"), "btn_ok");
        }

        public void OpenRemoveFriendPanel(PvPTableCell cell)
        {
            _removeCell = cell;
            removeFriendText.text = string.Format(LanguageManager.Instance.GetTextValue("pvp_remove_friend_msg"), cell.nameLabel.text);
            removeFriendPanel.SetActive(true);
        }

        public void ConfirmRemoveFriend()
        {
            removeFriendPanel.SetActive(false);
            // Copying to a local makes the callback remove the row chosen now, even if the panel
            // is reopened for another row before the server answers.
            PvPTableCell cell = _removeCell;
            _friendService.Remove(cell.friendRelation, () => RemoveBattleRecord(cell), LogError);
        }

        private void ShowFP(UserSummary userSummary)
        {
            // A null summary leaves the label as it was.
            if (userSummary != null)
            {
                fpLabel.text = userSummary.FriendPoint.ToString();
            }
        }

        private static void LogError(string message)
        {
            Debug.LogError("PvP menu: " + message);
        }
    }
}
