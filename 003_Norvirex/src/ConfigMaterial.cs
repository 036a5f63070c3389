/*
 * Bundles three independently defaulted PrintMode sets per material: Hollow, Strong and Solid.
 */
namespace Norvirex
{
    public class ConfigMaterial
    {
        public PrintMode Hollow = new PrintMode();
        public PrintMode Strong = new PrintMode();
        public PrintMode Solid = new PrintMode();
    }
}
