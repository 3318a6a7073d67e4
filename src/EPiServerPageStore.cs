/*
 * Implements IPageDataStore by forwarding each of the six calls unchanged to the shared
 * DataFactory.Instance. It adds no caching, checks or conversion of its own, so its results and
 * exceptions are DataFactory's.
 */
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer;
using EPiServer.Security;

namespace PageTypeBuilder
{
    public class EPiServerPageStore : IPageDataStore
    {
        /// <summary>
        /// Passes the caller's access level through to DataFactory. The overload below omits it,
        /// leaving that choice to DataFactory's two-argument Save.
        /// </summary>
        public PageReference Save(PageData pageToSave, SaveAction saveAction, AccessLevel accessLevel)
        {
            return DataFactory.Instance.Save(pageToSave, saveAction, accessLevel);
        }

        public PageReference Save(PageData pageToSave, SaveAction saveAction)
        {
            return DataFactory.Instance.Save(pageToSave, saveAction);
        }

        public PageData GetPage(PageReference pageReference)
        {
            return DataFactory.Instance.GetPage(pageReference);
        }

        /// <summary>
        /// Both language-selector overloads hand the selector on as given. The selector-less
        /// overloads leave the choice of language to DataFactory.
        /// </summary>
        public PageData GetPage(PageReference pageReference, ILanguageSelector languageSelector)
        {
            return DataFactory.Instance.GetPage(pageReference, languageSelector);
        }

        public PageDataCollection GetChildren(PageReference pageReference)
        {
            return DataFactory.Instance.GetChildren(pageReference);
        }

        public PageDataCollection GetChildren(PageReference pageReference, ILanguageSelector languageSelector)
        {
            return DataFactory.Instance.GetChildren(pageReference, languageSelector);

        }
    }
}
