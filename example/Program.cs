/*
 * Runs the three infrastructure pieces in a console: scene loading through the bus, guarded state
 * changes, then config lookup from in-memory assets. Handlers are subscribed before the loader and
 * the machine that raise events to them are used.
 */
using System;
using System.Collections.Generic;
using Code.Gameplay;
using Code.Infrastructure.Configs;
using Code.Infrastructure.EventBus;
using Code.Infrastructure.SceneLoader;
using UnityEngine;
using UnityEngine.AddressableAssets;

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
// Prints False: nothing has been allowed yet, so no state is entered.
ChangeState(GameState.Playing);
Console.WriteLine("AllowStateTransition(Playing)");
stateMachine.AllowStateTransition(GameState.Playing);
// Now True; the watcher prints its enter line and the allowance is used up.
ChangeState(GameState.Playing);
Console.WriteLine("AllowStateTransition(Loading)");
stateMachine.AllowStateTransition(GameState.Loading);
// True again, and leaving PlayingState prints the watcher's exit line.
ChangeState(GameState.Loading);

// The assets that the Unity editor would have put in Resources/ and in Addressables groups.
AssetStore.Add("SystemConfigsReferences", new SystemConfigsReferences { Player = new AssetReference("PlayerConfig"), Enemy = "enemies" });
// The enemies share the label enemies, so GetConfigs lists Slime then Orc, in the order added.
AssetStore.Add("PlayerConfig", new PlayerConfig { Name = "Hero", StartingItems = new List<string> { "sword", "shield" } });
AssetStore.Add("enemies", new EnemyConfig { Name = "Slime", Health = 10 });
AssetStore.Add("enemies", new EnemyConfig { Name = "Orc", Health = 30 });

// Created after the assets are stored, because its constructor reads SystemConfigsReferences.
var configLocator = new ConfigLocator();
var player = configLocator.GetConfig<PlayerConfig>();
Console.WriteLine($"GetConfig<PlayerConfig>: {player.Name} with {string.Join(", ", player.StartingItems)}");
Console.WriteLine("GetConfigs<EnemyConfig>:");
foreach (var enemy in configLocator.GetConfigs<EnemyConfig>())
    Console.WriteLine($"  {enemy.Name}, health {enemy.Health}");

void ChangeState(GameState state)
{
    Console.WriteLine($"ChangeState({state})");
    Console.WriteLine($"  returned {stateMachine.ChangeState(state)}");
}
