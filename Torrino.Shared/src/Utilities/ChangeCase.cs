/*
 * Seven casing options numbered 0 to 6; PascalCase is the default.
 */
namespace Torrino.Shared.Utilities
{
    public enum ChangeCase
    {
        PascalCase,
        CamelCase,
        ProperCase,
        UpperCase,
        LowerCase,
        NormalCase,
        Ignore
    }
}
