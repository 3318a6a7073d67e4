/*
 * Declares page save, fetch and child-listing operations, each with and without an extra
 * access-level or language argument. EPiServerPageStore fulfils it by forwarding each call to
 * DataFactory.
 */
using EPiServer.DataAbstraction;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace PageTypeBuilder
{
    public interface IPageDataStore
    {
        PageReference Save(PageData pageToSave, SaveAction saveAction);
        PageReference Save(PageData pageToSave, SaveAction saveAction, AccessLevel accessLevel);
        PageData GetPage(PageReference pageReference);
        PageData GetPage(PageReference pageReference, ILanguageSelector languageSelector);
        PageDataCollection GetChildren(PageReference pageReference);
        PageDataCollection GetChildren(PageReference pageReference, ILanguageSelector languageSelector);
    }
}
