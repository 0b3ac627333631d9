/*
 * Marks Player as a single config and Enemy, with Multiple = true, as several configs read under
 * one label.
 */
using System.Collections.Generic;

namespace Code.Gameplay
{
    [Config("Configs/Player")]
    public class Player
    {
        [ToConfig] public string Name;
        [ToConfig] public List<string> StartingItems;
    }

    [Config("Configs/Enemy", Multiple = true)]
    public class Enemy
    {
        [ToConfig] public string Name;
        [ToConfig] public int Health;
    }
}
