using System;
using UnityEngine;
using Zenject;

namespace Alritix.AOM
{
    /// <summary>
    /// Grants the currencies kept on the server: the server balance first, then the local one from
    /// it. onDone is called only once the server has taken the grant.
    /// </summary>
    public class UserManager : MonoBehaviour
    {
        private static UserManager _instance;
        private IUserService _userService;

        public static UserManager Instance { get { return _instance; } }

        [Inject]
        public void Construct(IUserService userService)
        {
            _userService = userService;
        }

        private void Awake()
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public void GiveGems(int amount, Action onDone, bool showLoading)
        {
            _userService.UpdateGemBalance(amount, (UserSummary userSummary) =>
            {
                if (userSummary != null)
                {
                    AOMStoreInventory.ResetDiamond(userSummary.Gem);
                    onDone();
                }
            });
        }

        public void GiveMoecrystals(int amount, Action onDone, bool showLoading)
        {
            _userService.UpdateMoecrystalBalance(amount, (UserSummary userSummary) =>
            {
                if (userSummary != null)
                {
                    AOMStoreInventory.ResetRelic(userSummary.Moecrystal);
                    onDone();
                }
            });
        }
    }
}
