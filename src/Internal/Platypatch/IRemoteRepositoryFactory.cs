/*
 * Makes an initialized remote repository for a repository name.
 */
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal interface IRemoteRepositoryFactory
    {
        Task<IRemoteRepository> Create(string repositoryName);
    }
}
