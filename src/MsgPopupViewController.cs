using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace Alritix.AOM
{
    public class MsgPopupViewController : MonoBehaviour
    {
        public Text titleText, msgText, btnLabel;

        /// <summary>
        /// Title and message are shown as given; btnKey is the language key of the button's label.
        /// </summary>
        public void InputMsg(string title, string msg, string btnKey)
        {
            titleText.text = title;
            msgText.text = msg;
            btnLabel.text = LanguageManager.Instance.GetTextValue(btnKey);
        }

        public void CloseView()
        {
            Destroy(gameObject);
        }
    }
}
