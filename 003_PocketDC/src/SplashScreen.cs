/*
 * Shows a borderless, maximized splash form that draws a JPEG from the assembly's embedded
 * resources, on a thread with its own message loop. Start launches that thread and blocks for up
 * to five seconds, until the form's Load handler has drawn the picture and signalled the loaded
 * event. CloseSplash sends the close onto the splash thread. The static splash and splashThread
 * fields are shared by both threads and are cleared after Application.Run returns. All drawing
 * goes through one Graphics made in Load and clipped to the computed picture rectangle.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Threading;

namespace PocketDC
{
	internal class SplashScreen : Form
	{
		/// <summary>
		/// Read by StartSplash when it builds the form, so it must be set before Start.
		/// </summary>
		public static ShowStyle Style = ShowStyle.HalfScreen;
		public enum ShowStyle
		{
			FullScreen	= 0,
			HalfScreen	= 1,
			PictureSize	= 2
		}
		
		private static Thread splashThread = null;

		public SplashScreen(ShowStyle Style)
		{
			v_Style = Style;
			Assembly thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			// The resource name is the assembly name followed by ".splash.jpg"; if no such
			// resource exists the stream is null and the Bitmap constructor throws.
			bmpSplash = new System.Drawing.Bitmap(thisAssembly.GetManifestResourceStream(thisAssembly.GetName().Name + ".splash.jpg"));
			
			this.Text="";
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Menu = null;

			this.Load += new EventHandler(SplashScreen_Load);
		}

		public static void Start()
		{
			
			// While a splash thread exists, a second Start does nothing.
			if (splashThread == null)
			{
				splashThread = new Thread(new ThreadStart(StartSplash));
				splashThread.Start();
				// The main form is built only once the splash has loaded, so the two threads do
				// not draw text at once.
				loaded.WaitOne(5000, false);
			}
		}

		private static void StartSplash()
		{
			// creating a splash class and showing it
			splash = new SplashScreen(Style);
			// Run blocks until the form closes; clearing both fields afterwards lets Start run
			// again.
			Application.Run(splash);
			splash = null;
			splashThread = null;
		}
		
		public static void CloseSplash()
		{
			// Returns quietly if the splash was never started or has already closed.
			if ( null == splash )
			{
				return;
			}
			try
			{
				
			// Close has to run on the splash's own thread, so it is invoked there, and the form is
			// disposed there as it closes. Errors while closing are swallowed.
			splash.Invoke(new EventHandler(splash.KillMe));
			splash=null;
			}
			catch{}
		}

		protected override void Dispose(bool disposing)
		{
			// The picture and the Graphics from Load are released with the form.
			if (disposing)
			{
				if (g != null) g.Dispose();
				bmpSplash.Dispose();
			}
			base.Dispose(disposing);
		}

		Rectangle splashRegion = new Rectangle(0, 0, 0, 0);
		Rectangle splashSrc = new Rectangle(0, 0, 0, 0);
		private void SplashScreen_Load(object sender, System.EventArgs e)
		{
			switch (v_Style) 
			{
				case ShowStyle.FullScreen:
					splashRegion.X = 0;
					splashRegion.Y = 0;
					splashRegion.Width = Screen.PrimaryScreen.Bounds.Width;
					splashRegion.Height = Screen.PrimaryScreen.Bounds.Height;
					break;
				case ShowStyle.HalfScreen:
					// Example: a 240-pixel-wide working area gives a width of 168 and X of 36; a
					// 320x240 picture then gives a height of 126. The caps are 480 wide and 360
					// high, and capping the height does not shrink the width.
					splashRegion.Width = (int)(Screen.PrimaryScreen.WorkingArea.Width * 0.7);
					if(splashRegion.Width>480) splashRegion.Width=480;
					splashRegion.X = (Screen.PrimaryScreen.WorkingArea.Width - splashRegion.Width) / 2;
					splashRegion.Height = (int)(splashRegion.Width/(double)bmpSplash.Width*bmpSplash.Height);
					if(splashRegion.Height>360) splashRegion.Height=360;
					splashRegion.Y = (Screen.PrimaryScreen.WorkingArea.Height - splashRegion.Height) / 2;
					break;
				case ShowStyle.PictureSize:
					// Centres the picture at its own size on the full screen bounds; X or Y turn
					// negative if the picture is larger than the screen.
					splashRegion.X = (Screen.PrimaryScreen.Bounds.Width - bmpSplash.Width) / 2;
					splashRegion.Y = (Screen.PrimaryScreen.Bounds.Height - bmpSplash.Height) / 2;
					splashRegion.Width = bmpSplash.Width;
					splashRegion.Height = bmpSplash.Height;
					break;
			}

			splashSrc.X = 0;
			splashSrc.Y = 0;
			splashSrc.Width = bmpSplash.Width;
			splashSrc.Height = bmpSplash.Height;

			// This Graphics is reused by every Draw call, and the clip keeps drawing inside
			// splashRegion.
			g = CreateGraphics();
			g.Clip = new Region (splashRegion);

			Draw();
			// Set only after the first draw, which is what releases the wait in Start.
			loaded.Set();
		}

		private static ManualResetEvent loaded = new ManualResetEvent(false);
		private System.Drawing.Bitmap bmpSplash;
		private System.Drawing.Graphics g;
		
		private ShowStyle v_Style;

		protected override void OnPaint(PaintEventArgs e)
		{
			Draw();
		}

		/// <summary>
		/// Left empty so that the background is never painted over the form.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		
		public void KillMe(object o, EventArgs e)
		{
			this.Close();
		}
		protected void Draw()
		{
			if (null == g)
			{
				return;
			}

			// Serializes DrawImage calls that share the single Graphics object.
			lock(this)
			{
				g.DrawImage (bmpSplash, splashRegion, splashSrc, GraphicsUnit.Pixel);
			}
		}
		private static SplashScreen splash;
	}
}
