// The start: a stand-in for the Unity player on a phone. It points the game at the server
// stand-in, builds the scenes, runs frames and reads typed commands, one a line.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string server = "http://127.0.0.1:3025";
            string device = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--server") server = args[i + 1];
                else if (args[i] == "--device") device = args[i + 1];
                else { Console.Error.WriteLine("usage: Player [--server URL] [--device ID]"); return 2; }
            }
            Boot(server, device);
            Commands commands = new Commands(Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null && commands.Execute(line))
            {
            }
            return 0;
        }

        /// <summary>
        /// What the phone does at launch: the device's id, the server setting, the first scene.
        /// </summary>
        public static void Boot(string server, string device)
        {
            NetworkRequestManager.SERVER_URL = server;
            if (!string.IsNullOrEmpty(device))
            {
                SystemInfo.deviceUniqueIdentifier = device;
            }
            Scenes.RegisterAll();
            SceneManager.LoadScene(0);
        }
    }
}
