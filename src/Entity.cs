using Parse;

namespace Alritix.AOM
{
    /// <summary>
    /// Base of the models kept through an ICrudService.
    /// </summary>
    public abstract class Entity : ParseObject
    {
    }
}
