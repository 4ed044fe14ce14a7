using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Text;
using System.Windows.Forms;

namespace DeployLX.Licensing.v3
{
    /// <summary>
    /// Tokenized Resource Manager
    /// Provides a wrapper around the ResourceManager Class that allows for
    /// loading resources not only from the current assembly, but any assembly
    /// in the current call stack. Resource names may be passed with a
    /// leading # sign in the form of #Resourcename
    /// </summary>
    internal sealed class StringLocalizer 
    {         
        string ResourceFile;

        private Hashtable Managers = new Hashtable();

        public StringLocalizer() {}

        /// <summary>
        /// Pass in the Resource base name used to look up resources.
        /// </summary>
        /// <param name="ResourceName">The name of the resource.  This is the name prefix of the resource string</param>
        public StringLocalizer(string ResourceName)
        {
            this.ResourceFile = ResourceName;
        }
            
        /// <summary>
        /// Property holding the static Resource Name
        /// </summary>
        public string ResourceName 
        {
            get { return ResourceFile; }
        }
    
        /// <summary>
        /// Retrieves a resource by string name. The method looks in the Resource
        /// based on the ResourceName set when this object was created.
        /// In addition it looks for any resource in the
        /// assemblies of the call stack for the current resource value.
        /// </summary>
        /// <param name="name">The Name of the Resource to load</param>
        /// <param name="UseCallStack">
        /// Determines whether we use assemblies based on the executing call stacks
        /// or only the executing assembly. Stack assemblies are looked up first.
        /// </param>
        /// <param name="Params">Optional parameters that are passed **in order and embedded** into the resource string</param>
        /// <returns>Resource retrieved string or any resource embedded in the assembly based on a call stack look</returns>
        public string Localize(string name, bool UseCallStack, params object[] Params)
        {
            if(name == null) return null;

            ArgumentValidator.AssertNotNull(ResourceFile, "this.ResourceName");

            // strip leading # if passed in
            if(name.Length > 0 && name[0] == '#') name = name.Substring(1);

            RequestContext objContext = ContextStore.CurrentContext;
            if( objContext != null && objContext.StackTrace != null )
            {
                var cxt = FindResource(name, objContext.StackTrace, UseCallStack, Params);
                if(cxt != name) return cxt;
            }

            StackTrace trace = new StackTrace(1, false);
            return FindResource(name, trace, UseCallStack, Params);
        }

        private string FindResource(string ResourceName, StackTrace trace, bool UseCallStack, object[] Params)
        {
            // Frames are read from index iCount - 1 down to 0, so the outermost caller is tried
            // first and the caller at frame 0 last. With UseCallStack false only frame 0 is
            // checked.
            StackFrame[] frames = trace.GetFrames();

            int iCount = !UseCallStack ? 1 : trace.FrameCount;

            // Cache resource assembly so we have to lookup only once for each stack instance
            ResourceManager manager = null;
            // The first frame's assembly name is kept as a second base name to try in every other
            // assembly, for resources named after the caller rather than after ResourceFile.
            Assembly a = GetFrameAssembly(frames, 0);
            string firstAssemblyName = a == null ? null : GetAssemblyName(a);

            string res = ResourceName;
            ArrayList processedAssemblies = new ArrayList();
            for (int i = iCount - 1; i >= 0; --i)
            {
                Assembly a2 = null;
                a2 = GetFrameAssembly(frames, i);

                // Visited assemblies are tracked by hash code, so each assembly is queried at most
                // once per lookup even if many frames share it.
                if (a2 == null || processedAssemblies.Contains(a2.GetHashCode())) // Visited!
                    continue;

                processedAssemblies.Add(a2.GetHashCode());

                string aName = a2.FullName;

                // skip core framework assemblies resources
                if (a2 == null || a2 is AssemblyBuilder ||
                     aName.StartsWith("mscorlib") ||
                     aName.StartsWith("System") ||
                     aName.StartsWith("Microsoft.") ||
                     aName.StartsWith("vshost"))
                    continue;

                // The cache is keyed by assembly hash code and lives as long as this instance. A
                // plain object marks an assembly known to have no matching resource, so later
                // calls skip it without scanning again.
                object cachedResource = Managers[a2.GetHashCode()];
                if (cachedResource is null)
                {
                    // Base names are tried in order: ResourceFile, then the first frame's assembly
                    // name, then this assembly's own name.
                    manager = LookupResourceInAssembly(ResourceFile, a2);

                    if (manager == null && a != null && a != a2)
                        manager = LookupResourceInAssembly(firstAssemblyName, a2);

                    if (manager == null)
                        manager = LookupResourceInAssembly(GetAssemblyName(a2), a2);

                    if (manager != null) 
                    {
                        Managers[a2.GetHashCode()] = manager;
                    }
                    else 
                    {
                        Managers[a2.GetHashCode()] = new object();
                        continue;
                    }
                }
                else
                {
                    manager = cachedResource as ResourceManager;
                    if (manager == null)
                        continue;
                }

                try
                {
                    // GetString returns null for a missing key and throws when no resource set or
                    // satellite is found. Both cases move on to the next assembly.
                    res = manager.GetString(ResourceName);
                }
                catch(FileNotFoundException e)
                {
                    // skip to next satellite assembly
                    continue;
                }
                catch(MissingManifestResourceException e)
                {
                    // skip to next satellite assembly
                    continue;
                }
                catch(Exception e)
                {
                    // skip to next satellite assembly
                    continue;
                }
            
                // found a resource value
                if (res != ResourceName && res != null)
                {   
                    // string.Format throws FormatException when the resource text has more {n}
                    // placeholders than Params holds. That exception is not caught here.
                    if (Params == null || Params.Length == 0)
                        return res;
                    else
                        return string.Format(res, Params);
                }
            }
    
            // When no assembly knows the key, the key itself is returned without the '#'. Callers
            // detect "not found" by comparing against the name they passed in.
            return ResourceName;
        }

