using System.Drawing;

namespace Torrino.Shared.Video
{
    /// <summary>
    /// One scene file of VisualScenes, with the attributes of its layout element.
    /// </summary>
    public class VisualSceneProperties
    {
        public string Filename { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public int Duration { get; set; }
        public Size Size { get; set; }
    }
}
