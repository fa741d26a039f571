/*
 * Converts objects to and from XML by reflection, without XmlSerializer. SerializeRecursive writes
 * an element named after the object's type and recurses into public read/write properties and
 * non-readonly public fields. It writes atomic values as text and arrays as lowercase-named
 * children. Deserialize walks back the other way, matching each child element to a member by name
 * and recursing with that member's declared type. ShouldSerialize is the single filter for both
 * directions, and StringToEnum reads back the names that enum ToString writes. A File attribute on
 * an element makes Deserialize load that node's content from another file.
 */
using System;
using System.Xml;
using System.Collections;
using System.Reflection;
using System.Xml.Serialization;



namespace Microsoft.MobileDevices.Utils.Xml
{
    public class XmlHelper
    {
        private const string fileTag = "File";

        /// <summary>
        /// The root element takes the object's runtime type name; for example, a Settings instance
        /// is saved as a Settings element.
        /// </summary>
        public static void Serialize(string fileName, object obj)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode node = Serialize(doc, obj);
            doc.AppendChild(node);
            doc.Save(fileName);
        }

        /// <summary>
        /// obj must not be null, since calling GetType on it supplies the element name.
        /// </summary>
        public static XmlNode Serialize(XmlDocument doc, object obj)
        {
            return XmlHelper.SerializeRecursive(doc, obj, obj.GetType().Name);
        }

