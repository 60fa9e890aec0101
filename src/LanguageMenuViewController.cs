/*
 * Stores the chosen language code and switches the localization manager to it. Only then does it
 * raise the language event, so listeners that read text get the new language.
 */
using SmartLocalization;
using UnityEngine;

namespace Alritix.AOM
{
    public class LanguageMenuViewController : MonoBehaviour
    {
        public const string Language_PP_KEY = "PP_LANGUAGE";

        public void ChooseLanguage(string languageCode)
        {
            SoundManager.Instance.PlaySoundWithType(SoundType.ButtonTouch_1);

            PlayerPrefs.SetString(Language_PP_KEY, languageCode);
            PlayerPrefs.Save();

            LanguageManager.Instance.ChangeLanguage(languageCode);
            EventManager.ChangeLanguage();
        }
    }
}
