/*
 * Lets the player set a display name stored in PlayerPrefs under PLAYER_NAME, with Hero as the
 * default shown in the placeholder.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Alritix.AOM
{
    public class NameSettingManager : MonoBehaviour
    {
        public string currentPlayerName;
        public InputField nameField;
        public Text placeHolder_Text;

        private void Start()
        {
            currentPlayerName = PlayerPrefs.GetString("PLAYER_NAME", "Hero");
            placeHolder_Text.text = currentPlayerName + " (Name Here)";
        }

        /// <summary>
        /// An empty field keeps the current name, and the saved value is then read back into
        /// currentPlayerName. Any exception is swallowed, and the panel closes regardless.
        /// </summary>
        public void ComfirmSetting()
        {
            SoundManager.Instance.PlaySoundWithType(SoundType.ButtonTouch_1);

            try
            {
                if (nameField.text.Length > 0)
                {
                    PlayerPrefs.SetString("PLAYER_NAME", nameField.text);
                }
                else
                {
                    PlayerPrefs.SetString("PLAYER_NAME", currentPlayerName);
                }

                PlayerPrefs.Save();

                currentPlayerName = PlayerPrefs.GetString("PLAYER_NAME", currentPlayerName);
            }
            catch 
            { 

            }

            gameObject.SetActive(false);
        }

        public void Cancel()
        {
            gameObject.SetActive(false);
        }
    }
}
