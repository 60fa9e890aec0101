using UnityEngine;

namespace Alritix.AOM
{
    /// <summary>
    /// The game scene's manager; Instance is null outside that scene.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        private static GameManager _instance;

        public EnemyPool enemyPool = new EnemyPool();

        public static GameManager Instance { get { return _instance; } }

        private void Awake()
        {
            _instance = this;
        }
    }
}
