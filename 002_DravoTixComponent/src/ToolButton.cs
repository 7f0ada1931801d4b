using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using DravoTix.Drawing;

namespace DravoTix.Component
{
	/// <summary>
	/// New type of classic Button.
	/// </summary>
	public sealed class ToolButton : Control
	{
		#region Base variable
		/// <summary>
		/// bmp is the raised face, bmp_d the pressed face and bmp_gr the disabled face; all three
		/// are square and as wide as (int)size.
		/// </summary>
		private Bitmap bmp,bmp_d,bmp_gr;
		private ToolButtonSize size;

		private Image pic;
		private Bitmap pic_gr;
		private int pic_size;
		private bool isNullPic;
		private Rectangle image_rect;

		private SolidBrush backcol;
		private Pen border_pen,border_pen2,back_pen;

		private bool isDown;
		private ContextMenu menu;

		private Graphics gr;
		private EventArgs e;
		#endregion

		/// <summary>
		/// Makes the brushes and pens, then an E16 button around a blank picture.
		/// </summary>
		public ToolButton()
		{
			e=new EventArgs();
			backcol=new SolidBrush(SystemColors.Control);
			border_pen=new Pen(Color.Black);
			border_pen2=new Pen(SystemColors.ControlDark);
			back_pen=new Pen(SystemColors.Control);
			size=ToolButtonSize.E16;
			ButtonResize(true);
		}
		#region Special function

		private void ButtonResize()
		{ ButtonResize(false); }
		/// <summary>
		/// With clear set, the icon and its grey copy are replaced by blank squares filled with the
		/// button colour. Without it, the old icon is kept at its old size while the faces are
		/// rebuilt.
		/// </summary>
		private void ButtonResize(bool clear)
		{
			lock(this)
			{
				// The old faces are released before new ones of the new size are made.
				if(bmp!=null){ gr.Dispose(); bmp.Dispose(); bmp_d.Dispose(); bmp_gr.Dispose(); }
				bmp_d=new Bitmap((int)size,(int)size);
				bmp=new Bitmap((int)size,(int)size);
				bmp_gr=new Bitmap((int)size,(int)size);

				// The icon is 5 pixels smaller than the button, which leaves room for the border
				// and the one-pixel shift when pressed; for E16 (21) that is 16.
				pic_size=(int)size-5;
				image_rect=new Rectangle(0,0,pic_size,pic_size);

				if(clear)
				{
					if(pic!=null){ pic.Dispose(); pic_gr.Dispose(); }
					pic=new Bitmap(pic_size,pic_size);
					pic_gr=new Bitmap(pic_size,pic_size);
					gr=Graphics.FromImage(pic);
					gr.FillRectangle(backcol,0,0,pic.Width,pic.Height);
					gr.Dispose();
					gr=Graphics.FromImage(pic_gr);
					gr.FillRectangle(backcol,0,0,pic.Width,pic.Height);
					isNullPic=true;
				}

				// ClientSize is set before GenBitmaps, so the faces always match the control's
				// square size.
				ClientSize=new Size((int)size,(int)size);

				GenBitmaps();
			}
		}
		/// <summary>
		/// The pressed face moves the border and icon one pixel right and down and draws the
		/// top-left edge in the parent's colour, so the button looks sunk in.
		/// </summary>
		private void GenBitmaps()
		{
			// Each face gets its own Graphics, and the one before it is released.
			gr.Dispose();
			gr=Graphics.FromImage(bmp);
			gr.DrawRectangle(border_pen,0,0,(int)size-2,(int)size-2);
			gr.FillRectangle(backcol,1,1,(int)size-3,(int)size-3);
			// The right and bottom edges in border_pen2 draw a shadow on the raised face only.
			gr.DrawLine(border_pen2,(int)size-1,0,(int)size-1,(int)size-1);
			gr.DrawLine(border_pen2,0,(int)size-1,(int)size-1,(int)size-1);
			gr.DrawImage(pic,2,2,new Rectangle(0,0,pic_size,pic_size),GraphicsUnit.Pixel);

			gr.Dispose();
			gr=Graphics.FromImage(bmp_d);
			gr.DrawLine(back_pen,0,0,0,(int)size-1);
			gr.DrawLine(back_pen,0,0,(int)size-1,0);
			gr.DrawRectangle(border_pen,1,1,(int)size-2,(int)size-2);
			gr.FillRectangle(backcol,2,2,(int)size-3,(int)size-3);
			gr.DrawImage(pic,3,3,new Rectangle(0,0,pic_size,pic_size),GraphicsUnit.Pixel);

			gr.Dispose();
			gr=Graphics.FromImage(bmp_gr);
			gr.DrawRectangle(border_pen,0,0,(int)size-2,(int)size-2);
			gr.FillRectangle(backcol,1,1,(int)size-3,(int)size-3);
			gr.DrawLine(border_pen2,(int)size-1,0,(int)size-1,(int)size-1);
			gr.DrawLine(border_pen2,0,(int)size-1,(int)size-1,(int)size-1);
			gr.DrawImage(pic_gr,2,2,new Rectangle(0,0,pic_size,pic_size),GraphicsUnit.Pixel);
		}
		#endregion
		#region Form-Events

