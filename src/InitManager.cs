/*
 * Drives app start-up and the account and cloud-save actions triggered from the UI. Initialize
 * applies the saved or system language, subscribes to the store-initialized event and then starts
 * the store, so the main menu is loaded by a coroutine only once the store is ready. The public
 * sign-in, sign-up, load and save methods wrap SocialManager and CloudDataManager calls. They turn
 * the success and failure callbacks into EventManager events and, for the sign-in flows, into
 * CloudSavingOverlay messages. NewInstall is worked out while the main menu is being prepared.
 */
using System;
using System.Collections;
using SmartLocalization;
using UnityEngine;
using Zenject;
using Soomla;
using Soomla.Store;

namespace Alritix.AOM
{
	public class InitManager : IInitializable,IDisposable
	{
		private readonly VersionCheckerManager _versionCheckerManager;
		private readonly SocialManager _socialManager;
		private readonly CloudDataManager _cloudDataManager;
		private readonly AsyncProcessor _asyncProcessor;
		private readonly SoomlaInitializer _soomlaInitializer;
		private readonly UIViewLoader _uiViewLoader;

		private bool _appVersionPass;
		private bool _newInstall;

		[Inject]
		public InitManager(VersionCheckerManager versionCheckerManager,
			SocialManager socialManager,
			CloudDataManager cloudDataManager,
			SoomlaInitializer soomlaInitializer,
			AsyncProcessor asyncProcessor,
			UIViewLoader uiViewLoader)
		{
			_versionCheckerManager = versionCheckerManager;
			_socialManager = socialManager;
			_cloudDataManager = cloudDataManager;
			_soomlaInitializer = soomlaInitializer;
			_uiViewLoader = uiViewLoader;
			_asyncProcessor = asyncProcessor;
		}

		public bool AppVersionPass
		{
			get
			{
				return _appVersionPass;
			}
			set
			{
				_appVersionPass = value;
			}
		}

		public bool NewInstall
		{
			get
			{
				return _newInstall;
			}
			set
			{
				_newInstall = value;
			}
		}

		// Use this for initialization
		public void Initialize () 
		{
			UpdateLanguageSetting ();

			AddEventListener ();

			// The listener is added first so SoomlaStoreInitialized catches the initialized event
			// even if it is raised during InitSoomlaStore.
			_soomlaInitializer.InitSoomlaStore ();
		}

		public void Dispose ()
		{
			RemoveEventListener ();
		}

		private void AddEventListener()
		{
			StoreEvents.OnSoomlaStoreInitialized += SoomlaStoreInitialized;
		}

		private void RemoveEventListener()
		{
			StoreEvents.OnSoomlaStoreInitialized -= SoomlaStoreInitialized;
		}

		private void SoomlaStoreInitialized()
		{
			// The coroutine runs on the AsyncProcessor because this class is not a MonoBehaviour
			// and cannot start coroutines itself.
			_asyncProcessor.StartCoroutine (ShowMainMenuPage());
		}

		private IEnumerator ShowMainMenuPage()
		{
			string playingDuration = PlayerPrefs.GetString ("PP_STAT_PlayingDuration", string.Empty);

			// A fresh install is assumed when the user token has expired, when no playing duration
			// is stored, or when the stored duration parses to 0. For example, a stored "0" counts
			// as new and "12.5" does not.
			NewInstall = _socialManager.ParseUserTokenExpired || playingDuration == string.Empty || double.Parse(playingDuration) == 0;

			// 3 seconds to show opening
			yield return new WaitForSeconds (3.0f);

			// Load MenuView
			_uiViewLoader.LoadPageView("MainMenuView", null);
		}

		/// <summary>
		/// Wipes all PlayerPrefs first so the stats reload reads defaults, resets every gallery
		/// girl with RestoreGirlsStatus(0, 0, 1), then purges KeyValueStorage.
		/// </summary>
		public void ResetProgress()
		{
			PlayerPrefs.DeleteAll ();
			GamePlayStatManager.Instance.Load ();

			foreach (Gallery gallery in GalleryCore.Girls) {
				gallery.RestoreGirlsStatus (0, 0, 1);
			}

			KeyValueStorage.Purge ();
		}

