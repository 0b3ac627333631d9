using System;
using Code.Gameplay;
using Code.Infrastructure.EventBus;
using Code.Infrastructure.SceneLoader;

// Unity would create these at startup; here the console does it and prints what each job gives.
var eventBus = new EventBus();
eventBus.Subscribe(new SceneHandler());

var sceneLoader = new SceneLoader(eventBus);
foreach (var sceneId in new[] { SceneId.Menu, SceneId.Level })
{
    Console.WriteLine($"LoadScene({sceneId})");
    sceneLoader.LoadScene(sceneId);
}

eventBus.Subscribe(new PlayingStateWatcher());
var stateMachine = new GameStateMachine(new GameContext(), eventBus);
ChangeState(GameState.Playing);
Console.WriteLine("AllowStateTransition(Playing)");
stateMachine.AllowStateTransition(GameState.Playing);
ChangeState(GameState.Playing);
Console.WriteLine("AllowStateTransition(Loading)");
stateMachine.AllowStateTransition(GameState.Loading);
ChangeState(GameState.Loading);

void ChangeState(GameState state)
{
    Console.WriteLine($"ChangeState({state})");
    Console.WriteLine($"  returned {stateMachine.ChangeState(state)}");
}
