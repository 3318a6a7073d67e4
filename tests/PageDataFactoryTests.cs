/*
 * Checks PageDataFactory against the in-memory stubs, whose pages, page types and access setting
 * are process-wide static state shared by every test. The page types are saved once into static
 * fields. Each test saves its own parent and children through SavePage, so its pages never mix
 * with another test's. A test that lowers the access level restores it in a finally block. Tests
 * that swap the publish check, store or resolver build their own PageDataFactory rather than
 * changing Instance.
 */
using System;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;
using Xunit;

namespace PageTypeBuilder.Tests
{
    /// <summary>
    /// Named after the page types saved below, since ReflectionPageTypeResolver matches a page
    /// type's name to a non-abstract TypedPageData subclass of that name.
    /// </summary>
    public class ArticlePage : TypedPageData
    {
    }

    public class NewsPage : TypedPageData
    {
    }

    public class PageDataFactoryTests
    {
        /// <summary>
        /// Static initializers run in textual order, so in a fresh process these get IDs 1, 2 and
        /// 3; the third name has no class.
        /// </summary>
        private static readonly int _articleTypeID = SavePageType(nameof(ArticlePage));
        private static readonly int _newsTypeID = SavePageType(nameof(NewsPage));
        private static readonly int _typeWithNoClassID = SavePageType("PageTypeWithNoClass");
        private readonly PageDataFactory _factory = PageDataFactory.Instance;

        [Fact]
        public void Save_StoresThePage_AndRefusesASaveThatTheUserLacksAccessFor()
        {
            PageData page = new PageData { PageName = "Saved" };
            // The stub gives the page a new ID and writes it into page.PageLink, so later saves of
            // the same object update it rather than add a page.
            PageReference pageLink = _factory.Save(page, SaveAction.Publish);
            Assert.Equal("Saved", _factory.GetPage(pageLink).PageName);

            // Read | Edit is 5: an Edit check gives 5 & 4 = 4 and passes, while a Publish check
            // gives 5 & 16 = 0 and throws.
            DataFactory.Instance.CurrentUserAccess = AccessLevel.Read | AccessLevel.Edit;
            try
            {
                Assert.Equal(pageLink, _factory.Save(page, SaveAction.Save, AccessLevel.Edit));
                Assert.Throws<UnauthorizedAccessException>(() => _factory.Save(page, SaveAction.Publish, AccessLevel.Publish));
            }
            finally
            {
                // CurrentUserAccess lives on the shared DataFactory.Instance, so leaving it
                // lowered would refuse saves in other tests.
                DataFactory.Instance.CurrentUserAccess = AccessLevel.FullAccess;
            }
        }

        [Fact]
        public void GetPage_ReturnsThePageAsItsClass_AlsoInALanguage()
        {
            PageReference pageLink = SavePage(null, _articleTypeID, SaveAction.Publish, "en");
            // Reusing pageLink with another language adds a second version of the same page, which
            // the stub keys by ID and language.
            SavePage(null, _articleTypeID, SaveAction.Publish, "sv", pageLink);

            PageData page = _factory.GetPage(pageLink);
            PageData swedish = _factory.GetPage(pageLink, new LanguageSelector("sv"));

            Assert.IsType<ArticlePage>(page);
            Assert.Equal(pageLink, page.PageLink);
            // SavePage stores the language as PageName, so "en" shows that the read without a
            // selector gave the first saved version.
            Assert.Equal("en", page.PageName);
            Assert.IsType<ArticlePage>(swedish);
            Assert.Equal("sv", swedish.PageName);
        }

        [Fact]
        public void GetChildren_ReturnsTheChildrenAsTheirClasses_AlsoInALanguage()
        {
            PageReference parent = SavePage(null, _typeWithNoClassID, SaveAction.Publish);
            PageReference article = SavePage(parent, _articleTypeID, SaveAction.Publish, "en");
            SavePage(parent, _articleTypeID, SaveAction.Publish, "sv", article);
            SavePage(parent, _newsTypeID, SaveAction.Publish, "en");

            // The Swedish version shares the article's ID, so the unfiltered read lists the
            // article once, in saving order ahead of the news page.
            Assert.Equal(new[] { typeof(ArticlePage), typeof(NewsPage) }, _factory.GetChildren(parent).Select(page => page.GetType()));
            PageData swedish = Assert.Single(_factory.GetChildren(parent, new LanguageSelector("sv")));
            Assert.IsType<ArticlePage>(swedish);
            Assert.Equal("sv", swedish.PageName);
        }

