namespace LicenseApp.Common
{
    /// <summary>
    /// The core library's INotifyPropertyChanged base, under the name the view models use.
    /// </summary>
    public class BindableBase : UaidReader.Common.BindableBase
    {
    }
}