		/// <summary>
		/// Backgroundpaint-Event.
		/// </summary>
		/// <param name="e">Information in Paint-Event.</param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// While pressed and disabled nothing is drawn, so the old content stays on screen.
			if(!isDown)
				if(Enabled) 
					e.Graphics.DrawImage(bmp,0,0);
				else
					e.Graphics.DrawImage(bmp_gr,0,0);
			else
				if(Enabled) 
					e.Graphics.DrawImage(bmp_d,0,0);
		}
		/// <summary>
		/// ParentChanged-Event.
		/// </summary>
		/// <param name="e">Information in Event.</param>
		protected override void OnParentChanged(EventArgs e)
		{
			// back_pen is rebuilt only when the parent's colour differs, so the pressed face's
			// top-left edge blends into the new parent.
			if(Parent!=null&&back_pen!=null&&Parent.BackColor!=back_pen.Color)
			{
				back_pen.Dispose();
				back_pen=new Pen(Parent.BackColor);
				GenBitmaps();
				Invalidate();
			}
			base.OnParentChanged (e);
		}
		/// <summary>
		/// EnabledChanged-Event.
		/// </summary>
		/// <param name="e">Information in Event.</param>
		protected override void OnEnabledChanged(EventArgs e)
		{
			Invalidate();
			base.OnEnabledChanged (e);
		}

