using UnityEngine;

/// <summary>
/// The row of rank stars on a card: the first "stars" sprites are filled, and with showEmpty the
/// rest up to maxStars are shown empty; the others are hidden.
/// </summary>
public class CardStars : MonoBehaviour
{
    public UISprite[] starSprites;

    public void SetStars(int stars)
    {
        SetStars(stars, stars, false);
    }

    public void SetStars(int stars, int maxStars)
    {
        SetStars(stars, maxStars, true);
    }

    public void SetStars(int stars, int maxStars, bool showEmpty)
    {
        if (starSprites == null)
            return;

        for (int i = 0; i < starSprites.Length; i++)
        {
            UISprite star = starSprites[i];
            if (star == null)
                continue;
            star.spriteName = i < stars ? "Star" : "Star_Empty";
            NGUITools.SetActive(star.gameObject, i < stars || (showEmpty && i < maxStars));
        }
    }
}
