/*
 * Runs a machine built from this project's TestState, TestContext and states, with the test class
 * subscribed to RunningState's enter and exit events in _events, and runs StateMachineGenerator on
 * sources built from Declarations to check which states join which machine and how a silent state
 * is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Code.Infrastructure.StateMachine;
using Microsoft.CodeAnalysis;
using Xunit;

namespace Code.Tests
{
    [Flags]
    public enum TestState
    {
        Idle = 1,
        Running = 2
    }

    public class TestContext
    {
    }

    [StateMachine(typeof(TestContext), typeof(TestState))]
    public partial class TestMachine
    {
    }

    [State(typeof(TestState), typeof(TestContext))]
    public partial class IdleState
    {
        public IdleState(TestContext context, Infrastructure.EventBus.EventBus eventBus) : base(context, eventBus)
        {
        }

        public override TestState myState => TestState.Idle;
    }

    [State(typeof(TestState), typeof(TestContext))]
    [StateRaisingEvent]
    public partial class RunningState
    {
        public RunningState(TestContext context, Infrastructure.EventBus.EventBus eventBus) : base(context, eventBus)
        {
        }

        public override TestState myState => TestState.Running;
    }

    public class StateMachineTests : IEnterStateHandle<RunningState>, IExitStateHandle<RunningState>
    {
        private readonly List<string> _events = new List<string>();

        void IEnterStateHandle<RunningState>.EnterState() => _events.Add("enter");

        void IExitStateHandle<RunningState>.ExitState() => _events.Add("exit");

        [Fact]
        public void OnlyAllowedTransitionsHappenAndRaiseTheStateEvents()
        {
            var eventBus = new Infrastructure.EventBus.EventBus();
            eventBus.Subscribe(this);
            var machine = new TestMachine(new TestContext(), eventBus);

            // No transition has been allowed, so the change is refused and nothing is logged.
            Assert.False(machine.ChangeState(TestState.Running));
            // AllowStateTransition returns the machine, so the change chains on it; there is no
            // current state to exit, so only enter is logged.
            Assert.True(machine.AllowStateTransition(TestState.Running).ChangeState(TestState.Running));
            Assert.Equal(new[] { "enter" }, _events);
            // Entering a state clears what was allowed before.
            Assert.False(machine.ChangeState(TestState.Idle));
            Assert.True(machine.AllowStateTransition(TestState.Idle).ChangeState(TestState.Idle));
            // Leaving Running logs exit; entering Idle adds nothing, since IdleState lacks
            // [StateRaisingEvent].
            Assert.Equal(new[] { "enter", "exit" }, _events);
        }

        /// <summary>
        /// Leaves namespace Game open; each test appends its declarations and the closing brace.
        /// </summary>
        private const string Declarations = @"
namespace Game
{
    public enum Mode { A = 1 }
    public class Ctx { }
    public class OtherCtx { }
";

        [Fact]
        public void AStateJoinsOnlyTheMachineWhoseContextItNames()
        {
            // Two machines share Mode but take different contexts, and Machine and AState each
            // have a second partial part with another attribute.
            var result = GeneratorRun.Run(new StateMachineGenerator(), Declarations + @"
    [StateMachine(typeof(Ctx), typeof(Mode))] public partial class Machine { }
    [StateMachine(typeof(OtherCtx), typeof(Mode))] public partial class OtherMachine { }
    [State(typeof(Mode), typeof(Ctx))] public partial class AState { }
    [System.Serializable] public partial class Machine { }
    [System.Serializable] public partial class AState { }
}");

            // AState names Ctx, so only Machine constructs it, and the run must give exactly one
            // diagnostic, SMG004.
            Assert.Contains("new AState(", result.Generated("Game.Machine.StateMachine.Generated.cs"));
            Assert.DoesNotContain("new AState(", result.Generated("Game.OtherMachine.StateMachine.Generated.cs"));
            Assert.Equal(new[] { "SMG004" }, result.Diagnostics.Select(d => d.Id));
        }

        [Fact]
        public void ASilentStateGetsNoBaseClass()
        {
            // Quiet sets SilentBitch = true and Loud does not; only Loud must derive from
            // BaseState, with enum and context written with global::.
            var result = GeneratorRun.Run(new StateMachineGenerator(), Declarations + @"
    [State(typeof(Mode), typeof(Ctx), SilentBitch = true)] public partial class Quiet { }
    [State(typeof(Mode), typeof(Ctx))] public partial class Loud { }
}");

            Assert.DoesNotContain("BaseState", result.Generated("Game.Quiet.State.Generated.cs"));
            Assert.Contains("public partial class Loud : BaseState<global::Game.Mode, global::Game.Ctx>", result.Generated("Game.Loud.State.Generated.cs"));
        }
    }
}
