// Part of the start (stand-in for the Unity player): small helpers that build the objects a scene
// would hold, since the scenes themselves are not written.
using UnityEngine;

namespace Player
{
    public static class Ui
    {
        public static GameObject Go(string name, Transform parent = null)
        {
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        /// <summary>
        /// A panel or dialog, hidden until the code shows it.
        /// </summary>
        public static GameObject Panel(Transform parent, string name)
        {
            GameObject go = Go(name, parent);
            go.SetActive(false);
            return go;
        }

        public static UILabel Label(Transform parent, string name, string text = "")
        {
            UILabel label = Go(name, parent).AddComponent<UILabel>();
            label.text = text;
            return label;
        }

        public static UISprite Sprite(Transform parent, string name, string sprite = "blank")
        {
            UISprite s = Go(name, parent).AddComponent<UISprite>();
            s.spriteName = sprite;
            return s;
        }

        /// <summary>
        /// A tappable object; when given, a tap calls target.method as a button wired in the editor.
        /// </summary>
        public static UIButton Button(Transform parent, string name, MonoBehaviour target = null, string method = null)
        {
            GameObject go = Go(name, parent);
            go.AddComponent<BoxCollider>();
            UIButton button = go.AddComponent<UIButton>();
            if (target != null)
            {
                button.onClick.Add(new EventDelegate(target, method));
            }
            return button;
        }

        public static UIInput Input(Transform parent, string name)
        {
            GameObject go = Go(name, parent);
            go.AddComponent<BoxCollider>();
            return go.AddComponent<UIInput>();
        }

        public static UIToggle Toggle(Transform parent, string name)
        {
            GameObject go = Go(name, parent);
            go.AddComponent<BoxCollider>();
            return go.AddComponent<UIToggle>();
        }

        public static UIProgressBar Bar(Transform parent, string name)
        {
            return Go(name, parent).AddComponent<UIProgressBar>();
        }

        public static UIGrid Grid(Transform parent, string name)
        {
            return Go(name, parent).AddComponent<UIGrid>();
        }

        /// <summary>
        /// A card's row of seven rank stars, hidden until the code sets them.
        /// </summary>
        public static CardStars Stars(Transform parent)
        {
            CardStars stars = Go("Stars", parent).AddComponent<CardStars>();
            stars.starSprites = new UISprite[7];
            for (int i = 0; i < stars.starSprites.Length; i++)
            {
                stars.starSprites[i] = Sprite(stars.transform, "Star" + (i + 1), "Star_Empty");
                stars.starSprites[i].gameObject.SetActive(false);
            }
            return stars;
        }
    }
}
