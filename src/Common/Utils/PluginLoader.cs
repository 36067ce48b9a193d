/*
 * Loads every matching library in the application's base folder once, caches it in a static list,
 * and creates the type whose short name the static table maps from a key. GetInstance must run
 * first because it builds the singleton, table and list that Create reads.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using System.IO;

namespace Common.Utils
{
    /// <summary>
    /// Each closed type, such as PluginLoader&lt;X&gt;, has its own static instance, table and
    /// list.
    /// </summary>
    public class PluginLoader<T>
    {
        private static PluginLoader<T> _instance;
        /// <summary>
        /// Maps the key passed to Create to the short type name that is searched for.
        /// </summary>
        private static System.Collections.Hashtable hs;
        private static List<Assembly> AssemblyList;
        private PluginLoader() { }

        static PluginLoader()
        {
            _instance = null;
            hs = null;
            AssemblyList = null;
        }

        public static PluginLoader<T> GetInstance()
        {
            EnsureInstance();
            return _instance;
        }

        private static void EnsureInstance()
        {
            if (_instance == null)
            {
                _instance = new PluginLoader<T>();
                AssemblyList = new List<Assembly>();
                hs = new System.Collections.Hashtable();
                hs[Licensing.LicenseGuard.DecodeBase64Unicode("MgA=")] = Licensing.LicenseGuard.DecodeBase64Unicode("QQBoAFMAZQByAHYAaQBjAGUA");
                hs[Licensing.LicenseGuard.DecodeBase64Unicode("NQA=")] = Licensing.LicenseGuard.DecodeBase64Unicode("TwB0ADMA");
            }
        }

        public T Create(string key, List<object> argumentList)
        {
            // The folder is scanned only while the list is empty, so later calls reuse the cached
            // assemblies.
            if (AssemblyList.Count == 0)
            {
                string[] files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory);

                for (int i = 0; i < files.Length; i++)
                {
                    if (Path.GetExtension(files[i]).IndexOf(Licensing.LicenseGuard.DecodeBase64Unicode("bABsAA==")) != -1)
                    {
                        try
                        {
                            Assembly asm = Assembly.LoadFrom(files[i]);

                            AssemblyList.Add(asm);
                        }
                        catch (BadImageFormatException)
                        {
                            // A native library with the same extension is not an assembly; skip it.
                        }
                    }
                }
            }

            if (AssemblyList.Count > 0)
            {
                bool flag = false;

                Assembly assembly = null;
                String nObject = "";

                for (int i = 0; i < AssemblyList.Count; i++)
                {

                    if (flag)
                        break;

                    Type[] types;
                    try
                    {
                        types = AssemblyList[i].GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        // A type whose dependency is missing can't load; search the ones that did.
                        types = Array.FindAll(e.Types, t => t != null);
                    }
                    for (int j = 0; j < types.Length; j++)
                    {
                        // Compares the text after the last separator with the mapped name; with no
                        // separator LastIndexOf gives -1, so the whole name is compared. The first
                        // match in load order wins.
                        if (types[j].FullName.Substring(types[j].FullName.LastIndexOf(Licensing.LicenseGuard.DecodeBase64Unicode("LgA=")) + 1) == hs[key].ToString())
                        {
                            assembly = AssemblyList[i];
                            nObject = types[j].FullName;
                            flag = true;
                            break;
                        }
                    }
                }
                if (nObject != "" && assembly != null)
                {
                    Type type = assembly.GetType(nObject);
                    object[] parameters = new object[1];
                    parameters[0] = argumentList;
                    // The type needs a constructor whose only parameter is the argument list, and
                    // the instance must cast to T, or this throws.
                    return (T)Activator.CreateInstance(type, parameters);
                }
                else
                {
                    return default(T);
                }
            }
            else
                return default(T);

        }
    }
}
