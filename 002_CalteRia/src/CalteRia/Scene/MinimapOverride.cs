/*
 * Holds a minimap name paired with an override name as a plain value.
 */
namespace CalteRia.Scene
{
    public struct MinimapOverride
    {
        public string Minimap;
        public string Override;

        public MinimapOverride(string minimap, string overrider)
        {
            this.Override = overrider;
            this.Minimap = minimap;
        }
    }
}
