/*
 * Three branding choices with fixed values 0 to 2; 0 is the default.
 */
namespace Torrino.Shared.Models.Drawing
{
    public enum Branding
    {
        Torrino = 0,
        Ralleria = 1,
        Bririren = 2
    }
}
