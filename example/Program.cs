// Saves a small site into the EPiServer stand-in and reads it back through PageDataFactory.Instance.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Security;
using PageTypeBuilder;

// Each page type is named after a class below, which is what lets pages of that type be read back
// as ArticlePage or NewsPage; Save numbers the types from 1.
PageType articleType = new PageType { Name = nameof(ArticlePage) };
articleType.Save();
PageType newsType = new PageType { Name = nameof(NewsPage) };
newsType.Save();
PageDataFactory factory = PageDataFactory.Instance;

// The start page keeps PageTypeID 0, and no type is saved under 0, so it stays a plain PageData
// when read.
PageReference start = factory.Save(new PageData { PageName = "Start", LanguageBranch = "en" }, SaveAction.Publish);
PageData article = new PageData { ParentLink = start, PageTypeID = articleType.ID, PageName = "Article", LanguageBranch = "en" };
article["Summary"] = "Typed";
// Saving fills in article.PageLink, which the Swedish version on the next line reuses.
factory.Save(article, SaveAction.Publish);
// Same PageLink with another LanguageBranch: this adds a second language version of the article
// rather than a new page.
factory.Save(new PageData { PageLink = article.PageLink, ParentLink = start, PageTypeID = articleType.ID, PageName = "Artikel", LanguageBranch = "sv" }, SaveAction.Publish, AccessLevel.Publish);
factory.Save(new PageData { ParentLink = start, PageTypeID = newsType.ID, PageName = "News", LanguageBranch = "en" }, SaveAction.Publish);
// SaveAction.Save leaves this page a draft, since its Published flag stays false.
PageReference last = factory.Save(new PageData { ParentLink = start, PageTypeID = newsType.ID, PageName = "News draft", LanguageBranch = "en" }, SaveAction.Save);
Console.WriteLine("Saved pages " + start.ID + " to " + last.ID);

// With only Read, the Publish check fails (1 & 16 = 0), so the save below is refused; every later
// line only reads.
DataFactory.Instance.CurrentUserAccess = AccessLevel.Read;
try
{
    factory.Save(article, SaveAction.Publish, AccessLevel.Publish);
}
catch (UnauthorizedAccessException exception)
{
    Console.WriteLine("Refused save: " + exception.Message);
}

ArticlePage typed = (ArticlePage)factory.GetPage(article.PageLink);
Print("GetPage, summary " + typed.Summary, new[] { typed });
Print("GetPage in sv", new[] { factory.GetPage(article.PageLink, new LanguageSelector("sv")) });
// Without a selector each child appears once, as its first saved language version.
Print("GetChildren", factory.GetChildren(start));
Print("GetChildren in sv", factory.GetChildren(start, new LanguageSelector("sv")));
Print("GetPublishedChildren", factory.GetPublishedChildren(start));
Print("GetPublishedChildrenOfPageType<NewsPage>", factory.GetPublishedChildrenOfPageType<NewsPage>(start));

static void Print(string job, IEnumerable<PageData> pages)
{
    Console.WriteLine(job + ": " + string.Join(", ", pages.Select(page => page.PageName + " (" + page.GetType().Name + ")")));
}

/// <summary>
/// A page class of this site, with a typed property read from the page's values.
/// </summary>
public class ArticlePage : TypedPageData
{
    public string Summary
    {
        get { return (string)this["Summary"]; }
    }
}

public class NewsPage : TypedPageData
{
}
