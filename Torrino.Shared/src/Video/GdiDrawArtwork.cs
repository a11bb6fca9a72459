/*
 * Shows artwork for the playing item on a painted panel: a title line, a square image with rounded
 * corners and a reflection, then the item's artist, title, era and first genre beneath it.
 * InitRequired tells the caller whether Begin must run for an item. Begin prepares the image and
 * stores the item. Update repaints from that stored state when it is handed a paint event. End
 * releases the image and forgets the item, so the next InitRequired returns true.
 */
using Torrino.Shared.Drawing;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Torrino.Shared.Video
{
    public class GdiDrawArtwork : GdiBaseObject
    {
        /// <summary>
        /// The item whose artwork is loaded. InitRequired compares its TrackId, and Update draws
        /// its artist, title, era and Genre1.
        /// </summary>
        private PlayItem _artworkPlayItem;
        /// <summary>
        /// The finished image (resized, rounded, reflected) that Update draws. This class owns it
        /// and disposes it before replacing it and in End.
        /// </summary>
        private Image _localImage;
        private string _title = "";

        public GdiDrawArtwork(int index) : base(index)
        {
        }

        /// <summary>
        /// Returns true when nothing is loaded yet or when p has a different TrackId. It also
        /// returns true when the check throws, for example on a null p; the exception is logged and
        /// treated as needing a fresh Begin.
        /// </summary>
        public bool InitRequired(PlayItem p)
        {
            try
            {
                if (_artworkPlayItem == null)
                {
                    return true;
                }

                if (_artworkPlayItem.TrackId != p.TrackId)
                {
                    // New track detected.
                    return true;
                }

                // The item display data has not changed.
                return false;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Playback);
                return true;
            }
        }

        public void Begin(string artworkPath, string title, VisualObject vo, PlayItem p)
        {
            try
            {
                // A repeated Begin only logs here, then rebuilds everything and replaces the
                // stored item and image.
                if (Initialized)
                {
                    LogWriter.WriteLine(ChannelIndex, "GDIDrawArtwork Begin() Already Initalised", LogMode.Verbose, SourceThread.Playback);
                }

                LogWriter.WriteLine(ChannelIndex, "Artwork Begin()", LogMode.Verbose, SourceThread.Playback);

                ParentObject = vo;

                base.Begin();

                // Dimensions
                var titleHeight = (vo.Height / 100d) * 7d; // 7d = 7%

                _title = title;
                ParentObject = vo;
                _artworkPlayItem = p;

                // The title font is sized from 7% of the parent height, so a 400-pixel-high parent
                // gives 28.
                GdiSetBaseFont(vo, Convert.ToInt32(titleHeight), Width, title);


                // label layout
                var localImageUri = MusicArtwork.FindLocalImageUri(artworkPath, p, true);

                // Work out the new image size (width and height the same)
                var localImageSize = (vo.Width / 100d) * 75d; // 75d = 75%
                BackColor = vo.BackColor;

                // The image is made square at 75% of the parent width, so a 400-wide parent gives
                // 300x300. Its corners are rounded against the panel back colour and a reflection
                // is added. The using blocks dispose the intermediate images, and only the
                // reflected result is kept.
                using (var resizedImage = GdiResizeImage(localImageUri, new Size((int)localImageSize, (int)localImageSize)))
                {
                    using (var imageRounded2 = GdiRoundCorners(resizedImage, 5, BackColor))
                    {
                        _localImage?.Dispose();
                        _localImage = GdiDrawReflection(imageRounded2, BackColor, 80, 150);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Playback);
            }
            finally
            {
                // This runs even when loading threw, so the panel is shown and marked initialized
                // regardless; Update skips drawing while no image is held.
                Visible = true;
                Initialized = true;
            }
        }

        public override void End()
        {
            try
            {
                LogWriter.WriteLine(ChannelIndex, "Artwork End()", LogMode.Verbose, SourceThread.Playback);

                // The fields are cleared after disposal, so Update draws nothing if painted after
                // End and InitRequired asks for Begin to run again.
                _localImage?.Dispose();
                _localImage = null;
                _artworkPlayItem = null;

                base.End();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }

        public void Update(PaintEventArgs e)
        {
            try
            {
                // Nothing is drawn before Begin has produced an image or after End has cleared it.
                if (_localImage == null)
                {
                    return;
                }
                base.Update();

                const int gap = 4;

                // clear with background color
                e.Graphics.Clear(BackColor);

                // Layout runs top to bottom. The title sits at y = 8 (twice the gap). The image
                // sits at titleHeight + 16, which is 44 for a 28-pixel title height. The text
                // lines are stacked beneath the image.
                var yPosition = 0d;

                // ----------------
                // Station title
                // ----------------
                var titleHeight = (ParentObject.Height / 100d) * 7d; // 7d = 7%

                var stringAlignment = StringAlignment.Center;
                GdiDrawTextString(ParentObject, _title, e, new Point(ParentObject.Width / 2, (int)yPosition + (gap * 2)), Font, stringAlignment);

                yPosition = titleHeight + (gap * 4);
                // -------------
                // Artwork
                // -------------
                // artist image is 75% of the width
                e.Graphics.DrawImage(_localImage, new Point((ParentObject.Width / 2) - (_localImage.Width / 2), (int)yPosition));

                yPosition = yPosition + _localImage.Height;
                // Pulls the next line up by a fifth of the image height, using integer division. A
                // 300-pixel-high image gives (300 / 100) * 20 = 60, so the artist line starts 60
                // pixels above the image's lower edge.
                yPosition = yPosition - ((_localImage.Height / 100) * 20); // ready for when there is transparency in the image

                // ------------

                using (var fontItalic = new Font(Font.Name, Font.Size, FontStyle.Bold))
                {
                    // The artist line uses a bold copy of the font, disposed at the end of the
                    // block. For artist, title and genre, the anchor x is the panel centre when
                    // GdiTextAlignment returns Center and the left edge otherwise.
                    stringAlignment = GdiTextAlignment(ParentObject, _artworkPlayItem.Artist, e, fontItalic);
                    if (stringAlignment == StringAlignment.Center)
                    {
                        GdiDrawTextString(ParentObject, _artworkPlayItem.Artist, e, new Point(ParentObject.Width / 2, (int)yPosition), fontItalic, stringAlignment);
                    }
                    else
                    {
                        GdiDrawTextString(ParentObject, _artworkPlayItem.Artist, e, new Point(0, (int)yPosition), fontItalic, stringAlignment);
                    }

                    yPosition = yPosition + titleHeight + gap;
                    stringAlignment = GdiTextAlignment(ParentObject, _artworkPlayItem.Title, e, Font);
                    if (stringAlignment == StringAlignment.Center)
                    {
                        GdiDrawTextString(ParentObject, _artworkPlayItem.Title, e, new Point(ParentObject.Width / 2, (int)yPosition), Font, stringAlignment);
                    }
                    else
                    {
                        GdiDrawTextString(ParentObject, _artworkPlayItem.Title, e, new Point(0, (int)yPosition), Font, stringAlignment);
                    }

                    yPosition = yPosition + titleHeight + gap;

                    // ------------

                    stringAlignment = StringAlignment.Center;
                    // Era is always centred. The step after it is the font height plus 5 rather
                    // than titleHeight plus the gap.
                    GdiDrawTextString(ParentObject, _artworkPlayItem.Era.ToString(), e, new Point(ParentObject.Width / 2, (int)yPosition), Font, stringAlignment);

                    yPosition = yPosition + Font.Height + 5;

                    // ------------

                    stringAlignment = GdiTextAlignment(ParentObject, _artworkPlayItem.Genre1, e, Font);
                    if (stringAlignment == StringAlignment.Center)
                    {
                        GdiDrawTextString(ParentObject, _artworkPlayItem.Genre1, e, new Point(ParentObject.Width / 2, (int)yPosition), Font, stringAlignment);
                    }
                    else
                    {
                        GdiDrawTextString(ParentObject, _artworkPlayItem.Genre1, e, new Point(0, (int)yPosition), Font, stringAlignment);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, ex.Message, LogMode.Error, SourceThread.Playback);
            }
        }
    }
}
