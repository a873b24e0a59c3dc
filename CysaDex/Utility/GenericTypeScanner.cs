/*
 * Reflection scan that creates an instance of each concrete, non-generic type with a public
 * parameterless constructor that implements interface T or can be assigned to class T. It returns
 * the instances keyed by their type. With no list given, it scans all assemblies loaded in the
 * current AppDomain, but only assemblies whose file location lies under the folder checked below.
 * An error while reading or creating types in one assembly is written to Trace and ends the scan
 * of that assembly, keeping what was already added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace CysaDex.Utility
{
    public class GenericTypeScanner
    {
        public static Dictionary<Type, T> Scan<T>(List<Assembly> foundAssembList = null)
            where T : class
        {
            Dictionary<Type, T> result = new Dictionary<Type, T>();

            if (foundAssembList == null)
            {
                foundAssembList = new List<System.Reflection.Assembly>();
                foundAssembList.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            }
            foreach (Assembly assembly in foundAssembList)
            {
                try
                {
                    // With the usual trailing separator, GetParent of the base directory returns
                    // that folder itself, so Parent moves one level up; for example, \Suite\bin\
                    // gives \Suite. An assembly whose Location throws ends up in the catch below.
                    if (!assembly.Location.Contains(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName))
                        continue;
                    Type[] types = assembly.GetTypes();
                    object obj = null;
                    foreach (Type type in types)
                    {
                        if (type.IsAbstract == true || type.IsGenericType == true ||
                             type.GetConstructor(Type.EmptyTypes) == null)
                        {
                            continue;
                        }
                        if (typeof(T).IsInterface)
                        {
                            // For interface T, a type matches when it implements an interface with
                            // T's full name.
                            if (type.GetInterface(typeof(T).FullName) != null)
                            {
                                obj = assembly.CreateInstance(type.FullName);
                                if (null != obj)
                                {
                                    // Add throws on a duplicate type key, which ends the scan of
                                    // the current assembly; this can happen when a supplied list
                                    // contains the same assembly twice.
                                    result.Add(type, obj as T);
                                }
                            }
                        }
                        else
                        {
                            if (!typeof(T).IsAssignableFrom(type))
                            {
                                continue;
                            }

                            obj = assembly.CreateInstance(type.FullName);
                            if (null == obj)
                            {
                                continue;
                            }
                            // IsAssignableFrom is true for T itself, so a concrete, constructible
                            // T is included along with its subclasses.
                            result.Add(type, obj as T);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }

            }

            return result;
        }
    }
}
