/*
 * Represents one node of a TreeListControl: text, an optional image, an expansion flag and child
 * nodes, and it measures and draws itself with the owning control's font. A node learns its parent
 * and owning control from its child collection's Changed event; failing that, TreeList walks up
 * the parents. Without an owning control, measuring and drawing return SizeF.Empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DeployLX.Licensing.v3
{
	internal sealed class TreeListNode
	{
        private string _text;

        internal Rectangle Bounds = Rectangle.Empty;

		/// <summary>
		/// Any TreeListNode carried by the child collection's Changed event is adopted: its Parent
		/// becomes this node and its owner becomes this node's TreeList, which may still be null.
		/// </summary>
		public TreeListNode()
		{
			_nodes = new TreeListNodeCollection();
			_nodes.Changed += delegate(object sender, TreeListNodeEventArgs e) {
				if (e.Element is TreeListNode) {
					((TreeListNode)e.Element).Parent = this;
					((TreeListNode)e.Element).OwnerList = TreeList;
                }
			};
		}

		public TreeListNode(string text) : this()
		{
            _text = text;
		}

        public string Text { get { return _text; } set { _text = value; } }

		private TreeListNodeCollection _nodes;
		public TreeListNodeCollection Nodes
		{
			get {
				return _nodes;
			}
		}

		private bool _expanded;
		public bool IsExpanded
		{
			get {
				return _expanded;
			}
            set
            {
                _expanded = value;
            }
		}

        internal TreeListControl OwnerList;
		/// <summary>
		/// Resolved lazily up the parent chain and cached in OwnerList; a null result is not
		/// cached, so it is tried again on the next call.
		/// </summary>
		public TreeListControl TreeList {
            get {
                if (OwnerList == null && Parent != null)
                    OwnerList = Parent.TreeList;
                return OwnerList;
            }
		}

		internal TreeListNode Parent;
		public TreeListNode ParentNode
		{
			get {
				return Parent;
            }
		}

        private Bitmap _image;
        public Bitmap Image
        {
            get { return _image; }
            set { _image = value; }
        }

        /// <summary>
        /// The image width plus a 2-pixel gap is taken off before measuring, and NoWrap is cleared
        /// so the text wraps; the height is raised to at least the image height. E.g. maxWidth 200
        /// with a 16-pixel image measures the text within 182.
        /// </summary>
        public System.Drawing.SizeF MeasureText(Graphics graphic, float maxWidth)
        {
            if (TreeList == null) return SizeF.Empty;

            if (_image != null) maxWidth -= _image.Width + 2;

            using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
            {
                format.FormatFlags = format.FormatFlags & ~StringFormatFlags.NoWrap;
                SizeF size = graphic.MeasureString(_text == null ? "" : _text, TreeList.Font, new SizeF(maxWidth, float.MaxValue), format);
                if (_image != null && size.Height < _image.Height) size.Height = _image.Height;

                return size;
            }
        }

        /// <summary>
        /// The image is drawn one pixel above the top edge, and the text to its right after the
        /// same 2-pixel gap; the returned size comes from MeasureText, so it leaves out the image
        /// width.
        /// </summary>
        public System.Drawing.SizeF DrawNode(Graphics graphics, System.Drawing.RectangleF bounds)
        {
            if (TreeList == null) return SizeF.Empty;

            string text = _text;
            if (text == null) text = "";
            SizeF size = MeasureText(graphics, bounds.Width);
            int pos = 0;

            if (_image != null) {
                graphics.DrawImage(_image, bounds.X + pos, bounds.Y - 1);
                pos += _image.Width + 2;
            }

            using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
            {
                format.FormatFlags = format.FormatFlags & ~StringFormatFlags.NoWrap;
                graphics.DrawString(text, TreeList.Font, SystemBrushes.WindowText, new RectangleF(bounds.X + pos, bounds.Y, size.Width, Int32.MaxValue), format);

                return size;
            }
        }
	}
}
