// Stands in for the EPiServer CMS, which no registry serves here: it keeps pages and page types
// in memory, with only the members that the library, its example and its tests call. A site
// builds against the real EPiServer assemblies instead.
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;
using EPiServer.DataAccess;
using EPiServer.Security;

namespace EPiServer
{
    /// <summary>
    /// Keeps every saved language version of every page, in saving order.
    /// </summary>
    public class DataFactory
    {
        private readonly List<PageData> _pages = new List<PageData>();
        private int _lastID;

        public static DataFactory Instance { get; } = new DataFactory();

        /// <summary>
        /// What the current user may do; saves with an access level are checked against it.
        /// </summary>
        public AccessLevel CurrentUserAccess { get; set; } = AccessLevel.FullAccess;

        public PageReference Save(PageData page, SaveAction action, AccessLevel access)
        {
            // Compares the level against the single process-wide CurrentUserAccess, which this
            // stub adds, rather than against the page's own access rights, as EPiServer does.
            if ((CurrentUserAccess & access) != access)
            {
                throw new UnauthorizedAccessException("The current user lacks " + access + " access.");
            }

            return Save(page, action);
        }

        public PageReference Save(PageData page, SaveAction action)
        {
            lock (_pages)
            {
                if (page.PageLink == null)
                {
                    page.PageLink = new PageReference(++_lastID);
                }

                page.Published = action == SaveAction.Publish;
                int index = _pages.FindIndex(p => p.PageLink.Equals(page.PageLink) && p.LanguageBranch == page.LanguageBranch);
                if (index < 0)
                {
                    _pages.Add(page);
                }
                else
                {
                    _pages[index] = page;
                }

                return page.PageLink;
            }
        }

        public PageData GetPage(PageReference pageLink)
        {
            // Hands back the first saved version in any language, where EPiServer chooses the
            // version by its language rules.
            return Find(pageLink, version => true);
        }

        public PageData GetPage(PageReference pageLink, ILanguageSelector selector)
        {
            return Find(pageLink, version => version.LanguageBranch == selector.LanguageBranch);
        }

        public PageDataCollection GetChildren(PageReference pageLink)
        {
            return Children(pageLink, version => true);
        }

        public PageDataCollection GetChildren(PageReference pageLink, ILanguageSelector selector)
        {
            return Children(pageLink, version => version.LanguageBranch == selector.LanguageBranch);
        }

        private PageDataCollection Children(PageReference pageLink, Func<PageData, bool> version)
        {
            lock (_pages)
            {
                GetPage(pageLink);
                PageDataCollection children = new PageDataCollection();
                children.AddRange(_pages.Where(p => pageLink.Equals(p.ParentLink) && version(p)).GroupBy(p => p.PageLink.ID).Select(g => g.First()));
                return children;
            }
        }

        private PageData Find(PageReference pageLink, Func<PageData, bool> version)
        {
            lock (_pages)
            {
                PageData page = _pages.FirstOrDefault(p => p.PageLink.Equals(pageLink) && version(p));
                if (page == null)
                {
                    // EPiServer throws PageNotFoundException for a missing page; this stub throws
                    // KeyNotFoundException.
                    throw new KeyNotFoundException("There is no such page.");
                }

                return page;
            }
        }
    }
}

namespace EPiServer.Core
{
    public class PageReference
    {
        public PageReference(int id)
        {
            ID = id;
        }

        public int ID { get; }

        public override bool Equals(object obj)
        {
            return obj is PageReference other && other.ID == ID;
        }

        public override int GetHashCode()
        {
            return ID;
        }
    }

    public class PageData
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public PageReference PageLink { get; set; }
        public PageReference ParentLink { get; set; }
        public int PageTypeID { get; set; }
        public string PageName { get; set; }
        public string LanguageBranch { get; set; }
        internal bool Published { get; set; }

        public object this[string name]
        {
            get { return _values.TryGetValue(name, out object value) ? value : null; }
            set { _values[name] = value; }
        }

        public bool CheckPublishedStatus(PagePublishedStatus status)
        {
            // The status argument is ignored and publish dates play no part, unlike EPiServer,
            // whose check also weighs the page's start and stop publish dates.
            return Published;
        }

        /// <summary>
        /// Takes every value of the given page, so that this page reads as that one.
        /// </summary>
        public void ShallowCopy(PageData page)
        {
            PageLink = page.PageLink;
            ParentLink = page.ParentLink;
            PageTypeID = page.PageTypeID;
            PageName = page.PageName;
            LanguageBranch = page.LanguageBranch;
            Published = page.Published;
            _values = new Dictionary<string, object>(page._values);
        }
    }

    public class PageDataCollection : List<PageData>
    {
    }

    public enum PagePublishedStatus
    {
        Published
    }

    public interface ILanguageSelector
    {
        string LanguageBranch { get; }
    }

    public class LanguageSelector : ILanguageSelector
    {
        public LanguageSelector(string languageBranch)
        {
            LanguageBranch = languageBranch;
        }

        public string LanguageBranch { get; }
    }
}

namespace EPiServer.DataAbstraction
{
    public class PageType
    {
        private static readonly Dictionary<int, PageType> _pageTypes = new Dictionary<int, PageType>();

        public int ID { get; set; }
        public string Name { get; set; }

        public void Save()
        {
            lock (_pageTypes)
            {
                if (ID == 0)
                {
                    ID = _pageTypes.Count + 1;
                }

                _pageTypes[ID] = this;
            }
        }

        public static PageType Load(int id)
        {
            lock (_pageTypes)
            {
                return _pageTypes.TryGetValue(id, out PageType pageType) ? pageType : null;
            }
        }
    }
}

namespace EPiServer.DataAccess
{
    public enum SaveAction
    {
        Save,
        Publish
    }
}

namespace EPiServer.Security
{
    [Flags]
    public enum AccessLevel
    {
        NoAccess = 0,
        Read = 1,
        Create = 2,
        Edit = 4,
        Delete = 8,
        Publish = 16,
        Administer = 32,
        FullAccess = Read | Create | Edit | Delete | Publish | Administer
    }
}
