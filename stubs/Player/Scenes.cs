// Part of the start (stand-in for the Unity player): the build settings' scene list and the
// assets that the code loads by path.
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Scenes
    {
        public const int BattleIndex = 2;

        public static void RegisterAll()
        {
            LobbyScene.RegisterPrefabs();
            CardScreens.RegisterPrefabs();
            BattleScene.RegisterPrefabs();
            SceneManager.Register(0, "Start", FirstScene.Build);
            SceneManager.Register(1, "Lobby", LobbyScene.Build);
            SceneManager.Register(BattleIndex, "Battle", BattleScene.Build);
        }
    }
}
