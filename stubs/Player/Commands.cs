// Part of the start (stand-in for the Unity player): the device's input and screen as typed
// commands. Every command but wait, show and quit is followed by one frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Player
{
    public class Commands
    {
        readonly TextWriter m_Out;

        public Commands(TextWriter output)
        {
            m_Out = output;
        }

        /// <summary>
        /// Runs one command line; false once the player quits.
        /// </summary>
        public bool Execute(string line)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return true;
            }
            string rest = line.Trim().Substring(words[0].Length).Trim();
            try
            {
                switch (words[0])
                {
                    case "quit":
                        return false;
                    case "wait":
                        Host.Run(Number(words[1]));
                        return true;
                    case "show":
                        Show(words.Length > 1 ? Find(rest) : null);
                        return true;
                    case "click":
                        UICamera.Click(Find(rest));
                        break;
                    case "type":
                        Type(words);
                        break;
                    case "drag":
                        Drag(string.Join(" ", words, 1, words.Length - 3), Number(words[words.Length - 2]), Number(words[words.Length - 1]));
                        break;
                    case "tap":
                        Gesture.Tap(new Vector2(Number(words[1]), Number(words[2])));
                        break;
                    case "doubletap":
                        Gesture.DoubleTap(new Vector2(Number(words[1]), Number(words[2])));
                        break;
                    case "pause":
                    case "resume":
                        // Unity sends OnApplicationPause itself when the application is paused or
                        // resumed, but here the pause and resume commands send it with
                        // SendMessage: true for pause, false for resume.
                        foreach (GameObject go in Host.AllObjects)
                        {
                            go.SendMessage("OnApplicationPause", words[0] == "pause", SendMessageOptions.DontRequireReceiver);
                        }
                        break;
                    default:
                        m_Out.WriteLine("unknown command: " + words[0]);
                        return true;
                }
                Host.Frame();
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
            {
                m_Out.WriteLine(e.Message);
            }
            return true;
        }

        static float Number(string word)
        {
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An active object by its path of names from a root, as "UI Root/TopMenu/Gold"; "Name#N"
        /// is the Nth active child of that name.
        /// </summary>
        public static GameObject Find(string path)
        {
            GameObject go = TryFind(path);
            if (go == null)
            {
                throw new ArgumentException("nothing shown at " + path);
            }
            return go;
        }

        static GameObject TryFind(string path)
        {
            string[] names = path.Split('/');
            foreach (GameObject root in Host.AllObjects.Where(g => g.transform.parent == null && g.name == names[0] && g.activeSelf))
            {
                Transform t = root.transform;
                for (int i = 1; t != null && i < names.Length; i++)
                {
                    t = Child(t, names[i]);
                }
                if (t != null)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        static Transform Child(Transform parent, string name)
        {
            int hash = name.LastIndexOf('#');
            int n = hash > 0 ? int.Parse(name.Substring(hash + 1), CultureInfo.InvariantCulture) : 1;
            name = hash > 0 ? name.Substring(0, hash) : name;
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform c = parent.GetChild(i);
                if (c.name == name && c.gameObject.activeSelf && --n == 0)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// The longest run of words from start that names an object, since names hold spaces.
        /// </summary>
        static GameObject FindIn(string[] words, int start, out int next)
        {
            for (next = words.Length; next > start; next--)
            {
                GameObject go = TryFind(string.Join(" ", words, start, next - start));
                if (go != null)
                {
                    return go;
                }
            }
            throw new ArgumentException("nothing shown at " + string.Join(" ", words, start, words.Length - start));
        }

        void Show(GameObject go)
        {
            if (go == null)
            {
                foreach (GameObject root in Host.AllObjects.Where(g => g.transform.parent == null && g.activeSelf))
                {
                    Print(root.transform, 0);
                }
                return;
            }
            Print(go.transform, 0);
        }

        void Print(Transform t, int depth)
        {
            string line = new string(' ', depth * 2) + t.name;
            UILabel label = t.GetComponent<UILabel>();
            UISprite sprite = t.GetComponent<UISprite>();
            UIInput input = t.GetComponent<UIInput>();
            UIProgressBar bar = t.GetComponent<UIProgressBar>();
            AudioSource source = t.GetComponent<AudioSource>();
            if (label != null) line += " \"" + label.text + "\"";
            if (sprite != null) line += " [" + sprite.spriteName + "]";
            if (input != null) line += " input \"" + input.value + "\"";
            if (bar != null) line += " value " + bar.value.ToString("0.##", CultureInfo.InvariantCulture);
            if (source != null && source.isPlaying) line += " playing " + source.playingClip.name;
            m_Out.WriteLine(line);
            for (int i = 0; i < t.childCount; i++)
            {
                if (t.GetChild(i).gameObject.activeSelf)
                {
                    Print(t.GetChild(i), depth + 1);
                }
            }
        }

        void Type(string[] words)
        {
            int at;
            UIInput input = FindIn(words, 1, out at).GetComponent<UIInput>();
            if (input == null)
            {
                throw new ArgumentException("no input there");
            }
            input.value = string.Join(" ", words, at, words.Length - at);
            input.Submit();
        }

        /// <summary>
        /// Drags an item to a screen point and lets go over what is shown there. The UI lies
        /// pixel for pixel with its origin at the centre of the screen.
        /// </summary>
        void Drag(string path, float x, float y)
        {
            // NGUI's UICamera picks the drop target with a physics raycast from the camera against
            // colliders, but no raycast is made here. The target is the active object with a
            // widget and a collider, other than the dragged item, whose width-by-height box,
            // centred on its transform position, holds the point. Of those, the highest widget
            // depth wins, and a later object wins a tie because only a lower depth is skipped.
            // Pivot and scale are ignored.
            Vector2 point = new Vector2(x, y);
            GameObject item = Find(path);
            GameObject surface = null;
            int best = int.MinValue;
            foreach (GameObject go in Host.AllObjects)
            {
                UIWidget w = go.GetComponent<UIWidget>();
                if (w == null || go.GetComponent<Collider>() == null || !go.activeInHierarchy || go == item || w.depth < best)
                {
                    continue;
                }
                Vector3 p = go.transform.position;
                float cx = p.x + Screen.width * 0.5f;
                float cy = p.y + Screen.height * 0.5f;
                if (Mathf.Abs(x - cx) <= w.width * 0.5f && Mathf.Abs(y - cy) <= w.height * 0.5f)
                {
                    surface = go;
                    best = w.depth;
                }
            }
            UICamera.DragTo(item, surface, point);
        }
    }
}
