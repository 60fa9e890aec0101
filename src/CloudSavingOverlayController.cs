/*
 * A small overlay that switches its one text between the localized sign-in message and the sign-in
 * failure message, and destroys its own object when closed.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace Alritix.AOM
{
    public class CloudSavingOverlayController : MonoBehaviour
    {
        public Text messageText;

        public void ShowSigninMessage()
        {
            messageText.text = LanguageManager.Instance.GetTextValue("cloud_signin_msg");
        }

        public void ShowSigninFailMessage()
        {
            messageText.text = LanguageManager.Instance.GetTextValue("cloud_signin_fail_msg");
        }

        public void CloseView()
        {
            Destroy(gameObject);
        }
    }
}
