/*
 * Read-only answers about reorganize settings: whether they differ or are valid, which options
 * changed, whether restructuring was applied, and whether source and target locations differ.
 */
namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    public interface IReorganizeSettingsInfo
    {
        bool SettingsAreDifferent { get; }

        bool SettingsAreValid { get; }

        bool RestructureOptionAdded { get; }

        bool CollapseOptionChanged { get; }

        bool RestructureOptionChanged { get; }

        bool ReferencedPartChanged { get; }

        bool RestructuringApplied { get; }

        bool SourceLocationDoesNotMatchTargetLocation { get; }
    }
}
