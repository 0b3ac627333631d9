using System;
using System.Collections.Generic;

namespace Code.Infrastructure.StateMachine
{
    // StateMachineGenerator writes the constructor that fills States and the two transition rules.
    public abstract class AbstractStateMachine<TState, TContext> where TState : Enum
    {
        protected readonly Dictionary<TState, BaseState<TState, TContext>> States =
            new Dictionary<TState, BaseState<TState, TContext>>();
        protected readonly TContext StateMachineContext;
        public TState AllowedStates;

        private BaseState<TState, TContext> _currentState;

        protected AbstractStateMachine(TContext context)
        {
            StateMachineContext = context;
        }

        protected abstract bool CheckTransitionAllowed(TState nextState);

        protected abstract void ResetAllowedTransitions();

        public bool ChangeState(TState nextState)
        {
            if (!CheckTransitionAllowed(nextState))
                return false;

            _currentState?.Exit();
            // Each transition has to be allowed again from the new state.
            ResetAllowedTransitions();
            _currentState = States[nextState];
            _currentState.Enter();
            return true;
        }
    }
}
