/*
 * Draws a captioned frame: a one-pixel rectangle whose top edge sits five pixels down, with the
 * text written over a background-coloured patch at its top left. All drawing goes to an offscreen
 * bitmap that OnPaintBackground copies to the screen, so each property change calls Draw and then
 * Invalidate. Draw needs the bitmap and Graphics that OnResize creates, which the constructor's
 * Size assignment first triggers. While Transparent is true the background follows the parent's
 * colour; otherwise it uses the colour last given to BackColor, and both colours are kept for
 * switching back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DravoTix.Component
{
	public sealed class Bevel : Control
	{
		private Bitmap bmp;
		private Graphics gr;
		private SizeF sz;
		private Color lastset=SystemColors.Control, lasttrans=SystemColors.Control;
		private SolidBrush backcol=new SolidBrush(SystemColors.Control), forecol=new SolidBrush(Color.Black);
		private Pen border_pen=new Pen(Color.Black);
		private EventArgs e=new EventArgs();
		private bool transparent=true;
		private string text="";
		private string name="";
		private int tabindex=0;

		public Bevel()=>Size=new Size(50, 50);

		private void Draw()
		{
			gr.FillRectangle(backcol, ClientRectangle);
			// The top edge at y=5 lets the caption straddle it; Height-6 puts the bottom edge on
			// the last row, so for a height of 50 the frame runs from y=5 to y=49.
			gr.DrawRectangle(border_pen, 0, 5, Size.Width-1, Size.Height-6);

			if(text!="")
			{
				// Spaces become underscores so that they still count toward the measured width of
				// the patch.
				sz=gr.MeasureString(text.Replace(' ', '_'), Font);
				// The patch hides the border under the caption; for a 40-pixel-wide caption it
				// starts at x=5, two pixels left of the text at x=7, and is 42 wide.
				gr.FillRectangle(backcol, 5, 0, (int)sz.Width+2, (int)sz.Height);
				gr.DrawString(text, Font, forecol, 7, 0);
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)=>e.Graphics.DrawImage(bmp, 0, 0);

		protected override void OnParentChanged(EventArgs e)
		{
			// The parent's colour is kept even while not transparent, for a later switch.
			if(Parent!=null) lasttrans=Parent.BackColor;
			if(Parent!=null && transparent && Parent.BackColor!=backcol.Color)
			{
				backcol.Dispose();
				backcol=new SolidBrush(Parent.BackColor);
				Draw();
				Invalidate();
			}

			base.OnParentChanged(e);
		}

		public bool Transparent
		{
			get=>transparent;

			set
			{
				transparent=value;

				if(!transparent)
				{
					// Goes through the BackColor setter, which redraws only when transparent is
					// false, as it now is.
					if(lastset!=backcol.Color)
						BackColor=lastset;
				}
				else if(lasttrans!=backcol.Color)
				{
					backcol.Dispose();
					backcol=new SolidBrush(lasttrans);
					Draw();
					Invalidate();
				}
			}
		}

		public new Color BackColor
		{
			// Returns the last colour set, even while the parent's colour is the one shown.
			get=>lastset;

			set
			{
				if(!transparent && value!=backcol.Color)
				{
					backcol.Dispose();
					backcol=new SolidBrush(value);
					Draw();
					Invalidate();
				}

				lastset=value;
			}
		}

		public new Color ForeColor
		{
			get=>forecol.Color;

			set
			{
				if(value!=forecol.Color)
				{
					forecol.Dispose();
					// The border pen always shares the fore colour, so both are replaced together.
					border_pen.Dispose();
					forecol=new SolidBrush(value);
					border_pen=new Pen(value);
					Draw();
					Invalidate();
				}
			}
		}

		protected override void OnResize(EventArgs e)
		{
			// The old canvas is released before a new one of the new size is made.
			gr?.Dispose();
			bmp?.Dispose();
			bmp=new Bitmap(Size.Width, Size.Height);
			gr=Graphics.FromImage(bmp);
			Draw();
			Invalidate();
			base.OnResize(e);
		}

		public override Font Font
		{
			get=>base.Font;

			set
			{
				base.Font=value;
				Draw();
				Invalidate();
			}
		}

		public override string Text
		{
			get=>text;

			set
			{
				text=value;
				Draw();
				Invalidate();
				OnTextChanged(e);
			}
		}

		public new string Name
		{
			get=>name;
			set=>name=value;
		}

		public int TabIndex
		{
			get=>tabindex;
			set=>tabindex=value;
		}

		protected override void Dispose(bool disposing)
		{
			// Managed objects are released only on an explicit Dispose, not from the finalizer.
			if(disposing) lock(this)
			{
				bmp.Dispose();
				backcol.Dispose();
				forecol.Dispose();
				border_pen.Dispose();
				gr.Dispose();
			}

			base.Dispose(disposing);
		}

		~Bevel()
		{
			Dispose(false);
			GC.SuppressFinalize(this);
		}
	}
}
