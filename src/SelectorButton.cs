/*
 * One cell of the 9x9 picker grid built by SelectorHelper.FillUpButtons. The index setter shows
 * the matching sprite. A click writes this cell's row and column into the TestUVShift of every
 * selected object and reapplies its UV shift.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using RuntimeInspectorNamespace;

public class SelectorButton : MonoBehaviour
{
    public Button b;
    public Image i;

    public List<Sprite> possibleSprites = new List<Sprite>();

    int _index;

    public int buttonRow;
    public int buttonColumn;

    public int index
    {
        get
        {
            return _index;
        }
        set
        {
            _index = value;
            // Out-of-range indexes are still stored but leave the current sprite unchanged.
            if (_index >= 0 && _index < possibleSprites.Count)
                i.sprite = possibleSprites[_index];
        }
    }
    
    void Start()
    {
        b.onClick.AddListener(ClickedButton);
    }
    
    void ClickedButton()
    {
        foreach (GameObject go in RLD.MonoSingleton<RLD.RTObjectSelection>.Get.SelectedObjects)
        {
            TestUVShift t = go.GetComponent<TestUVShift>();
            if (t != null)
            {
                t.desiredColumn = buttonColumn;
                t.desiredRow = buttonRow;
                t.GetShwifty();
            }
        }
    }
}
