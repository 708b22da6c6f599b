// Stand-in for Catel (Catel.IoC.IServiceLocator): what the program declares its locator variables
// as (IServiceLocator serviceLocator = ServiceLocator.Default;).
namespace Catel.IoC
{
    /// <summary>
    /// Resolves the registered service of a type.
    /// </summary>
    public interface IServiceLocator
    {
        /// <summary>
        /// The single instance registered for T.
        /// </summary>
        T ResolveType<T>();
    }
}
