/*
 * Provides a double-buffered WinForms control base whose helpers render images and text for a
 * VisualObject-driven display, logging every failure against ChannelIndex instead of throwing. The
 * image helpers either return new bitmaps (resized, corner-rounded, or extended with a faded
 * mirror reflection) or paint straight onto a PaintEventArgs surface. The text helpers measure,
 * align and draw strings with a brush and format cached across paints. The GdiSet* methods copy
 * colours, font, size and location from a VisualObject onto the control. Begin prepares the
 * control, and End releases the cached brush, the last image stream and ParentObject, then clears
 * Initialized.
 */
using Torrino.Shared.Logging;
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Torrino.Shared.Video
{
    /// <summary>
    /// Begin and End are virtual. An override of End that skips the base call leaves the brush,
    /// stream and ParentObject undisposed and Initialized unchanged.
    /// </summary>
    public class GdiBaseObject : UserControl
    {

        /// <summary>
        /// In this class only End touches this flag, forcing it to false in a finally block even
        /// when disposal throws; setting it true is left to callers.
        /// </summary>
        public bool Initialized { get; set; }
        /// <summary>
        /// Passed as the channel to every LogWriter call in this class, so each log line is tagged
        /// with the channel; it is set once, by the constructor.
        /// </summary>
        public int ChannelIndex;
        /// <summary>
        /// End disposes this object, so it must not be used after End. The text and settings
        /// helpers take their VisualObject as a parameter rather than reading this field.
        /// </summary>
        public VisualObject ParentObject = null;

        /// <summary>
        /// Created lazily by GdiDrawTextString and recoloured in place when ForeColor changes, so
        /// repeated paints reuse one brush. End disposes and nulls it, so the next draw rebuilds
        /// it.
        /// </summary>
        private SolidBrush _drawBrush = null;
        /// <summary>
        /// Created on the first text draw and kept afterwards; later calls only update its
        /// Alignment.
        /// </summary>
        private StringFormat _drawFormat = null;
        /// <summary>
        /// Holds the stream opened by the most recent GdiDrawImage(string) call. Each call disposes
        /// the previous stream before opening a new one, and End disposes the last.
        /// </summary>
        private FileStream _imageStream;
        public GdiBaseObject(int index)
        {
            try
            {
                // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer routes all
                // painting through OnPaint into an off-screen buffer, which avoids flicker.
                // ResizeRedraw invalidates the whole control on every resize.
                SetStyle(ControlStyles.UserPaint |
                     ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);

                ChannelIndex = index;
            }
            catch (Exception ex)
            {
                // If SetStyle throws, ChannelIndex has not been assigned yet, so this line is
                // logged with channel 0.
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: Init " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
            }
        }
        public virtual void Begin()
        {
            this.BackColor = Color.Transparent;
        }

        public virtual void End()
        {
            try
            {
                // Disposal order is stream, ParentObject, then brush; a throw in any step skips
                // the rest, but the finally block still clears Initialized.
                _imageStream?.Dispose();
                ParentObject?.Dispose();
                _drawBrush?.Dispose();
                // Nulling the brush lets GdiDrawTextString create a new one if the control is
                // drawn again after End.
                _drawBrush = null;
                _imageStream?.Dispose();


            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: End " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
            }
            finally
            {
                Initialized = false;
            }
        }

        /// <summary>
        /// Draws an image file in two passes. It is first scaled into a targetSize bitmap with
        /// high-quality bicubic settings, then painted at targetLocation through a colour matrix
        /// that changes only opacity. alpha is a percentage: 100 gives Matrix33 = 1 (opaque) and 50
        /// gives 0.5. A missing or unreadable file is logged and nothing is drawn.
        /// </summary>
        public void GdiDrawImage(string imageFile, Point targetLocation, Size targetSize, PaintEventArgs e,  int alpha)
        {
            try
            {
                //
                // Dispose of current image stream
                //
                _imageStream?.Dispose();

                // The file is opened read-only on every call, and the stream stays in _imageStream
                // after the Image built from it is disposed.
                _imageStream = new FileStream(imageFile, FileMode.Open, FileAccess.Read);
                using (Image i = Image.FromStream(_imageStream))
                {
                    // targetSize needs a positive width and height; otherwise the Bitmap
                    // constructor throws and the catch logs it.
                    using (Bitmap rb = new Bitmap(targetSize.Width, targetSize.Height))
                    {
                        using (Graphics g = Graphics.FromImage(rb))
                        {
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            g.CompositingQuality = CompositingQuality.HighQuality;
                            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;


                            g.DrawImage(i, 0, 0, rb.Width, rb.Height);
                            // The diagonal 1s for red, green, blue and the homogeneous term keep
                            // colours unchanged, so only the alpha row scales, multiplying each
                            // pixel's alpha by alpha/100.
                            ColorMatrix cm = new ColorMatrix();
                            cm.Matrix00 = cm.Matrix11 = cm.Matrix22 = cm.Matrix44 = 1;
                            cm.Matrix33 = (float)alpha / 100f;
                            using (ImageAttributes ia = new ImageAttributes())
                            {
                                ia.SetColorMatrix(cm);
                                // The source rectangle covers the whole scaled bitmap, which is
                                // targetSize large, and is drawn at targetLocation.
                                e.Graphics.DrawImage(rb, new Rectangle(targetLocation.X, targetLocation.Y, targetSize.Width, targetSize.Height), 0, 0, targetSize.Width, targetSize.Height, GraphicsUnit.Pixel, ia);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDIDrawImage " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
            }
        }
        /// <summary>
        /// Uses the same scale-then-paint path as the file overload, for a bitmap the caller
        /// already holds and still owns; no opacity is applied.
        /// </summary>
        public void GdiDrawImage(Bitmap imageFile, Point targetLocation, Size targetSize, PaintEventArgs e)
        {
            try
            {

                using (Bitmap rb = new Bitmap(targetSize.Width, targetSize.Height))
                {
                    using (Graphics g = Graphics.FromImage(rb))
                    {
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.CompositingQuality = CompositingQuality.HighQuality;
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        g.DrawImage(imageFile, 0, 0, rb.Width, rb.Height);
                        // rb is already targetSize, so this second draw only places it at
                        // targetLocation without further scaling.
                        e.Graphics.DrawImage(rb, targetLocation.X, targetLocation.Y, targetSize.Width, targetSize.Height);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDIDrawImage " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
            }
        }
        /// <summary>
        /// Returns a new targetSize bitmap scaled from the file, or null for an empty path or any
        /// failure; the caller owns the result. Image.FromFile keeps the file locked until the
        /// Image is disposed, which the using block does before the method returns.
        /// </summary>
        public Bitmap GdiResizeImage(string imageFile, Size targetSize)
        {
            try
            {
                if (string.IsNullOrEmpty(imageFile))
                {
                    return null;
                }
                using (Image i = Image.FromFile(imageFile))
                {
                    Bitmap rb = new Bitmap(targetSize.Width, targetSize.Height);
                    using (Graphics g = Graphics.FromImage(rb))
                    {
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.CompositingQuality = CompositingQuality.HighQuality;
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        g.DrawImage(i, 0, 0, rb.Width, rb.Height);
                        // The returned bitmap is a separate copy of rb, made through the
                        // Bitmap(Image) constructor.
                        return new Bitmap(rb);
                    }

                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDIResizeImage " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
                return null;
            }
        }
        /// <summary>
        /// Returns a new bitmap the size of startImage that shows only the part inside a rounded
        /// rectangle, with backgroundColor left outside the corners. Null input or any failure
        /// gives null.
        /// </summary>
        public Image GdiRoundCorners(Image startImage, int cornerRadius, Color backgroundColor)
        {
            try
            {
                if (startImage == null)
                {
                    return null;
                }
                // AddArc takes the bounding square of the arc, so the radius is doubled to a
                // diameter: a cornerRadius of 10 gives a 20x20 square in each corner.
                cornerRadius *= 2;
                Bitmap roundedImage = new Bitmap(startImage.Width, startImage.Height);
                using (Graphics g = Graphics.FromImage(roundedImage))
                {
                    g.Clear(backgroundColor);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // The texture brush tiles startImage from the origin. Because the canvas has
                    // the same size, each pixel inside the path comes from the same position in
                    // startImage.
                    using (Brush b = new TextureBrush(startImage))
                    {
                        using (GraphicsPath gp = new GraphicsPath())
                        {
                            // Arcs are added clockwise from the top-left, with start angles 180,
                            // 270, 0 and 90, each sweeping 90 degrees. GraphicsPath joins
                            // consecutive arcs with straight edges and FillPath closes the figure,
                            // which forms the rounded rectangle.
                            gp.AddArc(0, 0, cornerRadius, cornerRadius, 180, 90);
                            gp.AddArc(roundedImage.Width - cornerRadius, 0, cornerRadius, cornerRadius, 270, 90);
                            gp.AddArc(roundedImage.Width - cornerRadius, roundedImage.Height - cornerRadius, cornerRadius, cornerRadius, 0, 90);
                            gp.AddArc(0, roundedImage.Height - cornerRadius, cornerRadius, cornerRadius, 90, 90);
                            g.FillPath(b, gp);
                        }
                    }
                }
                return roundedImage;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDIRoundCorners " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
                return null;
            }
        }
        /// <summary>
        /// Returns a taller 24-bit copy of targetImage with a vertically mirrored strip of its
        /// bottom rows below it, faded into targetBackColor. targetReflectivity is read on a 0–255
        /// scale as the fraction of the height to mirror. For a 200-pixel image with reflectivity
        /// 128, the canvas is 300 rows, and the bottom 100 rows are copied, flipped and drawn at y
        /// = 200.
        /// </summary>
        public Image GdiDrawReflection(Image targetImage, Color targetBackColor, int targetReflectivity, int targetAlpha)
        {
            try
            {
                if (targetImage == null)
                {
                    return null;
                }

                // This uses float division while the later heights use integer division; for 200
                // and 128 both give 100 extra rows (300.39 truncates to 300, and 25600 / 255 =
                // 100).
                int imgHeight = (int)(targetImage.Height + (targetImage.Height * (targetReflectivity / 255f)));

                // Format24bppRgb has no alpha channel, so the returned image carries no
                // transparency.
                Bitmap final = new Bitmap(targetImage.Width, imgHeight, PixelFormat.Format24bppRgb);
                // Copying the DPI makes DrawImage at a Point draw targetImage at its pixel size,
                // instead of rescaling it for a resolution difference.
                final.SetResolution(targetImage.HorizontalResolution, targetImage.VerticalResolution);

                using (Graphics gr = Graphics.FromImage(final))
                {
                    //draw the image onto the new canvas
                    gr.Clear(targetBackColor);
                    gr.DrawImage(targetImage, new Point(0, 0));
                    gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    // draw the reflection
                    Rectangle targetReflectionRect = new Rectangle(0, targetImage.Size.Height, targetImage.Size.Width, targetImage.Size.Height);

                    // A reflectivity of 0 yields a zero-height bitmap, which GDI+ rejects, so the
                    // call ends in the catch and returns null.
                    int reflectionHeight2 = ((targetImage.Height) * targetReflectivity) / 255;
                    using (Image reflectionImage2 = new Bitmap(targetImage.Width, reflectionHeight2))
                    {
                        using (Graphics imagePartFaded = Graphics.FromImage(reflectionImage2))
                        {
                            // The source rectangle starts at Height - reflectionHeight2, so only
                            // the bottom rows of targetImage are copied, at their original scale.
                            imagePartFaded.DrawImage(targetImage, new Rectangle(0, 0, reflectionImage2.Width, reflectionImage2.Height), 0, targetImage.Height - reflectionImage2.Height, reflectionImage2.Width, reflectionImage2.Height, GraphicsUnit.Pixel);
                        }
                        // Rotating 180 degrees and then flipping horizontally amounts to a
                        // vertical flip, which puts the image's bottom edge at the top of the
                        // strip, against the original.
                        reflectionImage2.RotateFlip(RotateFlipType.Rotate180FlipX);
                        // draw the reflectionImage2 onto the canvas scaled shrunk in the Y to represent the drapping nature of the reflection
                        Rectangle drapeRectangle = new Rectangle(targetReflectionRect.X, targetReflectionRect.Y, targetReflectionRect.Width, (targetReflectionRect.Height * targetReflectivity / 255));
                        gr.DrawImage(reflectionImage2, drapeRectangle);
                        //////Apply a transparent gradient fill over the reflection to make it look realistic
                        using (LinearGradientBrush brush = new LinearGradientBrush(drapeRectangle, Color.FromArgb(targetAlpha, targetBackColor), targetBackColor, 90, false))
                        {
                            // The 90-degree gradient runs from targetBackColor at opacity
                            // targetAlpha at the top to fully opaque targetBackColor at the
                            // bottom. The reflection therefore shows most where it meets the image
                            // and vanishes into the background at its lower edge.
                            gr.FillRectangle(brush, drapeRectangle);
                        }
                    }
                }
                return final;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDIDrawReflection " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
                return null;
            }
        }

        /// <summary>
        /// Performs exactly the same steps as GdiDrawReflection and, for the same arguments,
        /// produces the same mirrored, faded image.
        /// </summary>
        public Image GdiDrawArtworkBackground(Image targetImage, Color targetBackColor, int targetReflectivity, int targetAlpha)
        {
            try
            {
                if (targetImage == null)
                {
                    return null;
                }

                int imgHeight = (int)(targetImage.Height + (targetImage.Height * (targetReflectivity / 255f)));

                Bitmap final = new Bitmap(targetImage.Width, imgHeight, PixelFormat.Format24bppRgb);
                final.SetResolution(targetImage.HorizontalResolution, targetImage.VerticalResolution);

                using (Graphics gr = Graphics.FromImage(final))
                {
                    //draw the image onto the new canvas
                    gr.Clear(targetBackColor);
                    gr.DrawImage(targetImage, new Point(0, 0));
                    gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    // draw the reflection
                    Rectangle targetReflectionRect = new Rectangle(0, targetImage.Size.Height, targetImage.Size.Width, targetImage.Size.Height);

                    int reflectionHeight2 = ((targetImage.Height) * targetReflectivity) / 255;
                    using (Image reflectionImage2 = new Bitmap(targetImage.Width, reflectionHeight2))
                    {
                        using (Graphics imagePartFaded = Graphics.FromImage(reflectionImage2))
                        {
                            imagePartFaded.DrawImage(targetImage, new Rectangle(0, 0, reflectionImage2.Width, reflectionImage2.Height), 0, targetImage.Height - reflectionImage2.Height, reflectionImage2.Width, reflectionImage2.Height, GraphicsUnit.Pixel);
                        }
                        reflectionImage2.RotateFlip(RotateFlipType.Rotate180FlipX);
                        // draw the reflectionImage2 onto the canvas scaled shrunk in the Y to represent the drapping nature of the reflection
                        Rectangle drapeRectangle = new Rectangle(targetReflectionRect.X, targetReflectionRect.Y, targetReflectionRect.Width, (targetReflectionRect.Height * targetReflectivity / 255));
                        gr.DrawImage(reflectionImage2, drapeRectangle);
                        //////Apply a transparent gradient fill over the reflection to make it look realistic
                        using (LinearGradientBrush brush = new LinearGradientBrush(drapeRectangle, Color.FromArgb(targetAlpha, targetBackColor), targetBackColor, 90, false))
                        {
                            gr.FillRectangle(brush, drapeRectangle);
                        }
                    }
                }
                return final;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDIDrawReflection " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
                return null;
            }
        }
        /// <summary>
        /// Draws stringText at stringLocation in parentObject's current ForeColor, reusing the
        /// cached brush and format and changing them only when the colour or alignment differs. The
        /// anti-alias hints are set on e.Graphics before the empty-text check, so they stay on the
        /// paint surface even when nothing is drawn. With non-empty text, a null parentObject ends
        /// in the outer catch.
        /// </summary>
        public void GdiDrawTextString(VisualObject parentObject, string stringText, PaintEventArgs e, Point stringLocation, Font stringFont, StringAlignment textAlignment)
        {
            try
            {
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                if (string.IsNullOrEmpty(stringText)) return;
                if (_drawBrush == null) _drawBrush = new SolidBrush(parentObject.ForeColor);
                if (_drawBrush.Color != parentObject.ForeColor) _drawBrush.Color = parentObject.ForeColor;
                if (_drawFormat == null)
                {
                    _drawFormat = new StringFormat()
                    {
                        Alignment = textAlignment
                    };
                }
                if (_drawFormat.Alignment != textAlignment) _drawFormat.Alignment = textAlignment;

                // GDI+ reports several invalid drawing conditions as OutOfMemoryException. This
                // inner catch logs them with a fixed message and lets the method return normally.
                try
                {
                    e.Graphics.DrawString(stringText, stringFont, _drawBrush, stringLocation.X, stringLocation.Y, _drawFormat);
                }
                catch (OutOfMemoryException)
                {
                    LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDIDrawTextString OutOfMemoryException", LogMode.Error, SourceThread.DigitalSignage);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDIDrawTextString " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
            }
        }
        /// <summary>
        /// The quality settings are applied to the caller's Graphics and remain on it after return.
        /// On failure the result is an empty SizeF (0, 0).
        /// </summary>
        public SizeF GdiMeasureString(string stringText, Font f, Graphics g)
        {
            try
            {
                
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                return g.MeasureString(stringText, f);



            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDIMeasureString " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
                return new SizeF();
            }
        }
        /// <summary>
        /// Chooses Near when the measured text is wider than parentObject, so the start of the text
        /// stays visible; otherwise it chooses Center. For example, text 300 px wide in a 250 px
        /// parent gives Near, and any failure also gives Near.
        /// </summary>
        public StringAlignment GdiTextAlignment(VisualObject parentObject, string stringText, PaintEventArgs e, Font stringFont)
        {
            try
            {
                if (e.Graphics.MeasureString(stringText, stringFont).Width > parentObject.Width)
                {
                    return StringAlignment.Near;
                }

                else
                {
                    return StringAlignment.Center;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDITextAlignment " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
                return StringAlignment.Near;
            }
        }
        /// <summary>
        /// A transparent VisualObject sets the control's BackColor to Color.Transparent instead of
        /// copying vo.BackColor; ForeColor is copied either way.
        /// </summary>
        public void GdiSetColors(VisualObject vo)
        {
            try
            {
                this.ForeColor = vo.ForeColor;
                if (vo.Transparent)
                {
                    this.BackColor = Color.Transparent;
                }
                else
                {
                    this.BackColor = vo.BackColor;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDISetColors " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
            }
        }
        public void GdiSetBaseFont(VisualObject vo)
        {
            try
            {
                // The target is 80% of the control height. A 50-pixel control gives 40, and a
                // 63-pixel one gives 50.4, which Convert.ToInt32 rounds to 50 before it is passed
                // to FontSize.EstimateFontPoints.
                double fontMargin = this.Height / 100d * 80d;
                if (vo.AutoResizeFont)
                {
                    this.Font = new System.Drawing.Font(vo.VisualFont.Name, FontSize.EstimateFontPoints(Convert.ToInt32(fontMargin)));
                }
                else
                {
                    // Without auto-resize the font takes vo's family name and size in the regular
                    // style.
                    this.Font = new System.Drawing.Font(vo.VisualFont.Name, vo.VisualFont.Size);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDISetBaseFont " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
            }
        }
        /// <summary>
        /// Assigns Location and Size only when they differ, so unchanged values raise no move or
        /// resize events; with ResizeRedraw set, a size change also repaints the control.
        /// </summary>
        public void GdiSetSizeAndLocation(VisualObject vo)
        {
            try
            {
                if (this.Location != vo.Location)
                {
                    this.Location = vo.Location;
                }
                if (this.Size != vo.Size)
                {
                    this.Size = vo.Size;
                }
                
               
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDISetBaseFont " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
            }
        }
        /// <summary>
        /// Works like GdiSetBaseFont(vo), but the caller supplies the pixel height passed to
        /// FontSize.EstimateFontPoints instead of 80% of the control height.
        /// </summary>
        public void GdiSetBaseFont(VisualObject vo, int adjustedHeight)
        {
            try
            {
                if (vo.AutoResizeFont)
                {
                        this.Font = new System.Drawing.Font(vo.VisualFont.Name, FontSize.EstimateFontPoints(Convert.ToInt32(adjustedHeight)));
                }
                else
                {
                    this.Font = new System.Drawing.Font(vo.VisualFont.Name, vo.VisualFont.Size);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDISetBaseFont " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
            }
        }
        /// <summary>
        /// This auto-resize variant first sizes the font from adjustedHeight, then shrinks it until
        /// targetString measures no wider than targetWidth.
        /// </summary>
        public void GdiSetBaseFont(VisualObject vo, int adjustedHeight, int targetWidth, string targetString)
        {
            try
            {
                if (vo.AutoResizeFont)
                {
                    this.Font = new System.Drawing.Font(vo.VisualFont.Name, FontSize.EstimateFontPoints(Convert.ToInt32(adjustedHeight)));

                    // The loop is capped at 100 steps of 0.5 points, so the font shrinks by at
                    // most 50 points. For example, a 20-point start whose text fits at 18 points
                    // takes 4 steps.
                    int width = 100;
                    int x = 0;
                    float fontSize = this.Font.Size;
                    // Measurement uses a Graphics from the control itself, which is disposed after
                    // the loop.
                    using (Graphics gs = this.CreateGraphics())
                    {
                        while (targetWidth < gs.MeasureString(targetString, this.Font).Width)
                        {
                            fontSize = fontSize - 0.5F;
                            // When the size would drop to zero or below, the method returns and
                            // leaves the last font assigned in place.
                            if (fontSize <= 0)
                            {
                                return;
                            }
                            // Fonts built in this loop use vo's family name and style, whereas the
                            // starting font uses only its name.
                            this.Font = new Font(vo.VisualFont.FontFamily.Name, fontSize, vo.VisualFont.Style);
                            x++;
                            if (x >= width)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    this.Font = new System.Drawing.Font(vo.VisualFont.Name, vo.VisualFont.Size);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "GDIBaseObject :: GDISetBaseFont " + ex.Message, LogMode.Error, SourceThread.DigitalSignage);
            }
        }
    }
}
