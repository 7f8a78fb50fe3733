/*
 * Interface with one parameterless method, RelocalizeUi, returning nothing, for implementers to
 * supply.
 */
namespace Logiciel_Assistant_LOL.I18n
{
    public interface ILocalizable
    {
        void RelocalizeUi();
    }
}
