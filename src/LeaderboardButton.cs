  using UnityEngine;
  #if UNITY_EDITOR
  using UnityEditor;
  #endif

  public class LeaderboardButton : MonoBehaviour
  {
      public GameObject _underlineSprite;
      public GameObject _selectedLabel;
      public GameObject _unselectedLabel;

      internal void Deactivate()
      {
          if (_underlineSprite)
          {
              if (NGUITools.GetActive(_underlineSprite) == true)
              {
                  NGUITools.SetActive(_underlineSprite, false);
              }
          }

          if (_selectedLabel)
          {
              if (NGUITools.GetActive(_selectedLabel) == true)
              {
                  NGUITools.SetActive(_selectedLabel, false);
              }
          }

          if (_unselectedLabel)
          {
              if (NGUITools.GetActive(_unselectedLabel) == false)
              {
                  NGUITools.SetActive(_unselectedLabel, true);
              }
          }
      } // internal void Deactivate()

      internal void Activate()
      {
          if (_underlineSprite)
          {
              if (NGUITools.GetActive(_underlineSprite) == false)
              {
                  NGUITools.SetActive(_underlineSprite, true);
              }
          }

          if (_selectedLabel)
          {
              if (NGUITools.GetActive(_selectedLabel) == false)
              {
                  NGUITools.SetActive(_selectedLabel, true);
              }
          }

          if (_unselectedLabel)
          {
              if (NGUITools.GetActive(_unselectedLabel))
              {
                  NGUITools.SetActive(_unselectedLabel, false);
              }
          }
      } // internal void Activate()
  } // public class LeaderboardButton : MonoBehaviour
