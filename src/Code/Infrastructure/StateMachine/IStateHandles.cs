/*
 * T names the state class whose enter or exit events a bus subscriber receives.
 */
using Code.Infrastructure.EventBus;

namespace Code.Infrastructure.StateMachine
{
    public interface IEnterStateHandle<T> : IGlobalSubscriber
    {
        void EnterState();
    }

    public interface IExitStateHandle<T> : IGlobalSubscriber
    {
        void ExitState();
    }
}
