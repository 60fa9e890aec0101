using UnityEngine;

namespace Alritix.AOM
{
    /// <summary>
    /// The FP gained flying from the row to the FP counter.
    /// </summary>
    public class GainFPAnimationEffect : MonoBehaviour
    {
        private Vector3 _from, _to;
        private float _moveTime, _lifeTime, _elapsed;
        private bool _running;

        /// <summary>
        /// timing.x is how long the move takes, timing.y how long the effect lives.
        /// </summary>
        public void InitEffect(Vector3 from, Vector3 to, Vector2 timing)
        {
            _from = from;
            _to = to;
            _moveTime = timing.x;
            _lifeTime = timing.y;
            _elapsed = 0f;
            transform.position = from;
            _running = true;
        }

        private void Update()
        {
            if (!_running)
            {
                return;
            }
            _elapsed += Time.deltaTime;
            transform.position = Vector3.Lerp(_from, _to, _elapsed / _moveTime);
            if (_elapsed >= _lifeTime)
            {
                Destroy(gameObject);
            }
        }
    }
}
