/*
 * An empty bindable class with no members of its own.
 */
using UaidReader.Abstraction;
using UaidReader.Common;

namespace UaidReader.ui.Themes
{
    public class GlobalResources : BindableBase
    {
    }
}
