/*
 * Reads and writes scene files, which are XML documents holding a Scene element, one element with
 * the scene's name, size, duration and enabled flag, and a list of visual elements that describe
 * on-screen controls. VisualSceneBase.Begin parses such a file into VisualObject instances. It
 * decodes URL-encoded text, turns colour, font, motion and justification strings into values
 * through the Convert helpers, and scales each position and size from the size stored in the file
 * to the caller's container. VisualScene adds the layout side: it orders the controls hosted in a
 * form or panel by type or by their Z value, loads preview images for the designer, and Save
 * writes a panel's controls back in the format Begin reads. Begin replaces VisualObjectCollection
 * on each call, while the ordering, image and save methods work from the controls of the container
 * passed in rather than from that collection.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using Torrino.Shared.Common;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Video
{
    /// <summary>
    /// Holds one scene's metadata and its parsed visual objects, plus the string parsers and
    /// scaling helpers that Begin uses and that VisualScene inherits.
    /// </summary>
    public class VisualSceneBase
    {
        /// <summary>
        /// Path of the scene file last passed to Begin; Begin sets it before the file is opened, so
        /// it holds the path even when parsing fails.
        /// </summary>
        public string Scene { get; set; } = "";
        /// <summary>
        /// Begin overwrites this with the Width and Height attributes from the file; it stays
        /// 800x600 only when no matching element with attributes is found.
        /// </summary>
        public System.Drawing.Size Size { get; set; } = new System.Drawing.Size(800, 600);
        /// <summary>
        /// The header carries no encoding declaration, so readers fall back to their default for
        /// the bytes that StreamWriter writes.
        /// </summary>
        public const string XmlHeader = "<?xml version=\"1.0\"?>";
        public const string XmlSceneStart = "<Scene>";
        public const string XmlSceneEnd = "</Scene>";
        /// <summary>
        /// Starts with a tab so the closing tag lines up with the tab-indented opening visuals line
        /// that Save writes.
        /// </summary>
        public const string XmlVisualEnd = "\t</visuals>";
        public string Description { get; set; } = "";
        /// <summary>
        ///     Whether this scene is enabled.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        ///     The unique scene name used to identify the specific Scene object within its parent playlist.
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        ///     The duration of the scene, in seconds, as read from the scene file.
        /// </summary>
        public int Duration { get; set; }
        /// <summary>
        ///     The video window visual object of this scene.
        /// </summary>
        public VisualObject VideoWindow { get; set; } = new VisualObject();

        /// <summary>
        ///     A collection of all the control objects that comprise this Scene and will be displayed when it's turn comes.
        /// </summary>
        public System.Collections.Generic.List<VisualObject> VisualObjectCollection { get; set; } = new System.Collections.Generic.List<VisualObject>();


        /// <summary>
        /// Scales a point proportionally from one container size to another. For example, X=400 in
        /// an 800-wide original container becomes 400/800 = 0.5, and 0.5 times a 1600-wide new
        /// container gives 800.
        /// </summary>
        public System.Drawing.Point TransformLocation(int channelIndex, System.Drawing.Point location, System.Drawing.Size originalContainer, System.Drawing.Size newContainer)
        {
            try
            {
                // When the two sizes match, the point is returned untouched, which also skips the
                // division when both sizes are zero.
                if (originalContainer.Height == newContainer.Height && originalContainer.Width == newContainer.Width) return location;
                double xFactor = 0;
                double yFactor = 0;
                // A zero coordinate keeps a factor of 0 without dividing. A nonzero coordinate
                // over a zero-width original gives an infinite double, and the Int32 conversion
                // below then throws, so the catch returns (0,0).
                if (location.X != 0) xFactor = Convert.ToDouble(location.X) / Convert.ToDouble(originalContainer.Width);
                if (location.Y != 0) yFactor = Convert.ToDouble(location.Y) / Convert.ToDouble(originalContainer.Height);
                // Convert.ToInt32 on a double rounds to the nearest integer with ties going to
                // even, so 2.5 becomes 2 and 3.5 becomes 4.
                var newPoint = new System.Drawing.Point(Convert.ToInt32(xFactor * Convert.ToDouble(newContainer.Width)), Convert.ToInt32(yFactor * Convert.ToDouble(newContainer.Height)));
                return newPoint;
            }
            catch (Exception ex)
            {
                // Any failure is logged against the channel and collapses to the origin instead of
                // propagating to Begin.
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                return new System.Drawing.Point(0, 0);
            }
        }

        /// <summary>
        /// Same proportional scaling as TransformLocation, applied to width and height. For
        /// example, a 320x240 size drawn on an 800x600 original becomes 640x480 on a 1600x1200
        /// container.
        /// </summary>
        public System.Drawing.Size TransformSize(int channelIndex, System.Drawing.Size position, System.Drawing.Size originalContainer, System.Drawing.Size newContainer)
        {
            try
            {
                // Equal container sizes return the size as is, so unscaled scenes avoid any
                // rounding.
                if (originalContainer.Height == newContainer.Height && originalContainer.Width == newContainer.Width) return position;
                double xFactor = 0;
                double yFactor = 0;
                // A zero width or height stays zero; a nonzero value over a zero original
                // dimension overflows the conversion below and yields Size(0,0) through the catch.
                if (position.Width != 0) xFactor = Convert.ToDouble(position.Width) / Convert.ToDouble(originalContainer.Width);
                if (position.Height != 0) yFactor = Convert.ToDouble(position.Height) / Convert.ToDouble(originalContainer.Height);
                var newSize = new System.Drawing.Size(Convert.ToInt32(xFactor * Convert.ToDouble(newContainer.Width)), Convert.ToInt32(yFactor * Convert.ToDouble(newContainer.Height)));
                return newSize;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                // Failures give an empty size, so the control is added but has no visible area.
                return new System.Drawing.Size(0, 0);
            }
        }

        /// <summary>
        ///     Loads the scene file and builds its visual objects, scaled to the given container size.
        /// </summary>
        public void Begin(int channelIndex, string url, System.Drawing.Size parentForm, bool loadResources, VisualSceneTypes sceneType)
        {
            try
            {
                // Get the correct visual scene type which dictates the XML visuals tree element.
                string xmlVisualName;
                // Primary scenes read the element named "visuals"; every other scene type reads an
                // element named "video" in the same position under Scene.
                if (sceneType == VisualSceneTypes.Primary) xmlVisualName = "visuals";
                else xmlVisualName = "video";
                
                // Gets the url from the song and reads its media.
                XmlNode sceneNode = null;
                // Stays null when the Scene node has no child with the chosen element name, and in
                // that case no visual objects are created.
                XmlNode visualsNode = null;
                // The size stored in the file, used below as the source container for scaling. It
                // stays 0x0 if the element has no attributes, and the transforms then return zeros
                // for nonzero values.
                var primarySceneSize = new System.Drawing.Size(0, 0);

                // Sets the file name to be loaded into the designer.
                Scene = url;

                // The old objects are handed to End before the list is replaced, so a derived
                // class can release them. End is empty in this class.
                if (VisualObjectCollection != null)
                    if (VisualObjectCollection.Count >= 1)
                        End(channelIndex);

                // Initialize a new VisualObjectCollection.
                VisualObjectCollection = new System.Collections.Generic.List<VisualObject>();

                // Sets the file name to be loaded into the player.;
                Scene = url;

                // Read in the XML document.
                using (var myXMLReader = new XmlTextReader(url))
                {
                    // With no resolver, the reader does not fetch external DTDs or entities
                    // referenced by the file.
                    myXMLReader.XmlResolver = null;
                    var doc = new XmlDocument();
                    // A file that is not well-formed XML throws here, outside the inner try, and
                    // is logged by the outer catch without the channel index.
                    doc.Load(myXMLReader);
                    try
                    {
                        // Get the Scene node.
                        for (var n = 0; n < doc.ChildNodes.Count; n++)
                            if (doc.ChildNodes[n].Name == "Scene")
                                sceneNode = doc.ChildNodes[n];

                        // Get each visuals per scene.  There should be only one.
                        if (sceneNode != null)
                        {
                            // Every matching child overwrites the previous one, so if several
                            // exist, the last one's attributes and children are used.
                            for (var q = 0; q < sceneNode.ChildNodes.Count; q++)
                            {
                                if (sceneNode.ChildNodes[q].Name == xmlVisualName)
                                {
                                    var node = sceneNode.ChildNodes[q];
                                    if (node.Attributes != null)
                                    {
                                        // Width, Height, Name, Description, Duration and Enabled
                                        // must all be present. A missing attribute makes the
                                        // indexer return null, the .Value access throws, and the
                                        // inner catch logs it and stops the load.
                                        primarySceneSize.Width = Convert.ToInt32(node.Attributes["Width"].Value);
                                        primarySceneSize.Height = Convert.ToInt32(node.Attributes["Height"].Value);
                                        Size = new System.Drawing.Size(Convert.ToInt32(node.Attributes["Width"].Value), Convert.ToInt32(node.Attributes["Height"].Value));
                                        // Name and Description are URL-decoded because Save
                                        // encodes them; for example "stock+test+2" decodes to
                                        // "stock test 2".
                                        Name = Convert.ToString(HttpUtility.UrlDecode(node.Attributes["Name"].Value));
                                        Description = Convert.ToString(HttpUtility.UrlDecode(node.Attributes["Description"].Value));
                                        Duration = Convert.ToInt32(node.Attributes["Duration"].Value);
                                        Enabled = Convert.ToBoolean(node.Attributes["Enabled"].Value);
                                    }

                                    // Only the direct children of this element are read below, so
                                    // visual elements nested deeper are ignored.
                                    visualsNode = sceneNode.ChildNodes[q];
                                }
                            }

                            // Get the visual nodes per each visuals element and create a VisualObject per each.
                            if (visualsNode != null)
                            {
                                for (var r = 0; r < visualsNode.ChildNodes.Count; r++)
                                {
                                    // Comment, whitespace and other nodes under the visuals
                                    // element are skipped; only elements named exactly "visual"
                                    // become objects.
                                    if (visualsNode.ChildNodes[r].Name == "visual" && visualsNode.ChildNodes[r] != null)
                                    {
                                        var tnode = visualsNode.ChildNodes[r];
                                        if (tnode != null && tnode.Attributes != null)
                                        {
                                            // Each visual element needs every attribute read from
                                            // here to AutoResizeFont. One missing or malformed
                                            // value throws, the object is not added, and the inner
                                            // catch ends the loop, so only the visuals already
                                            // parsed remain in the collection.
                                            var vo = new VisualObject();
                                            vo.Name = Convert.ToString(HttpUtility.UrlDecode(tnode.Attributes["ControlName"].Value));
                                            vo.Description = Convert.ToString(HttpUtility.UrlDecode(tnode.Attributes["ControlDescription"].Value));
                                            vo.Location = new System.Drawing.Point(Convert.ToInt32(tnode.Attributes["LocationX"].Value), Convert.ToInt32(tnode.Attributes["LocationY"].Value));
                                            vo.ZLocation = Convert.ToInt32(tnode.Attributes["LocationZ"].Value);
                                            vo.Size = new System.Drawing.Size(Convert.ToInt32(tnode.Attributes["SizeX"].Value), Convert.ToInt32(tnode.Attributes["SizeY"].Value));
                                            vo.BackImage = Convert.ToString(HttpUtility.UrlDecode(tnode.Attributes["BackImage"].Value));
                                            vo.Rssurl = Convert.ToString(HttpUtility.UrlDecode(tnode.Attributes["RSSURL"].Value));
                                            vo.RssName = Convert.ToString(HttpUtility.UrlDecode(tnode.Attributes["RSSName"].Value));
                                            // Save writes this value with the invariant culture,
                                            // so it is read back with the same culture.
                                            vo.RssSpeed = float.Parse(tnode.Attributes["RSSSpeed"].Value, CultureInfo.InvariantCulture);
                                            // Unknown type names do not throw here;
                                            // ConvertVisualObjectType logs them and returns
                                            // VisualObjectType.None.
                                            vo.VisualType = ConvertVisualObjectType(channelIndex, HttpUtility.UrlDecode(tnode.Attributes["ControlType"].Value));

                                            vo.Text = Convert.ToString(HttpUtility.UrlDecode(tnode.Attributes["Text"].Value));
                                            vo.Channel = Convert.ToInt32(tnode.Attributes["Channel"].Value);
                                            vo.Device = Convert.ToString(HttpUtility.UrlDecode(tnode.Attributes["Device"].Value));
                                            vo.Mute = Convert.ToBoolean(tnode.Attributes["Mute"].Value);
                                            vo.Video = Convert.ToString(HttpUtility.UrlDecode(tnode.Attributes["Video"].Value));
                                            vo.Url = Convert.ToString(HttpUtility.UrlDecode(tnode.Attributes["URL"].Value));
                                            // The same Font attribute is parsed twice, giving
                                            // VisualFont and Font two separate Font instances.
                                            // Save writes VisualFont back, so that is the one that
                                            // round-trips.
                                            vo.VisualFont = ConvertFont(channelIndex, Convert.ToString(HttpUtility.UrlDecode(tnode.Attributes["Font"].Value)));
                                            vo.Font = ConvertFont(channelIndex, Convert.ToString(HttpUtility.UrlDecode(tnode.Attributes["Font"].Value)));
                                            LogWriter.WriteLine(channelIndex, "Scene Loading Font: " + vo.Font.Name, LogMode.Verbose, SourceThread.MediaPlayer);
                                            // Motion, Justify and the colour attributes are not
                                            // URL-decoded, since Save writes them as plain enum
                                            // names and A=,R=,G=,B= lists.
                                            vo.Motion = ConvertMotion(channelIndex, Convert.ToString(tnode.Attributes["Motion"].Value));
                                            vo.Justify = ConvertJustify(channelIndex, Convert.ToString(tnode.Attributes["Justify"].Value));
                                            // A colour string that fails to parse becomes
                                            // Color.Red through ConvertArgb instead of aborting
                                            // this visual.
                                            vo.BackColor = ConvertArgb(channelIndex, Convert.ToString(tnode.Attributes["Backcolour"].Value));
                                            vo.ForeColor = ConvertArgb(channelIndex, tnode.Attributes["Forecolour"].Value);
                                            vo.Transparent = Convert.ToBoolean(tnode.Attributes["Transparent"].Value);
                                            // Pitch, Yaw and Roll are parsed with the current
                                            // culture, matching Save, which also formats them with
                                            // the current culture.
                                            vo.Pitch = (float)Convert.ToDouble(tnode.Attributes["Pitch"].Value);
                                            vo.Yaw = (float)Convert.ToDouble(tnode.Attributes["Yaw"].Value);
                                            vo.Roll = (float)Convert.ToDouble(tnode.Attributes["Roll"].Value);
                                            vo.MeshFile = Convert.ToString(HttpUtility.UrlDecode(tnode.Attributes["MeshFile"].Value));
                                            vo.SourceSize = new System.Drawing.Size(Convert.ToInt32(tnode.Attributes["SourceSizeX"].Value), Convert.ToInt32(tnode.Attributes["SourceSizeY"].Value));
                                            vo.AutoResizeFont = Convert.ToBoolean(tnode.Attributes["AutoResizeFont"].Value);
                                            // Convert the visualobject points, sizes and fonts to the active playing field if required.
                                            vo.Location = TransformLocation(channelIndex, vo.Location, primarySceneSize, parentForm);
                                            // The font size is not scaled here, so text keeps its
                                            // stored point size whatever the container.
                                            vo.Size = TransformSize(channelIndex, vo.Size, primarySceneSize, parentForm);
                                            try
                                            {
                                                // ShadowDepth is optional: when it is absent the
                                                // object keeps its own default, and when it is
                                                // present but not a valid integer the depth falls
                                                // back to 0.
                                                if (tnode.Attributes["ShadowDepth"] != null)
                                                    vo.ShadowDepth = Convert.ToInt32(tnode.Attributes["ShadowDepth"].Value);
                                            }
                                            catch
                                            {
                                                vo.ShadowDepth = 0;
                                            }

                                            try
                                            {
                                                // ShadowColour is optional as well. Unparsable text
                                                // goes through ConvertArgb, which returns Color.Red
                                                // on its own failure.
                                                if (tnode.Attributes["ShadowColour"] != null)
                                                    vo.ShadowColour = ConvertArgb(channelIndex, Convert.ToString(tnode.Attributes["ShadowColour"].Value));
                                            }
                                            catch
                                            {
                                                // Black is the fallback only for exceptions that
                                                // escape the conversion call itself.
                                                vo.ShadowColour = System.Drawing.Color.Black;
                                            }

                                            // Resolve the Uri of the backimageString.
                                            var fullPath = vo.ResolveUri(Application.StartupPath, Path.GetFileName(vo.BackImage), Path.GetDirectoryName(url));

                                            // Bug filter.
                                            if (!File.Exists(vo.BackImage))
                                                if (File.Exists(fullPath))
                                                    vo.BackImage = fullPath;
                                            // Load the background image when resources are requested.
                                            if (loadResources)
                                            {
                                                // Images are loaded only for callers that ask for
                                                // resources, and only from the resolved path, even
                                                // when the original BackImage path exists.
                                                if (File.Exists(fullPath))
                                                {
                                                    vo.BackgroundImageLayout = ImageLayout.Stretch;
                                                    vo.BackgroundImage = Image.FromFile(fullPath);
                                                }
                                            }
                                            // An object is added only after all of its required
                                            // attributes parsed, so the collection never holds a
                                            // half-filled entry.
                                            VisualObjectCollection.Add(vo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parse errors inside the document are logged with the channel index.
                        // Objects added before the failure stay in VisualObjectCollection and the
                        // metadata already set stays on the scene.
                        LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                    }
                    finally
                    {
                        // Closing here and disposing through the using statement both release the
                        // reader, whether parsing succeeded or not.
                        myXMLReader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from opening or loading the file. This overload of WriteLine is
                // called without the channel index.
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        ///     The native means of cleaning up resources.
        /// </summary>
        public virtual void End(int channelIndex)
        {
        }
        /// <summary>
        /// Returns the first VisualObject of the given visualType.
        /// </summary>
        /// <param name="vot"></param>
        /// <returns></returns>
        public VisualObject Find(VisualObjectType vot)
        {
            // Returns the first match in collection order, or null when no object has that type.
            foreach (var item in VisualObjectCollection)
                if (item.VisualType == vot)
                    return item;
            return null;
        }
        /// <summary>
        /// Matches both type and name; the names are lowercased with the current culture, so
        /// "Ticker" matches "ticker". A null controlName, or an object with a null Name, throws to
        /// the caller because nothing here catches it.
        /// </summary>
        public VisualObject Find(VisualObjectType vot, string controlName)
        {
            foreach (var item in VisualObjectCollection)
                if (item.VisualType == vot && item.Name.ToLower() == controlName.ToLower())
                    return item;
            return null;
        }
        /// <summary>
        /// Parses strings such as "A=255,R=0,G=0,B=255". Each comma-separated part is routed by its
        /// first character, which is case-sensitive, and the text after "=" becomes that channel's
        /// value.
        /// </summary>
        public Color ConvertArgb(int channelIndex, string colour)
        {
            try
            {
                var delimiter = Convert.ToString(",").ToCharArray();
                var colours = colour.Split(delimiter);
                // Channels missing from the string stay 0, so "R=255,G=0,B=0" with no A part
                // yields a fully transparent colour.
                int A = 0, R = 0, G = 0, B = 0;
                // Parts starting with any other character, including a leading space, are ignored.
                // An empty part, such as one from a trailing comma, throws on Substring and leads
                // to the fallback colour.
                foreach (var item in colours)
                    switch (item.Substring(0, 1))
                    {
                        case "A":
                            A = Convert.ToInt32(item.Substring(item.IndexOf("=", StringComparison.Ordinal) + 1));
                            break;
                        case "R":
                            R = Convert.ToInt32(item.Substring(item.IndexOf("=", StringComparison.Ordinal) + 1));
                            break;
                        case "G":
                            G = Convert.ToInt32(item.Substring(item.IndexOf("=", StringComparison.Ordinal) + 1));
                            break;
                        case "B":
                            B = Convert.ToInt32(item.Substring(item.IndexOf("=", StringComparison.Ordinal) + 1));
                            break;
                    }
                // FromArgb throws for values outside 0–255, so "R=300" also ends in the catch.
                return Color.FromArgb(A, R, G, B);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                // Red is the failure value, so a malformed colour shows up as red on screen rather
                // than stopping the load.
                return Color.Red;
            }
        }


        /// <summary>
        /// Parses strings such as "X=10,Y=20" the same way ConvertArgb parses colours: an uppercase
        /// first letter selects the axis, a missing axis stays 0, and any parse error returns
        /// (0,0).
        /// </summary>
        public System.Drawing.Point ConvertPoint(int channelIndex, string coordinates)
        {
            try
            {
                var delimiter = Convert.ToString(",").ToCharArray();
                var coordinateset = coordinates.Split(delimiter);
                int X = 0, Y = 0;
                foreach (var item in coordinateset)
                    switch (item.Substring(0, 1))
                    {
                        case "X":
                            X = Convert.ToInt32(item.Substring(item.IndexOf("=", StringComparison.Ordinal) + 1));
                            break;
                        case "Y":
                            Y = Convert.ToInt32(item.Substring(item.IndexOf("=", StringComparison.Ordinal) + 1));
                            break;
                    }
                return new System.Drawing.Point(X, Y);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                return new System.Drawing.Point(0, 0);
            }
        }

        /// <summary>
        /// Only the first letter counts, in either case, so "Left", "left" and "L" all give Left.
        /// Every other value, including "Centre", maps to Centre.
        /// </summary>
        public JustifyText ConvertJustify(int channelIndex, string justify)
        {
            try
            {
                // An empty string throws on Substring and a null string throws on the call, and
                // both reach the catch that returns Centre.
                switch (justify.Substring(0, 1).ToUpper())
                {
                    case "L":
                        return JustifyText.Left;
                    case "R":
                        return JustifyText.Right;
                    default:
                        return JustifyText.Centre;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                return JustifyText.Centre;
            }
        }

        /// <summary>
        /// Maps by first letter in either case, so "Right" gives Right and "Top" gives Top. "None"
        /// and any unrecognised letter both give None.
        /// </summary>
        public MotionDirection ConvertMotion(int channelIndex, string motion)
        {
            try
            {
                // Empty or null input throws here and is logged, then returns None, the same
                // result as an unknown value.
                switch (motion.Substring(0, 1).ToUpper())
                {
                    case "L":
                        return MotionDirection.Left;
                    case "R":
                        return MotionDirection.Right;
                    case "T":
                        return MotionDirection.Top;
                    case "B":
                        return MotionDirection.Bottom;
                    case "N":
                        return MotionDirection.None;
                    default:
                        return MotionDirection.None;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                return MotionDirection.None;
            }
        }
        /// <summary>
        /// Converts a string constant to a VisualObject-like enumeration.
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="visualtype"></param>
        /// <returns></returns>
        public VisualObjectType ConvertVisualObjectType(int channelIndex, string visualtype)
        {
            try
            {
                // The match ignores case, so "ticker" parses as the Ticker member. Enum.Parse also
                // accepts a numeric string and returns that numeric value even if no member is
                // defined for it.
                return (VisualObjectType)Enum.Parse(typeof(VisualObjectType), visualtype, true);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                // Names with no matching member are logged and become None, so the object still
                // loads but matches no typed Find or ZOrderControls step.
                return VisualObjectType.None;
            }
        }

        /// <summary>
        /// Parses strings such as "N=Impact,S=48,B=False" into a Font. The first letter of each
        /// trimmed part, in either case, selects name, size or bold, and parts that are absent keep
        /// the defaults of Arial, 48 and bold.
        /// </summary>
        public System.Drawing.Font ConvertFont(int channelIndex, string fontstring)
        {
            try
            {
                var delimiter = ",";
                var delimiters = delimiter.ToCharArray();
                const StringSplitOptions opt = StringSplitOptions.RemoveEmptyEntries;
                // Empty entries are removed, but a part made only of spaces survives, trims to an
                // empty string and throws on Substring, which sends the whole call to the fallback
                // font.
                var fonts = fontstring.Split(delimiters, opt);
                var fontname = "Arial";
                var fontsize = "48";
                var fontbold = "True";
                foreach (var item in fonts)
                {
                    var thefont = item.Trim();
                    switch (thefont.Substring(0, 1).ToUpper())
                    {
                        case "N":
                            // The value is everything after the first "=", so a font name cannot
                            // contain a comma: the split above would cut it into two parts.
                            fontname = thefont.Substring(thefont.IndexOf("=", StringComparison.Ordinal) + 1);
                            break;
                        case "S":
                            fontsize = thefont.Substring(thefont.IndexOf("=", StringComparison.Ordinal) + 1);
                            break;
                        case "B":
                            fontbold = thefont.Substring(thefont.IndexOf("=", StringComparison.Ordinal) + 1);
                            break;
                    }
                }
                LogWriter.WriteLine(channelIndex, "Font Loaded " + fontname + " " + fontsize + " " + fontbold, LogMode.Verbose, SourceThread.MediaPlayer);
                // The bold text must be "True" or "False" in any case; any other text makes
                // Convert.ToBoolean throw, which returns the fallback font.
                if (Convert.ToBoolean(fontbold))
                    return new System.Drawing.Font(fontname, (float)Convert.ToDouble(fontsize, CultureInfo.InvariantCulture), System.Drawing.FontStyle.Bold);
                return new System.Drawing.Font(fontname, (float)Convert.ToDouble(fontsize, CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                // The failure font is Arial 48 without bold, which differs from the bold default
                // used when the string parses but omits B.
                return new System.Drawing.Font("Arial", 48);
            }
        }
    }
    /// <summary>
    /// Adds the operations that act on live WinForms containers: disposal of the video window,
    /// z-ordering by stored Z value or by type, designer preview images, and saving back to XML.
    /// </summary>
    public class VisualScene : VisualSceneBase
    {
        /// <summary>
        /// Suppresses finalization, forces a full garbage collection and then disposes VideoWindow,
        /// in that order. The objects in VisualObjectCollection are not touched here.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            GC.Collect();
            VideoWindow.Dispose();
        }
        /// <summary>
        /// Walks Z values from the control count down to 1 and brings the first control with each
        /// value to the front. For example, with three controls whose Z values are 1, 2 and 3, the
        /// order of moves is 3, 2, 1, so the control with Z=1 ends up in front.
        /// </summary>
        public void RedrawZLocations(int channelIndex, Form displayForm)
        {
            try
            {
                // Z values above the control count, or of 0 and below, are never matched, so those
                // controls keep their current place. Because of the break, only one control per Z
                // value is moved.
                for (var i = displayForm.Controls.Count; i > 0; i--)
                    foreach (Control c in displayForm.Controls)
                    {
                        var vo = c as VisualObject;
                        if (vo != null)
                            if (vo.ZLocation == i)
                            {
                                vo.BringToFront();
                                break;
                            }
                    }
                // After the Z pass, Background controls and any control exactly the size of the
                // form are pushed behind everything, whatever their Z value.
                foreach (Control c in displayForm.Controls)
                {
                    var vo = c as VisualObject;
                    if (vo != null)
                    {
                        if (vo.VisualType == VisualObjectType.Background) vo.SendToBack();
                        if (vo.Size == displayForm.Size) vo.SendToBack();
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Same ordering as the Form overload, applied to a panel's controls. The full-size test
        /// compares each control against the panel's size.
        /// </summary>
        public void RedrawZLocations(int channelIndex, Panel screenContainer)
        {
            try
            {
                // Counting down means lower Z values are moved later and so end up closer to the
                // front. Controls without a matching Z value are left where they are.
                for (var i = screenContainer.Controls.Count; i > 0; i--)
                    foreach (Control c in screenContainer.Controls)
                    {
                        var vo = c as VisualObject;
                        if (vo != null)
                            if (vo.ZLocation == i)
                            {
                                vo.BringToFront();
                                break;
                            }
                    }
                foreach (Control c in screenContainer.Controls)
                {
                    var vo = c as VisualObject;
                    if (vo != null)
                    {
                        if (vo.VisualType == VisualObjectType.Background) vo.SendToBack();
                        if (vo.Size == screenContainer.Size) vo.SendToBack();
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Brings controls to the front one type at a time, so each later type ends up above all
        /// earlier ones. Background ends up lowest among these types and Datetime highest, while
        /// controls of types not listed here stay behind all of them.
        /// </summary>
        public void ZOrderControls(int channelIndex, Panel display)
        {
            try
            {
                BringControlsToFront(channelIndex, VisualObjectType.Background, display);
                BringControlsToFront(channelIndex, VisualObjectType.NowPlayingBackground, display);
                BringControlsToFront(channelIndex, VisualObjectType.NextPlayingBackground, display);
                BringControlsToFront(channelIndex, VisualObjectType.Video, display);
                BringControlsToFront(channelIndex, VisualObjectType.Picture, display);
                BringControlsToFront(channelIndex, VisualObjectType.Web, display);
                BringControlsToFront(channelIndex, VisualObjectType.Text, display);
                BringControlsToFront(channelIndex, VisualObjectType.Ticker, display);
                BringControlsToFront(channelIndex, VisualObjectType.Osd, display);
                BringControlsToFront(channelIndex, VisualObjectType.ArtistTitleBackground, display);
                BringControlsToFront(channelIndex, VisualObjectType.ArtistTitle, display);
                BringControlsToFront(channelIndex, VisualObjectType.NowPlayingText, display);
                BringControlsToFront(channelIndex, VisualObjectType.NextPlayingText, display);
                BringControlsToFront(channelIndex, VisualObjectType.Datetime, display);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Every control of the given type is moved to the front in enumeration order. Controls
        /// that are not VisualObject instances are skipped.
        /// </summary>
        private void BringControlsToFront(int channelIndex, VisualObjectType visualType, Panel display)
        {
            try
            {
                foreach (var control in display.Controls)
                {
                    var vo = control as VisualObject;
                    if (vo != null)
                        if (vo.VisualType == visualType)
                            vo.BringToFront();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }


        /// <summary>
        /// Gives every visual object in the panel a preview image: a per-type icon when it has no
        /// BackImage, otherwise its resolved image file. It then reorders the panel so the designer
        /// shows the same stacking as playback.
        /// </summary>
        public void LoadDesignerImages(int channelIndex, string sceneFileName, Panel displayPanel)
        {
            try
            {
                foreach (var control in displayPanel.Controls)
                {
                    var vo = control as VisualObject;
                    if (vo != null)
                        if (vo.BackImage == "")
                        {
                            var filename = "";
                            if (File.Exists(Application.StartupPath + Folders.DirSeperator + "icons" + Folders.DirSeperator + vo.VisualType + ".png"))
                                filename = Application.StartupPath + Folders.DirSeperator + "icons" + Folders.DirSeperator + vo.VisualType + ".png";
                            else if (File.Exists(Application.StartupPath + Folders.DirSeperator + "icons" + Folders.DirSeperator + "default.png"))
                            {
                                filename = Application.StartupPath + Folders.DirSeperator + "icons" + Folders.DirSeperator + "default.png";
                                // Any layout set in this branch is replaced below, because every
                                // loaded icon is stretched for Background and centred for other
                                // types.
                                vo.BackgroundImageLayout = ImageLayout.Center;
                            }
                            if (!string.IsNullOrEmpty(filename))
                            {
                                if (vo.VisualType == VisualObjectType.Background)
                                {
                                    vo.BackgroundImageLayout = ImageLayout.Stretch;
                                }
                                else
                                {
                                    vo.BackgroundImageLayout = ImageLayout.Center;
                                }
                                // The image is read through a FileStream rather than by path; when
                                // neither icon file exists, the control keeps its current
                                // background image.
                                using (var bgfs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                                    vo.BackgroundImage = Image.FromStream(bgfs);
                            }
                        }
                        else
                        {
                            // Unlike Begin, this passes the stored BackImage value and the scene
                            // file name to ResolveUri. A path that does not resolve to an existing
                            // file leaves the control's image unchanged.
                            var resolvedName = vo.ResolveUri(Application.StartupPath, vo.BackImage, sceneFileName);
                            if (File.Exists(resolvedName))
                            {
                                if (vo.VisualType == VisualObjectType.Background)
                                {
                                    vo.BackgroundImageLayout = ImageLayout.Stretch;
                                }
                                else
                                {
                                    vo.BackgroundImageLayout = ImageLayout.Center;
                                }
                                using (var bgfs = new FileStream(resolvedName, FileMode.Open, FileAccess.Read))
                                    vo.BackgroundImage = Image.FromStream(bgfs);
                            }
                        }
                }
                // The type ordering runs first and the Background pass after it, because
                // ZOrderControls leaves unlisted types beneath Background; the second pass puts
                // Background beneath every control.
                ZOrderControls(channelIndex, displayPanel);
                SendBackGroundToBack(channelIndex, displayPanel);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Pushes each Background control behind all other controls in the panel; if there are
        /// several, their relative order follows enumeration order.
        /// </summary>
        private void SendBackGroundToBack(int channelIndex, Panel displayPanel)
        {
            try
            {
                foreach (var control in displayPanel.Controls)
                {
                    var vo = control as VisualObject;
                    if (vo != null)
                        if (vo.VisualType == VisualObjectType.Background)
                            vo.SendToBack();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        ///     Saves the current scene to the supplied file path.
        /// </summary>
        /// <param name="filename">
        ///     The fully qualified path to save the scene file to.
        ///     example:  C:\Torrino\xml\scene1.xml
        /// </param>
        /// <remarks>
        ///     An example Scene outtakes a visuals node and set of inherited controls.
        ///     <Scene>
        ///     <visuals Name="stock test 2" Description="test 2" Width="920" Height="615" Duration="15" Enabled="True">
        ///     <visual ControlType="Background" ControlName="Background" ControlDescription="Background" LocationX="5"
        ///     LocationY="5"
        ///     LocationZ="1" SizeX="910" SizeY="605" BackImage="" RSSURL="" RSSName="" RSSSpeed="0" TypeX="Background"
        ///     Text="" Justify="Centre"
        ///     Channel="255" Device="Primary Sound Driver" Mute="False" Video="" URL=""
        ///     Forecolour="A=255,R=255,G=255,B=255"
        ///     Backcolour="A=255,R=0,G=0,B=0" Font="N=Franklin Gothic Medium,S=12,B=False" Motion="None"
        ///     RotationCentre="X=0,Y=0"
        ///     RotationAngle="0" Transparent="False" Yaw="0" Pitch="0" Roll="0" MeshFile="" SourceSizeX="910"
        ///     SourceSizeY="605" AutoResizeFont="False" />
        ///     <visual ControlType="Ticker" ControlName="Ticker" ControlDescription="Ticker" LocationX="618"
        ///     LocationY="500"
        ///     LocationZ="5" SizeX="278" SizeY="79" BackImage="" RSSURL="" RSSName="" RSSSpeed="0" TypeX="Ticker" Text=""
        ///     Justify="Left"
        ///     Channel="255" Device="Primary Sound Driver" Mute="False" Video="" URL=""
        ///     Forecolour="A=255,R=255,G=255,B=255"
        ///     Backcolour="A=255,R=0,G=0,B=255" Font="N=Impact,S=48,B=False" Motion="Right" RotationCentre="X=0,Y=0"
        ///     RotationAngle="0"
        ///     Transparent="True" Yaw="0" Pitch="0" Roll="0" MeshFile="" SourceSizeX="278" SourceSizeY="79"
        ///     AutoResizeFont="False" />
        ///     <visual ControlType="Web" ControlName="Web1" ControlDescription="Web1" LocationX="424" LocationY="17"
        ///     LocationZ="5"
        ///     SizeX="480" SizeY="360" BackImage="" RSSURL="" RSSName="" RSSSpeed="0" TypeX="Web" Text="" Justify="Left"
        ///     Channel="255"
        ///     Device="Primary Sound Driver" Mute="False" Video="" URL="http://www.sport1.de/de/live/index.php"
        ///     Forecolour="A=255,R=255,G=255,B=255"
        ///     Backcolour="A=255,R=0,G=0,B=0" Font="N=Arial,S=48,B=True" Motion="None" RotationCentre="X=0,Y=0"
        ///     RotationAngle="0" Transparent="False"
        ///     Yaw="0" Pitch="0" Roll="0" MeshFile="" SourceSizeX="480" SourceSizeY="360" AutoResizeFont="False" />
        ///     <visual ControlType="Picture" ControlName="Picture" ControlDescription="Picture" LocationX="510"
        ///     LocationY="120" LocationZ="5"
        ///     SizeX="321" SizeY="223" BackImage="..\..\images\1280x1024\house.jpg" RSSURL="" RSSName="" RSSSpeed="0"
        ///     TypeX="Picture" Text=""
        ///     Justify="Left" Channel="255" Device="Primary Sound Driver" Mute="False" Video="" URL=""
        ///     Forecolour="A=255,R=255,G=255,B=255" Backcolour="A=255,R=0,G=0,B=0" Font="N=Arial,S=48,B=True" Motion="None"
        ///     RotationCentre="X=0,Y=0" RotationAngle="0" Transparent="False" Yaw="0" Pitch="0" Roll="0" MeshFile=""
        ///     SourceSizeX="540"
        ///     SourceSizeY="681" AutoResizeFont="False" />
        ///     <visual ControlType="Video" ControlName="Video" ControlDescription="Video" LocationX="82" LocationY="23"
        ///     LocationZ="5"
        ///     SizeX="320" SizeY="240" BackImage="" RSSURL="" RSSName="" RSSSpeed="0" TypeX="Video" Text="Justify=Left"
        ///     Justify="Left"
        ///     Channel="255" Device="Primary Sound Driver" Mute="False" Video="" URL=""
        ///     Forecolour="A=255,R=255,G=255,B=255"
        ///     Backcolour="A=255,R=0,G=0,B=255" Font="N=Impact,S=48,B=False" Motion="None" RotationCentre="X=0,Y=0"
        ///     RotationAngle="0"
        ///     Transparent="True" Yaw="0" Pitch="0" Roll="0" MeshFile="" SourceSizeX="320" SourceSizeY="240"
        ///     AutoResizeFont="False" />
        ///     <visual ControlType="Osd" ControlName="NowPlaying" ControlDescription="Now Playing" LocationX="514"
        ///     LocationY="30" LocationZ="5"
        ///     SizeX="322" SizeY="112" BackImage="" RSSURL="" RSSName="" RSSSpeed="0" TypeX="Osd" Text="" Justify="Left"
        ///     Channel="255"
        ///     Device="Primary Sound Driver" Mute="False" Video="" URL="" Forecolour="A=255,R=255,G=255,B=255"
        ///     Backcolour="A=255,R=0,G=0,B=0"
        ///     Font="N=Impact,S=48,B=False" Motion="None" RotationCentre="X=0,Y=0" RotationAngle="0" Transparent="False"
        ///     Yaw="0"
        ///     Pitch="0" Roll="0" MeshFile="" SourceSizeX="322" SourceSizeY="112" AutoResizeFont="False" />
        ///     </visuals>
        ///     </Scene>
        /// </remarks>
        public void Save(int channelIndex, string filename, Panel container)
        {
            // Any failure while writing is logged rather than thrown, so a partially written file
            // can be left behind.
            try
            {
                // StreamWriter with only a path overwrites an existing file rather than appending
                // to it.
                using (var outFile = new StreamWriter(filename))
                {
                    outFile.WriteLine(XmlHeader);
                    outFile.WriteLine(XmlSceneStart); //"<Scene>"
                    // Width and Height come from the panel's current size, not the Size property,
                    // so Begin later scales objects relative to the panel as it was at save time.
                    // The element is always named "visuals", so Begin finds it only when it is
                    // called with VisualSceneTypes.Primary.
                    outFile.WriteLine($"\t<visuals Name=\"{HttpUtility.UrlEncode(Name)}\" Description=\"{HttpUtility.UrlEncode(Description)}\" Width=\"{container.Size.Width}\" Height=\"{container.Size.Height}\" Duration=\"{Duration}\" Enabled=\"{Enabled}\">");

                    // Objects are written in the panel's current control order, and only controls
                    // that are VisualObject instances are included.
                    foreach (Control c in container.Controls)
                        if (c is VisualObject)
                        {
                            var vo = c as VisualObject;
                            if (vo != null)
                            {
                                // Most text is URL-encoded so quotes and ampersands cannot break
                                // the attribute syntax. The font name, size and bold flag are
                                // encoded together after "N=", so Begin must decode before
                                // splitting them. RSSSpeed and the font size use the invariant
                                // culture so the decimal point stays a dot.
                                outFile.WriteLine(
                                $"\t\t<visual ControlType=\"{vo.VisualType}\" ControlName=\"{HttpUtility.UrlEncode(vo.Name)}\" ControlDescription=\"{HttpUtility.UrlEncode(vo.Description)}\" LocationX=\"{vo.Location.X}\" LocationY=\"{vo.Location.Y}\" LocationZ=\"{vo.ZLocation}\" SizeX=\"{vo.Size.Width}\" SizeY=\"{vo.Size.Height}\" BackImage=\"{HttpUtility.UrlEncode(vo.BackImage)}\" RSSURL=\"{HttpUtility.UrlEncode(vo.Rssurl)}\" RSSName=\"{HttpUtility.UrlEncode(vo.RssName)}\" RSSSpeed=\"{HttpUtility.UrlEncode(vo.RssSpeed.ToString(CultureInfo.InvariantCulture))}\" TypeX=\"{vo.VisualType}\" Text=\"{HttpUtility.UrlEncode(vo.Text)}\" Justify=\"{vo.Justify}\" Channel=\"{vo.Channel}\" Device=\"{HttpUtility.UrlEncode(vo.Device)}\" Mute=\"{vo.Mute}\" Video=\"{HttpUtility.UrlEncode(vo.Video)}\" URL=\"{HttpUtility.UrlEncode(vo.Url)}\" Forecolour=\"A={vo.ForeColor.A},R={vo.ForeColor.R},G={vo.ForeColor.G},B={vo.ForeColor.B}\" Backcolour=\"A={vo.BackColor.A},R={vo.BackColor.R},G={vo.BackColor.G},B={vo.BackColor.B}\" Font=\"N={HttpUtility.UrlEncode(vo.VisualFont.Name + ",S=" + vo.VisualFont.Size.ToString(CultureInfo.InvariantCulture) + ",B=" + vo.VisualFont.Bold)}\" Motion=\"{vo.Motion}\" RotationCentre=\"X={vo.RotationCentre.X},Y={vo.RotationCentre.Y}\" RotationAngle=\"{vo.RotationAngle}\" Transparent=\"{vo.Transparent}\" Yaw=\"{vo.Yaw}\" Pitch=\"{vo.Pitch}\" Roll=\"{vo.Roll}\" MeshFile=\"{HttpUtility.UrlEncode(vo.MeshFile)}\" SourceSizeX=\"{vo.SourceSize.Width}\" SourceSizeY=\"{vo.SourceSize.Height}\" AutoResizeFont=\"{vo.AutoResizeFont}\" />");
                            }
                        }
                    // Closing tags are written even when the panel holds no visual objects, so the
                    // file still has an empty visuals element that Begin accepts.
                    outFile.WriteLine(XmlVisualEnd); //"</visuals>"
                    outFile.WriteLine(XmlSceneEnd); //"</Scene>"
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(channelIndex, ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }
    }
}
