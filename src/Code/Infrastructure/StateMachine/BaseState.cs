namespace Code.Infrastructure.StateMachine
{
    // StateMachineGenerator derives each [State] class from this; with [StateRaisingEvent] it
    // overrides the two hooks to raise the state's enter and exit events.
    public abstract class BaseState<TState, TContext>
    {
        protected readonly TContext Context;
        protected readonly EventBus.EventBus EventBus;

        protected BaseState(TContext context, EventBus.EventBus eventBus)
        {
            Context = context;
            EventBus = eventBus;
        }

        public abstract TState myState { get; }

        public void Enter() => _fireEnterState();

        public void Exit() => _fireExitState();

        protected virtual void _fireEnterState()
        {
        }

        protected virtual void _fireExitState()
        {
        }
    }
}
