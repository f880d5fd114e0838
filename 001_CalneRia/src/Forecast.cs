/*
 * Draws a borderless, topmost, rounded pop-up with a title line and seven day columns of forecast
 * data. It is placed at the bottom-right of the primary screen's working area. Layout and drawing
 * share DoPaint: on load it runs in measure-only mode, and the lowest column bottom becomes the
 * form height; each Paint event runs it again to draw. From the cutoff hour on, the first column
 * shows current conditions instead of the day's forecast. Clicking anywhere closes the form.
 */
namespace CalneRia
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
    using System.IO;
    using System.IO.IsolatedStorage;
	using System.Windows.Forms;
	
	/// <summary>
	/// Visual Piece For Holding Forecast Data
	/// </summary>
	public class Forecast : System.Windows.Forms.Form
	{
    /// <summary>
    /// Icon box size; with 75-pixel columns the 55-pixel icon is inset by (75 - 55) / 2 = 10 pixels
    /// on each side.
    /// </summary>
    private const int WeatherPicWidth = 55;
    private const int WeatherPicHeight = 58;
    private const int WeatherColumnWidth = 75;
    private const int WeatherPageBorder = 15;
    private const int WeatherPageSpacing = 7;
    private const int WeatherScreenOffset = 15;
    /// <summary>
    /// Width and height of each corner arc in the rounded outline.
    /// </summary>
    private const int WeatherBorderCurve = 15;
    /// <summary>
    /// Subtracted from each channel of the info background colour to shade Saturday and Sunday
    /// columns.
    /// </summary>
    private const int WeatherWeekendColorAdj = 15;
    private const int WeatherNow = 18; //6pm, change to "Now" instead of "Today"

    /// <summary>
    /// DoPaint reads indexes 0 to 6; an entry that is missing or throws is caught per day, and that
    /// column is left out of both drawing and height.
    /// </summary>
    ForecastDay[] forecastDays;
    CurrentWeather currentWeather;
    string forecastLocation;
    /// <summary>
    /// Set once in Forecast_Load from the measuring pass and used as the form height.
    /// </summary>
    int maxHeight;
		private System.ComponentModel.Container components = null;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="forecastDays"></param>
    /// <param name="forecastLocation"></param>
		public Forecast(ref ForecastDay[] forecastDays, ref CurrentWeather currentWeather, 
      string forecastLocation)
		{
			InitializeComponent();
      
      // DoPaint fills and redraws the whole client area on every paint, so double buffering with
      // all painting in WM_PAINT keeps the redraw off screen until it is complete.
      this.SetStyle(ControlStyles.DoubleBuffer, true);
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      this.SetStyle(ControlStyles.UserPaint, true);
      this.UpdateStyles();

      this.forecastDays = forecastDays;
      this.currentWeather = currentWeather;
      this.forecastLocation = forecastLocation;
		}

    /// <summary>
    /// Dispose of Unused Resources
    /// </summary>
		protected override void Dispose( bool disposing )
		{
      if( disposing )
      {
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

    /// <summary>
    /// Init or Create Visual Controls
    /// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Forecast";
			this.ShowInTaskbar = false;
			this.Text = "Forecast";
			this.TopMost = true;
			this.Click += new System.EventHandler(this.Forecast_Click);
			this.Load += new System.EventHandler(this.Forecast_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Forecast_Paint);

		}
    #region EventHandlers
    private void Forecast_Click(object sender, System.EventArgs e)
    {
      Close();
    }

    private void Forecast_Load(object sender, System.EventArgs e)
    {
      // Fits seven 75-pixel columns between two 15-pixel borders: 2 * 15 + 7 * 75 = 555.
      Width = 555;
      // The measuring pass draws no text or fills but performs every measurement, so the height
      // matches what the paint pass lays out.
      using (Graphics measure = CreateGraphics())
        maxHeight = DoPaint(measure, true);
      Height = maxHeight;
      // Offsets the form 15 pixels from the right and bottom of the working area.
      Rectangle sr = Screen.PrimaryScreen.WorkingArea;
      DesktopLocation = new Point(sr.Right - Width - WeatherScreenOffset,
        sr.Bottom - Height - WeatherScreenOffset);
    }

    private void Forecast_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
    {
      DoPaint(e.Graphics, false);
    }

    #endregion
    /// <summary>
    /// Stacks items down each column, advancing curTop by measured height plus spacing, and returns
    /// the largest curTop reached. justHeight only suppresses fills, strings and icons.
    /// </summary>
    private int DoPaint(Graphics g, bool justHeight)
    {
      int maxYPosition = 0;
      int i, y, red, green, blue;
      string s;
      System.Drawing.SolidBrush b;
      if ( !justHeight ) g.FillRectangle(SystemBrushes.Info, ClientRectangle);

      Font titleFont = new Font("Verdana", 10, FontStyle.Bold);
      Font font = new Font("Verdana", 8);
      StringFormat format = new StringFormat();

      SizeF size = g.MeasureString(this.forecastLocation, titleFont);
      y = WeatherPageBorder;
      if ( !justHeight) g.DrawString(this.forecastLocation, titleFont, 
        SystemBrushes.WindowText, WeatherPageBorder, y, format);
      // Columns start below the title; for a 16-pixel title, y = 15 + 16 + 7 = 38.
      y += (int)size.Height + WeatherPageSpacing;
      format.Alignment = StringAlignment.Center;

      for (i = 0; i < 7; i++)
      {
        // An exception anywhere in one day, such as a null summary, abandons only that column, and
        // its height is not counted.
        try
        {
          int curTop = y;
          if (!justHeight)
          {
            if (forecastDays[i].Day.DayOfWeek == DayOfWeek.Saturday ||
              forecastDays[i].Day.DayOfWeek == DayOfWeek.Sunday)
            {
                // Shading runs from the column top to 7 pixels above the form's bottom, whatever
                // this column's content height.
                Rectangle cR = new Rectangle(WeatherPageBorder + (WeatherColumnWidth * i),
                  y, WeatherColumnWidth, ClientRectangle.Height - y - WeatherPageSpacing);
                // Each channel is darkened by 15 and clamped at 0, so an info colour with R = 255
                // gives 240, and R = 10 gives 0 instead of a negative value.
                red = SystemColors.Info.R - WeatherWeekendColorAdj; green = SystemColors.Info.G - WeatherWeekendColorAdj; 
                blue = SystemColors.Info.B - WeatherWeekendColorAdj;
                if ( red < 0 ) red = 0;
                if ( green < 0 ) green = 0;
                if ( blue < 0 ) blue = 0;
                b = new SolidBrush(System.Drawing.Color.FromArgb(red, green, blue));
                g.FillRectangle(b, cR);
                b.Dispose();
            }
          }
              
          // Only a column dated today by the local clock is labelled Today, and only column 0 from
          // 18:00 on is labelled Now.
          if (forecastDays[i].Day.Year == DateTime.Now.Year &&
            forecastDays[i].Day.Month == DateTime.Now.Month &&
            forecastDays[i].Day.Day == DateTime.Now.Day ) 
          {
            if ( i == 0 && DateTime.Now.Hour >= WeatherNow ) 
            {
              s = "Now";
            } else {
              s = "Today";
            }
          } else {
            s = forecastDays[i].Day.DayOfWeek.ToString();
          }
          s += "\r\n";
          s += forecastDays[i].Day.ToString("MMM d");
          size = g.MeasureString(s, font);
        
          RectangleF r = new RectangleF(
            WeatherPageBorder + WeatherColumnWidth * i, curTop,
            WeatherColumnWidth, size.Height);
          if (!justHeight) g.DrawString(s, font, SystemBrushes.WindowText, r, format);
          curTop += (int)size.Height + WeatherPageSpacing;
          if (!justHeight)
          {
            try
            {
              string path;
              // The same cutoff test picks the current-conditions icon, temperature, precipitation
              // and summary for column 0.
              if ( i == 0 && DateTime.Now.Hour >= WeatherNow ) 
              {
                path = currentWeather.IconPath;
              } else {
                path = forecastDays[i].IconPath;
              }
                // If the file cannot be opened or decoded, the inner catch skips only the picture.
                IsolatedStorageFileStream stream = 
                  new IsolatedStorageFileStream(path,FileMode.Open);
                Image image = Image.FromStream(stream);
                // x = 15 + 75 * i + 10, so column 0's icon starts at 25 and column 1's at 100.
                Rectangle imageRectangle = new Rectangle(WeatherPageBorder
                  + (WeatherColumnWidth * i + (WeatherColumnWidth - WeatherPicWidth) / 2),
                  curTop, WeatherPicWidth, WeatherPicHeight);
                g.DrawImage(image, imageRectangle);
                image.Dispose();
                stream.Close();
            } catch {}
          }
          // Icon space is reserved even when measuring or when loading fails, so every column
          // keeps the same vertical layout.
          curTop += WeatherPicHeight + WeatherPageSpacing;

          if ( i == 0 && DateTime.Now.Hour >= WeatherNow ) 
          {
            // Current conditions show one temperature; forecast days show max and min, such as
            // 72°/55°.
            s = currentWeather.Temp.ToString() + "°";
          } else {
            s = forecastDays[i].MaxTemp.ToString() + "°/" + forecastDays[i].MinTemp.ToString() + "°";
          }
          size = g.MeasureString(s, font);
          r = new RectangleF(
            WeatherPageBorder + WeatherColumnWidth * i, curTop,
            WeatherColumnWidth, size.Height);
          if (!justHeight) g.DrawString(s, font, SystemBrushes.WindowText, r, format);
          curTop += (int)size.Height + WeatherPageSpacing;

          if ( i == 0 && DateTime.Now.Hour >= WeatherNow ) 
          {
            s = currentWeather.PrecipitationChance.ToString() + "%";
          } else {
            s = forecastDays[i].PrecipitationChance.ToString() + "%";
          }
          size = g.MeasureString(s, font);
          r = new RectangleF(
            WeatherPageBorder + WeatherColumnWidth * i, curTop,
            WeatherColumnWidth, size.Height);
          if (!justHeight) g.DrawString(s, font, SystemBrushes.WindowText, r, format);
          curTop += (int)size.Height + WeatherPageSpacing;

          if ( i == 0 && DateTime.Now.Hour >= WeatherNow ) 
          {
            s = currentWeather.Summary;
          } else {
            s = forecastDays[i].Summary;
          }
          // Each word goes on its own line to fit the narrow column, so a two-word summary takes
          // two lines of height.
          s = s.Replace(" ", "\r\n");
          size = g.MeasureString(s, font);
          r = new RectangleF(
            WeatherPageBorder + WeatherColumnWidth * i, curTop,
            WeatherColumnWidth, size.Height);
          if (!justHeight) g.DrawString(s, font, SystemBrushes.WindowText, r, format);
          curTop += (int)size.Height + WeatherPageSpacing;

          if (curTop > maxYPosition) maxYPosition = curTop;
        } catch {}
      }

      // Clips the window to the rounded path and strokes it with a 2-pixel pen. In the measuring
      // pass the region uses the size before Height is set; the next paint rebuilds it.
      try
      {
        System.Drawing.Drawing2D.GraphicsPath myPath = 
          CWShapeFromRect(this.ClientRectangle);
        this.Region = new Region (myPath);
        using (System.Drawing.Pen pen = new System.Drawing.Pen(SystemBrushes.WindowText, 2))
          g.DrawPath(pen, myPath);
        myPath.Dispose();
      } catch {}
      
      titleFont.Dispose();
      font.Dispose();
      format.Dispose();
      return maxYPosition;
    }

    /// <summary>
    /// Uses only rect's width and height, not its position, building the outline in client
    /// coordinates. The right and bottom edges lie at Width - 1 and Height - 1, on the last pixel
    /// column and row.
    /// </summary>
    private GraphicsPath CWShapeFromRect(Rectangle rect)
    {
      GraphicsPath path = new GraphicsPath();

      //LeftTop
      path.AddArc(0,0,WeatherBorderCurve,WeatherBorderCurve,180, 90);
      path.AddLine(WeatherBorderCurve, 0, rect.Width - WeatherBorderCurve, 0);

      //RightTop
      path.AddArc(rect.Width - 1 - WeatherBorderCurve, 0, WeatherBorderCurve, WeatherBorderCurve, 270, 90);

      path.AddLine(rect.Width - 1, WeatherBorderCurve, rect.Width - 1, rect.Height - 1 - WeatherBorderCurve);

     //RightBottom
      path.AddArc(rect.Width - 1 - WeatherBorderCurve, rect.Height - 1 - WeatherBorderCurve, WeatherBorderCurve, WeatherBorderCurve, 0, 90);

      path.AddLine(WeatherBorderCurve, rect.Height - 1, rect.Width - 1 - WeatherBorderCurve, rect.Height - 1);

      //LeftBottom
      path.AddArc(0, rect.Height - 1 - WeatherBorderCurve, WeatherBorderCurve, WeatherBorderCurve, 90, 90);

      path.AddLine(0, WeatherBorderCurve, 0, rect.Height - 1 - WeatherBorderCurve);
      path.CloseAllFigures();
      return path;
    }
	}
}
