/*
 * Keeps one PushBehaviour alive across scene loads and reachable through Instance. When Init is
 * called, it saves this device's Parse installation with the signed-in user under the user key.
 * Init needs a signed-in user to do anything, and a failed save is only logged.
 */
using Parse;
using UnityEngine;

namespace Alritix.AOM
{
    public class PushBehaviour : MonoBehaviour
    {
        private static PushBehaviour _instance;

        public static PushBehaviour Instance { get { return _instance; } }

        private void Awake()
        {
            // Each Awake replaces Instance, so the last instance to wake is the one returned.
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Registers this install with the signed-in user, so pushes reach them here.
        /// </summary>
        public void Init()
        {
            if (ParseUser.CurrentUser == null)
            {
                return;
            }
            ParseInstallation installation = ParseInstallation.CurrentInstallation;
            installation["user"] = ParseUser.CurrentUser;
            installation.SaveAsync().ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Debug.LogError("Register install fail - " + t.Exception.InnerException.Message);
                }
            });
        }
    }
}
