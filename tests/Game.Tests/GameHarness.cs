using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// The game as the player program starts it, against the server stand-in started in-process on
    /// a free loopback port.
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        static int s_Devices;
        /// <summary>
        /// The game's static fields as a new process has them, so each harness is a fresh start of
        /// the app and not a continuation of the last test's.
        /// </summary>
        static Dictionary<FieldInfo, object> s_Statics;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void ReadStaticsBeforeAnyTest()
        {
            s_Statics = ReadStatics();
        }

        public GameServer.Server Server { get; }
        public string Device { get; }
        readonly StringWriter m_Output = new StringWriter();
        readonly Player.Commands m_Commands;

        public GameHarness(string device = null)
        {
            Fresh();
            Server = new GameServer.Server(Path.Combine(AppContext.BaseDirectory, "data"));
            int port = Server.Start(0);
            Device = device ?? "test-device-" + Interlocked.Increment(ref s_Devices);
            Player.Program.Boot("http://127.0.0.1:" + port, Device);
            m_Commands = new Player.Commands(m_Output);
        }

        public void Run(float seconds)
        {
            Host.Run(seconds);
        }

        public bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            return Host.RunUntil(condition, maxSeconds);
        }

        /// <summary>
        /// Runs a typed command as the player reads it and returns what it printed.
        /// </summary>
        public string Do(string line)
        {
            m_Output.GetStringBuilder().Clear();
            m_Commands.Execute(line);
            return m_Output.ToString();
        }

        static Dictionary<FieldInfo, object> ReadStatics()
        {
            Dictionary<FieldInfo, object> statics = new Dictionary<FieldInfo, object>();
            foreach (Type type in typeof(GameConfig).Assembly.GetTypes())
            {
                if (type.ContainsGenericParameters)
                {
                    continue;
                }
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsLiteral && !f.IsInitOnly)
                    {
                        statics[f] = Copy(f.GetValue(null));
                    }
                }
            }
            return statics;
        }

        static object Copy(object value)
        {
            if (value is Array array)
            {
                return array.Clone();
            }
            if (!(value is ICollection))
            {
                return value;
            }
            try
            {
                return Activator.CreateInstance(value.GetType(), value);
            }
            catch (MissingMethodException)
            {
                return Activator.CreateInstance(value.GetType());
            }
        }

        /// <summary>
        /// A fresh start of the app for a test that builds its own objects: no objects, and the
        /// game's statics as a new process has them.
        /// </summary>
        public static void Fresh()
        {
            Host.Reset();
            foreach (KeyValuePair<FieldInfo, object> pair in s_Statics)
            {
                pair.Key.SetValue(null, Copy(pair.Value));
            }
        }

        public void Dispose()
        {
            Host.Reset();
            Server.Stop();
        }
    }
}
