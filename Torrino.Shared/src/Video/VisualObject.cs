/*
 * Describes one item placed on a display layout, as a PictureBox carrying its layout data: type,
 * text and font, image, video and device, RSS source, motion, rotation, 3D orientation and mesh,
 * shadow and stacking order. ResolveUri finds the file an item refers to by searching the given
 * path first, then the application's media and image folders, then an alternative folder. Dispose
 * releases the font and background image before the control itself.
 */
using EO.Base;
using Torrino.Shared.Common;
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Torrino.Shared.Video
{
    public sealed class VisualObject : PictureBox
    {
        public int DurationInSeconds { get; set; } = 0;
        public bool AutoResizeFont { get; set; } = true;
        public Size SourceSize { get; set; } = new Size(0, 0);
        public Point RotationCentre { get; set; } = new Point(0, 0);
        public float RotationAngle { get; set; } = 0f;
        public MotionDirection Motion { get; set; } = MotionDirection.None;
        public JustifyText Justify { get; set; } = JustifyText.Centre;

        public bool PrimaryVideo { get; set; } = false;
        public bool Transformed { get; set; } = false;
        public float RssSpeed { get; set; } = 5;
        public string Description { get; set; } = "";
        public bool Mute { get; set; } = false;
        public string Video { get; set; } = "";
        public string Device { get; set; } = "";

        /// <summary>
        /// Text is kept in this property's own backing field and never passes to the base control's
        /// Text.
        /// </summary>
        public override string Text { get; set; } = "";

        public int Channel { get; set; } = 0;

        public string Url { get; set; } = "";

        public int ZLocation { get; set; } = 0;

        public string BackImage { get; set; } = "";

        public string Rssurl { get; set; } = "";

        public string RssName { get; set; } = "";

        public VisualObjectType VisualType { get; set; } = VisualObjectType.None;
        public Font VisualFont { get; set; } = new Font("Arial", 12);
        public bool Transparent { get; set; } = false;
        public float Yaw { get; set; } = 0;
        public float Pitch { get; set; } = 0;
        public float Roll { get; set; } = 0;

        public string MeshFile { get; set; } = "";

        public int ShadowDepth { get; set; } = 0;

        public Color ShadowColour { get; set; } = Color.Black;

        public VisualObject()
        {
            BackColor = Color.White;
        }

        /// <summary>
        /// Stores only the image path and size. No image is loaded here, and BackColor is left as
        /// is.
        /// </summary>
        public VisualObject(string image, int width, int height)
        {
            BackImage = image;
            Size = new Size(width, height);
        }
        
        /// <summary>
        /// Errors while releasing the font or image are logged under channel 0 and do not stop
        /// base.Dispose from running. BackgroundImage is set to null so the control no longer
        /// points at the disposed image.
        /// </summary>
        public void Dispose()
        {
            try
            {
                VisualFont?.Dispose();
                BackgroundImage?.Dispose();
                BackgroundImage = null;

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(0, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
            base.Dispose();
        }

        /// <summary>
        /// Checks in order: the path as given, the bare file name under applicationPath's media
        /// folder, then under its images folder, then under altPath. The first existing file wins,
        /// and if none exists the input is returned unchanged. For example, a missing
        /// D:\old\logo.png with a copy in the media folder resolves to that copy. A null path
        /// returns null.
        /// </summary>
        public string ResolveUri(string applicationPath, string fileNameAndPath, string altPath)
        {
            if (File.Exists(fileNameAndPath))
            {
                return fileNameAndPath;
            }

            if (fileNameAndPath != null)
            {
                var result = Path.Combine(applicationPath, Folders.DirMedia, Path.GetFileName(fileNameAndPath));
                if (File.Exists(result))
                {
                    return result;
                }

                result = Path.Combine(applicationPath, Folders.DirImages, Path.GetFileName(fileNameAndPath));
                if (File.Exists(result))
                {
                    return result;
                }

                // An empty altPath ends the search here, returning the original path.
                if (string.IsNullOrEmpty(altPath))
                {
                    return fileNameAndPath;
                }

                result = Path.Combine(altPath, Path.GetFileName(fileNameAndPath));
                if (File.Exists(result))
                {
                    return result;
                }
                
            }
            return fileNameAndPath;
        }
        /// <summary>
        /// Untyped slot for the object that draws this item; nothing in this class reads it.
        /// </summary>
        public object Renderer
        {
            get => _graphicsRenderer;
            set => _graphicsRenderer = value;
        }
        private object _graphicsRenderer;
    }
}
