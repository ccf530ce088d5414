/*
 * Values 0 to 2 that PossibleValuesHelper assigns to the ReferrerHeader setting.
 */
namespace TorroVia.Core.Enums;

public enum ReferrerHeaderState
{
    Never,
    OnlyOnClickableLinks,
    Always,
}
