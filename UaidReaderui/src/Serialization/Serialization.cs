/*
 * Reflection helpers for exporting document data. WriteObjectAsCsv walks an object's DataMember
 * properties in Order and writes each string as a label,value line, recursing into collections.
 * SaveImages encodes byte-array image properties as JPEG files. Both catch any exception, log it
 * and return false instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Media.Imaging;
using UaidReader.Abstraction;
using UaidReader.Core.Serialization;

namespace UaidReader.ui.Serialization
{
	public static class Serialization
	{
		/// <summary>
		/// Returns the single attribute of type T, inherited ones included; SingleOrDefault throws
		/// when more than one is applied.
		/// </summary>
		private static bool GetCustomAttribute<T>(this MemberInfo minfo, out T attribute)
		{
			attribute = (T)(minfo?.GetCustomAttributes(typeof(T), true)?.SingleOrDefault());
			return attribute != null;
		}

		//Забрати всі свойства обєкта
		private static PropertyInfo[] GetPropertiesAll(this Type type)
		{
			// Public members come from the whole hierarchy, while non-public ones are added per
			// type, each where it is declared, while walking base classes, because GetProperties
			// does not return private members of base types.
			var infos = new List<PropertyInfo>(type.GetProperties(BindingFlags.Instance | BindingFlags.Public));
			for (; type != null; type = type.BaseType)
				infos.AddRange(type.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
			return infos.ToArray();
		}

		//Вибрати всі свойства з атрибутами і відсортувати їх по Order
		private static PropertyInfo[] OrderByDataMember(this PropertyInfo[] properties)
		{
			// Keeps only properties that declare DataMember themselves. OrderBy is stable, so
			// properties with equal Order keep the order GetPropertiesAll produced.
			return properties.Where(property => property.IsDefined(typeof(DataMemberAttribute), false)).OrderBy(property =>
			{
				return property.GetCustomAttribute(out DataMemberAttribute dmAttr) ? dmAttr.Order : -1;
			}).ToArray();
		}

		private static string StringToCsv(this string aText)
		{
			// Doubles quotes, then wraps the text in quotes if it holds a comma, semicolon,
			// newline or quote: a"b becomes a""b and then "a""b".
			var text = aText.Replace("\"", "\"\"");
			if (text.Any(c => (c == ',' || c == ';' || c == '\n' || c == '"')))
				text = '\"' + text + '\"';
			return text;
		}

		private static void WriteCsvLines(object graph, TextWriter writer)
		{
			// A null graph, including a null item inside a collection, throws
			// ArgumentNullException, which WriteObjectAsCsv turns into false.
			var type = graph?.GetType() ?? throw new ArgumentNullException(nameof(graph));

			foreach (var property in OrderByDataMember(GetPropertiesAll(type)))
			{
				var value = property.GetValue(graph);
				// The label is the Description Text, else the DataMember Name, else the property
				// name; values that are neither strings nor collections write nothing.
				if (value is string str)
				{
					if (property.GetCustomAttribute(out DescriptionAttribute attr))
					{
						writer.Write(attr.Text);
					}
					else if (property.GetCustomAttribute(out DataMemberAttribute dmAttr))
					{
						writer.Write(dmAttr.Name);
					}
					else
					{
						writer.Write(property.Name);
					}

					writer.Write($",{StringToCsv(str)}\r\n");
				}
				else if (value is ICollection collection)
				{
					// Each item's own DataMember strings are written inline, so nested collections
					// are flattened into the same list of lines.
					foreach (var item in collection)
					{
						WriteCsvLines(item, writer);
					}
				}
			}
		}

		public static bool WriteObjectAsCsv(this object graph, Stream output)
		{
			try
			{
				if (graph?.GetType() == null)
					throw new ArgumentNullException(nameof(graph));

				// Text is encoded with code page 1251; disposing the writer also closes the output
				// stream.
				using (var writer = new StreamWriter(output, Encoding.GetEncoding(1251)))
				{
					WriteCsvLines(graph, writer);
					writer.Flush();
				}

				return true;
			}
			catch (Exception e)
			{
				LogHelper.Log("WriteObjectAsCsv Exception:" + e.Message);
				return false;
			}
		}

		//для вивантаження даних в файл автоіденбтифікації
		public static bool SaveImages(this IPersonalData graph, string dir)
		{
			try
			{
				var converter = new Converters.BufferToImageSource();

				// Only public properties are scanned here, unlike the CSV path. Each byte array
				// marked ImageDataMember is decoded to a bitmap and saved as JPEG at dir plus
				// NameFormat filled with graph.Number, overwriting any existing file.
				foreach (PropertyInfo property in graph?.GetType()?.GetProperties())
				{
					if (property.GetCustomAttribute(out ImageDataMemberAttribute dmAttr))
					{
						if (property.GetValue(graph) is byte[] buffer)
						{
							var image = converter.Convert(buffer, null, null, null) as BitmapSource;
							var path = $"{dir}/{string.Format(dmAttr.NameFormat, graph.Number)}";

							using (var jpeg = File.Create(path))
							{
								var encoder = new JpegBitmapEncoder();
								encoder.Frames.Add(BitmapFrame.Create(image));
								encoder.Save(jpeg);
							}
						}
					}
				}
				return true;
			}
			catch (Exception e)
			{
				LogHelper.Log("SaveImages Exception:" + e.Message);
				return false;
			}
		}
	}
}