        [Fact]
        public void GetPublishedChildren_LeavesOutDrafts_UnlessASetCheckSaysOtherwise()
        {
            PageReference parent = SavePage(null, _typeWithNoClassID, SaveAction.Publish);
            PageReference published = SavePage(parent, _articleTypeID, SaveAction.Publish);
            PageReference draft = SavePage(parent, _articleTypeID, SaveAction.Save);

            Assert.Equal(published, Assert.Single(_factory.GetPublishedChildren(parent)).PageLink);

            PageDataFactory factory = new PageDataFactory();
            // Inverting the check makes only the draft count as published, so the single child
            // proves the set method is the one consulted.
            factory.SetCheckPublishedStatusMethod((page, status) => !page.CheckPublishedStatus(status));
            PageData child = Assert.Single(factory.GetPublishedChildren(parent));
            Assert.Equal(draft, child.PageLink);
            Assert.IsType<ArticlePage>(child);
        }

        [Fact]
        public void GetPublishedChildrenOfPageType_DropsOtherClassesAndUntypedPages()
        {
            PageReference parent = SavePage(null, _typeWithNoClassID, SaveAction.Publish);
            // Of the four children only this one is both published and of ArticlePage; the draft,
            // the news page and the page with no class are dropped.
            PageReference article = SavePage(parent, _articleTypeID, SaveAction.Publish);
            SavePage(parent, _articleTypeID, SaveAction.Save);
            SavePage(parent, _newsTypeID, SaveAction.Publish);
            SavePage(parent, _typeWithNoClassID, SaveAction.Publish);

            Assert.Equal(article, Assert.Single(_factory.GetPublishedChildrenOfPageType<ArticlePage>(parent)).PageLink);
        }

        [Fact]
        public void ConvertToTyped_LeavesPagesWithNoClassOrAlreadyOfTheirClassAsTheyAre()
        {
            PageData article = new PageData { PageTypeID = _articleTypeID };
            // int.MaxValue is an ID under which no page type is saved here.
            PageData unknownType = new PageData { PageTypeID = int.MaxValue };
            PageData typeWithNoClass = new PageData { PageTypeID = _typeWithNoClassID };
            PageData alreadyTyped = new ArticlePage { PageTypeID = _articleTypeID };

            PageDataCollection converted = _factory.ConvertToTyped(new[] { article, unknownType, typeWithNoClass, alreadyTyped });

            Assert.IsType<ArticlePage>(converted[0]);
            // Assert.Same rather than IsType: pages that need no conversion must come back as the
            // very same objects.
            Assert.Same(unknownType, converted[1]);
            Assert.Same(typeWithNoClass, converted[2]);
            Assert.Same(alreadyTyped, converted[3]);
        }

        [Fact]
        public void SetStoreAndResolverInstance_ReadThroughTheSwappedStoreAndResolver()
        {
            PageData page = new PageData { PageName = "From the fake store" };
            PageDataFactory factory = new PageDataFactory();
            // One object is set as both store and resolver, so the plain page read from it comes
            // back as NewsPage with its PageName kept.
            FakeStore store = new FakeStore { Page = page };
            factory.SetStoreInstance(store);
            factory.SetPageTypeResolverInstance(store);

            PageData read = factory.GetPage(new PageReference(1));

            Assert.IsType<NewsPage>(read);
            Assert.Equal("From the fake store", read.PageName);
        }

        [Fact]
        public void GetPage_FailsInConvertToTyped_WhenTheStoreReturnsNoPage()
        {
            PageDataFactory factory = new PageDataFactory();
            // Page is left null, so the store hands back null and the test expects the conversion
            // to throw NullReferenceException.
            factory.SetStoreInstance(new FakeStore());

            Assert.Throws<NullReferenceException>(() => factory.GetPage(new PageReference(1)));
        }

        private static int SavePageType(string name)
        {
            PageType pageType = new PageType { Name = name };
            // ID is still 0 here, so Save gives the type the next number, the registry's count
            // plus one.
            pageType.Save();
            return pageType.ID;
        }

        private PageReference SavePage(PageReference parent, int pageTypeID, SaveAction action, string language = null, PageReference pageLink = null)
        {
            // A null pageLink gets a new ID from the stub; an existing link with a new language
            // adds a version, and with the same language replaces it.
            return _factory.Save(new PageData { PageLink = pageLink, ParentLink = parent, PageTypeID = pageTypeID, PageName = language, LanguageBranch = language }, action);
        }

        /// <summary>
        /// Hands back Page for every read, as a NewsPage where it is used as the resolver.
        /// </summary>
        private class FakeStore : IPageDataStore, IPageTypeResolver
        {
            public PageData Page;

            public Type GetTypeForPageType(int pageTypeID) => typeof(NewsPage);
            public PageData GetPage(PageReference pageReference) => Page;
            public PageData GetPage(PageReference pageReference, ILanguageSelector languageSelector) => Page;
            public PageReference Save(PageData pageToSave, SaveAction saveAction) => null;
            public PageReference Save(PageData pageToSave, SaveAction saveAction, AccessLevel accessLevel) => null;
            public PageDataCollection GetChildren(PageReference pageReference) => null;
            public PageDataCollection GetChildren(PageReference pageReference, ILanguageSelector languageSelector) => null;
        }
    }
}
