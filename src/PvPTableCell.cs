/*
 * Shows one opponent in the PvP list. A row is built in one of three ways: as a friend
 * (InitFriendRelation, then UpdateLatestBattleRecord), as a challenge received from another player
 * (InitReceivedChallenge), or as a local NPC whose scores, time and status live in PlayerPrefs
 * (InitNPC). RefreshCellData reduces the BattleLog or saved values to scores, string timestamps
 * and a status name, and InitialSetup draws the digits and applies the status through
 * ChangePvPStatus. Update counts down the two cooldown statuses each frame and ends them through
 * ResetChallengeCD, and PvP_Action runs the button's action for the current status through the
 * container.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Parse;
using SmartLocalization;
using Soomla.Store;

namespace Alritix.AOM
{
    public class PvPTableCell : SelectionObjectController
    {
        /// <summary>
        /// Set only by InitNPC; it switches saving to PlayerPrefs and skips all BattleLog handling.
        /// </summary>
        public bool isNPC;
        /// <summary>
        /// The current state, which drives the button sprite, the timebar, Update and PvP_Action;
        /// it is changed only through ChangePvPStatus.
        /// </summary>
        public PvPStatus pvpStatus;

        public GameObject posCentent;
        public Text nameLabel;
        /// <summary>
        /// Each array holds three digit labels, hundreds first, filled by InitialSetup.
        /// </summary>
        public Text[] resultLabel_friend;
        public Text[] resultLabel_me;
        public Button btnChallenge;
        public Image circleTimebar, circleTimebar_bg;

        PvPMenuViewController container;
        public ParseUser user;
        public ParseUser friendUser;
        /// <summary>
        /// Holds the row's battle state, copied from the BattleLog by RefreshCellData or from
        /// PlayerPrefs by InitNPC. The two times are stored as DateTime strings and read back with
        /// DateTime.Parse, and latestChallengeStatus holds a PvPStatus name.
        /// </summary>
        int latestScore_User, latestScore_Friend;
        string latestInvitedAt;
        string latestChallengedAt;
        string latestChallengeStatus;
        /// <summary>
        /// Cooldown lengths in hours, set in Awake.
        /// </summary>
        double challengeExpireHours;
        double nextChallengeHours;
        /// <summary>
        /// Update writes these remaining times while the matching cooldown runs, and PvP_Action
        /// passes them to the container's panels; otherwise they keep their last value.
        /// </summary>
        TimeSpan remain_challengeExprie, remain_nextChallenge;

        public Button btnRemoveFriend;
        public FriendRelation friendRelation;
        private UserSummary _friendUserSummary;
        private BattleLog _challengeRecord;
        public GameObject updatingOverlay;

        /// <summary>
        /// True for friend rows and false for received challenges; it decides which BattleLog score
        /// and claim flag belong to this player.
        /// </summary>
        bool isSender;

        void Awake()
        {
            // The overlay covers the row until RefreshCellData finishes, so a friend row stays
            // covered until UpdateLatestBattleRecord is called.
            updatingOverlay.SetActive(true);

            challengeExpireHours = 4;
            // MoeSpirit022 shortens the wait before the next challenge: an effect value of 0.25
            // gives 4 × 0.75 = 3 hours. The timebar still divides by a fixed four hours, so such a
            // cooldown starts at 0.75 fill.
            nextChallengeHours = 4d * (1 - ArtifactAssets.MoeSpirit022.EffectValue);
        }

        public void InitFriendRelation(PvPMenuViewController cellContainer, FriendRelation friendRelationData, UserSummary friendUserSummaryData)
        {
            this.container = cellContainer;
            this.friendRelation = friendRelationData;
            this._friendUserSummary = friendUserSummaryData;

            // The current Parse user is this player and the friend comes from the summary; no
            // status is computed here.
            user = ParseUser.CurrentUser;
            friendUser = _friendUserSummary.User;
            nameLabel.text = _friendUserSummary.DisplayName;

            isSender = true;

        }

        public void UpdateLatestBattleRecord(BattleLog latestSentData)
        {
            // A null record sends RefreshCellData to the reset branch, with zero scores and
            // AvailableChallenge.
            _challengeRecord = latestSentData;
            RefreshCellData();
        }


        public void InitReceivedChallenge(PvPMenuViewController cellContainer, UserSummary friendUserSummaryData, BattleLog receivedData)
        {
            this.container = cellContainer;
            this._friendUserSummary = friendUserSummaryData;
            this._challengeRecord = receivedData;

            // In a received challenge this player is the receiver and the opponent is the sender.
            user = _challengeRecord.Receiver;
            friendUser = _challengeRecord.Sender;
            nameLabel.text = _friendUserSummary.DisplayName;

            isSender = false;

            RefreshCellData();
        }

        public void InitNPC(PvPMenuViewController cellContainer)
        {
            isNPC = true;
            this.container = cellContainer;
            nameLabel.text = LanguageManager.Instance.GetTextValue("pvp_dummy_player");

            // The NPC's scores, last challenge time and status come from PlayerPrefs, defaulting
            // to 0, DateTime.MinValue and AvailableChallenge. The invite time is always MinValue,
            // so a saved ChallengeExpireCD has already run out and ends on the first Update.
            latestScore_User = PlayerPrefs.GetInt("PVP_DUMMY_SCORE_USER", 0);
            latestScore_Friend = PlayerPrefs.GetInt("PVP_DUMMY_SCORE_NPC", 0);
			latestInvitedAt = DateTime.MinValue.ToString();
			latestChallengedAt = PlayerPrefs.GetString("PVP_DUMMY_CHALLENGE_TIME", DateTime.MinValue.ToString());
            latestChallengeStatus = PlayerPrefs.GetString("PVP_DUMMY_STATUS", PvPStatus.AvailableChallenge.ToString());

            RefreshCellData();
        }

        void RefreshCellData()
        {
            // NPC rows keep the values InitNPC loaded and go straight to drawing.
            if (!isNPC)
            {
                if (_challengeRecord != null)
                {
                    // CreatedAt feeds the expiry cooldown and ReceivedAt feeds the next-challenge
                    // cooldown; a win or loss is chosen only when ReceivedAt is not
                    // DateTime.MinValue.
                    latestInvitedAt = _challengeRecord.CreatedAt.ToString();
                    latestChallengedAt = _challengeRecord.ReceivedAt.ToString();

                    latestScore_User = isSender ? _challengeRecord.SenderScore : _challengeRecord.ReceiverScore;
                    latestScore_Friend = isSender ? _challengeRecord.ReceiverScore : _challengeRecord.SenderScore;

                    // On the sender side, an unclaimed record with ReceivedAt set gives Result_Win
                    // or Result_Lose from SenderWin. Without a result, an unexpired record waits
                    // in ChallengeExpireCD and an expired one becomes AvailableChallenge. Once
                    // claimed, the status is NextChallengeCD until expiry and AvailableChallenge
                    // after it.
                    if (isSender)
                    {
                        if (_challengeRecord.Expired)
                        {
                            if (!_challengeRecord.SenderClaim)
                            {
                                if (_challengeRecord.SenderWin && _challengeRecord.ReceivedAt != DateTime.MinValue)
                                {
                                    latestChallengeStatus = PvPStatus.Result_Win.ToString();
                                }
                                else if (!_challengeRecord.SenderWin && _challengeRecord.ReceivedAt != DateTime.MinValue)
                                {
                                    latestChallengeStatus = PvPStatus.Result_Lose.ToString();
                                }
                                else
                                {
                                    latestChallengeStatus = PvPStatus.AvailableChallenge.ToString();
                                }
                            }
                            else
                            {
                                latestChallengeStatus = PvPStatus.AvailableChallenge.ToString();
                            }

                        }
                        else
                        {
                            if (!_challengeRecord.SenderClaim)
                            {
                                if (_challengeRecord.SenderWin && _challengeRecord.ReceivedAt != DateTime.MinValue)
                                {
                                    latestChallengeStatus = PvPStatus.Result_Win.ToString();
                                }
                                else if (!_challengeRecord.SenderWin && _challengeRecord.ReceivedAt != DateTime.MinValue)
                                {
                                    latestChallengeStatus = PvPStatus.Result_Lose.ToString();
                                }
                                else if (_challengeRecord.ReceivedAt == DateTime.MinValue)
                                {
                                    latestChallengeStatus = PvPStatus.ChallengeExpireCD.ToString();
                                }
                                else
                                {
                                    latestChallengeStatus = PvPStatus.NextChallengeCD.ToString();
                                }
                            }
                            else
                            {
                                latestChallengeStatus = PvPStatus.NextChallengeCD.ToString();
                            }
                        }

                    }
                    else
                    {
                        // On the receiver side, the receiver wins when SenderWin is false. An
                        // unclaimed record with ReceivedAt set gives a result, and an unclaimed,
                        // unexpired record without it gives ReceiveChallenge. All other
                        // combinations leave latestChallengeStatus at its previous value, which is
                        // null on a fresh row, so InitialSetup then skips the status change.
                        if (_challengeRecord.Expired)
                        {
                            if (!_challengeRecord.ReceiverClaim)
                            {
                                if (!_challengeRecord.SenderWin && _challengeRecord.ReceivedAt != DateTime.MinValue)
                                {
                                    latestChallengeStatus = PvPStatus.Result_Win.ToString();
                                }
                                else if (_challengeRecord.SenderWin && _challengeRecord.ReceivedAt != DateTime.MinValue)
                                {
                                    latestChallengeStatus = PvPStatus.Result_Lose.ToString();
                                }
                            }
                        }
                        else
                        {
                            if (!_challengeRecord.ReceiverClaim)
                            {
                                if (!_challengeRecord.SenderWin && _challengeRecord.ReceivedAt != DateTime.MinValue)
                                {
                                    latestChallengeStatus = PvPStatus.Result_Win.ToString();
                                }
                                else if (_challengeRecord.SenderWin && _challengeRecord.ReceivedAt != DateTime.MinValue)
                                {
                                    latestChallengeStatus = PvPStatus.Result_Lose.ToString();
                                }
                                else
                                {
                                    latestChallengeStatus = PvPStatus.ReceiveChallenge.ToString();
                                }
                            }

                        }
                    }

                }
                else
                {

                    // With no record yet, the row shows as never played and open to a challenge.
                    latestInvitedAt = DateTime.MinValue.ToString();
                    latestChallengedAt = DateTime.MinValue.ToString();

                    latestScore_User = 0;
                    latestScore_Friend = 0;

                    latestChallengeStatus = PvPStatus.AvailableChallenge.ToString();
                }
            }

            // Runs for all three kinds of row, and the overlay is hidden only after drawing.
            InitialSetup();
            updatingOverlay.SetActive(false);
        }

        void InitialSetup()
        {
            // Each refresh resets the layout: the remove button is hidden and the content returns
            // to x 0, undoing ShowRemoveButton.
            posCentent.transform.localPosition = new Vector3(0, -5, 0);
            btnRemoveFriend.gameObject.SetActive(false);

            // Scores are padded to three digits, so 7 becomes "007" and fills the labels 0, 0, 7;
            // a score of 1000 or more gives four characters, of which only the first three are
            // shown.
            char[] friendScoreDigits = latestScore_Friend.ToString("000").ToCharArray();
            char[] userScoreDigits = latestScore_User.ToString("000").ToCharArray();
            for (int i = 0; i < 3; i++)
            {
                resultLabel_friend[i].text = friendScoreDigits[i].ToString();
                resultLabel_me[i].text = userScoreDigits[i].ToString();
            }

            // A null or empty status skips the change and leaves pvpStatus and the button as they
            // were.
            if (latestChallengeStatus != String.Empty && latestChallengeStatus != null)
            {
                ChangePvPStatus((PvPStatus)Enum.Parse(typeof(PvPStatus), latestChallengeStatus));

                // Sets the fill once at draw time, before the first Update, as remaining seconds
                // over 14400 (four hours): 3 hours left gives 0.75. A time already past leaves the
                // fill unchanged, and Update then ends the cooldown.
                if (pvpStatus == PvPStatus.ChallengeExpireCD && latestInvitedAt != String.Empty)
                {
                    if (DateTime.Parse(latestInvitedAt).AddHours(challengeExpireHours) >= System.DateTime.UtcNow)
                    {
                        circleTimebar.fillAmount = (float)((DateTime.Parse(latestInvitedAt).AddHours(challengeExpireHours) - System.DateTime.UtcNow).TotalSeconds / (60 * 60 * 4));
                    }
                }

                if (pvpStatus == PvPStatus.NextChallengeCD && latestChallengedAt != String.Empty)
                {
                    if (DateTime.Parse(latestChallengedAt).AddHours(nextChallengeHours) >= System.DateTime.UtcNow)
                    {
                        circleTimebar.fillAmount = (float)((DateTime.Parse(latestChallengedAt).AddHours(nextChallengeHours) - System.DateTime.UtcNow).TotalSeconds / (60 * 60 * 4));
                    }
                }
            }
        }

        void ChangePvPStatus(PvPStatus _status)
        {
            pvpStatus = _status;
            // container.sp_actionBtn must hold a sprite for every status that reaches this call.
            btnChallenge.GetComponent<Image>().sprite = container.sp_actionBtn[_status];

            // Only the NPC's status is saved; player rows rebuild theirs from the BattleLog.
            if (isNPC)
                PlayerPrefs.SetString("PVP_DUMMY_STATUS", pvpStatus.ToString());

            // The timebar background shows only in the two cooldown statuses, and the fill is
            // reset to 0 only when a visible background is hidden.
            if (pvpStatus == PvPStatus.ChallengeExpireCD || pvpStatus == PvPStatus.NextChallengeCD)
            {
                if (!circleTimebar_bg.gameObject.activeSelf)
                    circleTimebar_bg.gameObject.SetActive(true);
            }
            else
            {
                if (circleTimebar_bg.gameObject.activeSelf)
                {
                    circleTimebar_bg.gameObject.SetActive(false);
                    circleTimebar.fillAmount = 0f;
                }
            }

        }

        void Update()
        {
            // Each frame, an active cooldown updates its remaining time and fill, and once the
            // time has passed ResetChallengeCD ends it. For a player row without internet that
            // call changes nothing, so it runs again on later frames.
            if (pvpStatus == PvPStatus.ChallengeExpireCD)
            {
                // The empty-string check comes before DateTime.Parse, which throws on an empty
                // string.
                if (latestInvitedAt == String.Empty)
                {
                    ChangePvPStatus(PvPStatus.AvailableChallenge);
                    return;
                }

                DateTime cooldownEnd = DateTime.Parse(latestInvitedAt).AddHours(challengeExpireHours);
                if (cooldownEnd >= System.DateTime.UtcNow)
                {
                    remain_challengeExprie = cooldownEnd - System.DateTime.UtcNow;
                    circleTimebar.fillAmount = (float)(remain_challengeExprie.TotalSeconds / (60 * 60 * 4));
                }
                else
                {
                    ResetChallengeCD();
                }
            }

            // The same countdown for the wait after a challenge, based on latestChallengedAt and
            // nextChallengeHours, which MoeSpirit022 may shorten.
            if (pvpStatus == PvPStatus.NextChallengeCD)
            {
                if (latestChallengedAt == String.Empty)
                {
                    ChangePvPStatus(PvPStatus.AvailableChallenge);
                    return;
                }

                DateTime cooldownEnd = DateTime.Parse(latestChallengedAt).AddHours(nextChallengeHours);
                if (cooldownEnd >= System.DateTime.UtcNow)
                {
                    remain_nextChallenge = cooldownEnd - System.DateTime.UtcNow;
                    circleTimebar.fillAmount = (float)(remain_nextChallenge.TotalSeconds / (60 * 60 * 4));
                }
                else
                {
                    ResetChallengeCD();
                }
            }
        }

        public void PvP_Action()
        {
            switch (pvpStatus)
            {
                // A new challenge passes a null record, while answering a received challenge
                // passes _challengeRecord.
                case PvPStatus.AvailableChallenge:
                    SoundManager.Instance.PlaySoundWithType(SoundType.ButtonTouch_1);
                    container.InitChallenge(friendUser, nameLabel.text, null);
                    break;

                case PvPStatus.ChallengeExpireCD:
                    SoundManager.Instance.PlaySoundWithType(SoundType.ButtonTouch_1);
                    // The time shown comes from the last Update and may be the default zero
                    // TimeSpan or an older value if Update has not run since the status change.
                    container.OpenWaitingReceiveCDPanel(remain_challengeExprie);
                    break;

                case PvPStatus.NextChallengeCD:
                    SoundManager.Instance.PlaySoundWithType(SoundType.ButtonTouch_1);
                    // The panel also receives this cell, whose public ResetChallengeCD ends the
                    // wait.
                    container.OpenResetChallengeCDPanel(remain_nextChallenge, this);
                    break;

                case PvPStatus.ReceiveChallenge:
                    SoundManager.Instance.PlaySoundWithType(SoundType.ButtonTouch_1);
                    container.InitChallenge(friendUser, nameLabel.text, _challengeRecord);
                    break;

                // Claiming a result needs an internet connection; without it only the no-internet
                // popup opens and the status stays as it is.
                case PvPStatus.Result_Win:
                    // Award Winner for FP
                    if (SocialManager.CheckForInternetConnection())
                    {
                        updatingOverlay.SetActive(true);
                        // A win pays 10 FP plus MoeSpirit020's effect as a percent, so 0.05 gives
                        // 15, and a loss pays 5 plus MoeSpirit021's share. The int cast truncates,
                        // so 0.057 adds 5.
                        container.UpdateUserFP(10 + (int)(ArtifactAssets.MoeSpirit020.EffectValue * 100));

                        SoundManager.Instance.PlaySoundWithType(SoundType.GainFP);
                        // The effect prefab is loaded from Resources, parented to the container
                        // and animated from the button to container.fpPos.
                        GameObject fpEffect = (GameObject)Instantiate(Resources.Load("UI/Prefab/EffectObject/GainFP_effect"));
                        fpEffect.transform.SetParent(container.transform);
                        GainFPAnimationEffect fpComponent = fpEffect.GetComponent<GainFPAnimationEffect>();
                        fpComponent.InitEffect(btnChallenge.transform.position, container.fpPos.position, new Vector2(0.7f, 1.5f));

                        if (!isNPC)
                        {
                            // The claim is reported by the BattleLog object id. A sender row stays
                            // and waits out the next-challenge time counted from
                            // latestChallengedAt, resetting at once if that time has passed; a
                            // receiver row is removed from the list.
                            container.AcceptChallengeResult(_challengeRecord.ObjectId, isSender);

                            if (isSender)
                            {

                                if (DateTime.Parse(latestChallengedAt).AddHours(nextChallengeHours) <= System.DateTime.UtcNow)
                                {
                                    ResetChallengeCD();
                                }
                                else
                                {
                                    ChangePvPStatus(PvPStatus.NextChallengeCD);
                                }


                            }
                            else
                            {
                                container.RemoveBattleRecord(this);
                            }
                        }
                        else
                        {
                            // The NPC uses the latestChallengedAt read from PlayerPrefs in InitNPC
                            // to choose between AvailableChallenge and NextChallengeCD.
                            if (DateTime.Parse(latestChallengedAt).AddHours(nextChallengeHours) <= System.DateTime.UtcNow)
                            {
                                ChangePvPStatus(PvPStatus.AvailableChallenge);
                            }
                            else
                            {
                                ChangePvPStatus(PvPStatus.NextChallengeCD);
                            }
                        }
                        // The overlay is shown and hidden within this one call.
                        updatingOverlay.SetActive(false);
                    }
                    else
                    {
                        container.ShowNoInternetPopup();
                    }
                    break;

                case PvPStatus.Result_Lose:
                    // Follows the same steps as a win, with the loss reward.
                    if (SocialManager.CheckForInternetConnection())
                    {
                        updatingOverlay.SetActive(true);
                        container.UpdateUserFP(5 + (int)(ArtifactAssets.MoeSpirit021.EffectValue * 100));

                        SoundManager.Instance.PlaySoundWithType(SoundType.GainFP);
                        GameObject fpEffect = (GameObject)Instantiate(Resources.Load("UI/Prefab/EffectObject/GainFP_effect"));
                        fpEffect.transform.SetParent(container.transform);
                        GainFPAnimationEffect fpComponent = fpEffect.GetComponent<GainFPAnimationEffect>();
                        fpComponent.InitEffect(btnChallenge.transform.position, container.fpPos.position, new Vector2(0.7f, 1.5f));

                        if (!isNPC)
                        {
                            container.AcceptChallengeResult(_challengeRecord.ObjectId, isSender);

                            if (isSender)
                            {
                                if (DateTime.Parse(latestChallengedAt).AddHours(nextChallengeHours) <= System.DateTime.UtcNow)
                                {
                                    ResetChallengeCD();
                                }
                                else
                                {
                                    ChangePvPStatus(PvPStatus.NextChallengeCD);
                                }
                            }
                            else
                            {
                                container.RemoveBattleRecord(this);
                            }
                        }
                        else
                        {
                            if (DateTime.Parse(latestChallengedAt).AddHours(nextChallengeHours) <= System.DateTime.UtcNow)
                            {
                                ChangePvPStatus(PvPStatus.AvailableChallenge);
                            }
                            else
                            {
                                ChangePvPStatus(PvPStatus.NextChallengeCD);
                            }
                        }

                        updatingOverlay.SetActive(false);
                    }
                    else
                    {
                        container.ShowNoInternetPopup();
                    }
                    break;

                default:
                    break;
            }

        }

        public void ResetChallengeCD()
        {
            // For the NPC, the challenge reopens and DateTime.MinValue is saved as the last
            // challenge time, so a later InitNPC also starts open.
            if (isNPC)
            {
                ChangePvPStatus(PvPStatus.AvailableChallenge);
                PlayerPrefs.SetString("PVP_DUMMY_CHALLENGE_TIME", DateTime.MinValue.ToString());
            }
            else
            {
                // A player row needs internet, and without it nothing changes. Otherwise the
                // status opens locally and the container marks the record expired by its id, which
                // requires _challengeRecord to be set.
                if (!SocialManager.CheckForInternetConnection())
                    return;

                ChangePvPStatus(PvPStatus.AvailableChallenge);
                container.SetChallengeExpired(_challengeRecord.ObjectId);
            }
        }

        public void ShowRemoveButton()
        {
            // Toggles the remove button and moves the content 50 units right while the button
            // shows; NPC rows never show it.
            if (!isNPC)
            {
                if (!btnRemoveFriend.gameObject.activeSelf)
                {
                    btnRemoveFriend.gameObject.SetActive(true);
                    posCentent.transform.localPosition = new Vector3(50, -5, 0);
                }
                else
                {
                    btnRemoveFriend.gameObject.SetActive(false);
                    posCentent.transform.localPosition = new Vector3(0, -5, 0);
                }
            }
        }

        public void RemoveThisFriend()
        {
            // The container's remove-friend panel receives this cell and handles the removal.
            container.OpenRemoveFriendPanel(this);
        }

    }
}
