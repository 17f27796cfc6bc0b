/*
 * A plain class holding a tag number; it doesn't derive from Attribute, so it can't be applied
 * with bracket syntax.
 */
namespace UaidReader.Core.Attributes
{
  class TaggedAttribute
  {
    public int TagNo { get; set; }
  }
}
