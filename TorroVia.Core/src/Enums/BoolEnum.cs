/*
 * A boolean as an enum, False 0 and True 1, used by PossibleValuesHelper as the default value
 * type.
 */
namespace TorroVia.Core.Enums;

public enum BoolEnum
{
    False,
    True
}
