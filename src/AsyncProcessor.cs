using UnityEngine;

namespace Alritix.AOM
{
    /// <summary>
    /// Runs coroutines for classes that are not MonoBehaviours.
    /// </summary>
    public class AsyncProcessor : MonoBehaviour
    {
    }
}