        public static string Serialize(object obj)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode node = Serialize(doc, obj);
            return node.OuterXml;
        }

        public static object Deserialize(Type type, string fileName)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the loader does not fetch external DTDs or entities referenced by
            // the file.
            doc.XmlResolver = null;
            doc.Load(fileName);
            return Deserialize(type, doc.DocumentElement);
        }

        public static object Deserialize(Type type, XmlNode node)
        {
            // The attribute value is a file path. The node's whole content is then taken from that
            // file's root element, which may itself redirect again.
            XmlNode fileNode = node.Attributes[fileTag];
            if (fileNode != null)
            {
                return Deserialize(type, fileNode.InnerText);
            }

            object obj;
            if (type.IsEnum)
            {
                // Enums are tested before the IConvertible branch because enums are value types
                // implementing IConvertible, and they must be read by name.
                obj = StringToEnum(type, node.InnerText);
            }
            else if ((type.IsValueType) && (Misc.ImplementsInterface(type, typeof(IConvertible))))
            {
                // A null provider makes the conversion use the current culture, matching the
                // culture that ToString used when writing.
                obj = Convert.ChangeType(node.InnerText, type, null);// Convert the string to the appropriate atomic value
            }
            else
            {
                if (type.IsArray)
                {
                    // Deserialize a collection
                    Type t = GetTypeOfElement(type);
                    // The children's element names are not checked; every child node is read as
                    // the element type, in document order.
                    Array arr = Array.CreateInstance(t, node.ChildNodes.Count);
                    int i = 0;
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        object childObj = Deserialize(t, childNode);
                        arr.SetValue(childObj, i++);
                    }
                    obj = arr;
                }
                else if (type == typeof(System.String))
                {
                    obj = node.InnerText;
                }
                else
                {
                    // instantiate this object and populate it
                    obj = Activator.CreateInstance(type);

                    // handle all sub-node members
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        // Matches public members by exact, case-sensitive name and takes the first
                        // match. A name that matches only a method or event, or nothing at all,
                        // throws ArgumentException below.
                        MemberInfo[] members = type.GetMember(childNode.Name);
                        MemberInfo mi = members.Length > 0 ? members[0] : null;
                        MemberTypes mtype = mi != null ? mi.MemberType : MemberTypes.Custom;
                        FieldInfo fi = null;
                        PropertyInfo pi = null;

                        Type memberType;
                        if (mtype == MemberTypes.Field)
                        {
                            fi = (FieldInfo)mi;
                            memberType = fi.FieldType;
                        }
                        else if (mtype == MemberTypes.Property)
                        {
                            pi = (PropertyInfo)mi;
                            memberType = pi.PropertyType;
                        }
                        else
                        {
                            throw new ArgumentException("Xmlhelper.Deserialize() property or field named: " + childNode.Name + " not found", "type");
                        }

                        // The value is read before the filter is checked, so an element for a
                        // read-only or ignored member must still parse, and its value is then
                        // dropped.
                        object member = Deserialize(memberType, childNode);

                        if (mtype == MemberTypes.Field && ShouldDeserialize(fi))
                        {
                            fi.SetValue(obj, member);
                        }
                        else if (mtype == MemberTypes.Property && ShouldDeserialize(pi))
                        {
                            pi.SetValue(obj, member, null);
                        }
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// Removes the first "[]" from the array's assembly-qualified name and resolves the rest:
        /// System.Int32[] gives System.Int32, and int[][] gives int[]. The array type's own
        /// assembly name is used, and Type.GetType returns null for a name it cannot resolve.
        /// </summary>
        private static Type GetTypeOfElement(Type type)
        {
            // This is a lot harder than it looks!
            string arrayName = type.FullName + ", " + type.Assembly.GetName().FullName;
            int bracketPos = arrayName.IndexOf("[]");
            arrayName = arrayName.Remove(bracketPos, 2);
            Type t = Type.GetType(arrayName);
            return t;
        }


        private static XmlNode SerializeRecursive(XmlDocument doc, object obj, string name)
        {
            XmlNode node = null;
            if (obj != null)
            {
                Type type = obj.GetType();
                node = doc.CreateElement(name);
                // Primitives, enums, DateTime and decimal are value types implementing
                // IConvertible, so they, like strings, are written as their ToString text.
                if ((type.IsValueType && Misc.ImplementsInterface(type, typeof(IConvertible))) || type == typeof(String))
                {
                    node.InnerText = obj.ToString();
                }
                else
                {
                    if (type == typeof(ArrayList))
                    {
                        throw new ArgumentException("ArrayList is not supported for serialization, use [] in stead");
                    }
                    // Every array type derives directly from Array, so this branch catches arrays
                    // whatever their element type.
                    if (type.BaseType == typeof(Array))
                    {
                        // Serialize a collection
                        Array arr = (Array)obj;
                        Type t = GetTypeOfElement(type);

                        // An empty array produces no element at all, so on reading, the member
                        // keeps its constructor value instead of becoming an empty array.
                        if (arr.Length == 0)
                        {
                            node = null;
                        }
                        else
                        {
                            foreach (object childObj in arr)
                            {
                                // Child elements are named after the lowercased element type, for
                                // example "int32" or "string"; Deserialize ignores these names.
                                string childObjName = t.Name.ToLower();
                                if ((t.IsValueType) || (t == typeof(String)))
                                {
                                    childObjName = childObjName.ToLower();
                                }

                                XmlNode childNode = SerializeRecursive(node.OwnerDocument, childObj, childObjName);
                                // Null entries produce no child, so an array of three with one
                                // null reads back with two elements.
                                if (childNode != null)
                                {
                                    node.AppendChild(childNode);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Serialize the members
                        FieldInfo[] fields = type.GetFields();
                        foreach (FieldInfo fi in fields)
                        {
                            if (ShouldSerialize(fi))
                            {
                                object member = fi.GetValue(obj);
                                XmlNode childNode = SerializeRecursive(node.OwnerDocument, member, fi.Name);
                                if (childNode != null)
                                {
                                    node.AppendChild(childNode);
                                }
                            }
                        }

                        PropertyInfo[] props = type.GetProperties();
                        foreach (PropertyInfo pi in props)
                        {
                            if (ShouldSerialize(pi))
                            {
                                object member = pi.GetValue(obj, null);
                                XmlNode childNode = SerializeRecursive(node.OwnerDocument, member, pi.Name);
                                if (childNode != null)
                                {
                                    node.AppendChild(childNode);
                                }
                            }
                        }
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// Properties need both a getter and a setter, and readonly fields are skipped. Other
        /// members pass unless they carry exactly XmlIgnoreAttribute declared directly; subclasses
        /// of that attribute are not matched.
        /// </summary>
        private static bool ShouldSerialize(MemberInfo member)
        {
            bool serializeMember = true;

            // non settable property should not be serialized
            if (member.MemberType == MemberTypes.Property &&
                ((((PropertyInfo)member).CanRead == false) ||
                 (((PropertyInfo)member).CanWrite == false)))
            {
                serializeMember = false;
            }
            // readonly field should not be serialized
            else if (member.MemberType == MemberTypes.Field && ((FieldInfo)member).IsInitOnly)
            {
                serializeMember = false;
            }
            else
            {
                // Do not handle if the component has [XmlIgnore] attribute
                object[] attrs = member.GetCustomAttributes(false);
                foreach (object attr in attrs)
                {
                    if (attr.GetType() == typeof(XmlIgnoreAttribute))
                    {
                        serializeMember = false;
                        break;
                    }
                }
            }

            return serializeMember;
        }

        /// <summary>
        /// Sharing one rule keeps writing and reading symmetric, so a member that is written out is
        /// the same member that is set on read.
        /// </summary>
        private static bool ShouldDeserialize(MemberInfo member)
        {
            return ShouldSerialize(member);
        }

        /// <summary>
        /// Prevents instantiation; all members are static.
        /// </summary>
        private XmlHelper() { }


        /// <summary>
        /// Scans the defined values 0 to 999 first, comparing each value's ToString with the text.
        /// For example, with Red = 0 and Blue = 5, "Blue" matches at i = 5. Text that matches none
        /// of them, such as negative values or combined flags, falls through to Enum.Parse, which
        /// is case-sensitive here.
        /// </summary>
        public static object StringToEnum(Type type, String value)
        {
            const Int32 enumMax = 1000;
            for (Int32 i = 0; i < enumMax; ++i)
                if (Enum.IsDefined(type, i))
                {
                    object result = Enum.ToObject(type, i);
                    if (value == result.ToString())
                        return result;
                }

            try
            {
                return Enum.Parse(type, value); // negative, large and combined flag values, as ToString writes them
            }
            catch (ArgumentException)
            {
            }
            // A parse failure becomes an ArgumentException that names the value parameter.
            throw new ArgumentException("invalid enum: " + value, "value");
        }
    }
}
