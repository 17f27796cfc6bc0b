namespace Asn1.Attributes
{
    /// <summary>
    /// Marks an application-class tag. ParcerContext reads OutOfOrder: the tagged elements may then come in any order.
    /// </summary>
    public class ApplicationAttribute : Asn1NoteAttribute
    {
        public bool OutOfOrder { get; set; }

        public ApplicationAttribute(int Tag)
        {
            Class = Asn1Class.Application;
            this.Tag = Tag;
        }
    }
}
