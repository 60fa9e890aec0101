using UnityEngine;

namespace Alritix.AOM
{
    /// <summary>
    /// Base of the table cells.
    /// </summary>
    public class SelectionObjectController : MonoBehaviour
    {
    }
}
