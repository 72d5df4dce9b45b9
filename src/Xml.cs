using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Hydrurga {
    /// <summary>
    /// Writes a value as an XML file and reads it back, public field by public field. A list or a
    /// dictionary is a run of repeated elements; a null field has no element and reads back null.
    /// </summary>
    public static class Xml {
        /// <summary>
        /// Stands a type that has no settable fields (SourceType) for one that has (TargetType).
        /// </summary>
        public interface IMapper {
            Type SourceType { get; }
            Type TargetType { get; }
            object ToTarget(object Value);
            object ToSource(object Value);
        }
        public static T ReadFile<T>(string Path, IMapper[] Mappers) {
            XDocument Document = XDocument.Load(Path, LoadOptions.PreserveWhitespace);
            return (T)Read(typeof(T), Document.Root, Mappers);
        }
        public static void WriteFile<T>(string Path, Encoding Encoding, T Value, IMapper[] Mappers) {
            XmlWriterSettings Settings = new XmlWriterSettings() {
                Encoding = Encoding,
                Indent = true,
                // Keeps a CR in a text from being read back as a plain line feed.
                NewLineHandling = NewLineHandling.Entitize
            };
            using (XmlWriter Writer = XmlWriter.Create(Path, Settings)) {
                new XDocument(Write(ElementName(typeof(T)), typeof(T), Value, Mappers)).Save(Writer);
            }
        }
        private static string ElementName(Type Type) {
            return Type.IsGenericType ? Type.Name.Substring(0, Type.Name.IndexOf('`')) : Type.Name;
        }
        /// <summary>
        /// The item type of a list or a dictionary, or null for any other type.
        /// </summary>
        private static Type ItemType(Type Type) {
            Type Collection = Type.GetInterfaces().FirstOrDefault(
                i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
            return Collection == null ? null : Collection.GetGenericArguments()[0];
        }
        private static XElement Write(string Name, Type Type, object Value, IMapper[] Mappers) {
            IMapper Mapper = Mappers.FirstOrDefault(m => m.SourceType == Type);
            if (Mapper != null) {
                Type = Mapper.TargetType;
                Value = Mapper.ToTarget(Value);
            }
            XElement Element = new XElement(Name);
            Type Item = ItemType(Type);
            if (Type == typeof(string) || Type.IsPrimitive) {
                Element.Value = Convert.ToString(Value, CultureInfo.InvariantCulture);
            } else if (Item != null) {
                foreach (object o in (IEnumerable)Value) {
                    Element.Add(Write(ElementName(Item), Item, o, Mappers));
                }
            } else {
                foreach (FieldInfo Field in Type.GetFields(BindingFlags.Public | BindingFlags.Instance)) {
                    object FieldValue = Field.GetValue(Value);
                    if (FieldValue != null) {
                        Element.Add(Write(Field.Name, Field.FieldType, FieldValue, Mappers));
                    }
                }
            }
            return Element;
        }
        private static object Read(Type Type, XElement Element, IMapper[] Mappers) {
            IMapper Mapper = Mappers.FirstOrDefault(m => m.SourceType == Type);
            if (Mapper != null) {
                return Mapper.ToSource(Read(Mapper.TargetType, Element, Mappers));
            }
            if (Type == typeof(string)) {
                return Element.Value;
            }
            if (Type.IsPrimitive) {
                return Convert.ChangeType(Element.Value, Type, CultureInfo.InvariantCulture);
            }
            object Value = Activator.CreateInstance(Type);
            Type Item = ItemType(Type);
            if (Item != null) {
                MethodInfo Add = typeof(ICollection<>).MakeGenericType(Item).GetMethod("Add");
                foreach (XElement Child in Element.Elements()) {
                    Add.Invoke(Value, new object[] { Read(Item, Child, Mappers) });
                }
            } else {
                foreach (XElement Child in Element.Elements()) {
                    FieldInfo Field = Type.GetField(Child.Name.LocalName);
                    Field.SetValue(Value, Read(Field.FieldType, Child, Mappers));
                }
            }
            return Value;
        }
    }
}
