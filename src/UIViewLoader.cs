/*
 * Builds the resource path from VIEW_PATH plus viewName, loads it with Resources.Load,
 * instantiates it through the Zenject container and returns the new GameObject.
 */
using UnityEngine;
using Zenject;

namespace Alritix.AOM
{
    /// <summary>
    /// Loads a view from its prefab under UI/Prefab/View and injects its components.
    /// </summary>
    public class UIViewLoader
    {
        private const string VIEW_PATH = "UI/Prefab/View/";

        private readonly DiContainer _container;

        [Inject]
        public UIViewLoader(DiContainer container)
        {
            _container = container;
        }

        public GameObject LoadPageView(string viewName, Transform parent)
        {
            return LoadView(viewName);
        }

        public GameObject LoadOverlayView(string viewName, Transform parent, bool animated, bool pauseGame)
        {
            return LoadView(viewName);
        }

        private GameObject LoadView(string viewName)
        {
            GameObject view = _container.InstantiatePrefab(Resources.Load(VIEW_PATH + viewName));
            // Renaming replaces whatever name the instantiation gave, so the object's name is
            // exactly viewName, for example MsgPopupOverlay.
            view.name = viewName;
            return view;
        }
    }
}
