using System;

namespace PageTypeBuilder
{
    public interface IPageTypeResolver
    {
        /// <summary>
        /// Gets the class that pages of the page type are read as, or null where there is none.
        /// </summary>
        /// <param name="pageTypeID">The page type's ID.</param>
        Type GetTypeForPageType(int pageTypeID);
    }
}
