// Stand-in for the SVG importer and its rasteriser (a renderer, not rebuilt): an asset holds its SVG
// file's path, a renderer holds its layer colours, and rasterising gives a blank texture of the SVG's
// size.
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

namespace SVGImporter
{
    public class SVGAsset : Object
    {
        public string svgFile;

        internal override void Read(string file)
        {
            svgFile = file;
        }
    }

    public class SVGRenderer : Component
    {
        public SVGAsset vectorGraphics;
        // Layer id to fill colour.
        public Dictionary<string, string> layerColors = new Dictionary<string, string>();
    }
}

namespace PaintCraftPro.SVGImporter
{
    public static class SVGImporterUtil
    {
        public static void GetTextures2(string svgFilePath, Mesh mesh, out Texture2D texture, int antialiasing, int padding, FilterMode filterMode)
        {
            XElement svg = XDocument.Load(svgFilePath).Root;
            texture = new Texture2D(int.Parse(svg.Attribute("width").Value, CultureInfo.InvariantCulture),
                int.Parse(svg.Attribute("height").Value, CultureInfo.InvariantCulture));
        }
    }
}
