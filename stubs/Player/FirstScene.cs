// Part of the start (stand-in for the Unity player): the first scene, one kept object holding the
// managers that load config, stats and the profile before the Lobby.
using System.Reflection;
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
            audio.musicSource.loop = audio.ambientSource.loop = true;
            audio.ambientSource.clip = Clip("ambience");
            foreach (FieldInfo field in typeof(AudioManager).GetFields())
            {
                if (field.FieldType == typeof(AudioClip))
                {
                    field.SetValue(audio, Clip(field.Name));
                }
            }
            go.AddComponent<NotificationManager>();
            go.AddComponent<PurchaseManager>();
            BuildConfig config = go.AddComponent<BuildConfig>();
            config.hockeyAndroidScript = go.AddComponent<HockeyAppAndroid>();
            config.deltaDnaScript = go.AddComponent<DeltaDNAConfig>();
        }

        /// <summary>
        /// A blank placeholder clip, named after what it stands for, two seconds long.
        /// </summary>
        static AudioClip Clip(string name)
        {
            return new AudioClip { name = name, length = 2f };
        }
    }
}
