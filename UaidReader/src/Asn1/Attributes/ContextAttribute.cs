/*
 * Marks an element with a context-specific tag of the given number.
 */
namespace Asn1.Attributes
{
    public class ContextAttribute : Asn1NoteAttribute
    {
        public ContextAttribute(int Tag)
        {
            Class = Asn1Class.Context;
            this.Tag = Tag;
        }
    }
}