		public void VerifyAppVersion()
		{
			// Without a connection the version check is skipped and reported as passed, so an
			// offline player is not held back by it.
			if (SocialManager.CheckForInternetConnection ()) {
				Action<bool> onComplete = (bool pass) => {
					EventManager.AppVersionVerifed (pass);
				};
				_versionCheckerManager.VerifyAppVersion (onComplete);
			} else {

				EventManager.AppVersionVerifed (true);
			}
		}

		/// <summary>
		/// Chains a Google sign-in into a Parse sign-in. The overlay shows a sign-in message at
		/// once. Google success raises GoogleSignInCallback(true) and starts the Parse sign-in,
		/// whose success or failure raises ParseSignInCallback and closes the overlay. A cancelled
		/// Google step, or no connection, leaves the overlay open with a fail message and raises
		/// GoogleSignInCallback(false).
		/// </summary>
		public void GoogleSignIn()
		{
			GameObject gameObj = _uiViewLoader.LoadOverlayView("CloudSavingOverlay", null, false, false);
			CloudSavingOverlayController signInOverlayController = gameObj.GetComponent<CloudSavingOverlayController>();
			signInOverlayController.ShowSigninMessage ();

			if (SocialManager.CheckForInternetConnection()) 
			{
				Action onComplete = () => 
				{
					// Google signin callback
					EventManager.GoogleSignInCallback(true);

					Action onCompleteParseSignUpWithToken = () =>
					{
						EventManager.ParseSignInCallback(true);

						// Register or Login to install
						PushBehaviour.Instance.Init();

						if(signInOverlayController != null)
						{
							signInOverlayController.CloseView();
						}
                        Debug.LogError("ID : " + Parse.ParseUser.CurrentUser.ObjectId);
                    };
					
					Action onSignupFailed = () =>
					{
						EventManager.ParseSignInCallback(false);
						if(signInOverlayController != null)
						{
							signInOverlayController.CloseView();
						}
					};
					
					_socialManager.ParseSignInWithGoogle(onCompleteParseSignUpWithToken, onSignupFailed);
				};

				Action onCanceled = () =>
				{
					if(signInOverlayController != null)
					{
						signInOverlayController.ShowSigninFailMessage();
					}
					EventManager.GoogleSignInCallback(false);
				};
				
				_socialManager.GoogleSignIn(true, onComplete, onCanceled);
			}
			else
			{
				if(signInOverlayController != null)
				{
					signInOverlayController.ShowSigninFailMessage();
				}
				EventManager.GoogleSignInCallback(false);
			}
		}

		/// <summary>
		/// Parses the sign up through game credentials.
		/// </summary>
		public void ParseSignUp()
		{
			Action onComplete = () =>
			{
				// Register or Login to install
				PushBehaviour.Instance.Init();

				SaveLocalProgressToParse(true);

			};

			Action onSignupFailed = () =>
			{
				VerfiyAssetBundleVersion();
			};

			
			// Login Parse with custom data credentials
			_socialManager.ParseSignUp(onComplete, onSignupFailed);
		}

		/// <summary>
		/// Same overlay pattern as GoogleSignIn, using an id and password. Success closes the
		/// overlay, failure or no connection leaves it showing the fail message, and
		/// ParseSignInCallback reports the outcome in every case.
		/// </summary>
		public void ParseSignIn(string id, string password)
		{
			GameObject gameObj = _uiViewLoader.LoadOverlayView("CloudSavingOverlay", null, false, false);
			CloudSavingOverlayController signInOverlayController = gameObj.GetComponent<CloudSavingOverlayController>();
			signInOverlayController.ShowSigninMessage();
			if (SocialManager.CheckForInternetConnection()) 
			{
				Action onComplete = () => 
				{

					EventManager.ParseSignInCallback(true);
					
					// Register or Login to install
					PushBehaviour.Instance.Init();

					if(signInOverlayController != null)
					{
						signInOverlayController.CloseView();
					}
				};
				
				Action onCanceled = () =>
				{
					EventManager.ParseSignInCallback(false);
					if(signInOverlayController != null)
					{
						signInOverlayController.ShowSigninFailMessage();
					}
				};
				
				_socialManager.ParseSignIn(id, password, onComplete, onCanceled);
			}
			else
			{
				EventManager.ParseSignInCallback(false);
				if(signInOverlayController != null)
				{
					signInOverlayController.ShowSigninFailMessage();
				}
			}
		}

