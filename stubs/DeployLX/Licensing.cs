// Stand-in for the rest of the licensing library that the nine files in
// DeployLX/Licensing/v3 and VLicense name: plain types, called members only.
// The licence provider `co` refuses every licence: there is no licence, key, trial or date here.
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace DeployLX.Licensing.v3
{
    /// <summary>The licence provider: it grants nothing, so validation always fails.</summary>
    public sealed class co : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            if (allowExceptions)
                throw new LicenseException(type, instance, Messages.Format("E_NoLicense", type == null ? null : type.FullName));
            return null;
        }
    }

    /// <summary>A validated licence. None is ever made by the provider above.</summary>
    public class SecureLicense : License
    {
        private readonly LimitCollection _limits;

        internal SecureLicense()
        {
            _limits = new LimitCollection(this, null);
        }

        public override string LicenseKey { get { return LicenseId; } }
        public override void Dispose() { }

        public string LicenseId { get; internal set; }
        public string Signature { get; internal set; }
        public bool IsActivated { get; internal set; }
        public bool IsUnlocked { get; internal set; }
        public bool IsTrial { get; internal set; }
        public bool IsReadOnly { get; internal set; }
        public TrialHistory HistoryStart { get; internal set; }
        internal LicenseFile LicenseFile { get; set; }
        internal LimitCollection Limits { get { return _limits; } }

        internal void CheckVersion()
        {
            if (IsReadOnly)
                throw new SecureLicenseException("E_ReadOnlyObject", "License");
        }

        internal void UpdateLimitChanged(CollectionChangedArgs e)
        {
            IChange change = e.Element as IChange;
            if (change != null)
                change.Refresh();
        }
    }

    public class TrialHistory
    {
        public TimeSpan TimeRemaining { get; internal set; }
    }

    internal class LicenseFile
    {
    }

    internal class SecureLicenseException : LicenseException
    {
        public SecureLicenseException(string errorId, params object[] args)
            : this(errorId, null, args)
        {
        }

        public SecureLicenseException(string errorId, Exception inner, params object[] args)
            : base(typeof(SecureLicense), null, Messages.Format(errorId, args), inner)
        {
            ErrorId = errorId;
        }

        public string ErrorId { get; private set; }
    }

    /// <summary>Message ids stay ids: the library's message texts are not part of this stand-in.</summary>
    internal static class Messages
    {
        public static string Format(string id, params object[] args)
        {
            if (args == null || args.Length == 0)
                return id;
            return id + ": " + string.Join(", ", Array.ConvertAll(args, a => Convert.ToString(a, CultureInfo.InvariantCulture)));
        }
    }

    internal static class LocalizerHelper
    {
        public static string Localize(string id, params object[] args)
        {
            return Messages.Format(id, args);
        }
    }

    internal static class ArgumentGuard
    {
        public static void Check(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }
    }

    internal static class ArgumentValidator
    {
        public static void AssertNotNull(object value, string name)
        {
            ArgumentGuard.Check(value, name);
        }
    }

    internal static class LicenseLocks
    {
        public static readonly object SyncRoot = new object();
    }

    internal static class TypeLoader
    {
        public static Type GetTypeFromString(string name, bool throwOnError)
        {
            return Type.GetType(name, throwOnError, true);
        }
    }

    internal static class MachineValidator
    {
        public static string Profile { get { return Environment.MachineName; } }

        public static int CompareProfiles(string first, string second, bool ignoreCase)
        {
            return string.Compare(first, second, ignoreCase, CultureInfo.InvariantCulture);
        }
    }

    internal static class ValueFormatter
    {
        public static int ToInt(string value) { return int.Parse(value, CultureInfo.InvariantCulture); }
        public static DateTime ToDateTime(string value) { return XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc); }
        public static string FromDateTime(DateTime value) { return XmlConvert.ToString(value, XmlDateTimeSerializationMode.Utc); }
        public static string EncodeValue(string value) { return Uri.EscapeDataString(value); }
        public static string DecodeValue(string value) { return Uri.UnescapeDataString(value); }
    }

    internal static class ColorCodec
    {
        public static string ToHtml(Color color) { return ColorTranslator.ToHtml(color); }
        public static Color FromHtml(string value) { return ColorTranslator.FromHtml(value); }
        public static Color Highlight(Color color, int amount) { return Shift(color, amount); }
        public static Color Shadow(Color color, int amount) { return Shift(color, -amount); }

        private static Color Shift(Color color, int amount)
        {
            return Color.FromArgb(color.A, Clamp(color.R + amount), Clamp(color.G + amount), Clamp(color.B + amount));
        }

        private static int Clamp(int value) { return Math.Max(0, Math.Min(255, value)); }
    }

    public enum ValidationResult { Valid, Invalid, Retry }

    internal enum ErrorSeverity { Low, Normal, High }

    internal enum XmlOptions { Write }

    internal enum SerializationOptions { Write }

    internal sealed class ValidationOutcome
    {
        public static readonly ValidationOutcome Empty = new ValidationOutcome();
    }

    internal class RequestContext
    {
        private readonly Hashtable _items = new Hashtable();
        public IDictionary Items { get { return _items; } }
        public StackTrace StackTrace { get; set; }
    }

    internal static class ContextStore
    {
        [ThreadStatic]
        private static RequestContext _current;
        public static RequestContext CurrentContext { get { return _current; } set { _current = value; } }
    }

    internal class RequestInfo
    {
        public bool DeveloperMode { get; set; }
    }

    internal class ValidationClock
    {
        public virtual DateTime CurrentDateAndTime { get { return DateTime.UtcNow; } }
    }

    internal class ServerResult
    {
        public bool Success { get; set; }
        public bool Retry { get; set; }
        public SecureLicense CopyLicense { get; set; }
        public Exception Exception { get; set; }
    }

    /// <summary>Validation state of one request. There is no licence server: every server call fails.</summary>
    internal class ValidationContext : ValidationClock
    {
        private readonly Hashtable _items = new Hashtable();
        private readonly ArrayList _records = new ArrayList();

        public ValidationContext()
        {
            RequestInfo = new RequestInfo();
        }

        public IDictionary Items { get { return _items; } }
        public RequestInfo RequestInfo { get; private set; }
        public IList Records { get { return _records; } }

        public ServerResult GetServerLicenseFile(string action, string server, Limit limit, object data, object state, bool retry)
        {
            return new ServerResult { Success = false, Exception = new SecureLicenseException("E_CannotValidateAtServer", server) };
        }

        public ValidationResult FinalValidate(LicenseFile file, string licenseId)
        {
            return ValidationResult.Invalid;
        }

        public void AddCustomRecord(ValidationRecord record)
        {
            _records.Add(record);
        }
    }

    internal class ValidationRecord
    {
        public ValidationRecord(string errorId, object limit, Exception exception, ErrorSeverity severity, params object[] args)
        {
            ErrorId = errorId;
            Limit = limit;
            Exception = exception;
            Severity = severity;
            Args = args;
            SubRecords = new ValidationRecordCollection();
        }

        public string ErrorId { get; private set; }
        public object Limit { get; private set; }
        public Exception Exception { get; private set; }
        public ErrorSeverity Severity { get; private set; }
        public object[] Args { get; private set; }
        public ValidationRecordCollection SubRecords { get; private set; }
    }

    internal class ValidationRecordCollection : CollectionBase
    {
        public ValidationRecord Add(string errorId, object limit, Exception exception, ErrorSeverity severity, params object[] args)
        {
            var record = new ValidationRecord(errorId, limit, exception, severity, args);
            List.Add(record);
            return record;
        }
    }

    internal delegate ValidationResult RequestCallback(ValidationContext context, bool addNoServerSuccess, object[] retryData);

    /// <summary>Runs a validation request on the thread pool and calls back when it ends.</summary>
    internal class AsyncRequest
    {
        public AsyncRequest(RequestCallback callback, ValidationContext context, bool addNoServerSuccess, object[] retryData, EventHandler userCallback)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                Result = callback(context, addNoServerSuccess, retryData);
                if (userCallback != null)
                    userCallback(this, EventArgs.Empty);
            });
        }

        public ValidationResult Result { get; private set; }
    }

    // Change notification.
    internal delegate void ChangedHandler(object sender, ChangedArgs e);

    internal delegate void CollectionChangedHandler(object sender, CollectionChangedArgs e);

    internal class ChangedArgs : EventArgs
    {
        public ChangedArgs(string name, object sender) : this(name, sender, null, CollectionChangeAction.Refresh) { }

        public ChangedArgs(string name, object sender, object element, CollectionChangeAction action)
        {
            Name = name;
            Sender = sender;
            Element = element;
            Action = action;
        }

        public string Name { get; set; }
        public object Sender { get; private set; }
        public object Element { get; private set; }
        public CollectionChangeAction Action { get; private set; }
    }

    internal class CollectionChangedArgs : EventArgs
    {
        public CollectionChangedArgs(CollectionChangeAction action, object element)
        {
            Action = action;
            Element = element;
        }

        public CollectionChangeAction Action { get; private set; }
        public object Element { get; private set; }
    }

    /// <summary>
    /// Limits raise ChangedHandler events and refresh; themes and bags keep events of their own, so
    /// both members have an empty default here.
    /// </summary>
    internal interface IChange
    {
        event ChangedHandler Changed { add { } remove { } }
        void Refresh() { }
    }

    internal delegate void TreeListNodeEventHandler(object sender, TreeListNodeEventArgs e);

    internal class TreeListNodeEventArgs : CollectionChangedArgs
    {
        public TreeListNodeEventArgs(CollectionChangeAction action, object element) : base(action, element) { }
    }

    /// <summary>A list that raises Changed for every item added or inserted.</summary>
    [Serializable]
    internal abstract class WithEventsCollection : CollectionBase
    {
        [field: NonSerialized]
        public event TreeListNodeEventHandler Changed;

        protected override void OnInsertComplete(int index, object value)
        {
            Raise(CollectionChangeAction.Add, value);
        }

        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            Raise(CollectionChangeAction.Add, newValue);
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            Raise(CollectionChangeAction.Remove, value);
        }

        private void Raise(CollectionChangeAction action, object element)
        {
            if (Changed != null)
                Changed(this, new TreeListNodeEventArgs(action, element));
        }
    }

    /// <summary>A list that tells its owner of every item added or removed.</summary>
    [Serializable]
    internal abstract class ChangeCollection : CollectionBase
    {
        [field: NonSerialized]
        public event CollectionChangedHandler Changed;

        public bool IsReadOnly { get; set; }

        protected override void OnInsertComplete(int index, object value) { Raise(CollectionChangeAction.Add, value); }
        protected override void OnRemoveComplete(int index, object value) { Raise(CollectionChangeAction.Remove, value); }

        private void Raise(CollectionChangeAction action, object element)
        {
            if (Changed != null)
                Changed(this, new CollectionChangedArgs(action, element));
        }

        public void Refresh()
        {
            foreach (object item in List)
            {
                IChange change = item as IChange;
                if (change != null)
                    change.Refresh();
            }
        }
    }

    [Serializable]
    internal sealed class UriCollection : ChangeCollection
    {
        public int Add(string uri) { return List.Add(uri); }
    }

    internal sealed class LimitCollection : ChangeCollection
    {
        public LimitCollection(SecureLicense license, Limit owner)
        {
            License = license;
            Owner = owner;
        }

        public SecureLicense License { get; set; }
        public Limit Owner { get; private set; }

        public int Add(Limit limit)
        {
            limit.parentCollection = this;
            return List.Add(limit);
        }

        public Limit GetById(string id)
        {
            foreach (Limit limit in List)
            {
                if (limit.LimitId == id)
                    return limit;
                if (limit.HasChildLimits)
                {
                    Limit child = limit.Limits.GetById(id);
                    if (child != null)
                        return child;
                }
            }
            return null;
        }

        public int GetIndexOf(Limit limit)
        {
            return limit.GetIndex();
        }

        public ValidationOutcome FilterGrantedFeatures(ValidationContext context)
        {
            return ValidationOutcome.Empty;
        }
    }

    internal interface IServerLimit
    {
    }

    /// <summary>A limit checked after the others; Validate hands on to ValidateCached.</summary>
    [Serializable]
    internal abstract class DelayedLimit : Limit
    {
        public override ValidationResult Validate(ValidationContext context)
        {
            ValidationResult result = base.Validate(context);
            return result != ValidationResult.Valid ? result : ValidateCached(context);
        }

        protected internal abstract ValidationResult ValidateCached(ValidationContext context);

        protected override bool WriteXmlContent(XmlWriter writer, XmlOptions options) { return true; }

        protected override bool ReadXmlContent(XmlReader reader) { return true; }
    }

    /// <summary>The library's other limit kinds: none is configured here, and none grants anything.</summary>
    [Serializable]
    internal abstract class PlainLimit : Limit
    {
        public override string Description { get { return Name; } }
        public override string Name { get { return XmlTypeName(); } }
        protected internal override string XmlTypeName() { return GetType().Name.Substring(0, GetType().Name.Length - 5); }
        public override ValidationResult Validate(ValidationContext context) { return ValidationResult.Invalid; }
        protected override bool WriteXmlContent(XmlWriter writer, XmlOptions options) { return true; }

        protected override bool ReadXmlContent(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return true;
            }
            return ReadChildLimits(reader);
        }
    }

    internal sealed class ActivationLimit : PlainLimit { }
    internal sealed class ApplicationLimit : PlainLimit { }
    internal sealed class BetaLimit : PlainLimit { }
    internal sealed class FloatingLimit : PlainLimit { }
    internal sealed class DesigntimeLimit : PlainLimit { }
    internal sealed class RuntimeLimit : PlainLimit { }
    internal sealed class DomainNameLimit : PlainLimit { }
    internal sealed class IPAddressLimit : PlainLimit { }
    internal sealed class OrLimit : PlainLimit { }
    internal sealed class OSLimit : PlainLimit { }
    internal sealed class PublisherLimit : PlainLimit { }
    internal sealed class RegistrationLimit : PlainLimit { }
    internal sealed class ScriptLimit : PlainLimit { }
    internal sealed class ServiceLimit : PlainLimit { }
    internal sealed class SessionsLimit : PlainLimit { }
    internal sealed class SplashLimit : PlainLimit { }
    internal sealed class TimeLimit : PlainLimit { }
    internal sealed class TimeServerLimit : PlainLimit { }
    internal sealed class TrialLimit : PlainLimit { }
    internal sealed class UpgradeLimit : PlainLimit { }
    internal sealed class UseLimit : PlainLimit { }
    internal sealed class VersionLimit : PlainLimit { }

    [Serializable]
    internal sealed class OSRecord
    {
        public string Product { get; set; }
        public Version MinVersion { get; set; }
    }

    internal class TreeListControl : System.Windows.Forms.Control
    {
    }

    // Themes.
    internal delegate void ThemeChangedHandler(object sender, ThemeChangeEventArgs e);

    internal class ThemeChangeEventArgs : EventArgs
    {
        public ThemeChangeEventArgs(string name, object sender) : this(name, sender, null, CollectionChangeAction.Refresh) { }

        public ThemeChangeEventArgs(string name, object sender, string key, CollectionChangeAction action)
        {
            Name = name;
            Key = key;
            Action = action;
            BubbleStack = new Stack();
            BubbleStack.Push(sender);
        }

        public string Name { get; set; }
        public string Key { get; private set; }
        public CollectionChangeAction Action { get; private set; }
        public Stack BubbleStack { get; private set; }
    }

    /// <summary>A bag whose entries are text, written as attributes of one element.</summary>
    [Serializable]
    internal abstract class TextBag : Bag
    {
        private readonly string _element;

        protected TextBag(string element) : base(element)
        {
            _element = element;
        }

        public string this[string name]
        {
            get { return FindValue(name) as string; }
            set { SetValue(name, value); }
        }

        internal override bool WriteXml(XmlWriter writer, SerializationOptions export)
        {
            if (!HasValues()) return true;
            writer.WriteStartElement(_element);
            foreach (DictionaryEntry item in Dictionary)
                writer.WriteAttributeString((string)item.Key, (string)item.Value);
            writer.WriteEndElement();
            return true;
        }

        internal override bool ReadXml(XmlReader reader)
        {
            EnsureWritable();
            Dictionary.Clear();
            if (reader.Name != _element) return false;
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    Dictionary[reader.Name] = reader.Value;
                } while (reader.MoveToNextAttribute());
            }
            reader.Read();
            return true;
        }
    }

    [Serializable]
    internal sealed class ImageBag : TextBag
    {
        public ImageBag() : base("Images") { }
    }

    [Serializable]
    internal sealed class PropertyBag : TextBag
    {
        public PropertyBag() : base("Properties") { }
    }

    /// <summary>A button skin: text values written as the attributes of its element.</summary>
    [Serializable]
    internal sealed class Skin
    {
        private readonly SkinValues _values = new SkinValues();

        public Skin() { }

        public Skin(Skin copy)
        {
            foreach (DictionaryEntry item in copy._values.Dictionary)
                _values.Dictionary.Add(item.Key, item.Value);
        }

        public event EventHandler Changed;

        public string this[string name]
        {
            get { return _values[name]; }
            set
            {
                _values[name] = value;
                if (Changed != null) Changed(this, EventArgs.Empty);
            }
        }

        public void Freeze() { _values.Freeze(); }

        public bool HasValues(bool deep) { return _values.HasValues(); }

        public bool WriteXml(XmlWriter writer, SerializationOptions export) { return _values.WriteXml(writer, export); }

        public bool ReadXml(XmlReader reader) { return _values.ReadXml(reader); }

        [Serializable]
        private sealed class SkinValues : TextBag
        {
            public SkinValues() : base("Skin") { }
        }
    }
}
