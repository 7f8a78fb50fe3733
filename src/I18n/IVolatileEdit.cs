/*
 * Interface exposing one read-only boolean, HasUnsavedWork, that each implementer reports.
 */
namespace Logiciel_Assistant_LOL.I18n
{
    public interface IVolatileEdit
    {
        bool HasUnsavedWork { get; }
    }
}
