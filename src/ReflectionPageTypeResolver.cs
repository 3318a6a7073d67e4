using System;
using System.Linq;
using System.Reflection;
using EPiServer.DataAbstraction;

namespace PageTypeBuilder
{
    /// <summary>
    /// Resolves a page type to the non-abstract TypedPageData subclass, among the loaded assemblies,
    /// whose class name is the page type's name.
    /// </summary>
    public class ReflectionPageTypeResolver : IPageTypeResolver
    {
        public Type GetTypeForPageType(int pageTypeID)
        {
            PageType pageType = PageType.Load(pageTypeID);
            if (pageType == null)
            {
                return null;
            }

            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(GetLoadableTypes)
                .FirstOrDefault(type => type.Name == pageType.Name && !type.IsAbstract && type.IsSubclassOf(typeof(TypedPageData)));
        }

        private static Type[] GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                // Search the types that did load.
                return exception.Types.Where(type => type != null).ToArray();
            }
        }
    }
}
