using System.Collections.Generic;
using SVGImporter;

namespace ColoringLuna
{
    public static class SVGHelper
    {
        /// <summary>
        /// Puts game idx's saved colours for mode ("coloring" or "custom") on the renderer. One renderer
        /// draws every game in turn, so the layers without a saved colour are reset.
        /// </summary>
        public static void InitLayers(SVGRenderer renderer, string mode, int idx)
        {
            Dictionary<string, string> colors;
            GameHelper.gameData.Games[idx].Layers.TryGetValue(mode, out colors);
            renderer.layerColors = new Dictionary<string, string>(colors ?? new Dictionary<string, string>());
        }
    }
}