		/// <summary>
		/// The second SyncGameProgressCallback argument is false for loads and true for saves; the
		/// first reports success.
		/// </summary>
		public void LoadProgressFromParse()
		{
			Action onComplete = () => 
			{
				EventManager.SyncGameProgressCallback(true, false);
			};
			
			Action onCanceled = () =>
			{
				EventManager.SyncGameProgressCallback(false, false);
			};
			
			_cloudDataManager.LoadProgressFromParse(onComplete, onCanceled);
			
		}

		public void LoadProgressFromGoogleCloud()
		{
			Action onComplete = () => 
			{
				EventManager.SyncGameProgressCallback(true, false);
			};
			
			Action onCanceled = () =>
			{
				EventManager.SyncGameProgressCallback(false, false);
			};
			
			_cloudDataManager.LoadProgressFromGoogleCloud(true, onComplete, onCanceled);
		}

		/// <summary>
		/// Differs from SaveCurrentSaveDataToParse only in passing false instead of true as the
		/// first SaveProgressToParseUser argument. With needCallback false, both outcomes raise
		/// nothing.
		/// </summary>
		public void SaveLocalProgressToParse(bool needCallback)
		{
			Action onComplete = () => 
			{
				if(needCallback)
				{
					EventManager.SyncGameProgressCallback(true, true);
				}
			};
			
			Action onCanceled = () =>
			{
				if(needCallback)
				{
					EventManager.SyncGameProgressCallback(false, true);
				}
			};
			
			_cloudDataManager.SaveProgressToParseUser(false, onComplete, onCanceled);
		}

		public void SaveCurrentSaveDataToParse(bool needCallback)
		{
			Action onComplete = () => 
			{
				if(needCallback)
				{
					EventManager.SyncGameProgressCallback(true, true);
				}
			};
			
			Action onCanceled = () =>
			{
				if(needCallback)
				{
					EventManager.SyncGameProgressCallback(false, true);
				}
			};

			_cloudDataManager.SaveProgressToParseUser(true, onComplete, onCanceled);
		}

		public void VerfiyAssetBundleVersion()
		{
			AssetBundleLoader.Instance.InitAssetBundle ();
		}

		public void LoadMainScene()
		{
			Application.LoadLevel("MainScene");
		}

		/// <summary>
		/// A stored language choice wins. Otherwise both Chinese system languages map to zh-cht,
		/// Japanese to ja, Korean to ko and everything else to en. ChangeLanguage is raised on both
		/// paths so listeners can refresh their text.
		/// </summary>
		private void UpdateLanguageSetting()
		{
			string language = PlayerPrefs.GetString (LanguageMenuViewController.Language_PP_KEY, string.Empty);
			if (language != string.Empty) {
				LanguageManager.Instance.ChangeLanguage (language);
				EventManager.ChangeLanguage();
			} else {
				if (Application.systemLanguage == SystemLanguage.ChineseTraditional || Application.systemLanguage == SystemLanguage.ChineseSimplified) {
					LanguageManager.Instance.ChangeLanguage ("zh-cht");
				} else if (Application.systemLanguage == SystemLanguage.Japanese) {
					LanguageManager.Instance.ChangeLanguage ("ja");
				} else if (Application.systemLanguage == SystemLanguage.Korean) {
					LanguageManager.Instance.ChangeLanguage("ko");

				} else {
					LanguageManager.Instance.ChangeLanguage ("en");
				}
				EventManager.ChangeLanguage();
			}
		}
	}
}
