/*
 * Writes any object as indented XML with DataContractSerializer, reporting success as a bool
 * instead of throwing. The two attributes mark fields or properties with a description text or an
 * image name format; each can be applied once per member and isn't inherited.
 */
using System.Xml;
using System.IO;
using System.Runtime.Serialization;
using System;

namespace UaidReader.Core.Serialization
{
  public static class Serialization
  {
    public static bool WriteObjectAsXml(this object graph, Stream output)
    {
      try
      {
        // Uses the runtime type; a null graph passes a null type, which makes the constructor
        // throw, and the catch below turns that into false.
        DataContractSerializer serializer = new DataContractSerializer(graph?.GetType());
        XmlWriterSettings settings = new XmlWriterSettings { Indent = true, IndentChars = "  " };

        // Disposing the writer flushes it; with default CloseOutput the caller's stream stays
        // open.
        using (XmlWriter xmlWriter = XmlWriter.Create(output, settings))
        {
          serializer.WriteObject(xmlWriter, graph);
        }
        return true;
      }
      catch (Exception exc)
      {
        // Every failure, whether in type setup or in writing, is logged and reported as false, so
        // callers must check the result.
        LogHelper.Log("WriteObjectAsXml Exception:" + exc.Message);
        return false;
      }
    }
  }

  [AttributeUsage(AttributeTargets.Field
                 | AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
  public sealed class DescriptionAttribute : Attribute
  {
    public string Text { get; set; }
  }

  [AttributeUsage(AttributeTargets.Field
                 | AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
  public sealed class ImageDataMemberAttribute : Attribute
  {
    /// <summary>
    /// Defaults to "{0}".
    /// </summary>
    public string NameFormat { get; set; } = "{0}";
  }
}
