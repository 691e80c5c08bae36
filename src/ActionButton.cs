using System.Drawing;
using System.Windows.Forms;
using TextEditor;

namespace XmlEditor {
	/// <summary>
	/// A flat, borderless toolbar button that swaps between an enabled and a disabled image when
	/// Active changes.
	/// </summary>
	public class ActionButton:Button {
	    public ActionButton(Image enabledImage,Image disabledImage) {
			BackColor=System.Drawing.SystemColors.Control;
            Size=new System.Drawing.Size(RowResizeHandler.ButtonSize,RowResizeHandler.ButtonSize);
            FlatAppearance.BorderSize=0;
			FlatStyle=FlatStyle.Flat;
            Margin=new System.Windows.Forms.Padding(0);

			this.enabledImage=enabledImage;
			this.disabledImage=disabledImage;
			this.enabledImage=this.enabledImage.ScaleToDpi();
			this.disabledImage=this.disabledImage.ScaleToDpi();

			Active=false;
		}
		
		/// <summary>
		/// A button without images, laid out by a designer.
		/// </summary>
		public ActionButton() {
		}
		
		private Image enabledImage;
		private Image disabledImage;
		private bool isToggle;

		/// <summary>
		/// A toggle button keeps its state in Tag, "1" for on, and is drawn pressed while on.
		/// </summary>
		public bool IsToggle {
			get {
				return isToggle;
			}
			set {
				isToggle=value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			if(isToggle && "1".Equals(Tag)) {
				ControlPaint.DrawBorder3D(e.Graphics,ClientRectangle,Border3DStyle.SunkenOuter);
			}
		}

		/// <summary>
		/// Active mirrors Enabled, so a disabled button also stops raising Click; handlers still
		/// check it in case they are called directly.
		/// </summary>
		public bool Active {
			get {
				return Enabled;
			}
			set {
				if(value) {
					Enabled=true;
					Image=enabledImage;
				} else {
					Enabled=false;
					Image=disabledImage;
				}
				// Forces an immediate repaint so the new image shows even while the message loop
				// is busy.
				Refresh();
			}
		}
	}
}
