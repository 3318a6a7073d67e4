using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using System.Collections;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace PageTypeBuilder
{
    public class PageDataFactory : IPageDataFactory
    {
        private static PageDataFactory _instance;
        private IPageDataStore _store = new EPiServerPageStore();
        private IPageTypeResolver _typeResolver = new ReflectionPageTypeResolver();

        /// <summary>
        /// Used to optionally override the EPiServer method Page.CheckPublishedStatus
        /// </summary>
        private Func<PageData, PagePublishedStatus, bool> _checkPublishedStatusMethod = CallPageCheckPublishedStatus;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static PageDataFactory Instance
        {
            get
            {
                // The instance is created on first access and then shared, so the setters called
                // on Instance affect every later caller.
                if (_instance == null)
                {
                    _instance = new PageDataFactory();
                }

                return _instance;
            }
        }

        public PageDataFactory()
        {

        }

        /// <summary>
        /// Set a IPageDataStore
        /// </summary>
        /// <param name="pageDataStore">The page data store.</param>
        public void SetStoreInstance(IPageDataStore pageDataStore)
        {
            this._store = pageDataStore;
        }

        /// <summary>
        /// Set a IPageTypeResolver
        /// </summary>
        /// <param name="resolver">The resolver.</param>
        public void SetPageTypeResolverInstance(IPageTypeResolver resolver)
        {
            this._typeResolver = resolver;
        }

        /// <summary>
        /// Sets a custom method for page published status check to be consulted with
        /// in GetPublishedChildren method
        /// </summary>
        /// <param name="method">The method that will be called to ensure a PageData is published</param>
        public void SetCheckPublishedStatusMethod(Func<PageData, PagePublishedStatus, bool> method)
        {
            // Only GetPublishedChildren, and GetPublishedChildrenOfPageType through it, consult
            // this delegate. The other Get methods never filter.
            _checkPublishedStatusMethod = method;
        }
        #region IPageDataFactory Members

        /// <summary>
        /// Saves the specified page data.
        /// </summary>
        /// <param name="pageData">The page data.</param>
        public PageReference Save(PageData pageData, SaveAction saveAction)
        {
            // Saving passes the page straight to the store without converting it first.
            return this._store.Save(pageData, saveAction);
        }

        /// <summary>
        /// Saves the specified page data.
        /// </summary>
        /// <param name="pageData">The page data.</param>
        /// <param name="saveAction">The save action.</param>
        /// <param name="accessLevel">An object indicating the right to save the page</param>
        public PageReference Save(PageData pageData, SaveAction saveAction, AccessLevel accessLevel)
        {
            return this._store.Save(pageData, saveAction, accessLevel);
        }

        /// <summary>
        /// Gets the page.
        /// </summary>
        /// <param name="pageReference">The page reference.</param>
        public PageData GetPage(PageReference pageReference)
        {
            return ConvertToTyped(this._store.GetPage(pageReference));
        }

        public PageData GetPage(PageReference pageReference, ILanguageSelector languageSelector)
        {
            return ConvertToTyped(this._store.GetPage(pageReference, languageSelector));
        }

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <param name="pageReference">The page reference.</param>
        public PageDataCollection GetChildren(PageReference pageReference)
        {
            return ConvertToTyped(this._store.GetChildren(pageReference));
        }

        public PageDataCollection GetChildren(PageReference pageReference, ILanguageSelector languageSelector)
        {
            return ConvertToTyped(this._store.GetChildren(pageReference, languageSelector));
        }


        public PageDataCollection GetPublishedChildren(PageReference pageReference)
        {
            // This uses the overload without a language selector, so the store decides which
            // language version is returned.
            PageDataCollection orgCollection = this._store.GetChildren(pageReference);

            // The publish check runs on the untyped pages from the store, before conversion. The
            // query is lazy, so the check only runs when ConvertToTyped enumerates it.
            var filteredChildren = from page in orgCollection
                                   where _checkPublishedStatusMethod(page, PagePublishedStatus.Published)
                                   select page;

            return ConvertToTyped(filteredChildren);
        }

        /// <summary>
        /// Convert a given PageData to a typed version of itself
        /// </summary>
        /// <param name="pageData"></param>
        public PageData ConvertToTyped(PageData pageData)
        {
            // pageData must not be null, because PageTypeID is read before anything else. A null
            // page from the store therefore fails here instead of being returned.
            Type targetType = this._typeResolver.GetTypeForPageType(pageData.PageTypeID);
            
            // Fallback to original if no type can be resolved
            if (targetType == null)
            {
                return pageData;
            }

            // Don't convert if already in correct type
            if (pageData.GetType() == targetType)
            {
                return pageData;
            }

            return TypedPageData.ToTyped(pageData, targetType);
        }

        /// <summary>
        /// Convert PageData objects in a collection to a typed version of itself
        /// </summary>
        /// <param name="pageDataCollection"></param>
        public PageDataCollection ConvertToTyped(IEnumerable<PageData> pageDataCollection)
        {
            PageDataCollection typedCollection = new PageDataCollection();

            // Output order matches input order, one page per input page. An empty input gives an
            // empty collection, not null.
            foreach (PageData originalPage in pageDataCollection)
            {
                typedCollection.Add(ConvertToTyped(originalPage));
            }

            return typedCollection;
        }

        private static bool CallPageCheckPublishedStatus(PageData pageToCheck, PagePublishedStatus status)
        {
            // This is the default check, which defers to the page's own published status logic.
            return pageToCheck.CheckPublishedStatus(status);
        }

        public List<T> GetPublishedChildrenOfPageType<T>(PageReference pageReference)
            where T:PageData, new()
        {
            var pageList = new List<T>();
            PageDataCollection pageDataCollection = this.GetPublishedChildren(pageReference);
            PageDataCollection convertedPages = ConvertToTyped(pageDataCollection);
            foreach (PageData page in convertedPages)
            {
                // Pages whose resolved class is not T or a subclass of T are dropped, including
                // pages left untyped because no class was resolved.
                if (page is T)
                {
                    pageList.Add((T)page);
                }
            }

            return pageList;
        }
        #endregion
    }
}