        private static string GetAssemblyName(Assembly a2)
        {
            var n2 = a2.FullName;
            n2 = n2.Substring(0, n2.IndexOf(',')).Trim();
            return n2.Replace(' ', '_');
        }   

        /// <summary>
        /// Returns the assembly declaring the method of the given stack frame.
        /// Returns null if it cannot be determined.
        /// </summary>
        /// <param name="frames"></param>
        /// <param name="curFrame"></param>
        /// <returns></returns>
        private static Assembly GetFrameAssembly(StackFrame[] frames, int curFrame)
        {
            Assembly a = null;
            try
            {
                // A frame with no method or no declaring type (for example a global method) throws
                // here, and that is reported as null.
                a = frames[curFrame].GetMethod().DeclaringType.Assembly;
            }
            catch
            {
            }
            return a;

        }

        private static Assembly GetFirstExecutingAssembly(StackFrame[] frames, ref int curFrame)
        {
            Assembly a = null;
            Assembly thisAssembly = Assembly.GetExecutingAssembly();            
            while( curFrame < frames.Length)
            {
                a = GetFrameAssembly(frames, curFrame);
                if (a == null || a == thisAssembly)
                {
                    curFrame++;
                    continue;
                }
                return a;
            }
            return null;
        }

        /// <summary>
        /// Returns a resource manager for the first matching resource in an assembly
        /// </summary>
        /// <param name="BaseResourceName"></param>
        /// <param name="LookupAssembly"></param>
        /// <returns></returns>
        private ResourceManager LookupResourceInAssembly(string BaseResourceName, Assembly LookupAssembly)
        {                        
            ResourceManager rm = null;
            string[] resourcenames = LookupAssembly.GetManifestResourceNames();
            foreach(string s in resourcenames )
            {
                // find a resource name that starts with our one
                if (s.Length - 10 >= BaseResourceName.Length && 
                    string.Compare(s, s.Length - BaseResourceName.Length - 10,BaseResourceName,0, BaseResourceName.Length,true) == 0)
                {
                    rm = new ResourceManager(s.Substring( 0, s.Length - 10), LookupAssembly);                    
                    // This writes the cache entry directly. The caller writes it again, so a match
                    // is cached either way.
                    this.Managers[LookupAssembly.GetHashCode()] = rm;
                    break;
                }                    
            }
  
            return rm;
        }

        public void LocalizeObject(object TargetObject, bool UseCallStack, bool recursive, params object[] Params)
        {
            ArrayList ProcessedObjects = new ArrayList();
            ResolveObject(TargetObject,UseCallStack,recursive,ProcessedObjects,null, Params);
        }

        ///<summary>
        /// Replaces all properties and fields that have a resource prefix (#) with the 
        /// value of the resource. Searches current call stack assemblies for the
        /// resource.
        /// Supports only strong types, no support for Dictionaries.
        /// </summary>
        /// <param name="TargetObject">Any object that can be processed with reflection</param>
        /// <param name="recursion">Recursive to also resolve any embedded objects/collections</param>
        /// <param name="Params"></param>
        private void ResolveObject(object TargetObject, bool UseCallStack, bool recursion, ArrayList ProcessedObjects, string OnlyProcessObject, object[] Params)
        {
            // ProcessedObjects guards against cycles in the object graph. Contains uses Equals, so
            // two distinct objects that compare equal are only processed once.
            if(TargetObject == null || ProcessedObjects.Contains(TargetObject))
                return;

            ProcessedObjects.Add(TargetObject);            
            
            // GetProperty and GetField are binder flags, not filters. Methods, events and
            // constructors also come back and are ignored by the type checks below.
            MemberInfo[] Members = TargetObject.GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.GetField);
            object[] oNoParm = new Object[0];
            foreach(MemberInfo Member in Members)
            {
                PropertyInfo PInfo = Member as PropertyInfo;
                if(PInfo != null)
                {
                    // Only readable and writable string properties without index parameters are
                    // translated. A value is changed only when a translation was found, so an
                    // unknown key keeps its '#'.
                    if(PInfo.PropertyType == typeof(string) && PInfo.CanWrite && PInfo.CanRead && PInfo.GetIndexParameters().Length == 0)
                    {
                        string sValue = PInfo.GetValue(TargetObject,oNoParm ) as string;
                        if(sValue != null && sValue.Length > 1 && sValue[0] == '#' )
                        {
                            string sValue2 = sValue.Substring(1);
                            sValue = Localize(sValue2,UseCallStack, Params);
                            if(sValue != sValue2)
                                PInfo.SetValue(TargetObject, sValue, oNoParm );
                        }
                    }
                }
                else
                {
                    FieldInfo FInfo = Member as FieldInfo;
                    if(FInfo != null && FInfo.FieldType == typeof(string))
                    {
                        string sValue = FInfo.GetValue(TargetObject) as string;
                        if(sValue != null && sValue.Length > 1 && sValue[0] == '#')
                        {                            
                            string sValue2 = sValue.Substring(1);
                            sValue = Localize(sValue2,UseCallStack, Params);
                            if(sValue != sValue2)
                                FInfo.SetValue(TargetObject,sValue);                            
                        }
                    }
                }
            }
           
