/*
 * Draws a 20-pixel square of the current color, centered in the control, with a tooltip that gives
 * its RGB and hex values. A left click inside the square opens a color dialog. A right click there
 * opens a Copy/Paste menu that uses the clipboard under a named format. Both of these paths set
 * Color, which repaints and refreshes the tooltip, and then raise ColorChanged. Setting Color from
 * code raises nothing. ReadOnly turns off every click action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

namespace JalsaRio
{
	public class ColorSwatch : Control
	{
		/// <summary>
		/// Static, so custom colors picked in one swatch's dialog carry over to every other swatch.
		/// It starts from a fresh dialog's defaults.
		/// </summary>
		private static int[] _CustomColors = new ColorDialog().CustomColors;
		/// <summary>
		/// Copy and paste must share this format name; Paste is enabled only when the clipboard
		/// holds data under it.
		/// </summary>
		private const string COLOR_DATA_FORMAT = "Color";
		private const int SWATCH_SIZE = 20;
		
		private Color _color;
		
		public event EventHandler ColorChanged;
		
		public bool ReadOnly{ get; set; }
		
		/// <summary>
		/// With UserPaint and double buffering, OnPaint draws the whole control without flicker.
		/// The first tooltip shows the default empty color as all zeros.
		/// </summary>
		public ColorSwatch()
		{
			InitializeComponent();
			
			copyColorItem.Click += new EventHandler(copyColorItem_Click);
			pasteColorItem.Click += new EventHandler(pasteColorItem_Click);
			
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
			
			UpdateTooltip();
		}
		
		
		public Color Color
		{
			get
			{
				return _color;
			}
			// Does not raise ColorChanged; the user-driven paths call OnColorChanged after setting
			// this.
			set
			{
				_color = value;
				this.Refresh();
				UpdateTooltip();
			}
		}
		
		private void UpdateTooltip()
		{
			// Drops the alpha byte so the hex shows only RGB, for example opaque red 0xFFFF0000
			// becomes 0xFF0000 and is shown as "#FF0000".
			int colorValue = (Color.ToArgb() & 0x00FFFFFF);
			toolTips.SetToolTip(this, String.Format("R:{0} G:{1} B:{2} (#{3:X6})", Color.R, Color.G, Color.B, colorValue));
		}
		
		private Rectangle SwatchRect
		{
			get
			{
				// Centers the square, for example a 50x30 control gives the square at (15, 5).
				return new Rectangle((this.Width - SWATCH_SIZE) / 2, (this.Height - SWATCH_SIZE) / 2, SWATCH_SIZE, SWATCH_SIZE);
			}
		}
		
		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);

			Pen outlinePen = new Pen(this.Enabled ? Color.DimGray : Color.DarkGray);
			// A disabled swatch gets a transparent fill and an X drawn across the square.
			Brush colorBrush = new SolidBrush(this.Enabled ? _color : Color.Transparent);
			
			Rectangle outline = SwatchRect;
			pe.Graphics.FillRectangle(colorBrush, SwatchRect);
			pe.Graphics.DrawRectangle(outlinePen, SwatchRect);
			
			if(!this.Enabled)
			{
				pe.Graphics.DrawLine(outlinePen, outline.Right, outline.Top, outline.Left, outline.Bottom);
				pe.Graphics.DrawLine(outlinePen, outline.Left, outline.Top, outline.Right, outline.Bottom);
			}
			outlinePen.Dispose();
			colorBrush.Dispose();
		}
		
		private void ColorSwatch_MouseClick(object sender, MouseEventArgs e)
		{
			if(this.ReadOnly) return;
			
			Rectangle swatchRect = SwatchRect;
			// Clicks outside the square do nothing, so the margin around it stays inert.
			if(!swatchRect.Contains(e.Location)) return;
			
			if(e.Button == MouseButtons.Right)
			{
				pasteColorItem.Enabled = Clipboard.ContainsData(COLOR_DATA_FORMAT);
				contextMenu.Show(this, e.Location);
			}
			else
			{
				ColorDialog colorSelect = new ColorDialog();
				colorSelect.CustomColors = _CustomColors;
				colorSelect.Color = _color;
				
				if(colorSelect.ShowDialog() == DialogResult.OK)
				{
					// Store custom colors between selections
					_CustomColors = colorSelect.CustomColors;
					
					// Only raise event if color changed
					if(colorSelect.Color != this.Color)
					{
						// Assigned before the event is raised so that handlers read the new color.
						this.Color = colorSelect.Color;
						OnColorChanged();
					}
				}
				colorSelect.Dispose();
			}
		}
		
		/// <summary>
		/// Called only after user-driven changes, never by the Color setter.
		/// </summary>
		protected virtual void OnColorChanged()
		{
			if(ColorChanged != null)
			{
				ColorChanged(this, EventArgs.Empty);
			}
		}
		
		private void copyColorItem_Click(object sender, EventArgs e)
		{
			Clipboard.SetData(COLOR_DATA_FORMAT, this.Color);
		}
		
		private void pasteColorItem_Click(object sender, EventArgs e)
		{
			if(Clipboard.ContainsData(COLOR_DATA_FORMAT))
			{
				// Unlike the dialog path, this raises ColorChanged even when the pasted color
				// equals the current one.
				this.Color = (Color)Clipboard.GetData(COLOR_DATA_FORMAT);
				OnColorChanged();
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		private System.ComponentModel.IContainer components;
		private ToolTip toolTips;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem copyColorItem;
		private ToolStripMenuItem pasteColorItem;
		
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			toolTips = new ToolTip(components);
			contextMenu = new ContextMenuStrip(components);
			copyColorItem = new ToolStripMenuItem();
			pasteColorItem = new ToolStripMenuItem();
			contextMenu.SuspendLayout();
			this.SuspendLayout();
			contextMenu.Items.AddRange(new ToolStripItem[]{copyColorItem, pasteColorItem});
			contextMenu.Name = "contextMenu";
			contextMenu.Size = new Size(103, 48);
			copyColorItem.Name = "copyColorItem";
			copyColorItem.Size = new Size(102, 22);
			copyColorItem.Text = "Copy";
			pasteColorItem.Name = "pasteColorItem";
			pasteColorItem.Size = new Size(102, 22);
			pasteColorItem.Text = "Paste";
			MouseClick += new MouseEventHandler(ColorSwatch_MouseClick);
			contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
