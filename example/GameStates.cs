/*
 * Declares the game's states, an empty context and a machine for StateMachineGenerator to complete
 * as partial classes. Each state passes its context and bus to the generated base, and myState
 * ties the class to its enum value. Only PlayingState has [StateRaisingEvent], so only its
 * entering and leaving reach PlayingStateWatcher through the bus.
 */
using System;
using Code.Infrastructure.EventBus;
using Code.Infrastructure.StateMachine;

namespace Code.Gameplay
{
    [Flags]
    public enum GameState
    {
        Loading = 1,
        Playing = 2
    }

    public class GameContext
    {
    }

    [StateMachine(typeof(GameContext), typeof(GameState))]
    public partial class GameStateMachine
    {
    }

    [State(typeof(GameState), typeof(GameContext))]
    public partial class LoadingState
    {
        public LoadingState(GameContext context, EventBus eventBus) : base(context, eventBus)
        {
        }

        public override GameState myState => GameState.Loading;
    }

    [State(typeof(GameState), typeof(GameContext))]
    [StateRaisingEvent]
    public partial class PlayingState
    {
        public PlayingState(GameContext context, EventBus eventBus) : base(context, eventBus)
        {
        }

        public override GameState myState => GameState.Playing;
    }

    public class PlayingStateWatcher : IEnterStateHandle<PlayingState>, IExitStateHandle<PlayingState>
    {
        public void EnterState() => Console.WriteLine("  event: entered PlayingState");

        public void ExitState() => Console.WriteLine("  event: exited PlayingState");
    }
}