            if (recursion)
            {
                // Recursion happens after all of this object's own strings are done. Getters that
                // throw, including indexers called without arguments, are silently skipped.
                foreach(MemberInfo Member in Members)
                {
                
                    PropertyInfo PInfo = Member as PropertyInfo;
                    if(PInfo != null)
                    {
                        if (!PInfo.CanRead || PInfo.PropertyType.IsValueType || PInfo.PropertyType == typeof(string)) continue;

                        try
                        {
                            object oObject = PInfo.GetValue(TargetObject,oNoParm);
                            ResolveObjectRecursive(UseCallStack,ProcessedObjects,OnlyProcessObject,Params,oObject);
                        }
                        catch{}
                    }                
                    else 
                    {
                        FieldInfo FInfo = Member as FieldInfo;
                        if(FInfo != null)
                        {
                            if (FInfo.FieldType.IsValueType || FInfo.FieldType == typeof(string)) continue;

                            try
                            {
                                object oObject = FInfo.GetValue(TargetObject);
                                ResolveObjectRecursive(UseCallStack,ProcessedObjects,OnlyProcessObject,Params,oObject);
                            }
                            catch{}
                        }
                    }
                }
            }
        }

        private void ResolveObjectRecursive(bool UseCallStack, ArrayList ProcessedObjects, string OnlyProcessObject, object[] Params, object oObject)
        {
            // Collections are walked element by element. Each element is passed on only if the
            // collection's type, not the element's type, matches OnlyProcessObject.
            if (oObject is IEnumerable)
            {
                foreach (object o in (IEnumerable)oObject)
                {
                    if (oObject != null && (OnlyProcessObject == null || TypeInheritsFrom(oObject.GetType(), OnlyProcessObject)))
                        ResolveObject(o, UseCallStack, true, ProcessedObjects, OnlyProcessObject, Params);
                }
            }
            else
            {
                if (oObject != null && (OnlyProcessObject == null || TypeInheritsFrom(oObject.GetType(), OnlyProcessObject)))
                    ResolveObject(oObject, UseCallStack, true, ProcessedObjects, OnlyProcessObject, Params);
            }
        }

        /// <summary>
        /// Matches by simple type name along the base chain. System.Object itself is never
        /// compared.
        /// </summary>
        private static bool TypeInheritsFrom(Type t, string onlyProcessObject)
        {
            while (t != null)
            {
                if (t.Name == onlyProcessObject)
                    return true;
                t = t.BaseType;
                if (t == typeof(object))
                    break;
            }
            return false;
        }

        public void LocalizeControls(Control control, bool UseCallStack, bool recursive, params object[] Params)
        {
            ArrayList ProcessedControls = new ArrayList();

            ResolveControl(control, UseCallStack, recursive, Params, ProcessedControls);
        }

        private void ResolveControl(Control ctrl, bool UseCallStack, bool recursion, object[] Params, ArrayList ProcessedControls)
        {
            // A control is added to ProcessedControls only when recursing, so the duplicate check
            // only applies to recursive walks.
            if (ctrl is null || ProcessedControls.Contains(ctrl)) 
                return;

            if (IsLocalizationKey(ctrl.Text)) 
            {
                // The text is replaced even when no translation exists. In that case the '#' is
                // dropped and the bare key is shown.
                ctrl.Text = Localize(ctrl.Text.Substring(1), UseCallStack, Params);
            }

            // recurse into child controls only when requested
            if (recursion) 
            {
                ProcessedControls.Add(ctrl);

                foreach( Control child in ctrl.Controls )
                {
                    ResolveControl(child, UseCallStack, true, Params, ProcessedControls);
                }

            }
        }

        /// <summary>
        /// A single "#" is not treated as a key, because there must be at least one character after
        /// it.
        /// </summary>
        public static bool IsLocalizationKey(string s)
        {
            if (s != null && s.Length > 1 && s[0] == '#')
                return true;

            return false;
        }
    }
}
