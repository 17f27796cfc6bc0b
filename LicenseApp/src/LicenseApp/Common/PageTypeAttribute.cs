using System;

namespace LicenseApp.Common
{
    /// <summary>
    /// Names the page NavigationManager shows for a view model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PageTypeAttribute : Attribute
    {
        public Type PageType { get; }

        public PageTypeAttribute(Type pageType)
        {
            PageType = pageType;
        }
    }
}
