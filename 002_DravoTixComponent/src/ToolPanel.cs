using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace DravoTix.Component
{
	/// <summary>
	/// New type of Button's container&<br>PictureBox with many Buttons.</br>
	/// </summary>
	public class ToolPanel : Panel
	{
		#region ToolButtonCollection
		/// <summary>
		/// Handling Container's Item Collection.
		/// </summary>
		public sealed class ToolButtonCollection : CollectionBase
		{
			/// <summary>
			/// Default Constructor.
			/// </summary>
			public ToolButtonCollection() {}

			/// <summary>
			/// Get Length of Array-List.
			/// </summary>
			public int Length
			{ get{ return InnerList.Count; } }

			/// <summary>
			/// Get or Set Value.
			/// </summary>
			public ToolButton this[int index]
			{
				get{ return (ToolButton)InnerList[index]; }
				set{ InnerList[index]=value; }
			}
		}
		#endregion
		/// <summary>
		/// Image-List to get Item-Buttons Image objects.
		/// </summary>
		public ImageList.ImageCollection ilist
		{ get{ return ii; } }
		#region Base variable
		/// <summary>
		/// This field is never assigned here, so ilist returns null.
		/// </summary>
		private ImageList.ImageCollection ii;
		private SolidBrush backcol=new SolidBrush(SystemColors.ControlDark);
		private Pen border_pen=new Pen(Color.Black);

		private Bitmap bmp;
		private Graphics canvas;

		private ToolButtonCollection list=new ToolButtonCollection();
		private ImageList piclist;
		private ToolButtonSize size=ToolButtonSize.E16;
		private int i;
		private EventArgs e=new EventArgs();
		#endregion

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public ToolPanel()
		{
			// The panel is 4 pixels taller than a button on top and on bottom; for E16 that is
			// 21+8=29.
			ClientSize=new Size(240,(int)size+8);
			bmp=new Bitmap(ClientSize.Width,ClientSize.Height);
			canvas=Graphics.FromImage(bmp);
			Draw();
		}

		private void Draw()
		{
			// The one-pixel border leaves a fill area of 2 pixels less in each direction.
			canvas.DrawRectangle(border_pen,0,0,ClientSize.Width-1,ClientSize.Height-1);
			canvas.FillRectangle(backcol,1,1,ClientSize.Width-2,ClientSize.Height-2);
		}
		/// <summary>
		/// Background-paint Event.
		/// </summary>
		/// <param name="e">Information in Paint Event.</param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{ e.Graphics.DrawImage(bmp,0,0); }
		/// <summary>
		/// Resize Event: the background bitmap follows the client size.
		/// </summary>
		/// <param name="e">Information in Event.</param>
		protected override void OnResize(EventArgs e)
		{
			// The constructor sets the size before it makes the first bitmap.
			if(bmp!=null)
			{
				canvas.Dispose();
				bmp.Dispose();
				bmp=new Bitmap(ClientSize.Width,ClientSize.Height);
				canvas=Graphics.FromImage(bmp);
				Draw();
				Invalidate();
			}
			base.OnResize(e);
		}

		#region Properties

		/// <summary>
		/// ColorBack Properties.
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
					Draw();
					Invalidate();
				}
			}
		}
		/// <summary>
		/// BackColor Properties.
		/// </summary>
		public new Color BackColor
		{
			get{ return backcol.Color; }
			set{}
		}
		/// <summary>
		/// Item-Button Default size.
		/// </summary>
		[DefaultValue(ToolButtonSize.E16)]
		public ToolButtonSize ButtonSizeType
		{
			get{ return size; }
			set
			{
				if(value!=size)
				{
					lock(this)
					{
						size=value;
						// Only the height follows the button size; the width stays as it was.
						ClientSize=new Size(ClientSize.Width,(int)size+8);
						// OnResize rebuilds the background bitmap at the new client size, so the
						// border is drawn at the new height.

						for(i=0;i<list.Length;i++)
						{
							list[i].ButtonSizeType=size;
							// Buttons sit in a single row with a 4-pixel margin and gap; for E16
							// the third one (i=2) is at x=4+2*25=54.
							list[i].Location=new Point(4+i*((int)size+4),4);
						}
					}
					Invalidate();
					// A resize is raised by hand, because only the height was changed through
					// ClientSize.
					base.OnResize(e);
				}
			}
		}
		/// <summary>
		/// Item-Buttons Image objects list provider.
		/// </summary>
		public ImageList ImageList
		{
			get{ return piclist; }
			set
			{
				if(value==null) return;
				piclist=value;
				
				// Images are given out by index, up to the shorter of the two lists; extra buttons
				// or extra images are left alone.
				if(list!=null)
					if(piclist.Images.Count>=list.Length)
						for(i=0;i<list.Length;i++)
							list[i].Image=piclist.Images[i];
					else
						for(i=0;i<piclist.Images.Count;i++)
							list[i].Image=piclist.Images[i];
			}
		}
		/// <summary>
		/// Item Window-Controles collection.<br>You can edit or read this property.
		/// </summary>
		public ToolButtonCollection Items
		{
			get{ return list; }
			set
			{
				if(value==null) return;
				// The old buttons are removed from the panel before the new list is laid out and
				// added.
				Controls.Clear();
				list=value;

				if(list.Count>0)
				{
					for(i=0;i<list.Length;i++)
					{
						list[i].ButtonSizeType=size;
						list[i].Location=new Point(4+i*((int)size+4),4);
						Controls.Add(list[i]);
					}
				}
			}
		}
		#endregion
		#region Prohibiting - Properties & Event

		/// <summary>
		/// Prohibiting Handle.
		/// </summary>
		private new event EventHandler TextChanged;
		/// <summary>
		/// Prohibiting Properites.
		/// </summary>
		private new Size Size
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
		private new Color ForeColor
		{ set{} }
		/// <summary>
		/// Prohibiting Properties.
		/// </summary>
		private new ContextMenu ContextMenu
		{ set{} }
		#endregion
	}
}
