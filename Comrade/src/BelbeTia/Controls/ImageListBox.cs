/*
 * A list box that draws each item itself as an image followed by its text. ImageItems runs
 * parallel to Items: OnPaint takes the image at the same index as each visible string, so every
 * string item needs an Image at its index. A selection change repaints the control so the
 * highlight moves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace BelbeTia.Controls
{
	public class ImageListBox : ListBox
	{
		private ArrayList imageItems;
		/// <summary>
		/// Width and height in pixels of each drawn image; it also shifts the text right by this
		/// amount plus 6.
		/// </summary>
		private int imageSize = 16;

		public ImageListBox()
		{
			SetStyle( ControlStyles.DoubleBuffer, true );
			SetStyle( ControlStyles.AllPaintingInWmPaint, true );
			SetStyle( ControlStyles.UserPaint, true );
			SetStyle( ControlStyles.ResizeRedraw, true );

			imageItems = new ArrayList();

			this.SelectedIndexChanged += new EventHandler( ImageListBox_SelectedIndexChanged );
		}

		public int ImageSize
		{
			get
			{
				return imageSize;
			}
			set
			{
				imageSize = value;
			}
		}


		public ArrayList ImageItems
		{
			get
			{
				return imageItems;
			}
		}

		protected override void OnPaintBackground( PaintEventArgs pevent )
		{
			// do not paint the background prevents flicker
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			int curItemPos = 0;
			int imageToTextOffset = 6;
			// For example, with Height 100, ItemHeight 16 and TopIndex 3, this gives 100/16 + 3 =
			// 9, then it is capped at Items.Count.
			int lastVisibleIndex = ( this.Height / this.ItemHeight ) + this.TopIndex;

			lastVisibleIndex = Math.Min( lastVisibleIndex, this.Items.Count );

			using( SolidBrush brush = new SolidBrush( this.BackColor ) )
			{
				// draw the listbox items
				for( int n = this.TopIndex; n < lastVisibleIndex; n++ )
				{
					Rectangle itemRect = new Rectangle( 0, curItemPos, this.DisplayRectangle.Width, this.ItemHeight );
					Brush backgroundBrush;
					Brush foregroundBrush;
					// get the state of the item
					if( this.SelectedIndex == n )
					{
						backgroundBrush = SystemBrushes.Highlight;
						foregroundBrush = SystemBrushes.HighlightText;
					}
					else
					{
						backgroundBrush = brush;
						foregroundBrush = SystemBrushes.WindowText;
					}

					// draw background
					e.Graphics.FillRectangle( backgroundBrush, itemRect );

					// draw text
					Rectangle textRect = new Rectangle( itemRect.X + ( ImageSize + imageToTextOffset ), itemRect.Y, itemRect.Width - ( ImageSize + imageToTextOffset ), itemRect.Height );
					using( StringFormat format = new StringFormat() )
					{
						format.LineAlignment = StringAlignment.Center;
						e.Graphics.DrawString( (string)this.Items[n], this.Font, foregroundBrush, textRect, format );
					}

					// draw image
					int imageTopPos = ( itemRect.Height - ImageSize ) / 2;
					Rectangle imageRect = new Rectangle( itemRect.X, itemRect.Y + imageTopPos, ImageSize, ImageSize );
					e.Graphics.DrawImage( (Image)this.ImageItems[n], imageRect );

					curItemPos += this.ItemHeight;
				}

				// Background painting is suppressed, so the clip area below the last row is filled
				// with BackColor here.
				if( curItemPos < ( e.ClipRectangle.Top + e.ClipRectangle.Height ) )
				{
					// draw the rest of the list box
					Rectangle remaining = new Rectangle( e.ClipRectangle.X, curItemPos, e.ClipRectangle.Width, ( e.ClipRectangle.Height - ( curItemPos - e.ClipRectangle.Y ) ) );
					e.Graphics.FillRectangle( brush, remaining );
				}
			}
		}

		private void ImageListBox_SelectedIndexChanged( object sender, EventArgs e )
		{
			// With UserPaint set, the highlight is only redrawn when this forces a repaint.
			this.Invalidate();
		}
	}
}
