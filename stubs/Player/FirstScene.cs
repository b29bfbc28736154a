// Part of the start (stand-in for the Unity player): the first scene, one kept object holding the
// managers that load config, stats and the profile before the Lobby.
using UnityEngine;
using WeaponModule;

namespace Player
{
    public static class FirstScene
    {
        public static void Build()
        {
            GameObject go = Ui.Go("Managers");
            go.AddComponent<Managers>();
            go.AddComponent<Loader>();
            go.AddComponent<ConfigData>();
            go.AddComponent<NetworkRequestManager>();
            go.AddComponent<ProfileManager>();
            WeaponManager weapons = go.AddComponent<WeaponManager>();
            weapons.weapons = BattleScene.WeaponPrefabs();
            AudioManager audio = go.AddComponent<AudioManager>();
            audio.musicSource = Ui.Go("Music", go.transform).AddComponent<AudioSource>();
            audio.ambientSource = Ui.Go("Ambience", go.transform).AddComponent<AudioSource>();
            audio.audioListener = Ui.Go("Listener", go.transform).transform;
            audio.menuMusic = new AudioClip { name = "menu_music" };
            audio.battleMusic = new AudioClip { name = "battle_music" };
            go.AddComponent<NotificationManager>();
            go.AddComponent<PurchaseManager>();
            BuildConfig config = go.AddComponent<BuildConfig>();
            config.hockeyAndroidScript = go.AddComponent<HockeyAppAndroid>();
            config.deltaDnaScript = go.AddComponent<DeltaDNAConfig>();
        }
    }
}
