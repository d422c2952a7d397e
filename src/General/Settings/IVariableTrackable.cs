/*
 * Defines a single-method contract with no arguments or result. Each implementer supplies its own
 * ReloadSettings body.
 */
namespace General.Settings
{
    public interface IVariableTrackable
    {
        void ReloadSettings();
    }
}
