namespace Asn1.Attributes
{
    /// <summary>
    /// Marks an application-class tag. Nothing shown here reads OutOfOrder.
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
