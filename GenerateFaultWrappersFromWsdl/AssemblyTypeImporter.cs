/*
 * Scans every type in an assembly for XmlTypeAttribute and builds a dictionary from each type's
 * XML qualified name to its full CLR type name, which TypeMappings exposes. Anonymous types are
 * named by their XmlRootAttribute element instead. Types lacking the needed attribute are skipped,
 * and Import can be called for several assemblies to merge them into one dictionary.
 */
#region

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

#endregion

namespace GenerateFaultWrappersFromWsdl
{
    internal class AssemblyTypeImporter
    {
        private Dictionary<XmlQualifiedName, string> mTypeMappings = new Dictionary<XmlQualifiedName, string>();

        public AssemblyTypeImporter()
        {
            mTypeMappings = new Dictionary<XmlQualifiedName, string>();
        }

        public Dictionary<XmlQualifiedName, string> TypeMappings
        {
            get { return mTypeMappings; }
        }

        public void Import(Assembly assembly)
        {
            foreach (Type clazz in assembly.GetTypes())
            {
                // Passing true also finds the attribute when it is declared on a base class.
                object[] attributes = clazz.GetCustomAttributes(typeof (XmlTypeAttribute), true);

                if (attributes == null || attributes.Length == 0) continue;

                string typeName;
                string ns;

                XmlTypeAttribute a = (XmlTypeAttribute) attributes[0];

                // An anonymous type has no schema type name of its own, so the element name and
                // namespace from XmlRootAttribute identify it; without that attribute the class is
                // skipped.
                if (a.AnonymousType)
                {
                    attributes = clazz.GetCustomAttributes(typeof (XmlRootAttribute), true);

                    if (attributes == null || attributes.Length == 0) continue;

                    XmlRootAttribute asRoot = (XmlRootAttribute) attributes[0];

                    typeName = asRoot.ElementName;
                    ns = asRoot.Namespace;
                }
                else
                {
                    typeName = a.TypeName;
                    ns = a.Namespace;
                }

                // A null or empty name falls back to the simple class name, so a class Order with
                // only a namespace set maps to Order in that namespace.
                if (typeName == null || typeName == String.Empty) typeName = clazz.Name;

                // The indexer overwrites, so a later type with the same qualified name replaces an
                // earlier one instead of throwing.
                mTypeMappings[new XmlQualifiedName(typeName, ns)] = clazz.FullName;
            }
        }
    }
}
