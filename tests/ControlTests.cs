using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DravoTix.Component;
using Xunit;

namespace DravoTix.Tests
{
	public class ControlTests
	{
		private static Bitmap Face(ToolButton b, string name)
		{
			return (Bitmap)Helpers.Field(b, name);
		}

		#region ToolButton

		[Fact]
		public void ToolButton_SizesItsFacesByTheSizeType()
		{
			ToolButton b = new ToolButton();
			Assert.Equal(ToolButtonSize.E16, b.ButtonSizeType);
			Assert.Equal(new Size(21, 21), b.ButtonSize);
			Assert.Equal(16, b.ImageSize);
			b.ButtonSizeType = ToolButtonSize.E32;
			Assert.Equal(new Size(37, 37), b.ButtonSize);
			Assert.Equal(32, b.ImageSize);
			Assert.Equal(37, Face(b, "bmp_d").Width);
			// A picture set after the size change fills the whole 32-pixel face.
			Bitmap pic = new Bitmap(32, 32);
			using (Graphics g = Graphics.FromImage(pic))
			{
				g.Clear(Color.White);
				g.FillRectangle(Brushes.Red, 4, 4, 24, 24);
			}
			b.Image = pic;
			Assert.Equal(Color.Red.ToArgb(), Face(b, "bmp").GetPixel(28, 28).ToArgb());
		}

		[Fact]
		public void ToolButton_DrawsRaisedPressedAndDisabledFaces()
		{
			ToolButton b = new ToolButton();
			b.ColorBack = Color.FromArgb(200, 200, 200);
			Bitmap pic = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(pic))
			{
				g.Clear(Color.White);
				g.FillRectangle(Brushes.Red, 4, 4, 8, 8);
			}
			b.Image = pic;
			// The picture's corner colour is the background and takes the button colour.
			Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), Face(b, "bmp").GetPixel(2, 2).ToArgb());
			Assert.Equal(Color.Red.ToArgb(), Face(b, "bmp").GetPixel(10, 10).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), Face(b, "bmp").GetPixel(0, 0).ToArgb());
			// Pressed: moved one pixel right and down.
			Assert.Equal(Color.Red.ToArgb(), Face(b, "bmp_d").GetPixel(7, 7).ToArgb());
			Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), Face(b, "bmp_d").GetPixel(6, 6).ToArgb());
			// Disabled: grey from the average of red, green and blue.
			Assert.Equal(Color.FromArgb(85, 85, 85).ToArgb(), Face(b, "bmp_gr").GetPixel(10, 10).ToArgb());
		}

		[Fact]
		public void ToolButton_ShowsItsMenuOnClick()
		{
			ToolButton b = new ToolButton();
			ContextMenu menu = new ContextMenu();
			menu.MenuItems.Add("Item");
			bool shown = false;
			using (Form f = new Form())
			{
				// The menu runs its own message loop; a message posted from another thread closes it.
				MethodInvoker hide = delegate { ((Control)typeof(Menu).GetField("Wnd", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu)).Hide(); };
				menu.Popup += delegate
				{
					shown = true;
					new Thread(delegate() { Thread.Sleep(100); f.BeginInvoke(hide); }).Start();
				};
				b.ClickMenu = menu;
				f.Controls.Add(b);
				f.Show();
				Helpers.Click(b);
			}
			Assert.True(shown);
		}

		#endregion

		#region ToolPanel

		[Fact]
		public void ToolPanel_LaysButtonsOutInARowAndHandsThemPictures()
		{
			ToolPanel panel = new ToolPanel();
			ToolPanel.ToolButtonCollection items = new ToolPanel.ToolButtonCollection();
			for (int i = 0; i < 3; i++) ((IList)items).Add(new ToolButton());
			panel.Items = items;
			Assert.Equal(3, panel.Controls.Count);
			Assert.Equal(new Point(54, 4), items[2].Location);

			panel.ButtonSizeType = ToolButtonSize.E32;
			Assert.Equal(45, panel.ClientSize.Height);
			Assert.Equal(new Point(86, 4), items[2].Location);
			Assert.Equal(32, items[2].ImageSize);
			Assert.Equal(32, items[2].Image.Width);

			ImageList il = new ImageList();
			Bitmap red = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
			il.Images.Add(red);
			Image blank = items[1].Image;
			panel.ImageList = il;
			Assert.NotSame(blank, items[0].Image);
			Assert.Same(blank, items[1].Image);

			// A wider panel gets a background of its new width, with the border at its right edge.
			panel.Width = 300;
			Bitmap bmp = (Bitmap)Helpers.Field(panel, "bmp");
			Assert.Equal(panel.ClientSize.Width, bmp.Width);
			Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(bmp.Width - 1, 10).ToArgb());
		}

		#endregion

		#region Bevel

		[Fact]
		public void Bevel_DrawsItsCaptionOnTheTopEdge()
		{
			Bevel bevel = new Bevel();
			bevel.Transparent = false;
			bevel.BackColor = Color.White;
			bevel.Text = "a";
			Bitmap bmp = (Bitmap)Helpers.Field(bevel, "bmp");
			Assert.Equal(new Size(50, 50), bmp.Size);
			Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(0, 5).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(40, 5).ToArgb());
			// The caption's background covers the frame's top line where the caption is.
			Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(6, 5).ToArgb());
			Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
			// A resize draws on a new bitmap and releases the old one.
			bevel.Size = new Size(60, 60);
			Assert.Equal(new Size(60, 60), ((Bitmap)Helpers.Field(bevel, "bmp")).Size);
			Assert.Throws<ArgumentException>(delegate { int w = bmp.Width; });
		}

		#endregion
	}
}
