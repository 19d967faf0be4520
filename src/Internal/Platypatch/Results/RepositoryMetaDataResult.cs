/*
 * A result that carries repository metadata alongside the base Result success and error state.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Platypatch.Models;

namespace PRILALIO.SDK.Internal.Platypatch.Results
{
    class RepositoryMetaDataResult : Result
    {
        public RepoMetaData RepositoryMetaData { get; set; }
    }
}
