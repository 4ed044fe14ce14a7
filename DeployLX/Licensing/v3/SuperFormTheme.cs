/*
 * Holds a form theme made of three keyed bags (colours, images and properties) plus an optional
 * button skin, and saves or loads it as a Theme XML element. Each bag's Changed event is passed on
 * by the theme: it pushes the bag onto the event's bubble stack, names the section and raises its
 * own Changed, unless a BeginUpdate is open. Most colours are derived from one base colour by
 * ColorBag.ApplyBaseColor, and a colour counts as set, or gets written, only when it differs from
 * those derived values. Freeze makes the theme and its parts read-only, so later writes through
 * its setters throw InvalidOperationException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using System.Xml;

using DeployLX.Licensing.v3;

namespace DeployLX.Licensing.v3
{
	[Serializable]
	internal sealed class SuperFormTheme : IChange
	{
        /// <summary>
        /// Base colour assumed whenever a bag stores none: colour WriteXml and HasValues compare
        /// against colours derived from it, and ReadXml applies it when the loaded colours hold no
        /// Base.
        /// </summary>
        public readonly static Color DefaultBaseColor = Color.FromArgb(0, 102, 204);
		/// <summary>
		/// Every other constructor chains here, so each theme passes on bag changes. The skin is
		/// hooked separately, by the ButtonSkin setter and by ReadXml.
		/// </summary>
		public SuperFormTheme()
		{
			_images.Changed += delegate(object sender, ThemeChangeEventArgs e) {
				e.BubbleStack.Push(sender);
				e.Name = "Images";
				OnChanged(e);
			};
			_colors.Changed += delegate(object sender, ThemeChangeEventArgs e) {
				e.BubbleStack.Push(sender);
				e.Name = "Colors";
                OnChanged(e);
			};
			_properties.Changed += delegate(object sender, ThemeChangeEventArgs e) {
				e.BubbleStack.Push(sender);
				e.Name = "Properties";
				OnChanged(e);
			};
		}

        /// <summary>
        /// With overwrite on, every derived colour is filled from the base, e.g. BaseLight =
        /// Highlight(base, 32) and BaseDark = ControlPaint.Dark(base, 0.05).
        /// </summary>
        public SuperFormTheme(Color baseColor) : this()
        {
            this.SetBaseColor(baseColor, true);
        }

        /// <summary>
        /// Entries are copied straight into the raw tables, so no Changed events fire; Add meets no
        /// duplicates because the new bags start empty. A non-empty baseColor then re-derives every
        /// dependent colour with overwrite on, replacing the copied ones, while Color.Empty keeps
        /// the copied colours as they are.
        /// </summary>
        public SuperFormTheme(SuperFormTheme copy, Color baseColor) : this()
        {
            foreach (DictionaryEntry ent in copy._colors.Dictionary)
                _colors.Dictionary.Add(ent.Key, ent.Value);

            foreach (DictionaryEntry ent in copy._images.Dictionary)
                _images.Dictionary.Add(ent.Key, ent.Value);

            foreach (DictionaryEntry ent in copy._properties.Dictionary)
                _properties.Dictionary.Add(ent.Key, ent.Value);

			// The setter hooks the copied skin to ButtonSkin_Changed, so its later changes reach
			// this theme's Changed event.
			if (copy._buttonSkin != null)
				ButtonSkin = new Skin(copy._buttonSkin);

            if (baseColor != Color.Empty)
                this.SetBaseColor(baseColor, true);
        }

		public event ThemeChangedHandler Changed;

        private readonly ImageBag _images = new ImageBag();
        private readonly ColorBag _colors = new ColorBag();
		private Skin _buttonSkin;
		private PropertyBag _properties = new PropertyBag();
		/// <summary>
		/// Events are dropped while _updateCount is above zero; EndUpdate makes up for them with a
		/// single Refresh event.
		/// </summary>
		private void OnChanged(ThemeChangeEventArgs e)
		{
			if (Changed != null && _updateCount == 0)
				Changed(this, e);
		}

		public ImageBag Images { get { return _images; } }
		public ColorBag Colors { get { return _colors; } }
		/// <summary>
		/// Assigning moves the event hook from the old skin to the new one, so only the current
		/// skin reports through ButtonSkin_Changed.
		/// </summary>
		public Skin ButtonSkin {
			get { return _buttonSkin; }
			set {
				if (_isReadOnly)
					throw new InvalidOperationException(LocalizerHelper.Localize("E_ReadOnlyObject", "Theme"));

				if (_buttonSkin != null) _buttonSkin.Changed -= ButtonSkin_Changed;
				_buttonSkin = value;
				if (value != null) _buttonSkin.Changed += ButtonSkin_Changed;
			}
		}

		/// <summary>
		/// The skin's plain EventArgs is replaced by a new ThemeChangeEventArgs named ButtonSkin.
		/// </summary>
		private void ButtonSkin_Changed(object sender, EventArgs e)
		{
            OnChanged(new ThemeChangeEventArgs("ButtonSkin", this));
		}

		public PropertyBag Properties { get { return _properties; } }

		private int _updateCount;
		/// <summary>
		/// Calls nest, so events are held until the same number of EndUpdate calls. Only the
		/// theme's own event is held: the bags keep raising theirs, and OnChanged discards them.
		/// </summary>
		public void BeginUpdate()
		{
			System.Threading.Interlocked.Increment(ref _updateCount);
		}
		/// <summary>
		/// The call that brings the count back to zero raises one Refresh event for [ALL]; an
		/// EndUpdate without a matching BeginUpdate throws.
		/// </summary>
		public void EndUpdate()
		{
			int i = System.Threading.Interlocked.Decrement(ref _updateCount);
			if (i < 0) throw new InvalidOperationException(LocalizerHelper.Localize("E_UnbalancedUpdate"));
			if (i == 0)
				OnChanged(new ThemeChangeEventArgs("Theme", this, "[ALL]", System.ComponentModel.CollectionChangeAction.Refresh));
		}
		private bool _isReadOnly;

        /// <summary>
        /// With overwrite false, colours that still equal what the old base derives are re-derived
        /// from the new base, and customised colours stay.
        /// </summary>
        public void SetBaseColor(Color baseColor, bool overwrite)
        {
            _colors.ApplyBaseColor(baseColor, overwrite);
        }

		/// <summary>
		/// Nothing here clears _isReadOnly again, so freezing cannot be undone.
		/// </summary>
		public void Freeze()
		{
			this._images.Freeze();
			this._colors.Freeze();
            this._properties.Freeze();
			if (_buttonSkin != null)
				_buttonSkin.Freeze();
            _isReadOnly = true;
		}

        /// <summary>
        /// When every part is still at its default, nothing is written and true is still returned,
        /// so a default theme leaves no Theme element. ReadXml accepts the child parts in any
        /// order.
        /// </summary>
        public bool WriteXml(System.Xml.XmlWriter writer, SerializationOptions export)
        {
            if (writer == null) throw new ArgumentNullException("writer");

            if (!HasNonDefaultValues()) return true;
            writer.WriteStartElement("Theme");

            _colors.WriteXml(writer, export);
            _images.WriteXml(writer, export);
            _properties.WriteXml(writer, export);
			if (_buttonSkin != null)
				_buttonSkin.WriteXml(writer, export);

            writer.WriteEndElement();
            return true;
        }

        /// <summary>
        /// A colour bag counts only if its base or some colour differs from the default derived
        /// values; the skin is asked with HasValues(true).
        /// </summary>
        public bool HasNonDefaultValues()
        {
			if (_colors.HasValues() || _images.HasValues() || _properties.HasValues() || (_buttonSkin != null && _buttonSkin.HasValues(true))) return true;

            return false;
        }

        /// <summary>
        /// Every part is reset before reading, so anything absent from the XML ends up empty. A
        /// failing part read returns false at once, leaving the parts read so far loaded and the
        /// base colour not reapplied.
        /// </summary>
        public bool ReadXml(XmlReader reader)
        {
			if (_isReadOnly) throw new InvalidOperationException(LocalizerHelper.Localize("E_ReadOnlyObject", "Theme"));

			if (_buttonSkin != null) _buttonSkin.Changed -= ButtonSkin_Changed;
            _buttonSkin = null;
            _colors.Dictionary.Clear();
            _images.Dictionary.Clear();
            _properties.Dictionary.Clear();
			if (_buttonSkin != null)
			{
				_buttonSkin.Changed -= ButtonSkin_Changed;
				_buttonSkin = null;
			}

            reader.MoveToContent();
            // A missing or empty Theme element still consumes one node, and the theme keeps only
            // the default colours applied below.
            if (reader.Name != "Theme" || reader.IsEmptyElement) {
                reader.Read();
            }
            else
            {
                reader.Read();
                while (!reader.EOF)
                {
                    reader.MoveToContent();
                    // A non-start node here is the Theme end tag; it is consumed and the loop
                    // ends.
                    if (!reader.IsStartElement())
                    {
                        reader.Read();
                        break;
                    }
                    switch (reader.Name)
                    {
                        case "Colors":
                            if (!_colors.ReadXml(reader)) return false;
                            break;
                        case "Images":
                            if (!_images.ReadXml(reader)) return false;
                            break;
                        case "Properties":
                            if (!_properties.ReadXml(reader)) return false;
                            break;
						case "Skin":
							// The new skin is hooked only after it reads successfully, so after a
							// failed read the unhooked skin stays in _buttonSkin.
							_buttonSkin = new Skin();
							if (!_buttonSkin.ReadXml(reader)) return false;
							_buttonSkin.Changed += ButtonSkin_Changed;
							break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
            // The stored base, or the default when none was stored, is reapplied without
            // overwrite, so derived colours left out by WriteXml are filled back in and written
            // ones stay. E.g. XML holding only base=#336699 gets BaseLight back as
            // Highlight(#336699, 32).
            Color baseColor = _colors["Base"];
            if (baseColor == Color.Empty)
                SetBaseColor(SuperFormTheme.DefaultBaseColor, false);
            else
                SetBaseColor(baseColor, false);

            return true;
        }
    }
    /// <summary>
    /// Shared base of the theme's stores: a case-insensitive Hashtable, so "Base" and "base" are
    /// one key, plus a read-only flag and a nesting count that holds back Changed.
    /// </summary>
    [Serializable]
    internal abstract class Bag : IChange
    {
        private bool _isReadOnly;
		private string _name;
		private int _suspendUpdates;
        protected Bag(string name)
        {
            _name = name;
        }
		public event ThemeChangedHandler Changed;
        private void OnChanged(ThemeChangeEventArgs e)
        {
			if (_suspendUpdates > 0) return;
			if (Changed != null)
				Changed(this, e);
        }

        private System.Collections.Hashtable _items = new System.Collections.Hashtable(new System.Collections.CaseInsensitiveHashCodeProvider(), new System.Collections.CaseInsensitiveComparer());
        /// <summary>
        /// Writes through the raw table skip EnsureWritable and raise no events; the copy
        /// constructor and the ReadXml methods fill bags this way.
        /// </summary>
        public System.Collections.IDictionary Dictionary { get { return _items; } }
		/// <summary>
		/// Tries name, then each inherit name in order, and returns the first non-null value, or
		/// null. E.g. FindValue("PanelFade", "Panel") gives the Panel colour when PanelFade is
		/// unset.
		/// </summary>
		protected virtual object FindValue(string name, params string[] inherit)
		{
			object result = _items[name];
			if (result != null) return result;
			if (inherit != null)
				foreach (string inh in inherit)
				{
					result = _items[inh];
					if (result != null) return result;
				}
			return result;
		}

		/// <summary>
		/// A null value removes the key. The event carries the key as its name and reports
		/// CollectionChangeAction.Add, for removals too.
		/// </summary>
		protected void SetValue(string name, object value)
		{
			EnsureWritable();
			if (value == null) _items.Remove(name);
			else _items[name] = value;

			OnChanged(new ThemeChangeEventArgs(null, this, name, CollectionChangeAction.Add));
		}

        /// <summary>
        /// Unlike SetValue, raises no Changed event.
        /// </summary>
        public void Clear()
        {
            EnsureWritable();
            _items.Clear();
        }

        protected void EnsureWritable()
        {
            if (_isReadOnly)
				throw new InvalidOperationException(LocalizerHelper.Localize("E_ReadOnlyObject", (_name + " Bag")));
        }

        public void Freeze()
        {
            _isReadOnly = true;
        }

        internal abstract bool WriteXml(XmlWriter writer, SerializationOptions export);
        internal abstract bool ReadXml(XmlReader reader);
		internal virtual bool HasValues()
		{
			return Dictionary.Count > 0;
		}
		public void BeginUpdate()
		{
			System.Threading.Interlocked.Increment(ref _suspendUpdates);
		}
		/// <summary>
		/// Only the call that brings the count back to zero raises a Refresh for [ALL]; one call
		/// too many throws.
		/// </summary>
		public void EndUpdate()
		{
			int i = System.Threading.Interlocked.Decrement(ref _suspendUpdates);
			if (i < 0) throw new InvalidOperationException(LocalizerHelper.Localize("E_UnbalancedUpdate"));
			if (i == 0)
				OnChanged(new ThemeChangeEventArgs(null, this, "[ALL]", CollectionChangeAction.Refresh));
		}
	}

    /// <summary>
    /// Colour store whose entries are mostly derived from the Base entry; keys that are not set
    /// read as Color.Empty.
    /// </summary>
    [Serializable]
    internal sealed class ColorBag : Bag
    {
        public ColorBag() : base("Color") { }
        public Color this[string name]
        {
            get {
				object item = FindValue(name);
				if( item == null ) return Color.Empty;
				else return (Color)item; }
            // Setting Base first re-derives the dependent colours without overwrite, then stores
            // the new base. Setting any other key to Color.Empty removes it, so it reads as unset
            // and can be derived again.
            set {
				if( String.Compare(name,"Base",true) == 0 )
				{
					ApplyBaseColor(value, false);
					SetValue(name, value);
				}
				else if (value == Color.Empty) SetValue(name, null);
				else SetValue(name, value);
            }
        }
		/// <summary>
		/// The first set name among name and the inherit names wins; otherwise Color.Empty.
		/// </summary>
		public Color this[string name, params string[] inherit]
		{
			get 
			{
				object item = FindValue(name, inherit);
				if( item == null ) return Color.Empty;
				else return (Color)item; 
			}
		}
		// An unset base counts as the default one; reading it leaves the bag as it is.
		private Color BaseOrDefault
		{
			get { return this["Base"] == Color.Empty ? SuperFormTheme.DefaultBaseColor : this["Base"]; }
		}
        internal override bool WriteXml(XmlWriter writer, SerializationOptions export)
        {
            if (!HasValues()) return true;

			// Only colours that differ from those derived from this bag's own base, or the default
			// base when none is set, are written. Loading fills in the rest by reapplying the base.
			Color baseColor = BaseOrDefault;
			ColorBag defaults = new ColorBag();
			defaults.ApplyBaseColor(baseColor, true);
            writer.WriteStartElement("Colors");
			// The base goes into a lower-case base attribute, and only when it differs from the
			// default. The Base entry itself equals defaults["Base"] and is skipped, and the
			// case-insensitive table maps base back to Base on load.
			if( baseColor != SuperFormTheme.DefaultBaseColor ) writer.WriteAttributeString("base", ColorCodec.ToHtml(baseColor));
			foreach (DictionaryEntry item in Dictionary)
			{
				Color value = (Color)item.Value;
				string key = item.Key as string;
				// Keys the defaults bag lacks, such as Panel, read as Color.Empty there, so any
				// stored value for them is written.
				if (defaults[key] == value) continue;

				writer.WriteAttributeString(key, ColorCodec.ToHtml(value));
			}

            writer.WriteEndElement();
            return true;
        }
		internal override bool HasValues()
		{
			// The bag itself is only read, so a frozen bag can be checked too.
			Color baseColor = BaseOrDefault;
			if (baseColor != SuperFormTheme.DefaultBaseColor) return true;
			ColorBag defaults = new ColorBag();
			defaults.ApplyBaseColor(baseColor, true);
			foreach (DictionaryEntry item in Dictionary)
			{
				Color value = (Color)item.Value;
				string key = item.Key as string;
				if (defaults[key] == value) continue;
				return true;
			}

			return false;
		}
        /// <summary>
        /// Every attribute goes straight into the table, without events, and Read then moves past
        /// the element. On any element other than Colors, false is returned after the bag has
        /// already been cleared.
        /// </summary>
        internal override bool ReadXml(XmlReader reader)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            EnsureWritable();
            Dictionary.Clear();
            if (reader.Name != "Colors") return false;
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    Dictionary[reader.Name] = ColorCodec.FromHtml(reader.Value);
                } while (reader.MoveToNextAttribute());
            }
            reader.Read();
            return true;
        }

        /// <summary>
        /// Without overwrite, the colours the current Base would derive are built first, and every
        /// stored colour still equal to them is emptied. This runs inside BeginUpdate/EndUpdate, so
        /// listeners get one Refresh, and customised colours survive. Then each derived colour is
        /// filled where it is empty, or always when overwrite is on. E.g. a BaseLight still equal
        /// to Highlight(oldBase, 32) is cleared and becomes Highlight(newBase, 32).
        /// </summary>
        public void ApplyBaseColor(Color baseColor, bool overwrite)
        {
			if (!overwrite)
			{
				ColorBag defaults = new ColorBag();
				defaults.ApplyBaseColor(this["Base"], true);
				BeginUpdate();
				foreach (DictionaryEntry item in defaults.Dictionary)
				{
					if (String.Compare(item.Key as string, "Base", true) != 0 && this[item.Key as string] == defaults[item.Key as string])
						this[item.Key as string] = Color.Empty;
				}
				EndUpdate();
			}
            SetValue("Base", baseColor);
            if (overwrite || this["BaseLight"] == Color.Empty)
				this["BaseLight"] = ColorCodec.Highlight(baseColor, 32);
            if (overwrite || this["BaseLightLight"] == Color.Empty)
				this["BaseLightLight"] = ColorCodec.Highlight(baseColor, 64);
            if (overwrite || this["BaseHigh"] == Color.Empty)
				this["BaseHigh"] = ColorCodec.Shadow(baseColor, 32);
            if (overwrite || this["BaseHighHigh"] == Color.Empty)
				this["BaseHighHigh"] = ColorCodec.Shadow(baseColor, 64);
            if (overwrite || this["BaseHighHighHigh"] == Color.Empty)
				this["BaseHighHighHigh"] = ColorCodec.Shadow(baseColor, 160);
            if (overwrite || this["BaseDark"] == Color.Empty)
                this["BaseDark"] = ControlPaint.Dark(baseColor, 0.05F);
            if (overwrite || this["BaseDarkDark"] == Color.Empty)
                this["BaseDarkDark"] = ControlPaint.Dark(baseColor, 0.3F);
            if (overwrite || this["BaseHighlight"] == Color.Empty)
				this["BaseHighlight"] = ColorCodec.Highlight(baseColor, 192);
            if (overwrite || this["Text"] == Color.Empty)
                this["Text"] = Color.White;
            if (overwrite || this["GlassPanelText"] == Color.Empty)
                this["GlassPanelText"] = Color.Black;
            if (overwrite || this["GlassPanelHighlightText"] == Color.Empty)
                this["GlassPanelHighlightText"] = baseColor;
            if (overwrite || this["FooterText"] == Color.Empty)
                this["FooterText"] = Color.Black;
            if (overwrite || this["Footer"] == Color.Empty)
                this["Footer"] = Color.FromArgb(204, 204, 220);
            if (overwrite || this["FooterFade"] == Color.Empty)
                this["FooterFade"] = Color.White;
            if (overwrite || this["WebPanel"] == Color.Empty)
                this["WebPanel"] = Color.FromArgb(240, 240, 240);
            if (overwrite || this["WebSide"] == Color.Empty)
                this["WebSide"] = baseColor;
            if (overwrite || this["WebText"] == Color.Empty)
                this["WebText"] = Color.Black;
            // Copies Text, so this step has to come after the Text step.
            if (overwrite || this["WebSideText"] == Color.Empty)
                this["WebSideText"] = this["Text"];
			// Panel itself is never derived; PanelFade is derived only when a Panel colour is set.
			if (this["Panel"] != Color.Empty)
			{
				if (overwrite || this["PanelFade"] == Color.Empty)
					this["PanelFade"] = ColorCodec.Highlight(this["Panel"], 32);
			}
        }
    }
}
