// Stand-in for Unity's job system, only so that `using Unity;` and `using Unity.Jobs;` in
// TingoLobbyManager.cs resolve; the game schedules no jobs.
namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }
}
