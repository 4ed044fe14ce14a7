/*
 * Base class for license limits, which form a tree: each limit has an id, optional child limits
 * and a link to its owning SecureLicense. Validation, granting, outcomes, refresh and disposal
 * recurse through the children in collection order. XML is the one persistence format: WriteXml
 * and ReadXml wrap subclass content in a Limit element, ReadLimit and CreateByName build the right
 * subclass from its type attribute, and cloning, binary serialization and CompareTo all work
 * through that XML. Change events from the child collection and from the children themselves are
 * raised again through this limit's Changed event.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Net;
using System.Reflection;
using System.Security.Permissions;
using System.ComponentModel;
using System.Runtime.Serialization;


namespace DeployLX.Licensing.v3
{
	[Serializable]
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	abstract internal class Limit : IDisposable, ICloneable, IChange, ISerializable, IComparable 
	{
		/// <summary>
		/// Default id is a new GUID in "N" form, 32 hex digits; ReadXml replaces it with the id
		/// attribute or with a fresh GUID.
		/// </summary>
		string limitId = Guid.NewGuid().ToString("N");
		[NonSerialized]
		SecureLicense license;
		/// <summary>
		/// Set by CreateByName only for types found through TypeLoader; it is then written as the
		/// netType attribute so the same name can be resolved again.
		/// </summary>
		internal string netTypeName;
		/// <summary>
		/// Gets a description of this limit
		/// </summary>
		abstract public string Description { get; }
		/// <summary>
		/// Gets the name of this limit
		/// </summary>
		abstract public string Name { get; }

		protected abstract bool WriteXmlContent(XmlWriter writer, XmlOptions options);

		protected abstract bool ReadXmlContent(XmlReader reader);

		/// <summary>
		/// The explicit interface accessors lock on this while the private delegate is combined or
		/// removed.
		/// </summary>
		event ChangedHandler IChange.Changed
		{
			add
			{
				lock (this)
					Changed += value;
			}
			remove
			{
				lock (this)
					Changed -= value;
			}
		}

		private ChangedHandler Changed;

		/// <summary>
		/// Raises Changed with the collection's element and action, and also informs the owning
		/// license when the element is itself an IChange.
		/// </summary>
		protected void NotifyChange(object sender, string propertyName, CollectionChangedArgs e)
		{
			if ( Changed != null )
			{
				ChangedArgs args = new ChangedArgs(propertyName, this, e.Element, e.Action);
				Changed(this, args);
			}
			if ( (e.Element is IChange) && license != null )
				License.UpdateLimitChanged(e);
		}

		protected void RaiseChanged(String property)
		{
			if (Changed != null)
			{
				ChangedArgs args = new ChangedArgs(property, this);
				Changed(this, args);
			}
		}

		protected void RaiseChangeEvent(ChangedArgs args)
		{
			if ( Changed != null )
				Changed(this, args);
		}

		bool disposed;

		protected Limit()
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Marks this limit disposed and passes the same flag to every child; the finalizer passes
		/// false.
		/// </summary>
		protected virtual void Dispose(Boolean disposing)
		{
			disposed = true;

			if (HasChildLimits)
			{
				foreach (Limit limit in Limits)
				{
					limit.Dispose(disposing);
				}
			}
		}

		~Limit()
		{
			Dispose(false);
		}

		public bool IsDisposed
		{
			get { return disposed; }
		}

		/// <summary>
		/// True when any descendant reports a GUI; the base class adds none of its own.
		/// </summary>
		public virtual bool IsGui
		{
			get
			{
				if (HasChildLimits)
				{
					foreach (Limit limit in Limits)
					{
						if (limit.IsGui)
							return true;
					}
					
				}
				return false;
			}
		}

		public string LimitId
		{
			get { return limitId; }
			set
			{
				EnsureWritable();
				if (limitId != value)
				{
					// The null check runs only when the value differs, so assigning null to a
					// non-null id always throws.
					if (value == null)
						throw new ArgumentNullException(Messages.Format("E_PropertyCannotBeNull", "LimitId" ));

					limitId = value;
					RaiseChanged("LimitId");
				}
			}
		}

		string uniqueId;
		public string UniqueId
		{
            get 
            {
                // Built once on first access and then kept, so later changes to LimitId or License
                // do not change it; the first access needs License to be set.
                if (uniqueId == null)
                    uniqueId = License.LicenseId +"." + limitId;
                return uniqueId; 
            }
		}

		public SecureLicense License
		{
			get { return license; }
			// The new license is pushed to the child collection and to each child, whose own
			// setters carry it further down.
			set
			{
				EnsureWritable();
				license = value;
				RaiseChanged("License");
				if (HasChildLimits)
				{
					limits.License = value;
					foreach (Limit limit in limits)
					{
						limit.License = value;
					}
				}
			}
		}

		public virtual string QualifiedTypeName
		{
			get
			{
				if (netTypeName != null)
					return netTypeName;
				return GetType().AssemblyQualifiedName;
			}
		}

		LimitCollection limits;
		public LimitCollection Limits
		{
			get
			{
				// Created on first access; HasChildLimits reads the field instead, so asking about
				// children never creates the collection.
				if (limits == null)
				{
					limits = new LimitCollection(license, this);
					limits.Changed += new CollectionChangedHandler(ChildChanged);
				}

				// Refreshes the collection when the license has become read-only but the
				// collection has not yet followed.
				if (license != null && license.IsReadOnly && !limits.IsReadOnly)
					limits.Refresh();

				
				return limits;
			}
		}

		/// <summary>
		/// Subscribes GrandChildChanged to added children and removes it from removed ones, so
		/// changes deep in the tree are raised again here; one handler instance is reused so that
		/// removal matches the subscription.
		/// </summary>
		private void ChildChanged(object sender, CollectionChangedArgs e)
		{
			NotifyChange(sender, "Limits", e);
			IChange iChange = e.Element as IChange;
			if (e.Action == System.ComponentModel.CollectionChangeAction.Add)
			{
				if ( childChanged == null )
					childChanged = new ChangedHandler(GrandChildChanged);
				iChange.Changed += childChanged;
			}
			else if (e.Action == System.ComponentModel.CollectionChangeAction.Remove)
			{
				iChange.Changed -= childChanged;
			}
		}

		private void GrandChildChanged(object sender, ChangedArgs e)
		{
			RaiseChangeEvent(e);
		}

		private ChangedHandler childChanged;

		internal LimitCollection parentCollection;
		public LimitCollection ParentCollection
		{
			get { return parentCollection; }
		}

		public bool HasChildLimits
		{
			get { return limits != null && limits.Count > 0; }
		}

		/// <summary>
		/// Override for display purposes to inform the user of what the limit is
		/// </summary>
		public virtual string SummaryText
		{
			get { return null; }
		}

		public string NameAndSummary
		{
			get 
			{
				return SummaryText == null ? Name : string.Format("{0}, ({1})", Name, SummaryText);
			}
		}

		public virtual ValidationResult Validate(ValidationContext context)
		{
			ArgumentGuard.Check(context, "context");
			return InnerValidate(context);
		}

		/// <summary>
		/// Returns the first child result that is not Valid; with no children the limit is Valid.
		/// </summary>
		private ValidationResult InnerValidate(ValidationContext context)
		{
			ArgumentGuard.Check(context, "context");
			if (HasChildLimits)
			{
				foreach (Limit limit in limits)
				{
					ValidationResult result = limit.Validate(context);
					if (result != ValidationResult.Valid)
						return result;
				}
			}
			return ValidationResult.Valid;
		}

		public virtual ValidationResult Granted(ValidationContext context)
		{
			ArgumentGuard.Check(context, "context");
			return InnerGranted(context);
		}

		private ValidationResult InnerGranted(ValidationContext context)
		{
			if ( HasChildLimits )
			{
				foreach ( Limit limit in limits )
				{
					ValidationResult result = limit.Granted(context);
					if ( result != ValidationResult.Valid )
						return result;
				}
			}
			return ValidationResult.Valid;
		}

		public virtual ValidationOutcome GetOutcome(ValidationContext context)
		{
			return InnerGetOutcome(context);
		}

		private ValidationOutcome InnerGetOutcome(ValidationContext context)
		{
			if (HasChildLimits)
			{
				// With children, the collection filters their granted features; without children
				// the outcome is ValidationOutcome.Empty.
				return limits.FilterGrantedFeatures(context);
			}
			return ValidationOutcome.Empty;
		}

		internal bool WriteXml(XmlWriter writer, XmlOptions options)
		{
			ArgumentGuard.Check(writer, "writer");

			writer.WriteStartElement("Limit");

			writer.WriteAttributeString("type", XmlTypeName());

			// netType is written for externally loaded types or subclasses from another assembly,
			// so that ReadLimit can find them again.
			if ( netTypeName != null 
				|| GetType().Assembly.FullName != typeof(Limit).Assembly.FullName)
				writer.WriteAttributeString("netType", QualifiedTypeName);

			writer.WriteAttributeString("id", limitId);

			// Subclass attributes and content come before the child Limit elements; a false result
			// stops writing with the element still open.
			if (!WriteXmlContent(writer, options)) return false;

			if (HasChildLimits)
			{
				foreach (Limit limit in limits)
				{
					if (!limit.WriteXml(writer, options)) return false;
				}
			}
			writer.WriteEndElement();

			return true;
		}

		internal bool ReadXml(XmlReader reader)
		{
			ArgumentGuard.Check(reader, "reader");

			reader.MoveToContent();

			if (reader.Name != "Limit")
				return false;

			string text = reader.GetAttribute("type");
			if (text == null)
				throw new SecureLicenseException("E_MissingXmlAttribute", "type", "Limit");

			// The type attribute must match XmlTypeName exactly, compared case-sensitively with
			// invariant culture.
			if (0 != string.Compare(text, XmlTypeName(), false, System.Globalization.CultureInfo.InvariantCulture))
				throw new SecureLicenseException("E_LimitValueMismatch", text, "type");

			limitId = reader.GetAttribute("id");
			if ( limitId == null )
				limitId = Guid.NewGuid().ToString("N");

			// ReadXmlContent reads the attributes and is responsible for moving the reader past
			// this element.
			if (!ReadXmlContent(reader)) return false;

			return true;
		}

		protected bool ReadChildLimit(XmlReader reader)
		{
			Limit limit = ReadLimit(reader, license);
			if (limit != null)
			{
				Limits.Add(limit);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads Limit children through ReadChildLimit, skips other start tags and consumes the
		/// first end tag; an empty element is just consumed.
		/// </summary>
		protected bool ReadChildLimits(XmlReader reader)
		{
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return true;
            }
            
            reader.Read();
			reader.MoveToContent();

			while (!reader.EOF)
			{
				if (reader.IsStartElement())
				{
					if (reader.Name == "Limit")
					{
						if ( !ReadChildLimit(reader) )
							return false;
					}
					else
						reader.Read();
				}
				else
				{
					reader.Read();
					break;
				}
			}
			return true;
		}

		/// <summary>
		/// netType takes precedence over type. Returns null for a non-Limit element, a missing type
		/// or a failed read; the license is set before ReadXml so that nested limits read by
		/// ReadChildLimit receive it too.
		/// </summary>
		internal static Limit ReadLimit(XmlReader reader, SecureLicense license)
		{
			reader.MoveToContent();
			if (reader.IsStartElement() && reader.Name == "Limit")
			{
				String typeName = reader.GetAttribute("netType");
				if (typeName == null)
					typeName = reader.GetAttribute("type");
				if (typeName == null)
					return null;

				Limit limit = CreateByName(typeName);
				if ( limit != null)
					limit.License = license;
				if (limit == null || !limit.ReadXml(reader)) return null;

				return limit;
			}
			return null;
		}

		protected internal virtual String XmlTypeName()
		{
			// Example: "LicenseServerLimit" gives "LicenseServer"; a class name that does not end
			// in "Limit" falls back to Name.
			String temp = GetType().Name;
			if ( temp.EndsWith("Limit") )
				return temp.Substring(0, temp.Length - 5);
			else 
				return Name;
		}

		protected void EnsureWritable()
		{
			// A limit with no license is always writable; otherwise the check is left to the
			// license's CheckVersion.
			if (license != null)
				license.CheckVersion();
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public int GetIndex()
		{
			int index = 0;
			if (license == null) return -1;
			return FindIndex(license.Limits, this, ref index);

		}

		private static int FindIndex(LimitCollection limits, Limit limit, ref int index)
		{
			foreach (Limit temp in limits)
			{
				if (temp == limit) return index;

				index++;

				if (temp.HasChildLimits)
				{
					int result = FindIndex(temp.Limits, limit, ref index);
					if (result != -1)
						return result;
				}
			}
			return -1;
		}

		[ReflectionPermission(SecurityAction.Demand)]
		public static Limit CreateByName(string name)
		{
			ArgumentGuard.Check(name, "name");

            if (name != null)
            {
                switch (name)
                {
                    case "Activation":
                        return new ActivationLimit();

                    case "Application":
                        return new ApplicationLimit();

                    case "Beta":
                        return new BetaLimit();

                    case "Floating":
                        return new FloatingLimit();

                    case "Designtime":
                        return new DesigntimeLimit();

                    case "Runtime":
                        return new RuntimeLimit();

                    case "DomainName":
                        return new DomainNameLimit();

                    case "IPAddress":
                        return new IPAddressLimit();


                    case "LicenseServer":
                        return new LicenseServerLimit();

                    case "Or":
                        return new OrLimit();

                    case "OS":
                        return new OSLimit();

                    case "Publisher":
                        return new PublisherLimit();

                    case "Registration":
                        return new RegistrationLimit();

                    case "Script":
                        return new ScriptLimit();

                    case "Service":
                        return new ServiceLimit();

                    case "Sessions":
                        return new SessionsLimit();

                    case "Splash":
                        return new SplashLimit();

                    case "Time":
                        return new TimeLimit();

                    case "TimeServer":
                        return new TimeServerLimit();

                    case "Trial":
                        return new TrialLimit();

                    case "Upgrade":
                        return new UpgradeLimit();

                    case "Use":
                        return new UseLimit();

                    case "Version":
                        return new VersionLimit();
                    
                }
            }
			Limit limit = null;
            bool externalLoaded = false;
            
			try
			{
				Type limitType = null;
                if (name.IndexOf('.') == -1)
                {
                    limitType = Assembly.GetExecutingAssembly().GetType(typeof(Limit).Namespace + '.' + name + "Limit", false, true);
                    if (limitType == null)
                        limitType = Type.GetType(typeof(Limit).Namespace + '.' + name + "Limit," + Assembly.GetExecutingAssembly().GetName().Name, false, true);
                }
                if ( limitType == null )
                {
                    limitType = TypeLoader.GetTypeFromString(name, true);
                    externalLoaded = true;
                }
				// The type must exist and derive from Limit, or the name is reported as a missing
				// limit.
				if (limitType == null || !typeof(Limit).IsAssignableFrom(limitType))
					throw new SecureLicenseException("E_LimitDoesNotExist", name);
				limit = Activator.CreateInstance(limitType) as Limit;

                if (externalLoaded)
                    limit.netTypeName = name;
			}
            catch (LicenseException)
            {
                throw;
            }
			catch ( Exception e )
			{
				throw new SecureLicenseException("E_LimitDoesNotExist", e, name);
			}

			return limit;
		}

		void IChange.Refresh()
		{
			this.Refresh();
		}

		protected internal virtual void Refresh()
		{
			if (HasChildLimits)
			{
				foreach (Limit limit in limits)
				{
					limit.Refresh();
				}
			}
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Limits of unrelated types are ordered by position in the shared license, or otherwise by
		/// Name. Limits of related types are compared by their XML with every id attribute removed,
		/// so limits that differ only in their own or their children's ids compare as 0.
		/// </summary>
		public virtual int CompareTo(Limit limit)
		{
			if (!GetType().IsAssignableFrom(limit.GetType()))
			{
				if (limit.License == License && License != null )
					return License.Limits.GetIndexOf(this).CompareTo(License.Limits.GetIndexOf(limit));
				else
				return Name.CompareTo(limit.Name);
			}
			
			StringBuilder builder1 = new StringBuilder();
			StringBuilder builder2 = new StringBuilder();
			using (StringWriter writer1 = new StringWriter(builder1))
			{
				XmlTextWriter xml1 = new XmlTextWriter(writer1);
				WriteXml(xml1, XmlOptions.Write);
				xml1.Close();
			}
			using (StringWriter writer2 = new StringWriter(builder2))
			{
				XmlTextWriter xml2 = new XmlTextWriter(writer2);
				limit.WriteXml(xml2, XmlOptions.Write);
				xml2.Close();
			}

			StringBuilder builder = builder1;
			// strip out ids before comparing
			while (true)
			{
				String str = builder.ToString();

				int index = str.IndexOf(" id=\"");
				while (index > -1)
				{
					// The closing quote is searched after the five-character prefix, and the
					// removal covers the leading space through that quote, so ` id="ab"`
					// disappears entirely; with no closing quote the search moves past the prefix.
					int index2 = str.IndexOf("\"", index + 5);
					if (index2 != -1)
					{
						builder.Remove(index, (index2 - index) + 1);
						str = builder.ToString();
					}
					else
						index += 5;
					index = str.IndexOf(" id=\"", index);
				}

				if (builder == builder2)
					break;
				builder = builder2;
			}

			return builder1.ToString().CompareTo(builder2.ToString());
		}



		int IComparable.CompareTo(object obj)
		{
			if (obj == null)
				return 1;
			if (!(obj is Limit)) 
				throw new InvalidCastException();

			Limit limit = obj as Limit;
			return  CompareTo(limit);
		}

		object ICloneable.Clone()
		{
			// Makes a new instance of the same type through its parameterless constructor and
			// fills it by an XML round trip; its License stays unset because ReadXml never assigns
			// one.
			Limit newLimit = Activator.CreateInstance(GetType()) as Limit;

			StringBuilder sb = new StringBuilder();
			using (StringWriter writer = new StringWriter(sb))
			{
				XmlTextWriter xml = new XmlTextWriter(writer);
				WriteXml(xml, XmlOptions.Write);
				xml.Close();
			}
			XmlTextReader xmlIn = new XmlTextReader(sb.ToString(), XmlNodeType.Element, null);
			newLimit.ReadXml(xmlIn);
			xmlIn.Close();
			// The clone and all its descendants get fresh GUIDs, so their ids do not repeat the
			// source's.
			SwitchIdsOnClone(newLimit);
			return newLimit;
		}

		private void SwitchIdsOnClone(Limit newLimit)
		{
			newLimit.LimitId = Guid.NewGuid().ToString("N");
			if (newLimit.HasChildLimits)
			{
				foreach (Limit child in newLimit.Limits)
					SwitchIdsOnClone(child);
			}
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			using (StringWriter writer = new StringWriter())
			{
				XmlTextWriter xml = new XmlTextWriter(writer);
				WriteXml(xml, XmlOptions.Write);
				// The whole limit, children included, is stored as a single XML string under
				// "Limit".
				info.AddValue("Limit", writer.ToString());
			}
		}

		private Limit(SerializationInfo info, StreamingContext context)
		{
			XmlTextReader xmlIn = new XmlTextReader(info.GetString("Limit"), XmlNodeType.Element, null);
			// DTD processing is prohibited and no resolver is used, so no external resources are
			// fetched when parsing the stored XML.
			xmlIn.DtdProcessing = DtdProcessing.Prohibit;
			xmlIn.XmlResolver = null;
			ReadXml(xmlIn);
		}
    }

}
