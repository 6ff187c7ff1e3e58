/*
 * Lists game states from MainMenu to Gameover; MainMenu is value zero, so it is the default.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public static class GameStatus
    {
        public enum GameStates
        {
            MainMenu,
            Loading,
            LevelStart,
            Play,
            LevelEnd,
            Pause,
            Gameover
        };
    }
}
