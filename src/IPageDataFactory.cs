/*
 * Declares the page factory's calls: saving with or without an access level, reading one page or a
 * page's children (optionally in one language), keeping only published children, and converting
 * plain pages to their classes.
 */
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace PageTypeBuilder
{
    /// <summary>
    /// Saves and reads CMS pages, handing each page back as the class that its page type resolves to.
    /// </summary>
    public interface IPageDataFactory
    {
        PageReference Save(PageData pageData, SaveAction saveAction);
        PageReference Save(PageData pageData, SaveAction saveAction, AccessLevel accessLevel);
        PageData GetPage(PageReference pageReference);
        PageData GetPage(PageReference pageReference, ILanguageSelector languageSelector);
        PageDataCollection GetChildren(PageReference pageReference);
        PageDataCollection GetChildren(PageReference pageReference, ILanguageSelector languageSelector);
        PageDataCollection GetPublishedChildren(PageReference pageReference);
        PageData ConvertToTyped(PageData pageData);
        PageDataCollection ConvertToTyped(IEnumerable<PageData> pageDataCollection);
        /// <summary>
        /// T must derive from PageData and have a public parameterless constructor.
        /// </summary>
        List<T> GetPublishedChildrenOfPageType<T>(PageReference pageReference) where T : PageData, new();
    }
}
