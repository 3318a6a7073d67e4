using System;
using EPiServer.Core;

namespace PageTypeBuilder
{
    /// <summary>
    /// The base class of a site's page classes.
    /// </summary>
    public class TypedPageData : PageData
    {
        /// <summary>
        /// Creates an instance of typedType that holds the page's data, so that it reads as the same page.
        /// </summary>
        public static PageData ToTyped(PageData page, Type typedType)
        {
            PageData typedPage = (PageData)Activator.CreateInstance(typedType);
            typedPage.ShallowCopy(page);
            return typedPage;
        }
    }
}
