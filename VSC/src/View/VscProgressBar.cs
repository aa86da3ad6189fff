using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing;

namespace VSC.View
{
    /// <summary>
    /// Draws the whole bar itself. Background painting is suppressed, and the track and fill are
    /// rendered into an off-screen bitmap before the text is drawn on top.
    /// </summary>
    internal class VscProgressBar : ProgressBar
    {
        public enum ProgressBarDisplayText
        {
            Percentage,
            CustomText
        }

        //Property to set to decide whether to print a % or Text
        public ProgressBarDisplayText DisplayStyle { get; set; }

        //rProperty to hold the custom text
        public String CustomText { get; set; }

        public VscProgressBar()
        {
            //Modify the ControlStyles flag for double buffering
            this.SetStyle(ControlStyles.UserPaint, true);
            // With UserPaint and AllPaintingInWmPaint set, all drawing goes through OnPaint, so
            // the empty OnPaintBackground leaves no separate erase step.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }

        //The Windows Api has a bug when it comes to drawing the progress bar when 
        //Windows XP themes are enabled.  It is always Green.
        // We need to inherit from this class to fill it with our own colors.
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        /// <summary>
        /// In Percentage style the text is the raw Value followed by '%'. It reads as a percentage
        /// only when Maximum is 100.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            //Create a Buffer to draw the display text and percentage
            using (Image ControlImage = new Bitmap(this.Width, this.Height))
            {
                using (Graphics g = Graphics.FromImage(ControlImage))
                {
                    // Create a rectangle for the whole background of the progress bar
                    Rectangle TotalArea = new Rectangle(0, 0, this.Width, this.Height);

                    // Create the graphics object which allows us to draw on the control
                    Graphics CopyGraphics = e.Graphics;

                    // Draw the main control
                    if (ProgressBarRenderer.IsSupported) // We're on WindowsXP, 
                    {
                        // The themed track is drawn only when visual styles are available.
                        // Otherwise the bitmap holds nothing but the fill.
                        ProgressBarRenderer.DrawHorizontalBar(g, TotalArea);
                    }

                    // Create a rectange for the bar portion.
                    TotalArea.Inflate(new Size(-2, -2));  // Deflated by 2 pixels all around.

                    // Set the Width of the Progress Meter based on the percentage
                    // of completion.
                    TotalArea.Width = (int)(TotalArea.Width * ((double)Value / Maximum));
                    // Example: Width 204 leaves 200 after the 2-pixel inset, and Value 30 of
                    // Maximum 100 gives a 60-pixel fill. A zero width is raised to 1 because
                    // LinearGradientBrush rejects an empty rectangle.
                    if (TotalArea.Width == 0)
                        TotalArea.Width = 1;

                    // Create a gradient brush to draw the progressbar
                    LinearGradientBrush GradientBrush = new LinearGradientBrush
                        (TotalArea, BackColor, ForeColor, LinearGradientMode.Vertical);

                    // Draw the Colored portion of the progress meter, offset by 2 
                    // to prevent over-drawing the border.
                    g.FillRectangle(GradientBrush, 2, 2, TotalArea.Width, TotalArea.Height);

                    // Draw the control image on the control before adding the text
                    e.Graphics.DrawImage(ControlImage, 0, 0);

                    // Create the display style to decide whether to print Text or Percentage
                    string DisplayText = (DisplayStyle
                        == ProgressBarDisplayText.Percentage)
                        ? Value.ToString() + '%'
                        : CustomText;

                    // Set the font
                    String FontTypeface = "Trebuchet MS";
                    float FontSize = (float)8.5;
                    using (Font f = new Font(FontTypeface, FontSize))
                    {
                        // Create a Point which will decided the co-ordinates of the display text
                        // relative to the control.
                        SizeF MeasureSize = CopyGraphics.MeasureString(DisplayText, f);
                        // The text is centred on the whole control, not on the fill. It is drawn
                        // on e.Graphics after the bitmap, so it stays above the bar.
                        Point DisplayPoint = new Point(Convert.ToInt32((Width / 2) - MeasureSize.Width / 2),
                            Convert.ToInt32(Height / 2 - MeasureSize.Height / 2));

                        // Draw the resulting display text and display percentage on the control
                        CopyGraphics.DrawString(DisplayText, f, Brushes.Black, DisplayPoint);
                    }

                    // Free up all resources currently being used by ControlImage
                    ControlImage.Dispose();
                }
            }
        }
    }
}
