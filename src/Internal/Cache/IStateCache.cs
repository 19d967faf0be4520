/*
 * Session, player and machine state of the kit, each read through its view and changed through
 * its command.
 */
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Cache
{
    internal interface IStateCache
    {
        ISessionCommand Session { get; }
        IPlayerCommand Player { get; }
        IMachineCommand Machine { get; }
        Task<ISessionData> GetSessionData();
        Task<IPlayerData> GetPlayerData();
        Task<IMachineData> GetMachineData();
        Task Init();
        Task CleanUp();
    }
}