		/// <summary>
		/// MouseDown-Event.
		/// </summary>
		/// <param name="e">Information in Event.</param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			isDown=true;
			Invalidate();
			base.OnMouseDown (e);
		}
		/// <summary>
		/// MouseUP-Event.
		/// </summary>
		/// <param name="e">Information in Event.</param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			isDown=false;
			Invalidate();
			base.OnMouseUp (e);
		}

		/// <summary>
		/// Click-Event
		/// </summary>
		/// <param name="e">Inforamtion in Event.</param>
		protected override void OnClick(EventArgs e)
		{
			// The menu opens at the button's top-left corner before Click handlers run.
			if(menu!=null) menu.Show(this,new Point(0,0));
			base.OnClick (e);
		}
		#endregion
		#region Properties

		/// <summary>
		/// Get or Set background-color.
		/// </summary>
		public Color ColorBack
		{
			get{ return backcol.Color; }
			set
			{
				if(value!=backcol.Color)
				{
					backcol.Dispose();
					backcol=new SolidBrush(value);
					GenBitmaps();
					Invalidate();
				}
			}
		}
		/// <summary>
		/// Get or Set Image in Button.
		/// </summary>
		public Image Image
		{
			get{ return pic; }
			set
			{
				// A null or identical image is ignored, so there is no way to clear the icon here.
				if(value==null||(pic!=null&&pic==value)) return;
				lock(this)
				{
					isNullPic=false;
					// The new image is scaled onto the current icon bitmap, cleared to the button
					// colour and clipped to image_rect, and the TBitmap is then made ImageSize
					// pixels square.
					Graphics g=Graphics.FromImage(pic);
					g.Clip=new Region(ClientRectangle);
					g.Clear(backcol.Color);
					g.DrawImage(value,ClientRectangle,new Rectangle(0,0,value.Width,value.Height),GraphicsUnit.Pixel);
					g.Dispose();

					using(TBitmap tbmp=new TBitmap(ImageSize,ImageSize))
					{
						tbmp.FromBitmap((Bitmap)pic);
						Color picback=Color.Black;
						ColorExm cl;
						// The top-left pixel is taken as the icon's background; every pixel with
						// the same RGB is changed to the button colour, whatever its alpha.
						picback=tbmp.GetPixel(0,0);

						for(int i=0;i<ImageSize;i++)
							for(int j=0;j<ImageSize;j++)
							{
								cl=(ColorExm)tbmp.GetPixel(i,j);
								if(cl.R==picback.R&&cl.G==picback.G&&cl.B==picback.B) tbmp.SetPixel(i,j,backcol.Color);
							}
						// The coloured icon is copied out before the grey pass, because the grey
						// pass writes into the same TBitmap.
						pic.Dispose();
						pic=tbmp.ToBitmap();
								
						for(int i=0;i<ImageSize;i++)
							for(int j=0;j<ImageSize;j++)
							{
								cl=(ColorExm)tbmp.GetPixel(i,j);
								// The grey value is the plain average of R, G and B; for example
								// (90,120,210) gives 140.
								byte A=(byte)((cl.R+cl.G+cl.B)/3);
								cl.R=A;cl.G=A;cl.B=A;
								tbmp.SetPixel(i,j,(Color)cl);
							}
						pic_gr.Dispose();
						pic_gr=tbmp.ToBitmap();
					}
					GenBitmaps();
				}
				Invalidate();
			}
		}
		/// <summary>
		/// Get Image size Rectangle.
		/// </summary>
		public Rectangle ClientRectangle
		{ get{ return image_rect; } }
		/// <summary>
		/// Get Max Image Size.
		/// </summary>
		public int ImageSize
		{ get{ return image_rect.Width; } }
		/// <summary>
		/// Get Client Button Size.
		/// </summary>
		public Size ButtonSize
		{ get { return ClientSize; } }
		/// <summary>
		/// Get or Set Default Size of Client Button.
		/// </summary>
		[DefaultValue(ToolButtonSize.E16)]
		public ToolButtonSize ButtonSizeType
		{ get{ return size; } set{ size=value; ButtonResize(isNullPic); } }

		/// <summary>
		/// Get or Set Context Menu.
		/// </summary>
		[DefaultValue((string)null)]
		public ContextMenu ClickMenu
		{
			get{ return menu; }
			set{ menu=value; }
		}
		#endregion
		#region Prohibiting - Properties & Events

		/// <summary>
		/// Prohibiting Handle.
		/// </summary>
		private event EventHandler TextChanged;
		/// <summary>
		/// Prohibiting Properties.
		/// </summary>
		private new Color ForeColor
		{ set{} }
		/// <summary>
		/// Prohibiting Properties.
		/// </summary>
		private new Color BackColor
		{ set{} }
		/// <summary>
		/// Prohibiting Properties.
		/// </summary>
		private new string Text
		{ set{} }
		/// <summary>
		/// Prohibiting Properties.
		/// </summary>
		private new Font Font
		{ set{} }
		/// <summary>
		/// Prohibiting Properties.
		/// </summary>
		private new ContextMenu ContextMenu
		{ set{} }
		/// <summary>
		/// Prohibiting Properties.
		/// </summary>
		private new Size Size
		{ set{} }
		#endregion
		#region Dispose & Finalize

		/// <summary>
		/// Override Control.Dispose() function.
		/// </summary>
		/// <param name="disposing">Disposing.</param>
		protected override void Dispose(bool disposing)
		{
			// The lock matches the one in ButtonResize and Image, so the shared bitmaps are not
			// disposed while they are being rebuilt.
			// Managed objects are released only on an explicit Dispose, not from the finalizer.
			if(disposing) lock(this)
			{
				bmp.Dispose();
				bmp_d.Dispose();
				bmp_gr.Dispose();
				pic.Dispose();
				pic_gr.Dispose();

				backcol.Dispose();
				border_pen.Dispose();
				border_pen2.Dispose();
				back_pen.Dispose();

				gr.Dispose();
			}
			base.Dispose (disposing);
		}
		/// <summary>
		/// Destructor.
		/// </summary>
		~ToolButton()
		{
			// The finalizer leaves the managed objects to their own finalizers.
			this.Dispose(false);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
