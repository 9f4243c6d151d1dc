/*
 * An InputField that removes surrogate code units from its text on every change and, when
 * selected, moves the caret to the end after one fixed-update wait.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputFieldWrapper : InputField,ISelectHandler
{
    void Awake()
    {
        onValueChanged.AddListener(inputEnd);
    }

    public void inputEnd(string value)
    {
        string str = this.text;
        // \p{Cs} matches UTF-16 surrogates, so emoji and other characters outside the Basic
        // Multilingual Plane are dropped.
        str = Regex.Replace(str, @"\p{Cs}", "");
        this.text = str;
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        StartCoroutine(MoveTextEnd_NextFrame());
    }

    System.Collections.IEnumerator MoveTextEnd_NextFrame()
    {
        yield return new WaitForFixedUpdate();
        MoveTextEnd(false);
    }
}
